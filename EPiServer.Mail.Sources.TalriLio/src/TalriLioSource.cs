/*
 * Exposes community users as mail recipients: users whose configured boolean attribute is true
 * form the recipient lists, with one container for each row a site-listing stored procedure
 * returns. The constructor reads the attribute name from CommunitySourceSection, makes sure that
 * subscription attribute and a hidden string attribute holding a per-user mail GUID exist on
 * IUser, and attaches handlers for site additions and removals that call stored procedures.
 * Recipients are found by querying users on those two attributes; each recipient's ID is the
 * stored mail GUID, and users without one are left out. Containers are rebuilt from the database
 * on every lookup, and import is not supported.
 */
using System;

using EPiServer.Community;
using EPiServer.Mail.Core;
using EPiServer.Mail.Core.Sources;
using EPiServer.Common.Attributes;
using EPiServer.Common.Data;
using EPiServer.Common.Queries;
using EPiServer.Common.Security;
using EPiServer.Mail.Core.Site;
using EPiServer.Mail.Sources.TalriLio.Configuration;

namespace EPiServer.Mail.Sources.TalriLio
{
    public class TalriLioSource : IRecipientSource
    {
        /// <summary>
        /// Fixed identifier of this source; it is also passed as the source ID of every container
        /// this class builds.
        /// </summary>
        private Guid m_id;
        private string m_subscriptionUserAttributeName;

        public TalriLioSource()
        {
            m_id = new Guid("{07A3CA4C-EA15-444F-9569-C8B9916E31A2}");
            LoadSettings();
            
            // When no attribute name is configured, both attribute checks are skipped, but the
            // site event handlers below are still attached.
            if(!string.IsNullOrEmpty(m_subscriptionUserAttributeName))
            {
                bool mailGUIDExists = false;
                bool subscriptionFieldExists = false;

                // A single pass over the IUser attributes detects both names, so each missing
                // attribute is created at most once per construction.
                foreach (IAttribute attribute in AttributeHandler.Instance.GetAttributes(typeof(IUser)))
                {
                    if (attribute.Name == m_subscriptionUserAttributeName)
                    {
                        subscriptionFieldExists = true;
                    }

                    if (attribute.Name == "EPiServerMailUserGuid")
                    {
                        mailGUIDExists = true;
                    }
                }

                // The GUID attribute is hidden and stored as a string; GetRecipient turns it back
                // into a Guid with new Guid, so stored values must be GUID text.
                if (!mailGUIDExists)
                {
                    // Add attribute for storing Mail user guid
                    EPiServer.Common.Attributes.Attribute mailUserGuidAttribute = new EPiServer.Common.Attributes.Attribute("EPiServerMailUserGuid", typeof(IUser), typeof(string));
                    mailUserGuidAttribute.IsHidden = true;

                    AttributeHandler.Instance.AddAttribute(mailUserGuidAttribute);
                }

                if (!subscriptionFieldExists)
                {
                    // The subscription flag is a visible boolean attribute; users are selected as
                    // recipients where its value is true.
                    EPiServer.Common.Attributes.Attribute attribute = new EPiServer.Common.Attributes.Attribute(m_subscriptionUserAttributeName, typeof(IUser), typeof(bool));
                    attribute.IsHidden = false;

                    AttributeHandler.Instance.AddAttribute(attribute);
                }
            }

            // The handlers are attached per instance, so each constructed source adds its own pair
            // of subscriptions to SiteHandler's events.
            SiteHandler.Instance.SiteAdded += SiteHandler_SiteAdded;
            SiteHandler.Instance.SiteRemoved += SiteHandler_SiteRemoved;
        }

        public Guid ID
        {
            get
            {
                return m_id;
            }
        }

        public bool SupportsImport
        {
            get
            {
                return false;
            }
        }

        public string Name
        {
            get
            {
                return "EPiServer Community";
            }
        }

        /// <summary>
        /// Returns null, matching SupportsImport being false.
        /// </summary>
        public RecipientContainer ImportRecipients(string name, RecipientImportDelegate importDelegate, EPiServer.Mail.Core.Site.ISite site)
        {
            return null;
        }

        public RecipientContainerCollection GetRecipientContainers(EPiServer.Mail.Core.Site.ISite site)
        {
            RecipientContainerCollection containers = GetAllRecipientContainers();
            RecipientContainerCollection retVal = new RecipientContainerCollection();

            foreach (RecipientContainer container in containers)
            {
                // A container is kept when both it and the requested site have a site with equal
                // IDs, or when neither has one; a null site therefore returns only site-less
                // containers, and a given site never returns those.
                if (container.Site != null && site != null && container.Site.ID == site.ID)
                {
                    retVal.Add(container);
                }

                if (container.Site == null && site == null)
                {
                    retVal.Add(container);
                }
            }

            return retVal;
        }

        public RecipientContainerCollection GetRecipientContainers()
        {
            return GetRecipientContainers(null);
        }

        public Recipient GetRecipient(Guid guid)
        {
            // The query text is the same for every container, so any match is returned with the
            // first container read; when no user holds the GUID, each container is tried and null
            // is returned.
            foreach (RecipientContainer container in GetAllRecipientContainers())
            {
                UserQuery query = new UserQuery();
                StringCriterion criterion = new StringCriterion();
                criterion.Value = guid.ToString();
                query["EPiServerMailUserGuid"] = criterion;

                UserCollection users = CommunitySystem.CurrentContext.DefaultSecurity.GetQueryResult(query);

                if (users.Count > 0)
                {
                    return GetRecipient(users[0], container);
                }
            }

            return null;
        }

        public RecipientCollection GetRecipients(RecipientContainer container)
        {
            RecipientCollection rc = new RecipientCollection();
            // The stored procedure runs before the user query inside the same transaction; users
            // who still have no mail GUID afterwards are dropped because GetRecipient returns null
            // for them.
            DatabaseHandler.Instance.RunInTransaction(
            delegate { 
                DatabaseHandler.Instance.ExecuteNonQuery("spEPiServerMailUpdateTalriLioUserGuids", m_subscriptionUserAttributeName);
                UserQuery query = new UserQuery();

                BooleanCriterion criterion = new BooleanCriterion();
                criterion.Value = true;
                query[m_subscriptionUserAttributeName] = criterion;

                UserCollection users = CommunitySystem.CurrentContext.DefaultSecurity.GetQueryResult(query);

                foreach (IUser user in users)
                {
                    Recipient r = GetRecipient(user, container);

                    if (r != null)
                    {
                        rc.Add(r);
                    }
                }
            }
            );
            return rc;
        }

        public void UnsubscribeRecipient(Recipient recipient, bool isUnsubscribed)
        {
            RecipientContainer container = GetRecipientContainer(recipient.ContainerId);
            UserQuery query = new UserQuery();

            StringCriterion criterion = new StringCriterion();
            criterion.Value = recipient.ID.ToString();
            query["EPiServerMailUserGuid"] = criterion;

            UserCollection users = CommunitySystem.CurrentContext.DefaultSecurity.GetQueryResult(query);

            if (users.Count > 0)
            {
                IUser user = users[0];

                // isUnsubscribed true clears the subscription flag and false sets it, and the
                // change is saved with UpdateUser; a GUID that matches no user changes nothing.
                if (isUnsubscribed)
                {
                    user.SetAttributeValue<bool>(m_subscriptionUserAttributeName, false);
                }
                else
                {
                    user.SetAttributeValue<bool>(m_subscriptionUserAttributeName, true);
                }

                CommunitySystem.CurrentContext.DefaultSecurity.UpdateUser(user);
            }
        }

        public RecipientContainer GetRecipientContainer(Guid guid)
        {
            // The first container with a matching ID is returned, or null when none matches; the
            // name lookup below works the same way.
            foreach (RecipientContainer container in GetAllRecipientContainers())
            {
                if (guid == container.ID)
                {
                    return container;
                }
            }

            return null;
        }

        public RecipientContainer GetRecipientContainer(string name)
        {
            foreach (RecipientContainer container in GetAllRecipientContainers())
            {
                if (name == container.Name)
                {
                    return container;
                }
            }

            return null;
        }

        public void RemoveRecipientContainer(Guid containerId)
        {
        }

        private RecipientContainerCollection GetAllRecipientContainers()
        {
            // Column 0 is a nullable site ID and column 1 the container GUID; the reader is
            // disposed once the collection is returned.
            using (System.Data.Common.DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerMailGetTalriLioSites"))
            {
                RecipientContainerCollection collection = new RecipientContainerCollection();

                while (reader.Read())
                {
                    int siteId;
                    int recipientCount;
                    string name;

                    if (reader.IsDBNull(0)) //case siteId is null
                    {
                        // A null site ID yields the container named "All users" with siteId -1.
                        siteId = -1;
                        recipientCount = GetRecipientCountBySite(null);
                        name = "All users";
                    }
                    else
                    {
                        siteId = reader.GetInt32(0);

                        Site site = (Site)SiteHandler.Instance.GetSite(siteId);
                        if (site == null || CommunitySystem.CurrentContext.DefaultSecurity.NewUser.GetAttribute(m_subscriptionUserAttributeName) == null)
                        {
                            // A row for an unknown site, or a missing subscription attribute, is
                            // skipped; the rows after it are still read.
                            continue;
                        }

                        recipientCount = GetRecipientCountBySite(site);
                        name = "All users on " + site.Name;
                    }

                    // DateTime.Now is taken at read time, so this timestamp is new on every call.
                    collection.Add(new RecipientContainer(reader.GetGuid(1), name, recipientCount, m_id, DateTime.Now, siteId));
                }

                return collection;
            }
        }

        private Recipient GetRecipient(IUser user, RecipientContainer container)
        {
            EPiServer.Mail.Core.AttributeCollection attributes = new EPiServer.Mail.Core.AttributeCollection();
            attributes.Add(new EPiServer.Mail.Core.Attribute("First name", user.GivenName));
            attributes.Add(new EPiServer.Mail.Core.Attribute("Last name", user.SurName));
            
            // Opting out is the inverse of the subscription flag: a flag of true gives
            // subscriberOptingOut false.
            bool subscriberOptingOut = !user.GetAttributeValue<bool>(m_subscriptionUserAttributeName);
            string mailGuid = user.GetAttributeValue<string>("EPiServerMailUserGuid");

            // Users without a stored GUID return null, which GetRecipients skips and
            // GetRecipient(Guid) passes on to its caller.
            if (mailGuid != null)
            {
                return new Recipient(new Guid(mailGuid), user.EMail, subscriberOptingOut, container.ID, attributes);
            }

            return null;
        }

        private int GetRecipientCountBySite(Site site)
        {
            UserQuery query = new UserQuery();

            BooleanCriterion criterion = new BooleanCriterion();
            criterion.Value = true;

            query[m_subscriptionUserAttributeName] = criterion;
            int totalItems;
            // Asking for a single row keeps the fetch small, while totalItems reports the full
            // number of matches; for example, 250 subscribed users give 250.
            CommunitySystem.CurrentContext.DefaultSecurity.GetQueryResult(query, 1, 1, out totalItems);

            return totalItems;
        }

        /// <summary>
        /// Reads the name through CommunitySourceSection.Instance, whose initialization throws when
        /// no site entry matches; calling this again does not repeat the attribute checks done in
        /// the constructor.
        /// </summary>
        public void LoadSettings()
        {
            m_subscriptionUserAttributeName = CommunitySourceSection.Instance.CommunitySource.SubscriptionUserAttributeName;
        }

        /// <summary>
        /// Both site handlers pass the site's ID and the subscription attribute name to a stored
        /// procedure inside a transaction.
        /// </summary>
        void SiteHandler_SiteAdded(SiteEventArgs args)
        {
            DatabaseHandler.Instance.RunInTransaction(
            delegate
            {
                DatabaseHandler.Instance.ExecuteNonQuery("spEPiServerMailAddTalriLioSiteSource", args.Site.ID, m_subscriptionUserAttributeName);
            }
            );
        }

        void SiteHandler_SiteRemoved(SiteEventArgs args)
        {
            DatabaseHandler.Instance.RunInTransaction(
            delegate
            {
                DatabaseHandler.Instance.ExecuteNonQuery("spEPiServerMailRemoveTalriLioSiteSource", args.Site.ID, m_subscriptionUserAttributeName);
            }
            );
        }

        public RecipientContainerCollection GetRecipientContainers(EPiServer.Mail.Core.Site.ISite site, int page, int pageSize, out int totalItems, params RecipientContainerSortOrder[] order)
        {
            // The paging arguments are not applied; all containers for the site are returned at
            // once, and their number is the total.
            RecipientContainerCollection containers = GetRecipientContainers(site);
            totalItems = containers.Count;
            return containers;
        }

        public void AddBouncedAddress(RecipientContainer container, string address)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// None tells callers that this source offers no sorting, which agrees with the order
        /// argument of the paged overload going unused.
        /// </summary>
        public RecipientSourceSortingCapabilities SortingCapabilities
        {
            get { return RecipientSourceSortingCapabilities.None; }
        }
    }
}
