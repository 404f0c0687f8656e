/*
 * Holds the extra data that one stored list of this source carries: its search type, whether it is
 * static or dynamic, and its serialized query bytes.
 */
using System;

using EPiServer.Mail.Core;

namespace EPiServer.Mail.Sources.DalviNex
{
	internal class DalviNexRecipientContainer : RecipientContainer
	{
		private SearchType m_searchType;
		private ListType m_listType;
		private byte[] m_query;

        /// <summary>
        /// The base receives 0 in the slot before attributeNames, and the three extra values stay
        /// fixed after construction.
        /// </summary>
        internal DalviNexRecipientContainer(Guid id, string name, int numOfRecipients, Guid sourceId, DateTime createDate, int siteId, SearchType searchType, ListType listType, byte[] query, string[] attributeNames)
            : base(id, name, numOfRecipients, sourceId, createDate, siteId, 0, attributeNames)
		{
			m_searchType = searchType;
			m_listType = listType;
			m_query = query;
		}

		internal SearchType SearchType
		{
			get { return m_searchType; }
		}

		internal ListType ListType
		{
			get { return m_listType; }
		}

		internal byte[] Query
		{
			get { return m_query; }
		}
	}
}
