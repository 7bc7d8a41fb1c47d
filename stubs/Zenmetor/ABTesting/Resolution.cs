// Stand-in for Zenmetor.ABTesting.Resolution: the A/B variant the content server resolved for this player.
namespace Zenmetor.ABTesting
{
    public class Resolution
    {
        private readonly string _variantId;

        public Resolution(string variantId)
        {
            _variantId = variantId;
        }

        public string VariantId
        {
            get { return _variantId; }
        }
    }
}
