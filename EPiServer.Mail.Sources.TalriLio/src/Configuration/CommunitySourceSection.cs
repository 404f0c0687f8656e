/*
 * Loads the mail community-source configuration section, picks the site entry that applies to the
 * running application and exposes that entry's settings. After initialization, OnPostInit looks
 * for a configured site whose ID equals the one from SiteMappingConfiguration, falls back to an
 * entry with ID "*", and throws when neither exists. CommunitySource reads through CurrentSite, so
 * it only works once that selection has run.
 */
using System.Configuration;
using System.Linq;
using System.Reflection;
using EPiServer.Framework.Initialization;
using EPiServer.Common.Configuration;

namespace EPiServer.Mail.Sources.TalriLio.Configuration
{
    public class CommunitySourceSection : ConfigurationSectionBase<CommunitySourceSection>
    {
        public static CommunitySourceSection Instance
        {
            get
            {
                return GetInstance("episerver.mail.communitysource");
            }
        }

        public CommunitySourceElement CommunitySource
        {
            get
            {
                return CurrentSite.CommunitySource;
            }
        }

        public SiteElement CurrentSite { get; set; }

        [ConfigurationProperty("sites", IsRequired = true)]
        public SiteElementCollection Sites
        {
            get
            {
                return this["sites"] as SiteElementCollection;
            }
        }

        /// <summary>
        /// Hides the inherited overload so that callers reading an embedded config need only give
        /// the assembly and config name, and this section's name is supplied for them.
        /// </summary>
        public new static CommunitySourceSection GetInstanceFromEmbeddedAssemblyConfig(Assembly assembly, string configName)
        {
            return GetInstanceFromEmbeddedAssemblyConfig(assembly, configName, "episerver.mail.communitysource");
        }

        protected override void OnPostInit()
        {
            // An exact site ID match wins over the "*" entry, even when both are configured; with
            // several exact matches the first listed is used.
            CurrentSite = Sites.Cast<SiteElement>().Where(site => site.SiteId == SiteMappingConfiguration.Instance.SiteId).FirstOrDefault();

            if (CurrentSite == null)
            {
                // if we can't find a site by that ID, but there's a default setting in config, use that
                CurrentSite = Sites.Cast<SiteElement>().Where(site => site.SiteId == "*").FirstOrDefault();
            }

            if (CurrentSite == null)
            {
                throw new ConfigurationErrorsException("There must be at least one site configured for the application to start.");
            }
        }
    }
}
