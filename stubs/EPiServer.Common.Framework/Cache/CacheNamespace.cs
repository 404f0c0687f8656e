// Stand-in for the common framework's cache namespace (EPiServer.Common.Cache), which modules import:
// nothing here is cached.
namespace EPiServer.Common.Cache
{
    internal static class CacheNamespace
    {
    }
}
