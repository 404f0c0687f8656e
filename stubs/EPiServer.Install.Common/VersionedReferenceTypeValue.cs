// Stand-in for the installer framework's VersionedReferenceTypeValue: a value a wizard keeps and
// may rewrite (seed names, unique names).
namespace EPiServer.Install.Common
{
    public class VersionedReferenceTypeValue<T> where T : class
    {
        public T Value { get; set; }
    }
}
