// Stand-in for the framework's site mapping: the ID of the site this application runs as, from the
// appSettings key "SiteId" (null when it is not set).
using System.Configuration;

namespace EPiServer.Framework.Initialization
{
    public class SiteMappingConfiguration
    {
        private static readonly SiteMappingConfiguration s_instance = new SiteMappingConfiguration();

        public static SiteMappingConfiguration Instance
        {
            get { return s_instance; }
        }

        public string SiteId
        {
            get { return ConfigurationManager.AppSettings["SiteId"]; }
        }
    }
}
