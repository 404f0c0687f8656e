// A CMS page at its StaticLinkURL, in the host site (a stand-in of the CMS's page templates): writes
// the page's HTML, or answers 404 when it has none.
using System;
using System.Web.UI;
using EPiServer;
using EPiServer.Core;

namespace CmsSite
{
    public class PageView : Page
    {
        protected override void Render(HtmlTextWriter writer)
        {
            string html = DataFactory.Instance.GetPageHtml(new PageReference(int.Parse(Request.QueryString["id"])));
            if (html == null)
                Response.StatusCode = 404;
            else
                writer.Write(html);
        }
    }
}
