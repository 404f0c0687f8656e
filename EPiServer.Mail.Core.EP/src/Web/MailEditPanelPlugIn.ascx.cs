/*
 * Adds a mail tab strip to the CMS edit panel for the current page, with tabs for sent mail,
 * trends and composing new mail. Page_Init loads the page's own messages and its child messages
 * into two fields, hides tabs that have no data and selects the first visible tab. It then hands
 * those collections to the mail list and trend controls, so InitTabStrip must run before both Fill
 * methods. Page_Load hides every panel when the user fails CheckAccess, and List uses the same
 * check to decide whether the plug-in is offered at all.
 */
namespace EPiServer.Mail.Core.EP.Web
{
    #region Using
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using EPiServer;
    using EPiServer.Configuration;
    using EPiServer.Core;
    using EPiServer.DataAbstraction;
    using EPiServer.Globalization;
    using EPiServer.Mail.Core.Site;
    using EPiServer.Mail.Core.Web;
    using EPiServer.Personalization;
    using EPiServer.PlugIn;
    using EPiServer.Security;
    using EPiServer.Common.Security;
    using EPiServer.UI.WebControls;

    #endregion

    /// <summary>
    /// Summary description for MailEditPanelPlugIn.
    /// </summary>
    [GuiPlugIn(
        DisplayName="EPiServer Mail",
        Description="EPiServer Mail",
        Area=PlugInArea.EditPanel,
        Url="~/EPiServerMail/PlugIns/MailEditPanelPlugIn.ascx",
        SortIndex=1000)]
    public class MailEditPanelPlugIn :UserControlBase, ICustomPlugInLoader
    {
        /// <summary>
        /// Messages from the page's children, used for the trends tab; null when the page is
        /// missing or pending publish.
        /// </summary>
        MessageCollection trendsMessageCollection;
        /// <summary>
        /// Messages sent from this page itself, used for the sent-mail tab.
        /// </summary>
        MessageCollection mailHistoryMessageCollection;

        protected TabStrip mailActionTab;
        protected Tab sentMailTab;
        protected Tab trendsTab;
        protected Tab composeNewMailTab;
        protected Panel mailTabView;
        protected Panel sentMailPanel;
        protected CMSContentSourceMailListControl cmsContentSourceMailListControl;
        protected Panel trendsPanel;
        protected CMSContentSourceTrendsControl cmsContentSourceTrendsControl;
        protected Panel composeNewMailPanel;
        
        #region Page events
        
        protected void Page_Init(object sender, EventArgs e)
		{
			// Order matters: the two Fill methods read the collections that InitTabStrip loads.
			InitTabStrip();
			FillMailListControl();
			FillTrendsControl();
		}

		protected void Page_Load(object sender, EventArgs e)
		{
            if (!CheckAccess())
            {
                // Only the panels are hidden; the tab strip itself stays visible.
                SetMailTabPanelsVisibility(false);
            }
		}

		/// <summary>
		/// Access needs a signed-in user with module read rights and, in SaaS mode, a current site
		/// the user can read. A missing user or missing site in SaaS mode denies access, and every
		/// check runs even after one has already failed.
		/// </summary>
		private bool CheckAccess()
		{
            IUser user = EPiServer.Common.Settings.DefaultSecurity.CurrentUser;
            ISite currentSite = SiteHandler.Instance.CurrentSite;
            bool returnVal = true;

			if(user != null)
			{
                if (!user.GetTotalModuleAccessRights(EPiServerMailModule.Instance.UniqueName).Read)
                    returnVal = false;

                if (EPiServerMailModule.Settings.SaaSMode)
                {
                    if (currentSite != null)
                    {
                        if (!SiteHandler.Instance.GetTotalUserSiteAccessRights(user, currentSite).Read)
                            returnVal = false;
                    }
                    else
                        returnVal = false;
                }
			}
			else
				returnVal = false;
			
            return returnVal;
		}


        #endregion
        #region Private methods

        private void SetMailTabPanelsVisibility(bool visible)
        {
            sentMailPanel.Visible = visible;
            trendsPanel.Visible = visible;
            composeNewMailPanel.Visible = visible;
        }

        private void InitTabStrip()
        {
            // For a missing or pending-publish page, the collections stay null and no tab is
            // selected, but the strip is still data-bound.
            if (base.CurrentPage != null && !base.CurrentPage.PendingPublish)
            {
                trendsMessageCollection = CMSContentSourceHandler.GetMessagesChildrenByPageReference(base.CurrentPage.PageLink);
                if (trendsMessageCollection == null || trendsMessageCollection.Count == 0)
                {
                    trendsTab.Visible = false;
                }
                mailHistoryMessageCollection = CMSContentSourceHandler.GetMessagesByPageReference(base.CurrentPage.PageLink);
                if (mailHistoryMessageCollection == null || mailHistoryMessageCollection.Count == 0)
                {
                    sentMailTab.Visible = false;
                }
                
                // Tab preference is sent mail, then trends, then compose, which is always visible.
                if (sentMailTab.Visible)
                {
                    this.mailActionTab.SetSelectedTab("sentMailTab");
                }
                else if (trendsTab.Visible)
                {
                    this.mailActionTab.SetSelectedTab("trendsTab");
                }
                else
                {
                    this.mailActionTab.SetSelectedTab("composeNewMailTab");
                }
            }
            this.mailActionTab.DataBind();
        }

        private void FillTrendsControl()
        {
            if (base.CurrentPage.PendingPublish == false)
            {
                if (trendsMessageCollection != null)
                {
                    cmsContentSourceTrendsControl.MessageCollection = trendsMessageCollection;
                    // A single child message still reaches the control and its list, but a chart
                    // is drawn only for two or more, for example counts from mail 1 and mail 2.
                    if (trendsMessageCollection.Count > 1)
                    {
                        // Mode 1 and this title match the first drop-down option, opened messages.
                        cmsContentSourceTrendsControl.TrendMode = 1;
                        cmsContentSourceTrendsControl.ChartTitle = EPiServer.Common.Globalization.GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.CMSContentSource.labelNumberOfOpenedMessages");
                        cmsContentSourceTrendsControl.GenerateChart();
                    }
                }
            }
        }

        private void FillMailListControl()
        {
            // When history was not loaded, the list is neither given data nor bound.
            if (mailHistoryMessageCollection != null)
            {
                cmsContentSourceMailListControl.MessageCollection = mailHistoryMessageCollection;
                cmsContentSourceMailListControl.DataBind();
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Registers the version of the plug-in if the user is permitted to edit properties in edit mode.
        /// </summary>
        public PlugInDescriptor[] List()
        {
            // Stays null when access is denied, so no descriptor array is returned.
            PlugInDescriptor[] plugins = null;

            if(CheckAccess())
            {
                
                plugins = new PlugInDescriptor[1];
                // A single descriptor is built from this control's own type, including its
                // GuiPlugIn attribute settings.
                plugins[0] = PlugInDescriptor.Load(this.GetType());

            }
            return plugins;

        }
        #endregion
    }
}
