using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Thorlabs.Device.Shared.Localization
{
    /// <summary>
    /// Strings keyed by the members of TKey. Each language's table is the embedded resource of
    /// TKey's assembly whose name ends with ".Localization.&lt;language&gt;.xml", in the form
    /// &lt;Strings&gt;&lt;String Key="MemberName"&gt;text&lt;/String&gt;&lt;/Strings&gt;.
    /// </summary>
    public class LocalizationServiceTemplate<TKey> : ILocalizationService
    {
        private const string DefaultLanguage = "en";
        private readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();
        private string language;

        protected LocalizationServiceTemplate()
        {
            language = LocalizationManager.GetInstance().CurrentLanguage;
        }

        public void SetLanguage(string language)
        {
            this.language = language;
        }

        /// <summary>
        /// Text of the key in the current language. A language or key missing from the tables
        /// falls back to English, then to the key's name.
        /// </summary>
        public string GetLocalizationString(TKey key)
        {
            string name = key.ToString();
            if (GetTable(language).TryGetValue(name, out string text) || GetTable(DefaultLanguage).TryGetValue(name, out text))
                return text;
            return name;
        }

        /// <summary>
        /// Loads the table of a language on first use; a language without a resource gives an
        /// empty table.
        /// </summary>
        private Dictionary<string, string> GetTable(string lang)
        {
            lock (tables)
            {
                if (!tables.TryGetValue(lang, out Dictionary<string, string> table))
                {
                    table = new Dictionary<string, string>();
                    Assembly assembly = typeof(TKey).Assembly;
                    string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".Localization." + lang + ".xml", StringComparison.OrdinalIgnoreCase));
                    if (resource != null)
                    {
                        using (Stream stream = assembly.GetManifestResourceStream(resource))
                        {
                            foreach (XElement s in XDocument.Load(stream).Root.Elements("String"))
                                table[(string)s.Attribute("Key")] = s.Value;
                        }
                    }
                    tables.Add(lang, table);
                }
                return table;
            }
        }
    }
}
