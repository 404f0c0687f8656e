// Stand-in for the CMS's tab strip (EPiServer.UI.WebControls.TabStrip and Tab): the selected tab
// decides which of the target's panels shows (the i-th visible-or-not tab goes with the i-th panel).
// A tab is selected by SetSelectedTab, by clicking it (a postback), or by the query string
// parameter SelectedTabQueryString on a first request.
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EPiServer.UI.WebControls
{
    public class Tab : Control
    {
        public string Text { get; set; }
    }

    [ParseChildren(false)]
    public class TabStrip : Control, IPostBackEventHandler
    {
        /// <summary>The ID of the control that holds the panels, one for each tab.</summary>
        public string TargetID { get; set; }

        /// <summary>The ID of the selected tab.</summary>
        public string SelectedTab
        {
            get { return ViewState["SelectedTab"] as string; }
        }

        public string SelectedTabQueryString
        {
            get { return "selectedtab_" + ID; }
        }

        private IList<Tab> Tabs
        {
            get { return Controls.OfType<Tab>().ToList(); }
        }

        public void SetSelectedTab(string tabId)
        {
            ViewState["SelectedTab"] = tabId;
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            SetSelectedTab(eventArgument);
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            string requested = Page.Request.QueryString[SelectedTabQueryString];
            if (!Page.IsPostBack && requested != null)
                SetSelectedTab(requested);
        }

        /// <summary>Falls back to the first visible tab, then hides every panel but the selected tab's.</summary>
        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);
            IList<Tab> tabs = Tabs;
            Tab selected = tabs.FirstOrDefault(tab => tab.ID == SelectedTab && tab.Visible) ?? tabs.FirstOrDefault(tab => tab.Visible);
            if (selected != null)
                SetSelectedTab(selected.ID);
            Control target = TargetID == null ? null : NamingContainer.FindControl(TargetID);
            if (target == null)
                return;
            List<Panel> panels = target.Controls.OfType<Panel>().ToList();
            for (int i = 0; i < panels.Count; i++)
            {
                if (i < tabs.Count && tabs[i] == selected)
                    panels[i].Style.Remove("display");
                else
                    panels[i].Style["display"] = "none";
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<ul class=\"tabstrip\" id=\"" + ClientID + "\">");
            foreach (Tab tab in Tabs.Where(tab => tab.Visible))
            {
                writer.Write("<li" + (tab.ID == SelectedTab ? " class=\"selected\"" : "") + "><a id=\"" + tab.ClientID + "\" href=\"" +
                    HttpUtility.HtmlAttributeEncode(Page.ClientScript.GetPostBackClientHyperlink(this, tab.ID, true)) + "\">" + HttpUtility.HtmlEncode(tab.Text) + "</a></li>");
            }
            writer.Write("</ul>");
        }
    }
}
