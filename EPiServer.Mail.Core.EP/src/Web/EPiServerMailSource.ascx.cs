/*
 * Lets an editor use a CMS page as a mail body and links each sent message to that page. Page_Load
 * registers client scripts and makes the page-name box read-only. GetMailBody reads the chosen
 * page ID from the hidden field, builds the page's external address in the preferred content
 * language, downloads the rendered HTML and passes it through WebUtils.MakeUrlsAbsolute with that
 * address. MessageSent records the message against the page's published version, so both methods
 * depend on the same hidden field holding a page ID.
 */
namespace EPiServer.Mail.Core.EP.Web
{
    using System;
    using System.Data;
	using System.Web;
    using System.Web.Caching;
	using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Text;
    using System.Reflection;

    using EPiServer;
	using EPiServer.Core;
    using EPiServer.Configuration;
    using EPiServer.DataAbstraction;

    using EPiServer.Mail.Core;
    using EPiServer.Mail.Core.Web;
    using EPiServer.Mail.Core.Sources;
    using EPiServer.Globalization;
    
    using EPiServer.Web;


    /// <summary>
    ///Mail news container for Mail CMS content source
    /// </summary>
    [TextMailSource]
    [HtmlMailSource]
    public class EPiServerMailSource : UserControlBase, IMailSourceControl
    {
        /// <summary>
        /// Holds an integer page ID, which both GetMailBody and MessageSent parse with
        /// Convert.ToInt32.
        /// </summary>
        protected HtmlInputHidden hiddenPageUrl;
        protected CustomValidator validatorPage;
        protected TextBox textBoxPageName;
        
        #region Web events
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Registering under fixed keys means each script is included only once per page, even
            // with several instances of this control.
            this.Page.ClientScript.RegisterClientScriptInclude("episerverscriptmanager", ResolveUrl(Settings.Instance.UtilUrl + @"javascript/episerverscriptmanager.js"));
            this.Page.ClientScript.RegisterClientScriptInclude("episerversystem", ResolveUrl(Settings.Instance.UIUrl + @"javascript/system.js"));
            this.Page.ClientScript.RegisterClientScriptInclude("episerversystemaspx", ResolveUrl(Settings.Instance.UIUrl + @"javascript/system.aspx"));
            // Marks the name box read-only so the editor cannot type into it.
            textBoxPageName.Attributes.Add("readonly", "true");
		}

		override protected void OnInit(EventArgs e)
		{
			// Page_Load is attached before the base OnInit runs.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
        #region Public methods
        /// <summary>
        /// Use this method to return the complete body content you wish to send out with personalized mail messages.
        /// </summary>
        public string GetMailBody()
        {
            // Stays null if any step below throws; it is turned into an empty string before
            // returning.
            string mailBody = null;

            try
            {
                // An empty or non-numeric value throws here and lands in the catch block.
                PageReference selectedPageReference = new PageReference(Convert.ToInt32(hiddenPageUrl.Value));
                PageData selectedPageData = EPiServer.DataFactory.Instance.GetPage(selectedPageReference);

                // The address is built from the current request's scheme and authority plus the
                // page's static link.
                UrlBuilder pageUrl = new UrlBuilder(UriSupport.Combine(Request.Url.Scheme + "://" + Request.Url.Authority, selectedPageData.StaticLinkURL));
                // The preferred culture is added as epslanguage so the fetched page is requested
                // in the editor's content language.
                pageUrl.QueryCollection.Add("epslanguage", ContentLanguage.PreferredCulture.Name);

                // Global.UrlRewriteProvider is a property in some versions and a field in others
                EPiServer.Web.UrlRewriteProvider urlRewriteProvider = null;
				// If neither a property nor a field exists, GetField returns null and the call
				// throws; the catch then yields an empty body.
				if (typeof(EPiServer.Global).GetProperty("UrlRewriteProvider", BindingFlags.Static | BindingFlags.Public) != null)
				    urlRewriteProvider = (EPiServer.Web.UrlRewriteProvider)typeof(EPiServer.Global).InvokeMember("UrlRewriteProvider", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty, null, null, null);
				else
				    urlRewriteProvider = (EPiServer.Web.UrlRewriteProvider)typeof(EPiServer.Global).GetField("UrlRewriteProvider", BindingFlags.Static | BindingFlags.Public).GetValue(null);

                // The builder is converted in place, so pageUrl.ToString returns the external form
                // that is then fetched.
                urlRewriteProvider.ConvertToExternal(pageUrl, selectedPageData.PageLink, Encoding.UTF8);
                string absoluteUrl = pageUrl.ToString();

                mailBody = WebUtils.GetHttpText(absoluteUrl);
                mailBody = WebUtils.MakeUrlsAbsolute(mailBody, absoluteUrl);
            }
            catch
            {
                // An empty value means no page was chosen, so no error is shown; a chosen page
                // that fails to load marks the validator invalid.
                if (hiddenPageUrl.Value.Length > 0)
                    validatorPage.IsValid = false;
            }

            if (mailBody == null)
            {
                mailBody = "";
            }

            return mailBody;
        }

        /// <summary>
        /// Nothing from the recipient source is needed to build this body, so the method does
        /// nothing.
        /// </summary>
        public void InitializeMailSource(IRecipientSource source, RecipientContainer container)
        {
        }

        public void MessageSent(Message message)
        {
            if (message != null)
            {
                int trendsPageID = Convert.ToInt32(hiddenPageUrl.Value);
                PageReference trendsPageReference = new PageReference(trendsPageID);
                if (trendsPageReference != null)
                {
                    // Only the published version is recorded; if the page has none, the message
                    // gets no page link.
                    PageVersion trendsPageVersion = PageVersion.LoadPublishedVersion(trendsPageReference);
                    if (trendsPageVersion != null)
                    {
                        CMSContentSourceHandler.AddPageContentSource(message, trendsPageID, trendsPageVersion.ID.WorkID);
                    }
                }
            }
        }

        #region IMailSourceControl Members

        public string Title
        {
            get
            {
                // A fixed display title that is not translated.
                return "EPiServer CMS";
            }
        }

        #endregion
        #endregion
    }
}
