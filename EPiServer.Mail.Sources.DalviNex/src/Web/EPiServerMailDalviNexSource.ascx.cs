/*
 * A user control that saves the host search's user query as a named recipient list for one site or
 * for the global scope. The host search passes itself in through InitializeSearchExtension, and
 * buttonSaveList_Click hands that search's query to DalviNexSource.AddRecipientList. On first load
 * it fills translated texts and the site dropdown. On every load CheckAccess enables the save
 * button from the user's rights for the selected site, or from module rights when no site is
 * found.
 */
using System;
using System.Web.UI.WebControls;
using EPiServer.Community;
using EPiServer.Mail.Core;
using EPiServer.Mail.Core.Site;
using EPiServer.Community.Web.Extension;
using EPiServer.Common.Globalization;
using EPiServer.Common.Queries;
using EPiServer.Common.Security;
using EPiServer.Common.Settings;
using EPiServer.Common.Cache;


namespace EPiServer.Mail.Sources.DalviNex.Web
{
	/// <summary>
	///	Source usercontrol for source module EPiServer.Mail.Sources.DalviNex.
	///	</summary>
	public class EPiServerMailDalviNexSource : System.Web.UI.UserControl, ISearchExtension
	{

		/// <summary>
		/// Set only by InitializeSearchExtension and read in buttonSaveList_Click, so the host must
		/// call that method before a save.
		/// </summary>
		private IExtendableSearch m_search;

		protected System.Web.UI.WebControls.TextBox textBoxSaveName;
		protected System.Web.UI.WebControls.RequiredFieldValidator validatorName;
		protected System.Web.UI.WebControls.DropDownList dropDownSite;
		protected System.Web.UI.WebControls.RadioButtonList radioListSearchSaveOptions;
		protected System.Web.UI.WebControls.Button buttonSaveList;
		protected System.Web.UI.WebControls.Label labelMessage;
		protected System.Web.UI.WebControls.Panel panelMessage;
		protected System.Web.UI.WebControls.Label labelErrorMessage;
		protected System.Web.UI.WebControls.Panel panelErrorMessage;


		protected void Page_Load(object sender, System.EventArgs e)
		{
			if(!Page.IsPostBack)
			{
				InitGlobalization();
				
				// Hiding the panels
				panelMessage.Visible = false;
				panelErrorMessage.Visible = false;

                // The "-1" entry is always first and is selected by default, so CheckAccess and
                // the save handler start with this value.
                dropDownSite.Items.Add(new ListItem(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_globalSite"), "-1"));

				// Adding the sites the user has Administrate access to
                SiteCollection sites = SiteHandler.Instance.GetSiteList();
				foreach (Site site in sites)
				{
                    // Only sites where the current user has Administrate rights are offered.
                    if (SiteHandler.Instance.GetTotalUserSiteAccessRights(DefaultSecurity.CurrentUser, site).Administrate)
					{
						dropDownSite.Items.Add(new ListItem(site.Name, site.ID.ToString()));
					}
				}
			}

			// Runs on postbacks too, so the button state follows the posted site selection.
			CheckAccess();
		}
		

		private void CheckAccess()
		{
			IUser user = DefaultSecurity.CurrentUser;
            IModuleAccessRights totalModuleAccessRights = user.GetTotalModuleAccessRights(EPiServerMailModule.Instance.UniqueName);
            ISite site = SiteHandler.Instance.GetSite(Convert.ToInt32(dropDownSite.SelectedValue));

			// A null site means the selected value matched no site, so module-level Administrate
			// rights decide instead.
			if (site != null)
			{
                IUserSiteAccessRights totalSiteAccessRights = SiteHandler.Instance.GetTotalUserSiteAccessRights(user, site);
				buttonSaveList.Enabled = totalSiteAccessRights.Change;	
			}
			else
			{
				buttonSaveList.Enabled = totalModuleAccessRights.Administrate;
			}
		}

		private void InitGlobalization()
		{
			buttonSaveList.Text = GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.Sources.DalviNex.Web.buttonSaveList");

			// Adding language keys to list items
			radioListSearchSaveOptions.Items.Add(new ListItem(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.Sources.DalviNex.Web.radioDynamic")));
			radioListSearchSaveOptions.Items.Add(new ListItem(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.Sources.DalviNex.Web.radioStatic")));
			// Index 0 means dynamic and index 1 means static, as buttonSaveList_Click maps them,
			// so these Add calls must keep this order.
			radioListSearchSaveOptions.SelectedIndex = 0;
		}

		protected void buttonSaveList_Click(object sender, System.EventArgs e)
		{
			// Reseting all error and success messages
			panelMessage.Visible = false;
			panelErrorMessage.Visible = false;
			// Turned back on because a previous successful save turned it off.
			validatorName.Enabled = true;
			Page.Validate();

			if(Page.IsValid)
			{
                // The as-cast gives null when the search's query is not a UserQuery, and that null
                // is passed on unchanged.
                UserQuery query = m_search.SearchExtensionQuery as UserQuery;
				ListType listType = ListType.Dynamic;

				if(radioListSearchSaveOptions.SelectedIndex == 0)
				{
					listType = ListType.Dynamic;
				}
				else if(radioListSearchSaveOptions.SelectedIndex == 1)
				{
					listType = ListType.Static;
				}

				Site site = (Site) SiteHandler.Instance.GetSite(Convert.ToInt32(dropDownSite.SelectedValue));
				
				try
				{
					DalviNexSource.AddRecipientList(textBoxSaveName.Text, site, listType, query);
					labelMessage.Text = GlobalizationHandler.Instance.GetTranslation("EPiServer.Community.SaveResultPanel.textSuccess");
					panelMessage.Visible = true;
					// The validator stays off until the next click turns it back on.
					validatorName.Enabled = false;
				}
				catch(ArgumentException exc)
				{
					// Prefers the inner exception's message when there is one; exceptions other
					// than ArgumentException are not caught here.
					if(exc.InnerException != null)
					{
						labelErrorMessage.Text = exc.InnerException.Message;
					}
					else
					{
						labelErrorMessage.Text = exc.Message;
					}
					
					panelErrorMessage.Visible = true;
				}
			}
			else
			{
				panelMessage.Visible = false;
			}
		}


        /// <summary>
        /// ISearchExtension entry point through which the host search registers itself.
        /// </summary>
        public void InitializeSearchExtension(IExtendableSearch search)
        {
            this.m_search = search;
        }
	}
}

namespace EPiServer.Mail.Sources.DalviNex
{
	/// <summary>
	/// Values line up with the radio list indexes: 0 is Dynamic and 1 is Static.
	/// </summary>
	internal enum ListType {
		Dynamic,
		Static
	}

	internal enum SearchType {
		User,
		Club
	}
}
