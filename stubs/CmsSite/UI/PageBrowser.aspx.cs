// The CMS's page browser (a stand-in of its page picker): lists the page tree; a click writes the
// page's ID and name into the opener's fields and closes the window.
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer;
using EPiServer.Core;

namespace CmsSite.UI
{
    public class PageBrowser : Page
    {
        protected Literal literalTree;

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            StringBuilder tree = new StringBuilder();
            AddChildren(tree, PageReference.RootPage);
            literalTree.Text = tree.ToString();
        }

        private void AddChildren(StringBuilder tree, PageReference parent)
        {
            PageDataCollection children = DataFactory.Instance.GetChildren(parent);
            if (children.Count == 0)
                return;
            tree.Append("<ul>");
            foreach (PageData page in children)
            {
                string pick = string.Format("pick({0}, '{1}')", page.PageLink.ID, HttpUtility.JavaScriptStringEncode(page.PageName));
                tree.AppendFormat("<li><a href=\"#\" onclick=\"{0}; return false;\">{1}</a>", HttpUtility.HtmlAttributeEncode(pick), HttpUtility.HtmlEncode(page.PageName));
                AddChildren(tree, page.PageLink);
                tree.Append("</li>");
            }
            tree.Append("</ul>");
        }
    }
}
