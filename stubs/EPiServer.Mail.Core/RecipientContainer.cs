// Stand-in for the mail core's recipient container types (EPiServer.Mail.Core): a recipient list
// of a recipient source.
using System;
using System.Collections.Generic;

namespace EPiServer.Mail.Core
{
    public class RecipientContainer
    {
        public RecipientContainer(Guid id, string name, int numOfRecipients, Guid sourceId, DateTime createDate, int siteId)
            : this(id, name, numOfRecipients, sourceId, createDate, siteId, 0, new string[0])
        {
        }

        public RecipientContainer(Guid id, string name, int numOfRecipients, Guid sourceId, DateTime createDate, int siteId, int numOfBounced, string[] attributeNames)
        {
            ID = id;
            Name = name;
            NumOfRecipients = numOfRecipients;
            SourceId = sourceId;
            CreateDate = createDate;
            SiteId = siteId;
            AttributeNames = attributeNames;
        }

        public Guid ID { get; private set; }

        public string Name { get; private set; }

        public int NumOfRecipients { get; private set; }

        public Guid SourceId { get; private set; }

        public DateTime CreateDate { get; private set; }

        /// <summary>The site of the list, -1 for none.</summary>
        public int SiteId { get; private set; }

        public string[] AttributeNames { get; private set; }

        /// <summary>The site of the list, null for none.</summary>
        public Site.ISite Site
        {
            get { return Core.Site.SiteHandler.Instance.GetSite(SiteId); }
        }
    }

    public class RecipientContainerCollection : List<RecipientContainer>
    {
    }
}
