// Stand-in for the mail core's web helpers (EPiServer.Mail.Core.Web): fetching a page's HTML,
// making its URLs absolute, the attribute list of a recipient list, the mail source control
// contract, the date picker, and the access-denied answer of its administration.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;
using EPiServer.Mail.Core.Sources;

namespace EPiServer.Mail.Core.Web
{
    public static class WebUtils
    {
        /// <summary>An item for each attribute of the list: its name, and its placeholder "{name}" as value.</summary>
        public static ListItem[] GetAttributeListItems(RecipientContainer container)
        {
            return container.AttributeNames.Select(name => new ListItem(name, "{" + name + "}")).ToArray();
        }

        public static string GetHttpText(string url)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                return client.DownloadString(url);
        }

        /// <summary>Makes the relative src, href and action URLs of the HTML absolute against the page's URL.</summary>
        public static string MakeUrlsAbsolute(string html, string pageUrl)
        {
            Uri page = new Uri(pageUrl);
            return Regex.Replace(html, "\\b(src|href|action)\\s*=\\s*([\"'])(.*?)\\2", match =>
            {
                Uri absolute;
                string url = match.Groups[3].Value;
                return url.StartsWith("#") || url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) || !Uri.TryCreate(page, url, out absolute)
                    ? match.Value
                    : match.Groups[1].Value + "=" + match.Groups[2].Value + absolute + match.Groups[2].Value;
            }, RegexOptions.IgnoreCase);
        }
    }

    /// <summary>A control that gives the body of a mailing.</summary>
    public interface IMailSourceControl
    {
        string Title { get; }

        string GetMailBody();

        void InitializeMailSource(IRecipientSource source, RecipientContainer container);

        void MessageSent(Message message);
    }

    /// <summary>Marks a mail source control that gives a text body.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TextMailSourceAttribute : System.Attribute
    {
    }

    /// <summary>Marks a mail source control that gives an HTML body.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HtmlMailSourceAttribute : System.Attribute
    {
    }

    /// <summary>A date and time typed as "yyyy-MM-dd HH:mm"; DateTime.MinValue while none is.</summary>
    public class DateTimePicker : System.Web.UI.UserControl
    {
        private readonly TextBox m_text = new TextBox { ID = "date" };

        public DateTime SelectedDate
        {
            get
            {
                EnsureChildControls();
                DateTime date;
                return DateTime.TryParseExact(m_text.Text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
            }
            set
            {
                EnsureChildControls();
                m_text.Text = value.ToString(Format, CultureInfo.InvariantCulture);
            }
        }

        private const string Format = "yyyy-MM-dd HH:mm";

        protected override void CreateChildControls()
        {
            Controls.Add(m_text);
        }
    }
}

namespace EPiServer.Mail.Core.Web.Administration
{
    public static class AdministrationUtils
    {
        public static void AccessDenied()
        {
            throw new HttpException(403, "Access denied.");
        }
    }
}

namespace EPiServer.Mail.Core.Managers.UtilityManager
{
    // The mail core's utility namespace, which edit-mode controls import.
    internal static class UtilityManagerNamespace
    {
    }
}
