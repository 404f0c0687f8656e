// Stand-in for the mail core's mail handler (EPiServer.Mail.Core.EPiServerMailHandler). The service
// that delivers mailings can't be had: Send stores the message and hands one mail per subscribed
// recipient (or one to a test address) to System.Net.Mail, into the pickup directory of the
// appSettings key "EPiServerMail.PickupDirectory". The account activation is the mail service's
// answer, treated like a billing answer: it is kept in the database, starts at NotRequested, and
// nothing here grants it.
using System;
using System.Configuration;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using EPiServer.Common.Data;

namespace EPiServer.Mail.Core
{
    public enum ActivationStatus
    {
        NotRequested,
        Pending,
        Accepted,
        Failed
    }

    public static class EPiServerMailHandler
    {
        public static ActivationStatus AccountActivationStatus
        {
            get
            {
                object value = DatabaseHandler.Instance.GetScalar("spEPiServerMailGetSetting", "AccountActivationStatus");
                return value is string ? (ActivationStatus)Enum.Parse(typeof(ActivationStatus), (string)value) : ActivationStatus.NotRequested;
            }
            set
            {
                DatabaseHandler.Instance.ExecuteNonQuery("spEPiServerMailSetSetting", "AccountActivationStatus", value.ToString());
            }
        }

        /// <summary>
        /// Stores the mailing and, unless it is scheduled, mails each subscribed recipient of its
        /// list, with the recipient's attribute values in place of the "{name}" fields.
        /// </summary>
        public static Message Send(Message message, bool spamFilterOptimize)
        {
            RecipientCollection recipients = EPiServerMailModule.GetRecipientSource(message.Container.SourceId).GetRecipients(message.Container);
            Recipient[] subscribed = recipients.Where(recipient => !recipient.IsUnsubscribed).ToArray();
            message.NumOfRecipients = subscribed.Length;
            DatabaseHandler.Instance.ExecuteNonQuery("spEPiServerMailAddMessage", message.ID, message.Subject, message.Text, message.Html, message.Container.ID,
                message.FromAddress, message.FromName, message.ScheduledTime == DateTime.MinValue ? (object)null : message.ScheduledTime,
                message.Category == null ? (object)null : message.Category.ID, message.Site == null ? (object)null : message.Site.ID, message.NumOfRecipients);
            if (message.ScheduledTime == DateTime.MinValue)
            {
                foreach (Recipient recipient in subscribed)
                    Deliver(message, recipient.Email, recipient.Attributes);
            }
            return message;
        }

        /// <summary>Mails a test copy of the mailing to one address.</summary>
        public static Message Send(Message message, string address, bool spamFilterOptimize)
        {
            Deliver(message, address, new AttributeCollection());
            return message;
        }

        private static void Deliver(Message message, string address, AttributeCollection attributes)
        {
            Func<string, string> personalize = text => attributes.Aggregate(text ?? "", (result, attribute) => result.Replace("{" + attribute.Name + "}", attribute.Value));
            using (MailMessage mail = new MailMessage(new MailAddress(message.FromAddress, message.FromName), new MailAddress(address)))
            using (SmtpClient smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = ConfigurationManager.AppSettings["EPiServerMail.PickupDirectory"] })
            {
                mail.Subject = personalize(message.Subject);
                mail.Body = personalize(message.Text);
                mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(personalize(message.Html), null, "text/html"));
                smtp.Send(mail);
            }
        }

        /// <summary>Removes each element of the tag, with its content up to its end tag when it has one.</summary>
        public static string StripTag(string html, string tag)
        {
            string name = Regex.Escape(tag);
            return Regex.Replace(html, "<" + name + "\\b[^>]*>(?:.*?</" + name + "\\s*>)?", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        }

        /// <summary>Removes each attribute whose name matches the pattern.</summary>
        public static string StripAttribute(string html, string attributePattern)
        {
            return Regex.Replace(html, "(<[^>]*?)\\s+(?:" + attributePattern + ")\\s*=\\s*(\"[^\"]*\"|'[^']*'|[^\\s>]+)", "$1", RegexOptions.IgnoreCase);
        }
    }
}
