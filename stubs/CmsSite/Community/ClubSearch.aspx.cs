// The community platform's club search page, in the host site (a stand-in: the platform's own
// search pages can't be had): searches clubs by name and hands itself to the save-search extension.
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Common.Queries;
using EPiServer.Community.Club;
using EPiServer.Community.Club.Queries;
using EPiServer.Community.Web.Extension;

namespace CmsSite.Community
{
    public class ClubSearch : Page, IExtendableSearch
    {
        protected TextBox textBoxName;
        protected Literal literalResult;
        protected Panel panelSave;
        protected UserControl saveExtension;

        /// <summary>The clubs of that name; all clubs without a name.</summary>
        public IQuery SearchExtensionQuery
        {
            get { return new ClubQuery { Name = textBoxName.Text.Length > 0 ? new StringCriterion { Value = textBoxName.Text } : null }; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((ISearchExtension)saveExtension).InitializeSearchExtension(this);
        }

        protected void buttonSearch_Click(object sender, EventArgs e)
        {
            ClubCollection clubs = QueryHandler.Instance.GetQueryResult<Club, ClubCollection>(SearchExtensionQuery);
            literalResult.Text = string.Join(", ", clubs.Select(club => Server.HtmlEncode(club.Name)));
            panelSave.Visible = true;
        }
    }
}
