// Stand-in for the mail core's mailings (EPiServer.Mail.Core.Message) and their statistics, kept in
// PostgreSQL (sql/Messages.sql).
using System;
using System.Collections.Generic;
using System.Data.Common;
using EPiServer.Common.Categories;
using EPiServer.Mail.Core.Site;

namespace EPiServer.Mail.Core
{
    public class Message
    {
        public Message(string subject, string text, string html, RecipientContainer container, string fromAddress, string fromName, bool addParametersToRedirectedLinks, ICategory category, ISite site)
            : this(subject, text, html, container, fromAddress, fromName, DateTime.MinValue, addParametersToRedirectedLinks, category, site)
        {
        }

        public Message(string subject, string text, string html, RecipientContainer container, string fromAddress, string fromName, DateTime scheduledTime, bool addParametersToRedirectedLinks, ICategory category, ISite site)
        {
            ID = Guid.NewGuid();
            Subject = subject;
            Text = text;
            Html = html;
            Container = container;
            FromAddress = fromAddress;
            FromName = fromName;
            ScheduledTime = scheduledTime;
            AddParametersToRedirectedLinks = addParametersToRedirectedLinks;
            Category = category;
            Site = site;
            CreateDate = DateTime.Now;
        }

        internal Message()
        {
        }

        public Guid ID { get; internal set; }
        public string Subject { get; internal set; }
        public string Text { get; internal set; }
        public string Html { get; internal set; }
        public RecipientContainer Container { get; internal set; }
        public string FromAddress { get; internal set; }
        public string FromName { get; internal set; }
        public bool AddParametersToRedirectedLinks { get; internal set; }
        public ICategory Category { get; internal set; }
        public ISite Site { get; internal set; }
        public DateTime CreateDate { get; internal set; }

        /// <summary>When the mailing is to be sent; DateTime.MinValue for at once.</summary>
        public DateTime ScheduledTime { get; internal set; }

        public int NumOfRecipients { get; internal set; }
        public int NumOfOpened { get; internal set; }
        public int NumOfUniqueOpened { get; internal set; }
        public int NumOfClicks { get; internal set; }
        public int NumBounced { get; internal set; }
    }

    public class MessageCollection : List<Message>
    {
    }
}

namespace EPiServer.Mail.Core.Data
{
    public static class EPiServerMailFactory
    {
        /// <summary>
        /// A message from a row of: 0 ID, 1 subject, 2 create date, 3 scheduled time (null for at
        /// once), 4 recipients, 5 opened, 6 unique opened, 7 link clicks, 8 bounced.
        /// </summary>
        public static Message ConstructMessage(DbDataReader reader)
        {
            return new Message
            {
                ID = reader.GetGuid(0),
                Subject = reader.GetString(1),
                CreateDate = reader.GetDateTime(2),
                ScheduledTime = reader.IsDBNull(3) ? DateTime.MinValue : reader.GetDateTime(3),
                NumOfRecipients = reader.GetInt32(4),
                NumOfOpened = reader.GetInt32(5),
                NumOfUniqueOpened = reader.GetInt32(6),
                NumOfClicks = reader.GetInt32(7),
                NumBounced = reader.GetInt32(8)
            };
        }
    }
}
