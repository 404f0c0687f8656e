// Stand-in for the CMS's base classes of templates and edit-mode controls (EPiServer), its
// settings, URL helpers and content language.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Web;
using EPiServer.Core;

namespace EPiServer
{
    public class UserControlBase : System.Web.UI.UserControl
    {
        /// <summary>The page the request is for (query string "id"), or null.</summary>
        public PageData CurrentPage
        {
            get
            {
                int id;
                return int.TryParse(Request.QueryString["id"], out id) ? DataFactory.Instance.GetPage(new PageReference(id)) : null;
            }
        }
    }

    public class UrlBuilder
    {
        private readonly UriBuilder m_uri;

        public UrlBuilder(string url)
        {
            m_uri = new UriBuilder(url);
            QueryCollection = HttpUtility.ParseQueryString(m_uri.Query);
        }

        public NameValueCollection QueryCollection { get; private set; }

        public override string ToString()
        {
            m_uri.Query = QueryCollection.ToString();
            return m_uri.Uri.ToString();
        }
    }

    public static class UriSupport
    {
        /// <summary>Joins a base address and a path with one slash between them.</summary>
        public static string Combine(string first, string second)
        {
            return first.TrimEnd('/') + "/" + second.TrimStart('/');
        }
    }

    public class Global
    {
        public static Web.UrlRewriteProvider UrlRewriteProvider = new Web.UrlRewriteProvider();
    }
}

namespace EPiServer.Web
{
    /// <summary>The CMS's friendly URLs; here a page's internal URL is its external one.</summary>
    public class UrlRewriteProvider
    {
        public bool ConvertToExternal(UrlBuilder url, PageReference page, Encoding encoding)
        {
            return true;
        }
    }
}

namespace EPiServer.Configuration
{
    public class Settings
    {
        private static readonly Settings s_instance = new Settings();

        public static Settings Instance
        {
            get { return s_instance; }
        }

        public string UtilUrl
        {
            get { return "~/Util/"; }
        }

        public string UIUrl
        {
            get { return "~/UI/"; }
        }
    }
}

namespace EPiServer.Globalization
{
    public static class ContentLanguage
    {
        public static CultureInfo PreferredCulture
        {
            get { return CultureInfo.CurrentUICulture; }
        }
    }
}

namespace EPiServer.Personalization
{
    // The CMS's personalization namespace, which edit-mode controls import.
    internal static class PersonalizationNamespace
    {
    }
}

namespace EPiServer.Security
{
    // The CMS's security namespace, which edit-mode controls import.
    internal static class SecurityNamespace
    {
    }
}
