/*
 * Lets a user save the hosting page's current club search as a recipient list. The host hands over
 * its search through InitializeSearchExtension, and the save handler reads the query from it, so
 * that call must come before a save click. On first load the control fills the site list with a
 * global entry and the sites the user may administrate, and on every load it sets whether saving
 * is allowed for the selected site. Saving passes the name, site, list type and query to
 * DalviNexSource.AddClubRecipientList and shows a success or an error panel.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.Community.Club;
using EPiServer.Community.Web.Extension;
using EPiServer.Mail.Core;
using EPiServer.Mail.Core.Site;
using EPiServer.Common.Globalization;

namespace EPiServer.Mail.Sources.DalviNex.Web
{
    /// <summary>
    /// Search source
    /// Take care to remain backwards compatible to Community 1.2 when changingthis file. 
    /// </summary>
    public partial class EPiServerMailTalriLioClubSearchSource : UserControl, ISearchExtension
    {
        private IExtendableSearch m_search;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (! Page.IsPostBack)
            {
                InitGlobalization();

                panelMessage.Visible = false;
                panelErrorMessage.Visible = false;

                // The "-1" value stands for the global entry; CheckAccess and the save handler
                // both pass the selected value to GetSite.
                dropDownSite.Items.Add(new ListItem(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_globalSite"), "-1"));
                foreach (EPiServer.Mail.Core.Site.Site site in SiteHandler.Instance.GetSiteList())
                {
                    if (SiteHandler.Instance.GetTotalUserSiteAccessRights(EPiServer.Common.Settings.DefaultSecurity.CurrentUser, site).Administrate)
                        dropDownSite.Items.Add(new ListItem(site.Name, site.ID.ToString()));
                }
            }
        
            // Runs on postbacks too, so the save button follows the site currently selected.
            CheckAccess();
        }

        private void CheckAccess()
        {
            EPiServer.Common.Security.IUser currentUser = EPiServer.Common.Settings.DefaultSecurity.CurrentUser;
            EPiServer.Common.Security.IModuleAccessRights rights = currentUser.GetTotalModuleAccessRights(EPiServerMailModule.Instance.UniqueName);

            EPiServer.Mail.Core.Site.ISite site = SiteHandler.Instance.GetSite(System.Convert.ToInt32(dropDownSite.SelectedValue));

            // No site selected, user must have site administrate permission to save.
            if (site != null)
                buttonSaveList.Enabled = SiteHandler.Instance.GetTotalUserSiteAccessRights(currentUser, site).Change;
            else
                buttonSaveList.Enabled = rights.Administrate;
        }

        private void InitGlobalization()
        {
            buttonSaveList.Text = GlobalizationHandler.Instance.GetTranslation(
                "EPiServer.Mail.Sources.DalviNex.Web.buttonSaveList");
            // Item order matters: buttonSaveList_Click maps index 0 to Dynamic and index 1 to
            // Static.
            radioListSearchSaveOptions.Items.Add(new ListItem(GlobalizationHandler.Instance.GetTranslation(
                "EPiServer.Mail.Sources.DalviNex.Web.radioDynamic")));
            radioListSearchSaveOptions.Items.Add(new ListItem(GlobalizationHandler.Instance.GetTranslation(
                "EPiServer.Mail.Sources.DalviNex.Web.radioStatic")));
            radioListSearchSaveOptions.SelectedIndex = 0;
        }

        protected void buttonSaveList_Click(object sender, EventArgs e)
        {
            panelMessage.Visible = false;
            panelErrorMessage.Visible = false;

            // Switched on for the save click and turned off again after a successful save, so
            // later postbacks skip it.
            validatorName.Enabled = true;
            Page.Validate();

            if (Page.IsValid)
            {
                // The cast gives null when the host's query is not a club query.
                EPiServer.Community.Club.Queries.ClubQuery query = m_search.SearchExtensionQuery as EPiServer.Community.Club.Queries.ClubQuery;
                ListType listType = ListType.Dynamic;

                if (this.radioListSearchSaveOptions.SelectedIndex == 0)
                    listType = ListType.Dynamic;
                else if (this.radioListSearchSaveOptions.SelectedIndex == 1)
                    listType = ListType.Static;

                EPiServer.Mail.Core.Site.Site site = (EPiServer.Mail.Core.Site.Site)SiteHandler.Instance.GetSite(System.Convert.ToInt32(dropDownSite.SelectedValue));

                try
                {
                    DalviNexSource.AddClubRecipientList(textBoxSaveName.Text, site, listType, query);

                    this.labelMessage.Text = GlobalizationHandler.Instance.GetTranslation("EPiServer.Community.SaveResultPanel.textSuccess");
                    this.panelMessage.Visible = true;
                    validatorName.Enabled = false;
                }
                catch (System.ArgumentException ae)
                {
                    // A duplicate name arrives here as an ArgumentException from
                    // AddClubRecipientList; an inner exception's message is preferred when
                    // present, and other exception types are not caught.
                    if (ae.InnerException != null)
                        this.labelErrorMessage.Text = ae.InnerException.Message;
                    else
                        this.labelErrorMessage.Text = ae.Message;
                    this.panelErrorMessage.Visible = true;
                }
            }
            else
            {
                this.panelMessage.Visible = false;
            }
        }


        #region ISearchExtension Members

        public void InitializeSearchExtension(IExtendableSearch search)
        {
            // Kept for the save handler, which reads SearchExtensionQuery only at click time.
            m_search = search;
        }

        #endregion
    }
}
