// Stand-in for the common framework's EPiServer.Common.Configuration.ConfigurationSectionBase<T>:
// a configuration section read once, then handed to OnPostInit.
using System.Configuration;
using System.IO;
using System.Reflection;

namespace EPiServer.Common.Configuration
{
    public abstract class ConfigurationSectionBase<T> : ConfigurationSection where T : ConfigurationSectionBase<T>
    {
        private static T s_instance;

        /// <summary>The section of this name in the application's configuration, initialised once.</summary>
        protected static T GetInstance(string sectionName)
        {
            if (s_instance == null)
                s_instance = Initialize((T)ConfigurationManager.GetSection(sectionName));
            return s_instance;
        }

        /// <summary>The section of this name in a configuration file embedded in the assembly as resource configName.</summary>
        protected static T GetInstanceFromEmbeddedAssemblyConfig(Assembly assembly, string configName, string sectionName)
        {
            string file = Path.GetTempFileName();
            using (Stream resource = assembly.GetManifestResourceStream(configName))
            using (FileStream copy = File.Create(file))
                resource.CopyTo(copy);
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = file };
            return Initialize((T)ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).GetSection(sectionName));
        }

        protected virtual void OnPostInit()
        {
        }

        private static T Initialize(T section)
        {
            if (section != null)
                section.OnPostInit();
            return section;
        }
    }
}
