// Stand-in for the installer framework's WebApplication: an application of the web server, with
// its name and folder; the CMS version comes from bin/EPiServer.dll, the connection strings from
// the folder's web.config.
using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace EPiServer.Install.WebServer
{
    public class WebApplication
    {
        public WebApplication(string siteName, string physicalPath)
        {
            SiteName = siteName;
            PhysicalPath = physicalPath;
        }

        public string SiteName { get; private set; }

        public string PhysicalPath { get; private set; }

        /// <summary>The version of bin/EPiServer.dll, or null without one.</summary>
        public Version EPiServerVersion
        {
            get
            {
                string path = Path.Combine(Path.Combine(PhysicalPath, "bin"), "EPiServer.dll");
                return File.Exists(path) ? AssemblyName.GetAssemblyName(path).Version : null;
            }
        }

        public string GetConnectionString(string name)
        {
            return GetConnectionStringAttribute(name, "connectionString");
        }

        public string GetConnectionStringProviderName(string name)
        {
            return GetConnectionStringAttribute(name, "providerName");
        }

        private string GetConnectionStringAttribute(string name, string attribute)
        {
            string webConfig = Path.Combine(PhysicalPath, "web.config");
            if (!File.Exists(webConfig))
                return null;
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(webConfig);
            foreach (XmlElement add in document.SelectNodes("/configuration/connectionStrings/add"))
            {
                if (add.GetAttribute("name") == name)
                    return add.HasAttribute(attribute) ? add.GetAttribute(attribute) : null;
            }
            return null;
        }
    }
}
