namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A branding value: the custom property "--Name" of a theme stylesheet's :root rule, or a template's
    /// definition of one (its type, group and default value).
    /// </summary>
    public class BrandingProperty : ViewModelBase
    {
        private string _value;

        public BrandingProperty(string name, BrandingPropertyType type, string value, string group)
        {
            Name = name;
            Type = type;
            Group = group;
            _value = value;
        }

        /// <summary>The name without the leading dashes.</summary>
        public string Name { get; private set; }

        public BrandingPropertyType Type { get; private set; }

        /// <summary>The name of the group the editor shows the property in.</summary>
        public string Group { get; private set; }

        /// <summary>The name of the custom property in the stylesheet: "--" + Name.</summary>
        public string VariableName
        {
            get { return "--" + Name; }
        }

        /// <summary>The value as written in the stylesheet; setting it raises PropertyChanged "Value".</summary>
        public string Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        /// <summary>Sets the value without notification.</summary>
        public void SetValue(string value)
        {
            _value = value;
        }

        public BrandingProperty Duplicate()
        {
            return new BrandingProperty(Name, Type, Value, Group) { ParentModel = ParentModel };
        }

        /// <summary>The group of a property that no template places.</summary>
        public static string GetGroupFromType(BrandingPropertyType type)
        {
            switch (type)
            {
                case BrandingPropertyType.Color:
                    return "Colors";
                case BrandingPropertyType.Font:
                    return "Fonts";
                case BrandingPropertyType.Image:
                    return "Images";
                case BrandingPropertyType.Url:
                    return "Links";
                default:
                    return "Labels";
            }
        }
    }
}
