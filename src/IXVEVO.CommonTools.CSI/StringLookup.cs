/*
 * Loads every locale's key and text pairs from the XML file into nested dictionaries once; lookups
 * then try the current locale and fall back to en-us, and NewLocale only changes which locale is
 * tried first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// The installer's texts from Strings.xml, one Locale element per locale; starts in the current culture.
    /// </summary>
    public class StringLookup : IStringLookup
    {
        private const string DefaultLocale = "en-us";

        private readonly Dictionary<string, Dictionary<string, string>> m_locales = new Dictionary<string, Dictionary<string, string>>();
        private string m_locale;

        public StringLookup(string stringsFile)
        {
            foreach (XElement locale in XDocument.Load(stringsFile).Root.Elements("Locale"))
            {
                // Locale names are lowercased here, in the constructor and in the setter, so
                // locale matching ignores case while keys stay case-sensitive; a later Locale with
                // the same Name replaces an earlier one, and a repeated Key inside one Locale
                // makes ToDictionary throw.
                m_locales[((string)locale.Attribute("Name")).ToLowerInvariant()] =
                    locale.Elements("String").ToDictionary(s => (string)s.Attribute("Key"), s => s.Value);
            }
            m_locale = Thread.CurrentThread.CurrentCulture.Name.ToLowerInvariant();
        }

        public string GetString(string key)
        {
            // A culture "de-DE" is tried as "de-de" only, with no step to the neutral "de", so a
            // text missing there comes straight from en-us or is null.
            return Find(m_locale, key) ?? Find(DefaultLocale, key);
        }

        public string NewLocale
        {
            set { m_locale = value.ToLowerInvariant(); }
        }

        private string Find(string locale, string key)
        {
            Dictionary<string, string> strings;
            string text;
            if (m_locales.TryGetValue(locale, out strings) && strings.TryGetValue(key, out text))
            {
                return text;
            }
            return null;
        }
    }
}
