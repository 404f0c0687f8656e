// The CMS's edit panel, in the host site (a stand-in of the CMS's edit mode): for ?id=<page> it
// finds the GUI plug-ins of the EditPanel area in the site's assemblies, asks each custom loader
// whether it is offered (List), and loads each offered plug-in's control into a tab of its own.
using System;
using System.Linq;
using System.Reflection;
using System.Web.Compilation;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer;
using EPiServer.Core;
using EPiServer.PlugIn;
using EPiServer.UI.WebControls;

namespace CmsSite
{
    public class EditPanel : Page
    {
        protected Literal literalPageName;
        protected TabStrip actionTab;
        protected Panel panelPlugIns;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            literalPageName.Text = Server.HtmlEncode(DataFactory.Instance.GetPage(new PageReference(int.Parse(Request.QueryString["id"]))).PageName);
            var plugIns = BuildManager.GetReferencedAssemblies().Cast<Assembly>().SelectMany(assembly => assembly.GetTypes())
                .Select(type => new { Type = type, Attribute = (GuiPlugInAttribute)type.GetCustomAttributes(typeof(GuiPlugInAttribute), false).FirstOrDefault() })
                .Where(plugIn => plugIn.Attribute != null && plugIn.Attribute.Area == PlugInArea.EditPanel)
                .OrderBy(plugIn => plugIn.Attribute.SortIndex);
            foreach (var plugIn in plugIns)
            {
                ICustomPlugInLoader loader = Activator.CreateInstance(plugIn.Type) as ICustomPlugInLoader;
                PlugInDescriptor[] offered = loader == null ? null : loader.List();
                if (loader != null && (offered == null || offered.Length == 0))
                    continue;
                actionTab.Controls.Add(new Tab { ID = "plugIn" + actionTab.Controls.Count, Text = plugIn.Attribute.DisplayName });
                Panel panel = new Panel();
                panel.Controls.Add(LoadControl(plugIn.Attribute.Url));
                panelPlugIns.Controls.Add(panel);
            }
        }
    }
}
