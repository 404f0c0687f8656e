// Stand-in for the mail core's module (EPiServer.Mail.Core.EPiServerMailModule): its registry of
// recipient sources, created from the types named in the "episerver.mail.sources" section
// (key: a name, value: the source's assembly-qualified type name).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using EPiServer.Common.Categories;
using EPiServer.Mail.Core.Sources;

namespace EPiServer.Mail.Core
{
    public class EPiServerMailModule
    {
        private static readonly Lazy<List<IRecipientSource>> s_sources = new Lazy<List<IRecipientSource>>(LoadSources);
        private static readonly EPiServerMailModule s_instance = new EPiServerMailModule();
        private static readonly MailSettings s_settings = new MailSettings();

        public static MailSettings Settings
        {
            get { return s_settings; }
        }

        public static EPiServerMailModule Instance
        {
            get { return s_instance; }
        }

        /// <summary>The module's name in the common framework's module access rights.</summary>
        public string UniqueName
        {
            get { return "EPiServerMail"; }
        }

        public static IList<IRecipientSource> Sources
        {
            get { return s_sources.Value; }
        }

        /// <summary>The path of the site's mail category ("EPiServerMail/Global" without a site).</summary>
        public string GetCategoryPath(Site.ISite site)
        {
            return "EPiServerMail/" + (site == null ? "Global" : site.Name);
        }

        /// <summary>The site's mail category, created with its parents when missing.</summary>
        public ICategory GetSiteCategory(Site.ISite site)
        {
            ICategory parent = null;
            string path = null;
            foreach (string name in GetCategoryPath(site).Split('/'))
            {
                path = path == null ? name : path + "/" + name;
                parent = CategoryHandler.Instance.GetCategory(path) ?? CategoryHandler.Instance.AddCategory(new Category(name) { Parent = parent });
            }
            return parent;
        }

        /// <summary>Returns the configured source with this ID, or null.</summary>
        public static IRecipientSource GetRecipientSource(Guid id)
        {
            return Sources.FirstOrDefault(source => source.ID == id);
        }

        private static List<IRecipientSource> LoadSources()
        {
            NameValueCollection section = (NameValueCollection)ConfigurationManager.GetSection("episerver.mail.sources") ?? new NameValueCollection();
            return section.AllKeys.Select(key => (IRecipientSource)Activator.CreateInstance(Type.GetType(section[key], true))).ToList();
        }
    }
}
