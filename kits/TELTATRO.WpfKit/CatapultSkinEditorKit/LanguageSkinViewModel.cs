/*
 * Exposes the strings and the language of a language skin file for editing, and sends every edit
 * through the editor's OperationManager so it becomes an undo step. The view model gathers each
 * Property element under a Style's Properties into a LanguageSkinString, which reads and writes
 * that XML element directly. Each setter compares the new value with the current one. If they
 * differ, it starts an operation holding a SetLanguageSkinChange and runs it. The change's
 * delegate writes the XML and raises PropertyChanged: Do passes it the new value, Undo the old
 * one.
 */
using System;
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
    /// Sets a string or the language of a language skin as a step of the editor's undo history: the new text on Do,
    /// the old one on Undo.
    /// </summary>
    public class SetLanguageSkinChange : Change
    {
        /// <summary>
        /// The single delegate called by both Do and Undo; it is responsible for both writing the
        /// value and notifying the view.
        /// </summary>
        private readonly Action<string> _set;
        private readonly string _oldValue;
        private readonly string _newValue;

        public SetLanguageSkinChange(Action<string> set, string oldValue, string newValue)
        {
            _set = set;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public override void Do()
        {
            _set(_newValue);
        }

        public override void Undo()
        {
            _set(_oldValue);
        }
    }

    /// <summary>
    /// A string of a language skin: the property of a style (&lt;Style Name&gt;&lt;Properties&gt;&lt;Property Name&gt;text).
    /// </summary>
    public class LanguageSkinString : PropertyChangedBase
    {
        private readonly XmlElement _element;
        private readonly OperationManager _operations;

        public LanguageSkinString(XmlElement element, string name, OperationManager operations)
        {
            _element = element;
            _operations = operations;
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The Property element's Name attribute, used in the operation's title, e.g. "Set
        /// Tooltip".
        /// </summary>
        public string Property => _element.GetAttribute("Name");

        public string Value
        {
            get { return _element.InnerText; }
            set
            {
                // Null is treated as empty text, so setting null on an empty string starts no
                // operation and adds no undo step.
                if (Value != (value ?? string.Empty))
                {
                    Operation operation = _operations.StartOperation("Set " + Property);
                    // The old value is captured before the change runs. The delegate raises
                    // PropertyChanged itself because it also runs on Undo, where this setter is
                    // not involved.
                    operation.AddChange(new SetLanguageSkinChange(x => { _element.InnerText = x; OnPropertyChanged("Value"); }, Value, value ?? string.Empty));
                    operation.Run();
                }
            }
        }
    }

    /// <summary>
    /// The strings of a language skin file and its language; their edits are operations of the editor's manager given.
    /// </summary>
    public class LanguageSkinViewModel : PropertyChangedBase, ILanguageSkinViewModel
    {
        private readonly CatapultSkinFile _file;
        private readonly OperationManager _operations;

        public LanguageSkinViewModel(CatapultSkinFile file, OperationManager operations)
        {
            _file = file;
            _operations = operations;
            // The list is built once, so elements added to the document later do not appear. For
            // example, <Style Name="Toolbar"><Properties><Property Name="Tooltip">Back</Property>
            // gives Name Toolbar, Property Tooltip and Value Back.
            Styles = file.Document.SelectNodes("//Style").Cast<XmlElement>()
                .SelectMany(style => style.SelectNodes("Properties/Property").Cast<XmlElement>().Select(x => new LanguageSkinString(x, style.GetAttribute("Name"), operations)))
                .ToList();
        }

        public List<LanguageSkinString> Styles { get; }

        public XmlLanguage Language
        {
            // The attribute is read on every get, so after an undo rewrites it the next get sees
            // the restored language.
            get { return XmlLanguageManager.Shared.Find(_file.Document.DocumentElement.GetAttribute("Language")); }
            set
            {
                // Null is ignored, and setting the language already in use adds no undo step.
                if (value != null && value != Language)
                {
                    Operation operation = _operations.StartOperation("Set Language");
                    // The old value is the raw attribute text rather than a language's name, so an
                    // undo restores the attribute exactly as it was.
                    operation.AddChange(new SetLanguageSkinChange(x => { _file.Document.DocumentElement.SetAttribute("Language", x); OnPropertyChanged("Language"); }, _file.Document.DocumentElement.GetAttribute("Language"), value.Name));
                    operation.Run();
                }
            }
        }
    }
}
