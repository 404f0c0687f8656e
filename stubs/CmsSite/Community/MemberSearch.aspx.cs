// The community platform's member search page, in the host site (a stand-in: the platform's own
// search pages can't be had): searches members by an attribute value and hands itself to the
// save-search extension.
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Common.Queries;
using EPiServer.Common.Security;
using EPiServer.Community;
using EPiServer.Community.Web.Extension;

namespace CmsSite.Community
{
    public class MemberSearch : Page, IExtendableSearch
    {
        protected TextBox textBoxAttribute;
        protected TextBox textBoxValue;
        protected Literal literalResult;
        protected Panel panelSave;
        protected UserControl saveExtension;

        /// <summary>The members whose attribute holds the value; all members without an attribute.</summary>
        public IQuery SearchExtensionQuery
        {
            get
            {
                UserQuery query = new UserQuery();
                if (textBoxAttribute.Text.Length > 0)
                    query[textBoxAttribute.Text] = new StringCriterion { Value = textBoxValue.Text };
                return query;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((ISearchExtension)saveExtension).InitializeSearchExtension(this);
        }

        protected void buttonSearch_Click(object sender, EventArgs e)
        {
            UserCollection users = CommunitySystem.CurrentContext.DefaultSecurity.GetQueryResult((UserQuery)SearchExtensionQuery);
            literalResult.Text = string.Join(", ", users.Select(user => Server.HtmlEncode(user.UserName)));
            panelSave.Visible = true;
        }
    }
}
