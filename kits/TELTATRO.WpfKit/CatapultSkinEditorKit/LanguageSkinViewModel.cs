using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;

using TELTATRO.CatapultProjectKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultSkinEditorKit
{
    /// <summary>
    /// A string of a language skin: the property of a style (&lt;Style Name&gt;&lt;Properties&gt;&lt;Property Name&gt;text).
    /// </summary>
    public class LanguageSkinString : PropertyChangedBase
    {
        private readonly XmlElement _element;

        public LanguageSkinString(XmlElement element, string name)
        {
            _element = element;
            Name = name;
        }

        public string Name { get; }

        public string Property => _element.GetAttribute("Name");

        public string Value
        {
            get { return _element.InnerText; }
            set
            {
                if (Value != (value ?? string.Empty))
                {
                    _element.InnerText = value ?? string.Empty;
                    OnPropertyChanged("Value");
                }
            }
        }
    }

    /// <summary>
    /// The strings of a language skin file and its language.
    /// </summary>
    public class LanguageSkinViewModel : PropertyChangedBase, ILanguageSkinViewModel
    {
        private readonly CatapultSkinFile _file;

        public LanguageSkinViewModel(CatapultSkinFile file)
        {
            _file = file;
            Styles = file.Document.SelectNodes("//Style").Cast<XmlElement>()
                .SelectMany(style => style.SelectNodes("Properties/Property").Cast<XmlElement>().Select(x => new LanguageSkinString(x, style.GetAttribute("Name"))))
                .ToList();
        }

        public List<LanguageSkinString> Styles { get; }

        public XmlLanguage Language
        {
            get { return XmlLanguageManager.Shared.Find(_file.Document.DocumentElement.GetAttribute("Language")); }
            set
            {
                if (value != null && value != Language)
                {
                    _file.Document.DocumentElement.SetAttribute("Language", value.Name);
                    OnPropertyChanged("Language");
                }
            }
        }
    }
}
