// Stand-in for the mail core's recipient store contract (EPiServer.Mail.Core.Sources): a source
// that keeps recipient lists of its own.
using System;
using System.Collections.Generic;
using System.IO;

namespace EPiServer.Mail.Core.Sources
{
    public interface IRecipientStore
    {
        RecipientStoreCapabilities Capabilities { get; }

        void ImportStream(RecipientContainer recipientContainer, Stream importStream);

        RecipientContainer AddRecipientContainer(RecipientContainer container);

        void RemoveRecipientContainer(Guid containerId);
    }

    [Flags]
    public enum RecipientStoreCapabilities
    {
        None = 0,
        RecipientContainerSearch = 1
    }

    /// <summary>The records an import could not read.</summary>
    public class InvalidImportRecordCollection : List<string>
    {
    }
}
