// Stand-in for the common framework's EPiServer.Common.Globalization.GlobalizationHandler: the
// translations come from the language files (lang/*.xml, <text key="…">…</text>) the modules ship.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EPiServer.Common.Globalization
{
    public class GlobalizationHandler
    {
        private static readonly Lazy<GlobalizationHandler> s_instance = new Lazy<GlobalizationHandler>(() => new GlobalizationHandler());
        private readonly Dictionary<string, string> m_texts = new Dictionary<string, string>();

        private GlobalizationHandler()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang");
            if (!Directory.Exists(folder))
                return;
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
                foreach (XElement text in XDocument.Load(file).Descendants("text"))
                    m_texts[(string)text.Attribute("key")] = text.Value;
        }

        public static GlobalizationHandler Instance
        {
            get { return s_instance.Value; }
        }

        /// <summary>The text of the key, or the key in brackets when no language file has it.</summary>
        public string GetTranslation(string key)
        {
            string text;
            return m_texts.TryGetValue(key, out text) ? text : "[" + key + "]";
        }
    }
}
