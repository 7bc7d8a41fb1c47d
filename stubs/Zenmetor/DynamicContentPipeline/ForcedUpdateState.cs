// Stand-in for the Zenmetor forced-update state: whether the content server finds this version current, deprecated or obsolete.
namespace Zenmetor.DynamicContentPipeline
{
    public enum ForcedUpdateState
    {
        None,
        Deprecated,
        Obsolete
    }
}
