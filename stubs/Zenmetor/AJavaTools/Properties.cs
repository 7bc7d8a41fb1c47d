// Stand-in for Zenmetor.AJavaTools.Properties: the same build properties as the global AJavaTools.Properties.
namespace Zenmetor.AJavaTools
{
    public static class Properties
    {
        public static bool IsBuildAmazon()
        {
            return global::AJavaTools.Properties.IsBuildAmazon();
        }
    }
}
