using System.IO;
using System.Xml;

namespace EPiServer.Mail.Install
{
    /// <summary>
    /// An event args instance which contains event data.
    /// </summary>
    public class ConfigSourceIncludedEventArgs : System.EventArgs
    {
        private FileInfo _configSource;

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="configSource">The configSource included.</param>
        public ConfigSourceIncludedEventArgs(FileInfo configSource)
        {
            _configSource = configSource;
        }

        #region Public properties

        /// <summary>
        /// Gets the configSource included
        /// </summary>
        public FileInfo ConfigSource
        {
            get { return _configSource; }
        }

        #endregion
    }

    /// <summary>
    /// Replace the element in root web.config with the correspond web.config.configSource file and then remain
    /// the configSource attribute in the element in root web.config to distinguish the checksum.
    /// Save the original source XmlElements to the correspond web.config.configSource file.
    /// This class is mainly work for the UpgradeTool. 
    /// </summary>
    public class ConfigSourceReplacer
    {
        #region Events

        /// <summary>
        /// Triggered when the configSource is included
        /// </summary>
        public event System.EventHandler<ConfigSourceIncludedEventArgs> ConfigSourceIncluded;

        #endregion

        #region Private members

        /// <summary>
        /// The attribute name is matched exactly, including case, by the attribute collection
        /// indexer.
        /// </summary>
        private const string _configSource = "configSource";
        private FileInfo _webConfigFileInfo;
        private XmlDocument _xmlWebConfig;

        #endregion
        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="WebConfigFileInfo"></param>
        /// <param name="WebConfig"></param>
        public ConfigSourceReplacer(FileInfo WebConfigFileInfo, XmlDocument WebConfig)
        {
            _webConfigFileInfo = WebConfigFileInfo;
            _xmlWebConfig = WebConfig;

        }
        /// <summary>
        /// Load the element from its configSource file. 
        /// </summary>
        public void LoadConfigSourceFiles()
        {
            // Only direct children of the root element are examined, so a configSource on a nested
            // element is left alone. The replacement takes the same position, so the child count
            // and index stay valid.
            for (int i = 0; i < _xmlWebConfig.DocumentElement.ChildNodes.Count; i++)
            {
                XmlNode nHostNode = _xmlWebConfig.DocumentElement.ChildNodes[i];
                if (nHostNode.Attributes != null && nHostNode.Attributes[_configSource] != null)
                {
                    // The path is resolved against the web.config folder. For example,
                    // configSource "config\mail.config" next to C:\Site\web.config gives
                    // C:\Site\config\mail.config. A missing file is skipped and the element is
                    // left as is.
                    FileInfo configSourceFileInfo = new FileInfo(_webConfigFileInfo.Directory.FullName + "\\" + nHostNode.Attributes[_configSource].Value);
                    if (configSourceFileInfo.Exists)
                    {
                        ReplaceConfigSourceElementsFromFile(configSourceFileInfo.FullName, _xmlWebConfig, nHostNode);
                        // Raised only after the element has been replaced, and only for files that
                        // exist.
                        ConfigSourceIncluding(configSourceFileInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Remove all configSource attributes in web.config file.
        /// </summary>
        public void RemoveConfigSourceAttributes()
        {
            // Once the attributes are removed, SaveConfigSourceFiles finds no elements to write
            // back, so it must be called before this.
            for (int i = 0; i < _xmlWebConfig.DocumentElement.ChildNodes.Count; i++)
            {
                XmlNode nHostNode = _xmlWebConfig.DocumentElement.ChildNodes[i];
                if (nHostNode.Attributes != null && nHostNode.Attributes[_configSource] != null)
                {
                    nHostNode.Attributes.Remove(nHostNode.Attributes[_configSource]);
                }
            }
        }

        /// <summary>
        /// Save the element back to its configSource file. 
        /// </summary>
        public void SaveConfigSourceFiles()
        {
            for (int i = 0; i < _xmlWebConfig.DocumentElement.ChildNodes.Count; i++)
            {
                XmlNode nHostNode = _xmlWebConfig.DocumentElement.ChildNodes[i];
                if (nHostNode.Attributes != null && nHostNode.Attributes[_configSource] != null)
                {
                    FileInfo configSourceFileInfo = new FileInfo(_webConfigFileInfo.Directory.FullName + "\\" + nHostNode.Attributes[_configSource].Value);
                    if (configSourceFileInfo.Exists)
                    {
                        // The file must be written before the element is emptied, because the
                        // restore step discards the element's content.
                        ReplaceAndSaveConfigSourceDocuments(configSourceFileInfo.FullName, nHostNode);
                        RestoreConfigSourceElementsInWebConfig(_xmlWebConfig, nHostNode);
                    }
                }
            }
        }

        #region private methods
        private void ReplaceConfigSourceElementsFromFile(string configSourceFile, XmlDocument WebConfig, XmlNode hostNode)
        {
            // The configSource attribute is copied first because hostNode is about to be replaced.
            // Re-appending it keeps the marker that SaveConfigSourceFiles looks for.
            XmlAttribute attributeBackup = ImportAttributeToXmlDocument(WebConfig, hostNode.Attributes[_configSource]);

            XmlDocument doc = new XmlDocument();
            // No external DTDs or entities are resolved while loading the file.
            doc.XmlResolver = null;
            doc.Load(configSourceFile);

            // The file's root element, with its own attributes, takes the place of the web.config
            // element. Other attributes on the web.config element are not kept.
            XmlNode retNode = ReplaceChildNode(WebConfig, doc.DocumentElement, hostNode);
            // Append replaces a configSource attribute of the same name if the file's root already
            // has one.
            retNode.Attributes.Append(attributeBackup);
        }

        private void ReplaceAndSaveConfigSourceDocuments(string configSourceFile, XmlNode hostNode)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(configSourceFile);
            
            //Update the elements in the configSource file
            doc.DocumentElement.InnerXml = hostNode.InnerXml;
            // The file's root keeps its own name and any attributes only it has. Attributes with
            // matching names are overwritten by Append.
            foreach (XmlAttribute attribute in hostNode.Attributes)
            {
                doc.DocumentElement.Attributes.Append(ImportAttributeToXmlDocument(doc, attribute));
            }
            // The configSource attribute belongs only in web.config, so it is stripped from the
            // file copy. It is present here because it was just copied from hostNode.
            doc.DocumentElement.Attributes.Remove(doc.DocumentElement.Attributes[_configSource]);

            doc.Save(configSourceFile);
        }

        private void RestoreConfigSourceElementsInWebConfig(XmlDocument webConfig, XmlNode hostNode)
        {
            //Restore the elements in the web.config and remain the configSource attributes.
            XmlDocument doc = new XmlDocument();
            // Builds an empty element carrying only the configSource attribute, e.g. a section
            // with only configSource="x.config". It is created in a throwaway document and
            // imported by ReplaceChildNode.
            XmlElement empty = doc.CreateElement(hostNode.Name);
            XmlAttribute attributeBackup = ImportAttributeToXmlDocument(doc, hostNode.Attributes[_configSource]);

            empty.Attributes.Append(attributeBackup);
            ReplaceChildNode(webConfig, empty, hostNode);
        }

        /// <summary>
        /// Attributes cannot be appended across documents, so a copy owned by xmlDoc is made. Only
        /// the name and value are carried over.
        /// </summary>
        private XmlAttribute ImportAttributeToXmlDocument(XmlDocument xmlDoc, XmlAttribute attribute)
        {
            XmlAttribute attributeImport = xmlDoc.CreateAttribute(attribute.Name);
            attributeImport.Value = attribute.Value;
            return attributeImport;
        }

        /// <summary>
        /// Makes a deep copy of the node into xmlDoc so it can be inserted. The returned node is
        /// the one now in the tree; nodeTarget is detached.
        /// </summary>
        private XmlNode ReplaceChildNode(XmlDocument xmlDoc, XmlNode nodeSource, XmlNode nodeTarget)
        {
            XmlNode returnNode = xmlDoc.ImportNode(nodeSource, true);
            nodeTarget.ParentNode.ReplaceChild(returnNode, nodeTarget);
            return returnNode;
        }
        private void ConfigSourceIncluding(FileInfo configSource)
        {
            // With no subscribers, nothing is raised.
            if (ConfigSourceIncluded != null)
                ConfigSourceIncluded(this, new ConfigSourceIncludedEventArgs(configSource));
        }


        #endregion
    }
}
