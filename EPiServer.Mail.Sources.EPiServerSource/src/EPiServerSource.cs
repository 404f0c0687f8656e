using System;
using System.Data;
using System.Data.Common;
using EPiServer.Common.Data;
using EPiServer.Mail.Core;
using EPiServer.Mail.Core.Site;
using EPiServer.Mail.Core.Sources;
using System.Text;
using Attribute = EPiServer.Mail.Core.Attribute;

namespace EPiServer.Mail.Sources.EPiServerSource
{
    /// <summary>
    /// Recipient source for accessing users in EPiServer
    /// </summary>
    public class EPiServerSource : IRecipientSource
    {
        Guid m_id;
        Guid m_allId;
        string m_allName;

        /// <summary>
        /// Constructor
        /// </summary>
        public EPiServerSource()
        {
            // These guids identify the source and its single container to the mailing tool;
            // changing them orphans stored references to them.
            m_id = new Guid("{70B89FBE-3224-4BF6-B978-BF684C6087FB}");
            m_allId = new Guid("{99C0B4C0-81F1-43E2-B4E8-B05F2F90F861}");
            m_allName = "All users";
        }

        /// <summary>
        /// The unique global identifier of the recipient source
        /// </summary>
        public Guid ID
        {
            get { return m_id; }
        }

        /// <summary>
        /// Import is not supported by this source.
        /// </summary>
        public bool SupportsImport
        {
            get { return false; }
        }

        /// <summary>
        /// The name of the EPiServer recipient source.
        /// </summary>
        public string Name
        {
            get { return "EPiServer"; }
        }

        /// <summary>
        /// Not valid here
        /// </summary>
        /// <param name="name">Not valid here</param>
        /// <param name="importDelegate">Not valid here</param>
        /// <param name="site">Not valid here</param>
        /// <returns>Not valid here</returns>
        public RecipientContainer ImportRecipients(string name, RecipientImportDelegate importDelegate, ISite site)
        {
            // SupportsImport is false, so callers should not reach this; null signals no container
            // was created.
            return null;
        }

        /// <summary>
        /// Returns a recipient container containing all users in the recipient source
        /// </summary>
        /// <returns></returns>
        public RecipientContainerCollection GetRecipientContainers()
        {
            RecipientContainerCollection containers = new RecipientContainerCollection();
            containers.Add(GetAllContainer());
            return containers;
        }

        /// <summary>
        /// Returns the recipient with the given guid, or null when no user matches.
        /// </summary>
        public Recipient GetRecipient(Guid guid)
        {
            const string sql = "spEPiServerMailGetEPiServerRecipient";
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader(sql, guid))
            {
                // Only the first row is used; when no row matches the guid, null is returned.
                if (reader.Read())
                {
                    AttributeCollection attributes = new AttributeCollection();
                    string firstName;
                    // Null names become empty strings so every recipient carries both name
                    // attributes, even when the database holds no value.
                    if (!reader.IsDBNull(3))
                    {
                        firstName = reader.GetString(3);
                    }
                    else
                    {
                        firstName = "";
                    }
                    string lastName;
                    if (!reader.IsDBNull(4))
                    {
                        lastName = reader.GetString(4);
                    }
                    else
                    {
                        lastName = "";
                    }
                    // The attribute names "First name" and "Last name" are the keys other code
                    // sees; renaming them changes what recipients expose.
                    attributes.Add(new Attribute("First name", firstName));
                    attributes.Add(new Attribute("Last name", lastName));

                    // Column layout from the procedure: 0 unsubscribed flag, 1 recipient id, 2
                    // email address, 3 first name, 4 last name. GetString(2) throws if the address
                    // is NULL.
                    return new Recipient(reader.GetGuid(1), reader.GetString(2), reader.GetBoolean(0), m_allId, attributes);
                }
                return null;
            }
        }

        /// <summary>
        /// Return the recipients contained in the specified container.
        /// </summary>
        /// <param name="container">The container to get recipients for.</param>
        /// <returns>A collection of the recipients in the container.</returns>
        public RecipientCollection GetRecipients(RecipientContainer container)
        {
            RecipientCollection recipients = new RecipientCollection();

            // Any other container id yields an empty collection rather than an error.
            if (container.ID == m_allId)
            {
                const string sql = "spEPiServerMailGetEPiServerAllRecipients";
                using (DbDataReader reader = DatabaseHandler.Instance.GetReader(sql))
                {
                    while (reader.Read())
                    {
                        AttributeCollection attributes = new AttributeCollection();

                        string firstName;
                        if (!reader.IsDBNull(3))
                        {
                            firstName = reader.GetString(3);
                        }
                        else
                        {
                            firstName = "";
                        }
                        string lastName;
                        if (!reader.IsDBNull(4))
                        {
                            lastName = reader.GetString(4);
                        }
                        else
                        {
                            lastName = "";
                        }
                        attributes.Add(new Attribute("First name", firstName));
                        attributes.Add(new Attribute("Last name", lastName));

                        // Every recipient is tagged with the "all users" container id, since that
                        // is the only container this source has.
                        recipients.Add(new Recipient(reader.GetGuid(1), reader.GetString(2), reader.GetBoolean(0), m_allId, attributes));
                    }
                }
            }

            return recipients;
        }

        /// <summary>
        /// Set the unsubscribed state of the supplied recipient. 
        /// If the recipient container is readonly, no store operation will take place
        /// </summary>
        /// <param name="recipient">Recipient to unsubscribe.</param>
        /// <param name="isUnsubscribed">Pass in <c>True</c> to unsubscribe the recipient</param>
        public void UnsubscribeRecipient(Recipient recipient, bool isUnsubscribed)
        {
            // InTransaction true means a caller already owns a transaction; this method then
            // neither begins, commits nor rolls back, leaving that to the caller.
            bool alreadyInTransaction = DatabaseHandler.Instance.InTransaction;
            if (!alreadyInTransaction)
            {
                DatabaseHandler.Instance.BeginTransaction();
            }
            try
            {
                // Writes the flag for recipient.ID regardless of which container the recipient
                // came from; passing false clears an earlier unsubscription.
                DatabaseHandler.Instance.ExecuteNonQuery(true, "spEPiServerMailSetEPiServerRecipientUnsubscribed", recipient.ID, isUnsubscribed);
                if (!alreadyInTransaction)
                {
                    DatabaseHandler.Instance.Commit();
                }
            }
            catch (Exception)
            {
                // Rolls back only the transaction begun here, then rethrows so the caller still
                // sees the failure.
                if (!alreadyInTransaction)
                {
                    DatabaseHandler.Instance.Rollback();
                }
                throw;
            }
        }

        /// <summary>
        /// Return the container with the specified guid or null if no match is found
        /// </summary>
        /// <param name="guid">The container to return</param>
        /// <returns>A <c>RecipientContainer</c> object</returns>
        public RecipientContainer GetRecipientContainer(Guid guid)
        {
            if ( m_allId == guid)
                return GetAllContainer();
            return null;
        }

        /// <summary>
        /// Return the container with the specified name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public RecipientContainer GetRecipientContainer(string name)
        {
            // The match is an ordinal, case-sensitive string comparison, so "all users" returns
            // null.
            if (m_allName == name)
                return GetAllContainer();
            return null;
        }

        /// <summary>
        /// Not applicable for this source.
        /// </summary>
        /// <param name="containerId">Not applicable for this source.</param>
        public void RemoveRecipientContainer(Guid containerId)
        {
            // Not applicable
        }


        RecipientContainer GetAllContainer()
        {
            // Built fresh on each call, so the count comes from a database query every time a
            // container is requested, and the timestamp is the current local time.
            return new RecipientContainer(m_allId, m_allName, GetAllRecipientCount(), m_id, DateTime.Now, -1);
        }

        int GetAllRecipientCount()
        {
            // Convert.ToInt32 turns a DBNull result into 0.
            return Convert.ToInt32(DatabaseHandler.Instance.GetScalar("spEPiServerMailGetEPiServerAllRecipientsCount"));
        }

        /// <summary>
        /// Return the recipient containers in the specified recipient source.
        /// </summary>
        /// <param name="site">Specify a site to filter results by. If <c>Null</c> all recipient containers will be returned</param>
        /// <param name="page">The result page to return, 0 for all</param>
        /// <param name="pageSize">The number of results per page. Specify 0 for all.</param>
        /// <param name="totalItems">Returns the total number of items in all pages</param>
        /// <param name="order">Set the sort order for the result. This enum can have multiple items</param>
        /// <returns></returns>
        public RecipientContainerCollection GetRecipientContainers(ISite site, int page, int pageSize, out int totalItems, params RecipientContainerSortOrder[] order)
        {
            totalItems = 0;
            // Only the null-site case returns the container. For any given site the result is
            // empty and totalItems stays 0. Paging and sort order are ignored, since there is at
            // most one container.
            if (site == null)
            {
                totalItems = 1;
                RecipientContainerCollection containers = new RecipientContainerCollection();
                containers.Add(GetAllContainer());
                return containers;
            }
            else
                return new RecipientContainerCollection();
        }

        public void AddBouncedAddress(RecipientContainer container, string address)
        {
            // Bounced addresses cannot be recorded for this source; any call throws.
            throw new Exception("The method or operation is not implemented.");
        }

        public RecipientSourceSortingCapabilities SortingCapabilities
        {
            // No sorting is offered; GetRecipientContainers ignores the requested order.
            get { return RecipientSourceSortingCapabilities.None; }
        }
    }
}
