/*
 * Serves stored recipient lists built from community user or club searches to the mail system,
 * reading and writing them through named stored procedures on the shared DatabaseHandler. Each
 * list is either static, with its members copied in when it is created, or dynamic, holding a
 * binary-serialized query that is deserialized and rerun whenever its recipients or its count are
 * read. ConstructRecipientContainer and ConstructRecipient turn data reader rows into objects, and
 * GetClubsUsers expands club results into their approved plain members. Every write follows one
 * pattern: note whether a transaction was already open, commit or roll back only when it was not,
 * and rethrow any error.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using EPiServer.Common.Cache;
using EPiServer.Common.Data;
using EPiServer.Common.Queries;
using EPiServer.Common.Security;
using EPiServer.Community.Club;
using EPiServer.Community.Club.Queries;
using EPiServer.Mail.Core;
using EPiServer.Mail.Core.Site;
using EPiServer.Mail.Core.Sources;

namespace EPiServer.Mail.Sources.DalviNex
{
	public class DalviNexSource : IRecipientStore, IRecipientSource
	{
		/// <summary>
		/// Fixed identifier of this source; ConstructRecipientContainer stamps it on every
		/// container it builds as the source ID.
		/// </summary>
		private Guid m_id;
		/// <summary>
		/// Cache duration handed to QueryHandler each time the query of a dynamic list is rerun.
		/// </summary>
		private TimeSpan m_explicitCacheTime = TimeSpan.FromMinutes(5);

		public DalviNexSource()
		{
			m_id = new Guid("{41CE7091-A10A-46F6-B6F0-049E52480DFD}");
		}

		public Guid ID
		{
			get { return m_id; }
		}

		public string Name
		{
			get { return "EPiServer Community Search"; }
		}

		public Recipient GetRecipient(Guid guid)
		{
			Recipient recipient = null;

			// Only the first row is used; when no row comes back the method returns null.
			using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerMailDalviNexGetRecipient", new object[] { guid }))
			{
				if (reader.Read())
					recipient = ConstructRecipient(reader);
			}


			return recipient;
		}
        
        /// <summary>
        /// If the container is not one of this source's containers, GetRecipientsInternal gets
        /// null and fails.
        /// </summary>
        public RecipientCollection GetRecipients(RecipientContainer container)
        {
            return GetRecipientsInternal(container as DalviNexRecipientContainer);
        }

		public void UnsubscribeRecipient(Recipient recipient, bool isUnsubscribed)
		{
			// Captured before the write: if a transaction was already open, commit or rollback is
			// left to whoever opened it, so this write joins that larger unit of work.
			bool isInTransaction = DatabaseHandler.Instance.InTransaction;

			try
			{
				DatabaseHandler.Instance.ExecuteNonQuery(true, "spEPiServerMailDalviNexSetRecipientUnsubscribed", recipient.ID, isUnsubscribed);
				if (!isInTransaction)
					DatabaseHandler.Instance.Commit();
			}
			catch
			{
				// Rolls back only when no transaction was open on entry, then rethrows so the
				// caller still sees the failure.
				if (!isInTransaction)
					DatabaseHandler.Instance.Rollback();
				throw;
			}
		}

		public RecipientContainer GetRecipientContainer(Guid guid)
		{
			RecipientContainer container = null;
			// A row is turned into a container by ConstructRecipientContainer, which for a dynamic
			// list also reruns its query to count recipients.
			using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerMailDalviNexGetRecipientList", new object[] { guid }))
			{
				if (reader.Read())
					container = ConstructRecipientContainer(reader);
			}

			return container;
		}

		public RecipientContainer GetRecipientContainer(string name)
		{
			RecipientContainer container = null;
			using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerMailDalviNexGetRecipientListByName", name))
			{
				if (reader.Read())
					container = ConstructRecipientContainer(reader);
			}

			return container;
		}

		/// <summary>
		/// Adds a bounced address to the bounced address list in this RecipientContainer.
		/// </summary>
		/// <param name="container"></param>
		/// <param name="address"></param>
        public void AddBouncedAddress(RecipientContainer container, string address)
        {
			// Same rule as UnsubscribeRecipient: commit or roll back only when no transaction was
			// open on entry.
			bool isInTransaction = DatabaseHandler.Instance.InTransaction;

			try
			{
				DatabaseHandler.Instance.ExecuteNonQuery(true, "spEPiServerMailDalviNexAddBouncedAddress", container.ID, address);
				if (!isInTransaction)
					DatabaseHandler.Instance.Commit();
			}
			catch
			{
				if (!isInTransaction)
					DatabaseHandler.Instance.Rollback();
				throw;
			}
        }

		/// <summary>
		/// Gets a RecipientContainerCollection.
		/// </summary>
		public RecipientContainerCollection GetRecipientContainers(ISite site, int page, int pageSize, out int totalItems, params RecipientContainerSortOrder[] order)
		{
			totalItems = 0;
			string sortOrder = GetSortOrder(order);

			RecipientContainerCollection containers = new RecipientContainerCollection();

            // A null site is sent as -1, the same value AddRecipientList stores for lists tied to
            // no site.
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerMailDalviNexGetRecipientLists",
                (site != null) ? site.ID : -1, page, pageSize, sortOrder))
			{
				while (reader.Read())
				{
					// Column 7 is read on every row, so the value from the last row is kept; with
					// no rows totalItems stays 0.
					totalItems = reader.GetInt32(7);
					containers.Add(ConstructRecipientContainer(reader));
				}
			}

			return containers;
		}

        private RecipientCollection GetRecipientsInternal(DalviNexRecipientContainer container)
        {
            // A dynamic list is refreshed before reading: its stored query is rerun and the
            // resulting users are written into the list, so the rows read below reflect the
            // current search.
            if (container.ListType == ListType.Dynamic)
            {
                int total;
                IQuery query = GetQuery(container.Query);
                if (query != null)
                {
                    UserCollection users = new UserCollection();
                    // A query of neither type leaves users empty, and AddRecipients still runs
                    // with no users.
                    if (query is UserQuery)
                    {
                        users = QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(query, m_explicitCacheTime, 1, int.MaxValue, out total);
                    }
                    else if (query is Community.Club.Queries.ClubQuery)
                    {
                        // Club results are expanded to their approved members; total here counts
                        // clubs and is not used afterwards.
                        ClubCollection clubs = QueryHandler.Instance.GetQueryResult<Community.Club.Club, ClubCollection>(query, m_explicitCacheTime, 1, int.MaxValue, out total);

                        users = GetClubsUsers(clubs);
                    }

                    AddRecipients(users, container.ID);
                }
            }

            RecipientCollection recipients = new RecipientCollection();

            // Static and dynamic lists alike are read from the stored rows for the container.
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerMailDalviNexGetRecipients", container.ID))
            {
                while (reader.Read())
                    recipients.Add(ConstructRecipient(reader));
            }

            return recipients;
        }

        #region ConstructRecipient and ConstructRecipientContainer
		/// <summary>
		/// The reader must have these columns in order: id, email, unsubscribed flag, container id, given
		/// name, surname, alias, user id, username.
		/// </summary>
		private Recipient ConstructRecipient(DbDataReader reader)
		{
			Guid id = reader.GetGuid(0);
			string email = reader.GetString(1);
			bool isUnsubscribed = reader.GetBoolean(2);
			Guid containerId = reader.GetGuid(3);
			string givenname;

			// Given name, surname and alias may be null in the database and become empty strings;
			// the other columns are read without a null check.
			if (!reader.IsDBNull(4))
				givenname = reader.GetString(4);
			else
				givenname = "";

			string surname;
			if (!reader.IsDBNull(5))
				surname = reader.GetString(5);
			else
				surname = "";

			string alias;
			if (!reader.IsDBNull(6))
				alias = reader.GetString(6);
			else
				alias = "";

			int userId = reader.GetInt32(7);
			string username = reader.GetString(8);

            // These names match the attributeNames array in ConstructRecipientContainer; the user
            // ID is stored as text, so 42 becomes "42".
            AttributeCollection attributes = new AttributeCollection();
            attributes.Add(new Core.Attribute("Given name", givenname));
            attributes.Add(new Core.Attribute("Surname", surname));
            attributes.Add(new Core.Attribute("Alias", alias));
			attributes.Add(new Core.Attribute("User ID", userId.ToString()));
            attributes.Add(new Core.Attribute("Username", username));

            return new Recipient(id, email, isUnsubscribed, containerId, attributes);
		}

		/// <summary>
		/// Expects columns 0 id, 1 name, 2 create date, 3 search type, 4 list type, 5 serialized
		/// query (nullable) and 6 stored recipient count; GetRecipientContainers also reads a total
		/// from column 7.
		/// </summary>
		private RecipientContainer ConstructRecipientContainer(DbDataReader reader)
		{
			Guid id = reader.GetGuid(0);
			string name = reader.GetString(1);
			// Stays -1 if the list type is neither Static nor Dynamic.
			int numOfRecipients = -1;
			DateTime createDate = reader.GetDateTime(2);
			// The site is always reported as -1 here; no site column is read.
			int site = -1;
			SearchType searchType = (SearchType)reader.GetInt32(3);
			ListType listType = (ListType)reader.GetInt32(4);

			byte[] query = null;
			if (!reader.IsDBNull(5))
			{
				// GetBytes copies up to 512 bytes from the given offset and returns 0 past the
				// end; a 1200-byte blob is read as 512, 512 and 176 bytes before the 0 ends the
				// loop.
				long receivedByte;
				long position = 0;
				byte[] buffer = new byte[512];
				MemoryStream serializedQuery = new MemoryStream(512);
				do
				{
					receivedByte = reader.GetBytes(5, position, buffer, 0, buffer.Length);
					if (receivedByte == 0)
						break;

					serializedQuery.Write(buffer, 0, (int)receivedByte);
					position += receivedByte;
				} while (true);

				query = serializedQuery.ToArray();
			}

			// Static lists carry a stored count, while dynamic lists are counted by rerunning
			// their query, so listing many dynamic lists runs one query per list.
			if (listType == ListType.Static)
			{
				numOfRecipients = reader.GetInt32(6);
			}
			else if (listType == ListType.Dynamic)
			{
				numOfRecipients = GetRecipientCountForDynamicList(query);
			}

			string[] attributeNames = new string[] { "Given name", "Surname", "Alias", "User ID", "Username"};

			// The display name carries the search type, so a User list named News becomes "[User]
			// - News"; IsNameValid relies on this prefix.
			return new DalviNexRecipientContainer(id, "[" + searchType + "] - " + name, numOfRecipients, m_id, createDate, site, searchType, listType, query, attributeNames);
		}

		/// <summary>
		/// Returns 0 when the query cannot be deserialized or is of another type; a user query
		/// gives the query handler's total, and a club query gives the number of distinct approved
		/// members.
		/// </summary>
		private int GetRecipientCountForDynamicList(byte[] serializedQuery)
		{
			IQuery query = GetQuery(serializedQuery);
			int total = 0;
			if (query != null)
			{
			    if (query is UserQuery)
			    {
			        QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(query, m_explicitCacheTime, 1, int.MaxValue, out total);
			    }
			    else if (query is ClubQuery)
			    {
			        // The total output here counts clubs and is replaced by the member count
			        // below.
			        ClubCollection clubs = QueryHandler.Instance.GetQueryResult<Club, ClubCollection>(query, m_explicitCacheTime, 1, int.MaxValue, out total);

			        UserCollection users = GetClubsUsers(clubs);

			        total = users.Count;
			    }
			}

		    return total;
		}

		/// <summary>
		/// Rebuilds the query object with BinaryFormatter; the array must not be null, since only
		/// the Deserialize call sits inside the try.
		/// </summary>
		private IQuery GetQuery(byte[] serializedQuery)
		{
			MemoryStream serializedQueryStream = new MemoryStream();
			serializedQueryStream.Write(serializedQuery, 0, serializedQuery.Length);
			serializedQueryStream.Flush();
			// Rewinding is needed because Write leaves the position at the end, where Deserialize
			// would find no data.
			serializedQueryStream.Seek(0, SeekOrigin.Begin);

			BinaryFormatter formatter = new BinaryFormatter();

			try
			{
				return (IQuery)formatter.Deserialize(serializedQueryStream);
			}
			catch
			{
				// EPiServer.Community 1.1.1 HOTFIX to be able to open a user list from Community 1.1
				// Return NULL if no query object is found.
				return null;
			}
		}
		#endregion

		#region Helper methods
		/// <summary>
		/// Every row added in one call shares a fresh batch GUID, and the post-add procedure then
		/// receives the list and that same batch GUID.
		/// </summary>
		private static void AddRecipients(UserCollection users, Guid listGuid)
		{
			bool isInTransaction = DatabaseHandler.Instance.InTransaction;

			Guid groupGuid = Guid.NewGuid();

			try
			{
				foreach (IUser user in users)
				{
				    DatabaseHandler.Instance.ExecuteNonQuery(true, "spEPiServerMailDalviNexAddRecipient", listGuid, user.ID, groupGuid);
				}

				DatabaseHandler.Instance.ExecuteNonQuery(true, "spEPiServerMailDalviNexPostAddRecipients", listGuid, groupGuid);

				if (!isInTransaction)
					DatabaseHandler.Instance.Commit();
			}
			catch
			{
				if (!isInTransaction)
					DatabaseHandler.Instance.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Loads the lists of all sites and rejects the name if any display name ends with "- "
		/// plus it, ignoring case; "news" clashes with "[Club] - News", so user and club lists
		/// cannot share a name.
		/// </summary>
		private static bool IsNameValid(string name)
		{
			int totalItems;
			DalviNexSource source = new DalviNexSource();
			RecipientContainerCollection rcc = source.GetRecipientContainers(null, 1, int.MaxValue, out totalItems, new RecipientContainerSortOrder(RecipientContainerSortField.Name, EPiServer.Common.Sorting.SortingDirection.Ascending));


			foreach (RecipientContainer container in rcc)
			{
				if (container.Name.EndsWith("- " + name, StringComparison.InvariantCultureIgnoreCase))
				{
					return false;
				}
			}

			return true;
		}


		/// <summary>
		/// Add a recipient list.
		/// </summary>
		/// <param name="name">The name of the list</param>
		/// <param name="site">The Site the list is connected to, or null if it isn't a site specific list</param>
		/// <param name="listType">The type of list, either Dynamic or Static</param>
		/// <param name="query">The query that should be run when the dynamic list is to be updated</param>
		internal static void AddRecipientList(string name, EPiServer.Mail.Core.Site.Site site, ListType listType, UserQuery query)
		{
			// Stays null for static lists, so no query is stored for them.
			byte[] serializedQuery = null;
			SearchType searchType = SearchType.User;

			// Check if a list with this name is already present in the database.
			if (!IsNameValid(name))
				throw new ArgumentException(string.Format("There's already a list with the name '{0}'", name));

			// Dynamic lists keep the serialized query, which GetQuery deserializes whenever the
			// list is read.
			if (listType == ListType.Dynamic)
			{
				MemoryStream serializedQueryStream = new MemoryStream();
				BinaryFormatter formatter = new BinaryFormatter();

				formatter.Serialize(serializedQueryStream, query);
				serializedQueryStream.Flush();
				serializedQuery = serializedQueryStream.GetBuffer();
			}

			bool isInTransaction = DatabaseHandler.Instance.InTransaction;

			try
			{
                // GetScalar returns the new list's GUID, which the static branch uses to attach
                // the users.
                Guid id =
				    (Guid) DatabaseHandler.Instance.GetScalar(true, "spEPiServerMailDalviNexAddRecipientList",
				                                              name, (site != null) ? site.ID : -1, searchType, listType,
				                                              serializedQuery);

				// A static list is filled once, now, from the query's current result; later reads
				// do not rerun it.
				if (listType == ListType.Static)
				{
					UserCollection users = EPiServer.Community.CommunitySystem.CurrentContext.DefaultSecurity.GetQueryResult(query);
					AddRecipients(users, id);
				}

				if (!isInTransaction)
					DatabaseHandler.Instance.Commit();
			}
			catch
			{
				if (!isInTransaction)
					DatabaseHandler.Instance.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Add a recipient list.
		/// </summary>
		/// <param name="name">The name of the list</param>
		/// <param name="site">The Site the list is connected to, or null if it isn't a site specific list</param>
		/// <param name="type">The type of list, either Dynamic or Static</param>
		/// <param name="query">The query that should be run when the dynamic list is to be updated</param>
		internal static void AddClubRecipientList(string name, EPiServer.Mail.Core.Site.Site site, ListType type, EPiServer.Community.Club.Queries.ClubQuery query)
		{
			byte[] serializedQuery = null;
			// Mirrors AddRecipientList for club searches; SearchType.Club gives the display name
			// its [Club] prefix.
			SearchType searchType = SearchType.Club;

			// Check if a list with this name is already present in the database.
			if (!IsNameValid(name))
				throw new ArgumentException(string.Format("There's already a list with the name '{0}'", name));

			if (type == ListType.Dynamic)
			{
				MemoryStream serializedQueryStream = new MemoryStream();
				BinaryFormatter formatter = new BinaryFormatter();

				formatter.Serialize(serializedQueryStream, query);
				serializedQueryStream.Flush();
				serializedQuery = serializedQueryStream.GetBuffer();
			}

			bool isInTransaction = DatabaseHandler.Instance.InTransaction;

			try
			{
                Guid id =
				    (Guid) DatabaseHandler.Instance.GetScalar(true, "spEPiServerMailDalviNexAddRecipientList", name, (site != null) ? site.ID : -1, searchType, type,
				                                              serializedQuery);

				if (type == ListType.Static)
				{
					// A static club list stores the approved plain members of the matching clubs
					// at save time.
					ClubCollection clubs = QueryHandler.Instance.GetQueryResult<Community.Club.Club, ClubCollection>(query);
					UserCollection users = GetClubsUsers(clubs);

					AddRecipients(users, id);
				}

				if (!isInTransaction)
					DatabaseHandler.Instance.Commit();
			}
			catch
			{
				if (!isInTransaction)
					DatabaseHandler.Instance.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Combines approved memberships of type Member across all clubs, keeping each user once in
		/// first-seen order; clubs with u1, u2 and with u2, u3 give u1, u2, u3.
		/// </summary>
		private static UserCollection GetClubsUsers(ClubCollection clubs)
		{
			UserCollection users = new UserCollection();

			int total;

			foreach (Club club in clubs)
			{
                IEnumerable<IUser> clubMemberUsers =
				    ClubHandler.Instance.GetMembers(club, MembershipApproval.Approved, 1, int.MaxValue, out total).Where(
				        m => m.MembershipType.Equals(MembershipType.Member)).Select(m => m.User);

			    foreach (IUser user in clubMemberUsers)
			    {
			        if (!users.Contains(user))
			        {
			            users.Add(user);
			        }
			    }
			}

			return users;
		}

		/// <summary>
		/// Builds the ORDER BY text passed to the list procedure; every field except Random is
		/// preceded by the search type descending, so lists stay grouped by search type, and parts
		/// are joined by commas. An empty array gives an empty string.
		/// </summary>
		private string GetSortOrder(RecipientContainerSortOrder[] order)
		{
			StringBuilder sortOrder = new StringBuilder();

			for (int i = 0; i < order.Length; i++)
			{
				RecipientContainerSortOrder rcso = order[i];
				bool bInvalidCall = false;
				switch (rcso.Field)
				{
					case RecipientContainerSortField.Name:
						{
							sortOrder.Append("tblEPiServerMailDalviNexRecipientList.intSearchType DESC, tblEPiServerMailDalviNexRecipientList.strName");
						}
						break;

					case RecipientContainerSortField.NumOfRecipients:
						{
							sortOrder.Append("tblEPiServerMailDalviNexRecipientList.intSearchType DESC, tblEPiServerMailDalviNexRecipientList.intRecipients");
						}
						break;

					case RecipientContainerSortField.ModifiedDate:
						{
							sortOrder.Append("tblEPiServerMailDalviNexRecipientList.intSearchType DESC, tblEPiServerMailDalviNexRecipientList.datTimeStamp");
						}
						break;	
					case RecipientContainerSortField.Random:
                    {
                        sortOrder.Append("NEWID()");
                    }
                        break;
					// An unknown field adds nothing, not even a direction or a comma.
					default:
						bInvalidCall = true;
						break;
				}

				if (!bInvalidCall)
				{
					switch (rcso.Direction)
					{
						case EPiServer.Common.Sorting.SortingDirection.Ascending:
							sortOrder.Append(" ASC");
							break;
						case EPiServer.Common.Sorting.SortingDirection.Descending:
							sortOrder.Append(" DESC");
							break;
						// Any other direction appends nothing, leaving the database's default
						// ascending order.
						default:
							break;
					}

					if (i < order.Length - 1)
						sortOrder.Append(",");
				}
			}

			return sortOrder.ToString();
		}
		#endregion

        #region IRecipientStore Members

        public RecipientStoreCapabilities Capabilities
        {
            get { return RecipientStoreCapabilities.RecipientContainerSearch; }
        }

        public void ImportStream(Core.RecipientContainer recipientContainer, Stream importStream)
        {
        }

        public RecipientContainer AddRecipientContainer(RecipientContainer container)
        {
            return null;
        }

        /// <summary>
        /// Same transaction rule as the other writes: commit or roll back only when none was open
        /// on entry.
        /// </summary>
        public void RemoveRecipientContainer(Guid containerId)
		{
			bool isInTransaction = DatabaseHandler.Instance.InTransaction;

			try
			{
				DatabaseHandler.Instance.ExecuteNonQuery(true, "spEPiServerMailDalviNexRemoveRecipientList", containerId);
				if (!isInTransaction)
					DatabaseHandler.Instance.Commit();
			}
			catch
			{
				if (!isInTransaction)
					DatabaseHandler.Instance.Rollback();
				throw;
			}
        }

        #endregion

        public InvalidImportRecordCollection GetInvalidImportRecordCollection(RecipientContainer recipientContainer)
        {
            return null;
        }

        public RecipientSourceSortingCapabilities SortingCapabilities 
        {
            get { return RecipientSourceSortingCapabilities.AttributeNames | RecipientSourceSortingCapabilities.AttributeValues |
                RecipientSourceSortingCapabilities.CatalogAttributeValues | RecipientSourceSortingCapabilities.StatisticalFunctions; }
        }
    }
}
