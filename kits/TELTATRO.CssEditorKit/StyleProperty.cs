using TELTATRO.AppKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CssEditorKit
{
    /// <summary>
    /// A property value edited apart from a stylesheet (in a popup or a dialog); the editor that shows it writes Value
    /// back. Type names the value control ("color", "font", "mcImageUrl", ...), EditorType the popup's editor (ToEditorType).
    /// </summary>
    public class StyleProperty : PropertyChangedBase, IStyleProperty
    {
        private string _value;

        public StyleProperty(string name, string type)
        {
            Name = name;
            Type = type;
            EditorType = ToEditorType(type);
        }

        /// <summary>The editor StylePropertyControl picks for a property type: "Color", "Background" or "Border"; any other type is its own.</summary>
        public static string ToEditorType(string type)
        {
            switch (type)
            {
                case "color":
                    return "Color";
                case "background":
                    return "Background";
                case "composite-border":
                    return "Border";
                default:
                    return type;
            }
        }

        public string Name { get; private set; }

        public string Type { get; private set; }

        public string EditorType { get; set; }

        public string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public string DefaultValue { get; set; }

        /// <summary>The editor of the stylesheet the value goes to (for image and link pickers).</summary>
        public Editor Editor { get; set; }

        public IStyleEditorViewModel ViewModel { get; set; }
    }
}
