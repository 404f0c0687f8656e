/*
 * Describes one site entry: its key, siteId, which must not be empty and defaults to "Default",
 * and the community-source settings that apply to that site.
 */
using System.Configuration;

namespace EPiServer.Mail.Sources.TalriLio.Configuration
{
    public class SiteElement : ConfigurationElement
    {
        [ConfigurationProperty("communitySource", IsRequired = true)]
        public CommunitySourceElement CommunitySource
        {
            get
            {
                return this["communitySource"] as CommunitySourceElement;
            }
        }

        [StringValidator(MinLength = 1)]
        [ConfigurationProperty("siteId", DefaultValue = "Default", IsKey = true, IsRequired = true)]
        public string SiteId
        {
            get{return (string)this["siteId"];}
            set { this["siteId"] = value; }
        }
    }
}
