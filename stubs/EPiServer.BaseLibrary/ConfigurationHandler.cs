// Stand-in for EPiServer.BaseLibrary.ConfigurationHandler of the base library: reads the
// "episerver.baseLibrary" section of the program's configuration, whose <classFactory> holds
// <register type="..." mappedType="..." /> entries (assembly-qualified names) for the ClassFactory,
// and applies the file's "log4net" section when logging is not yet configured (as under a service).
using System;
using System.Configuration;
using System.Xml;
using log4net;
using log4net.Config;

namespace EPiServer.BaseLibrary
{
    public class ConfigurationHandler : IConfigurationSectionHandler
    {
        public const string SectionName = "episerver.baseLibrary";

        /// <summary>Reads the configuration; raises ClassFactoryException when it or its section is missing.</summary>
        public static void Initialize()
        {
            XmlNode section;
            try
            {
                section = (XmlNode)ConfigurationManager.GetSection(SectionName);
            }
            catch (ConfigurationException e)
            {
                throw new ClassFactoryException(String.Concat("The configuration section '", SectionName, "' can not be read."), e);
            }
            if (section == null)
                throw new ClassFactoryException(String.Concat("The configuration section '", SectionName, "' is missing."));

            foreach (XmlElement register in section.SelectNodes("classFactory/register"))
            {
                try
                {
                    ClassFactory.RegisterClass(Type.GetType(register.GetAttribute("type"), true), Type.GetType(register.GetAttribute("mappedType"), true));
                }
                catch (Exception e) when (e is TypeLoadException || e is System.IO.IOException)
                {
                    throw new ClassFactoryException(String.Concat("Can not load the class registered in ", register.OuterXml, "."), e);
                }
            }

            if (!LogManager.GetRepository().Configured && ConfigurationManager.GetSection("log4net") != null)
                XmlConfigurator.Configure();
        }

        public object Create(object parent, object configContext, XmlNode section)
        {
            return section;
        }
    }
}
