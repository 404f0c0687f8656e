/*
 * Holds the required name of the user attribute whose true value marks a community member as a
 * mail subscriber, read from one configuration element.
 */
using System.Configuration;

namespace EPiServer.Mail.Sources.TalriLio.Configuration
{
    public class CommunitySourceElement : ConfigurationElement
    {
        [ConfigurationProperty("subscriptionUserAttributeName", IsRequired = true)]
        public string SubscriptionUserAttributeName
        {
            get
            {
                return (string)this["subscriptionUserAttributeName"];
            }

            set
            {
                this["subscriptionUserAttributeName"] = value;
            }
        }
    }
}
