// Stand-in for the mail core's recipient types (EPiServer.Mail.Core).
using System;
using System.Collections.Generic;

namespace EPiServer.Mail.Core
{
    public class Recipient
    {
        public Recipient(Guid id, string email, bool isUnsubscribed, Guid containerId, AttributeCollection attributes)
        {
            ID = id;
            Email = email;
            IsUnsubscribed = isUnsubscribed;
            ContainerId = containerId;
            Attributes = attributes;
        }

        public Guid ID { get; private set; }

        public string Email { get; private set; }

        public bool IsUnsubscribed { get; private set; }

        public Guid ContainerId { get; private set; }

        public AttributeCollection Attributes { get; private set; }
    }

    public class RecipientCollection : List<Recipient>
    {
    }
}
