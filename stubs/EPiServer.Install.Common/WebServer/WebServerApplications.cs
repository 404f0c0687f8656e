// Stand-in for the web server's list of applications (IIS can't be had): read from a settings
// file, <applications><application name="…" physicalPath="…" /></applications>, named by the
// environment variable EPISERVER_WEBSERVER, else webserver.xml beside the running program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace EPiServer.Install.WebServer
{
    public static class WebServerApplications
    {
        public static string SettingsFile
        {
            get { return Environment.GetEnvironmentVariable("EPISERVER_WEBSERVER") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "webserver.xml"); }
        }

        public static IList<WebApplication> GetApplications()
        {
            List<WebApplication> applications = new List<WebApplication>();
            if (!File.Exists(SettingsFile))
                return applications;
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(SettingsFile);
            foreach (XmlElement application in document.SelectNodes("/applications/application"))
                applications.Add(new WebApplication(application.GetAttribute("name"), application.GetAttribute("physicalPath")));
            return applications;
        }
    }
}
