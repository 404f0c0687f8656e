using System;
using System.Text;
using EPiServer.Mail.Core;
using EPiServer.Mail.Core.Sources;
using EPiServer.Common.Data;
using System.Data.Common;
using EPiServer.Mail.Core.Site;
using EPiServer.Common.Sorting;

namespace EPiServer.Mail.Sources.SampleSource
{
    public class SampleSource : IRecipientSource
    {
        private Guid m_id;
        private const string ASC_DIRECTION = "ASC";
        private const string DESC_DIRECTION = "DESC";

        public SampleSource()
        {
            // The ID is fixed so that the source keeps the same identity between instances and
            // runs.
            m_id = new Guid("{F05111FB-D850-4EC8-ACB0-5E1A66DC81C8}");
        }

        #region IRecipientSource Members

        public Guid ID
        {
            get { return m_id; }
        }

        public string Name
        {
            get { return "Sample Source"; }
        }

        /// <summary>
        /// Gets the recipient containers from the recipient source.
        /// </summary>
        /// <param name="site">Current site (null for all).</param>
        /// <param name="page">Page.</param>
        /// <param name="pageSize">Page size.</param>
        /// <param name="totalItems">Total items (set when the method returns). </param>
        /// <param name="order">The order to sort the recipient collection.</param>
        /// <returns>
        /// The recipient containers located in the specified storage.
        /// </returns>
        public RecipientContainerCollection GetRecipientContainers(ISite site, int page, int pageSize, out int totalItems, params RecipientContainerSortOrder[] order)
        {
            totalItems = 0;

            // check site
            if (site == null)
            {
                // Get all containers for all sites
                RecipientContainerCollection containers = new RecipientContainerCollection();
                using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerMailSampleRecipientSourceGetMailingLists", page, pageSize, GetSortString(order)))
                {
                    while (reader.Read())
                    {
                        //This is sucky, but the data reader does not support repeated reads, so we need to store the total inside the method
                        totalItems = reader.GetInt32(4);
                        containers.Add(ConstructRecipientContainer(reader));
                    }
                }
                return containers;
            }

            // Only a null site returns containers; any specific site gets an empty collection and
            // totalItems stays 0.
            return new RecipientContainerCollection();
        }

        /// <summary>
        /// Gets the specified recepient container where guid equals 'Guid'.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <returns>
        /// Recipient container.
        /// </returns>
        public RecipientContainer GetRecipientContainer(Guid guid)
        {
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerMailSampleRecipientSourceGetMailingListByID", guid))
            {
                // Returns null when no mailing list has this ID; only the first row is read.
                return reader.Read() ? ConstructRecipientContainer(reader) : null;
            }
        }

        /// <summary>
        /// Gets the specified recipient.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <returns>
        /// Recipient.
        /// </returns>
        public Recipient GetRecipient(Guid guid)
        {
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerMailSampleRecipientSourceGetRecipientBySubscriptionID", guid))
            {
                // Returns null when no subscription has this ID.
                return reader.Read() ? ConstructRecipient(reader) : null;
            }
        }

        /// <summary>
        /// Gets the recipients from the specified recipient container.
        /// </summary>
        /// <param name="container">Container to get the recipients for.</param>
        /// <returns>
        /// A collection containing all the recipients.
        /// </returns>
        public RecipientCollection GetRecipients(RecipientContainer container)
        {
            RecipientCollection recipients = new RecipientCollection();

            // The container must not be null; only its ID is used.
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerMailSampleRecipientSourceGetRecipientsByMailingList", container.ID))
            {
                while (reader.Read())
                    recipients.Add(ConstructRecipient(reader));
            }

       
            return recipients;
        }

        /// <summary>
        /// Sets the specified unsubscription status.
        /// </summary>
        /// <param name="recipient">Recipient</param>
        /// <param name="isUnsubscribed">Unsubscription status.</param>
        public void UnsubscribeRecipient(Recipient recipient, bool isUnsubscribed)
        {
            // The transaction is only begun, committed or rolled back here when the caller has
            // none open; inside a caller's transaction this method leaves completion to the
            // caller.
            bool alreadyInTransaction = DatabaseHandler.Instance.InTransaction;
            
            if (!alreadyInTransaction)
                DatabaseHandler.Instance.BeginTransaction();
            
            try
            {
                // The procedure takes the subscribed flag, so the unsubscription status is
                // inverted before it is passed.
                DatabaseHandler.Instance.ExecuteNonQuery(true, "spEPiServerMailSampleRecipientSourceUpdateSubscribed", recipient.ID, !isUnsubscribed);
                
                if (!alreadyInTransaction)
                    DatabaseHandler.Instance.Commit();
            }
            catch(Exception)
            {
                if (!alreadyInTransaction)
                    DatabaseHandler.Instance.Rollback();
                // The exception is rethrown after any rollback, so callers still see the failure.
                throw;
            }
        }

        /// <summary>
        /// Adds a bounced address.
        /// </summary>
        /// <param name="container">Recipient container to add the bounced address to.</param>
        /// <param name="address">Address to add.</param>
        public void AddBouncedAddress(RecipientContainer container, string address)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Gets the sort capabilities.
        /// </summary>
        /// <value>The sort capabilities.</value>
        public RecipientSourceSortingCapabilities SortingCapabilities
        {
            get { return RecipientSourceSortingCapabilities.CanSort; }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns a string representation of the SortDirection enum.
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        protected string GetDirectionString(SortingDirection direction)
        {
            if (direction == SortingDirection.Ascending)
                return ASC_DIRECTION;     
            if (direction == SortingDirection.Descending)
                return DESC_DIRECTION;
            else
                throw new NotSupportedException("Invalid SortDirection specified.");
        }

        protected string GetSortString(RecipientContainerSortOrder[] sortOrder)
        {
            // Null or an empty array passes null as the sort parameter to the stored procedure.
            if (sortOrder == null || sortOrder.Length == 0)
                return null;

            StringBuilder sortString = new StringBuilder();
            foreach (RecipientContainerSortOrder order in sortOrder)
                sortString.AppendFormat("{0}{1} ", GetFieldName(order.Field) + " " + GetDirectionString(order.Direction), order == sortOrder[sortOrder.Length - 1] ? string.Empty : ",");
            return sortString.ToString();
        }

        protected string GetFieldName(RecipientContainerSortField field)
        {
            switch (field)
            {
                case RecipientContainerSortField.Name:
                    return "tblEPiServerMailSampleRecipientSourceMailingLists.strName";
                case RecipientContainerSortField.RecipientCount:
                    // Sorting by count uses a correlated subquery that counts the subscriptions of
                    // each mailing list.
                    return "(SELECT COUNT(*) FROM tblEPiServerMailSampleRecipientSourceSubscriptions WHERE tblEPiServerMailSampleRecipientSourceSubscriptions.unqMailingListID=tblEPiServerMailSampleRecipientSourceMailingLists.unqID)";
                case RecipientContainerSortField.CreateDate:
                    return "tblEPiServerMailSampleRecipientSourceMailingLists.datCreateDate";
                case RecipientContainerSortField.Random:
                    // NEWID() gives every row a new value on each execution, so a random order
                    // differs between calls and between pages.
                    return "NEWID()";
                // Unknown fields fall back to sorting by name.
                default:
                    return "tblEPiServerMailSampleRecipientSourceMailingLists.strName";
            }
        }

        /// <summary>
        /// Reader column layout: 1 given name, 2 surname (null becomes empty), 3 address, 4 flag, 5
        /// and 6 GUIDs passed to the recipient.
        /// </summary>
        private Recipient ConstructRecipient(DbDataReader reader)
        {
            string givenName = !reader.IsDBNull(1) ? reader.GetString(1) : "";
            string surname = !reader.IsDBNull(2) ? reader.GetString(2) : "";

            AttributeCollection attributes = new AttributeCollection();
            // These attribute names must match the names announced for each container in
            // ConstructRecipientContainer.
            attributes.Add(new Core.Attribute("Givenname", givenName));
            attributes.Add(new Core.Attribute("Surname", surname));

            return new Recipient(reader.GetGuid(5), reader.GetString(3), reader.GetBoolean(4), reader.GetGuid(6), attributes);
        }

        /// <summary>
        /// Reader column layout: 0 ID, 1 name, 2 count, 3 creation date; the source ID ties the
        /// container to this source.
        /// </summary>
        private RecipientContainer ConstructRecipientContainer(DbDataReader reader)
        {
            Guid containerID = reader.GetGuid(0);
            string name = reader.GetString(1);
            return new RecipientContainer(containerID, name, reader.GetInt32(2), m_id, reader.GetDateTime(3), -1, 0, new string[] { "Givenname", "Surname" });
        }

        #endregion
    }
}
