// Stand-in for the CMS's EPiServer.TemplatePage: the base of a page template.
namespace EPiServer
{
    public class TemplatePage : System.Web.UI.Page
    {
    }
}
