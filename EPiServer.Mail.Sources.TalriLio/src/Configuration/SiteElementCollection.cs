/*
 * Keyed collection of site entries written as site elements, with add, remove and clear directives
 * allowed in configuration. Entries are keyed by SiteId, so removing by element or by ID both
 * resolve through that key.
 */
using System.Configuration;

namespace EPiServer.Mail.Sources.TalriLio.Configuration
{
    [ConfigurationCollection(typeof(SiteElement), AddItemName = "site")]
    public class SiteElementCollection : ConfigurationElementCollection
    {
        protected override string ElementName
        {
            get
            {
                return "site";
            }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.AddRemoveClearMap;
            }
        }

        public SiteElement this[int index]
        {
            get
            {
                return (SiteElement)BaseGet(index);
            }

            // An existing entry at that position is removed before the new one is inserted there,
            // so the count stays the same; an empty position just receives the new entry.
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }

                BaseAdd(index, value);
            }
        }

        public void Add(SiteElement element)
        {
            BaseAdd(element);
        }

        public void Clear()
        {
            BaseClear();
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new SiteElement();
        }

        /// <summary>
        /// Returning SiteId makes it the key that both Remove overloads hand to BaseRemove.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((SiteElement)element).SiteId;
        }

        public void Remove(SiteElement element)
        {
            BaseRemove(element.SiteId);
        }

        public void Remove(string siteId)
        {
            BaseRemove(siteId);
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }
    }
}
