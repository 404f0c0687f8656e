// Stand-in for the installer framework's module metadata: an installation action of a module
// package, as the module selection page lists them.
namespace EPiServer.Install.MetaData
{
    public class InstallationAction
    {
        public InstallationAction(Package package, string name)
        {
            Package = package;
            Name = name;
        }

        public Package Package { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Package.ID + ": " + Name;
        }
    }

    public class Package
    {
        public Package(string id)
        {
            ID = id;
        }

        public string ID { get; private set; }
    }
}
