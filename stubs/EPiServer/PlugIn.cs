// Stand-in for the CMS's plug-in system (EPiServer.PlugIn): the attribute that registers a GUI
// plug-in and the descriptor a custom loader returns.
using System;
using System.Linq;

namespace EPiServer.PlugIn
{
    public enum PlugInArea
    {
        None,
        EditPanel
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GuiPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public PlugInArea Area { get; set; }
        public string Url { get; set; }
        public int SortIndex { get; set; }
    }

    public class PlugInDescriptor
    {
        private PlugInDescriptor(Type plugInType)
        {
            PlugInType = plugInType;
            GuiPlugIn = (GuiPlugInAttribute)plugInType.GetCustomAttributes(typeof(GuiPlugInAttribute), false).FirstOrDefault();
        }

        public Type PlugInType { get; private set; }

        public GuiPlugInAttribute GuiPlugIn { get; private set; }

        public static PlugInDescriptor Load(Type plugInType)
        {
            return new PlugInDescriptor(plugInType);
        }
    }

    /// <summary>A plug-in that decides itself whether, and as what, it is offered.</summary>
    public interface ICustomPlugInLoader
    {
        PlugInDescriptor[] List();
    }
}
