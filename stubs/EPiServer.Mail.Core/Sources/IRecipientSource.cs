// Stand-in for the mail core's recipient source contract (EPiServer.Mail.Core.Sources): the members
// every recipient source has.
using System;
using EPiServer.Common.Sorting;
using EPiServer.Mail.Core.Site;

namespace EPiServer.Mail.Core.Sources
{
    public interface IRecipientSource
    {
        Guid ID { get; }

        string Name { get; }

        RecipientContainerCollection GetRecipientContainers(ISite site, int page, int pageSize, out int totalItems, params RecipientContainerSortOrder[] order);

        RecipientContainer GetRecipientContainer(Guid guid);

        Recipient GetRecipient(Guid guid);

        RecipientCollection GetRecipients(RecipientContainer container);

        void UnsubscribeRecipient(Recipient recipient, bool isUnsubscribed);

        void AddBouncedAddress(RecipientContainer container, string address);

        RecipientSourceSortingCapabilities SortingCapabilities { get; }
    }

    public delegate void RecipientImportDelegate(Recipient recipient);

    [Flags]
    public enum RecipientSourceSortingCapabilities
    {
        None = 0,
        CanSort = 1,
        AttributeNames = 2,
        AttributeValues = 4,
        CatalogAttributeValues = 8,
        StatisticalFunctions = 16
    }

    /// <summary>
    /// The field a list of containers is sorted on; NumOfRecipients and ModifiedDate are the
    /// names some sources use for RecipientCount and CreateDate.
    /// </summary>
    public enum RecipientContainerSortField
    {
        Name,
        RecipientCount,
        CreateDate,
        Random,
        NumOfRecipients = RecipientCount,
        ModifiedDate = CreateDate
    }

    public class RecipientContainerSortOrder
    {
        public RecipientContainerSortOrder(RecipientContainerSortField field, SortingDirection direction)
        {
            Field = field;
            Direction = direction;
        }

        public RecipientContainerSortField Field { get; private set; }

        public SortingDirection Direction { get; private set; }
    }
}
