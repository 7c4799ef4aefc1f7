using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TELTATRO.XmlKit
{
    /// <summary>
    /// A language content can be written in, named by its culture name ("en-US").
    /// </summary>
    public class XmlLanguage
    {
        public XmlLanguage(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// The languages the program knows: the cultures of the system, by display name.
    /// </summary>
    public class XmlLanguageManager : IEnumerable<XmlLanguage>
    {
        private static XmlLanguageManager _shared;

        private readonly List<XmlLanguage> _languages;

        private XmlLanguageManager()
        {
            _languages = CultureInfo.GetCultures(CultureTypes.NeutralCultures | CultureTypes.SpecificCultures)
                .Where(x => x.Name.Length > 0)
                .Select(x => new XmlLanguage(x.Name, x.DisplayName))
                .OrderBy(x => x.DisplayName)
                .ToList();
        }

        public static XmlLanguageManager Shared => _shared ??= new XmlLanguageManager();

        /// <summary>
        /// The language of the culture name; a language of its own for a name the system does not know; null for none.
        /// </summary>
        public XmlLanguage Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            XmlLanguage language = _languages.FirstOrDefault(x => string.Equals(x.Name, name, System.StringComparison.OrdinalIgnoreCase));
            if (language == null)
            {
                language = new XmlLanguage(name, name);
                _languages.Add(language);
            }
            return language;
        }

        public IEnumerator<XmlLanguage> GetEnumerator()
        {
            return _languages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
