using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// What the kit knows about one CSS property (from the data file Resources/CssProperties.xml).
    /// </summary>
    public class CssPropertyInfo
    {
        internal CssPropertyInfo(string name, string category, string cssType, bool inherited, string defaultValue, string[] values, string syntax, string description, bool hidden)
        {
            Name = name;
            Category = category;
            CssType = cssType;
            Inherited = inherited;
            DefaultValue = defaultValue;
            Values = values;
            Syntax = syntax;
            Description = description;
            Hidden = hidden;
        }

        public string Name { get; private set; }

        /// <summary>Group the editors list the property under, e.g. "Font".</summary>
        public string Category { get; private set; }

        /// <summary>The kind of editor the property needs: color, enum, enum-length, composite, font, mcImageUrl, variable, ...</summary>
        public string CssType { get; private set; }

        public string Syntax { get; private set; }

        public string Description { get; private set; }

        /// <summary>True for properties the editors do not offer.</summary>
        public bool Hidden { get; private set; }

        internal bool Inherited { get; private set; }

        internal string DefaultValue { get; private set; }

        internal string[] Values { get; private set; }
    }

    /// <summary>
    /// The data file that ships in the kit: properties, media types, media features and operators.
    /// </summary>
    internal sealed class CssData
    {
        internal const string VariableCategory = "Variables";
        internal const string OtherCategory = "Other";

        private static CssData _shared;

        internal readonly Dictionary<string, CssPropertyInfo> Properties = new Dictionary<string, CssPropertyInfo>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<KeyValuePair<string, string>> MediaTypes = new List<KeyValuePair<string, string>>();
        internal readonly List<KeyValuePair<string, string>> MediaFeatures = new List<KeyValuePair<string, string>>();
        internal readonly List<KeyValuePair<string, string>> MediaOperators = new List<KeyValuePair<string, string>>();
        internal readonly Dictionary<string, CssMediaFeatureType> FeatureTypes = new Dictionary<string, CssMediaFeatureType>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, string[]> FeatureValues = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        internal readonly HashSet<string> ColorNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal readonly CssPropertyInfo Variable = new CssPropertyInfo("--", VariableCategory, "variable", true, null, new string[0], "--name: <value>", "A custom property (variable), used as var(--name).", false);

        internal static CssData Shared
        {
            get
            {
                if (_shared == null)
                {
                    _shared = Load();
                }
                return _shared;
            }
        }

        internal static bool IsVariableName(string name)
        {
            return name != null && name.StartsWith("--", StringComparison.Ordinal);
        }

        internal CssPropertyInfo Find(string name)
        {
            if (IsVariableName(name))
            {
                return Variable;
            }
            CssPropertyInfo info;
            if (name != null && Properties.TryGetValue(name.Trim(), out info))
            {
                return info;
            }
            return null;
        }

        private static CssData Load()
        {
            CssData data = new CssData();
            XmlDocument doc = new XmlDocument();
            using (Stream stream = typeof(CssData).Assembly.GetManifestResourceStream("TELTATRO.CssKit.CssProperties.xml"))
            {
                doc.Load(stream);
            }
            foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                string name = e.GetAttribute("name");
                string label = e.GetAttribute("label");
                switch (e.Name)
                {
                    case "property":
                        data.Properties[name] = new CssPropertyInfo(
                            name,
                            e.GetAttribute("category"),
                            e.HasAttribute("type") ? e.GetAttribute("type") : "composite",
                            e.GetAttribute("inherited") == "true",
                            e.HasAttribute("default") ? e.GetAttribute("default") : null,
                            SplitWords(e.GetAttribute("values")),
                            e.GetAttribute("syntax"),
                            e.GetAttribute("description"),
                            e.GetAttribute("hidden") == "true");
                        break;
                    case "mediaType":
                        data.MediaTypes.Add(new KeyValuePair<string, string>(name, label));
                        break;
                    case "mediaOperator":
                        data.MediaOperators.Add(new KeyValuePair<string, string>(name, label));
                        break;
                    case "mediaFeature":
                        data.MediaFeatures.Add(new KeyValuePair<string, string>(name, label));
                        data.FeatureTypes[name] = (CssMediaFeatureType)Enum.Parse(typeof(CssMediaFeatureType), e.GetAttribute("type"));
                        data.FeatureValues[name] = SplitWords(e.GetAttribute("values"));
                        break;
                    case "colorNames":
                        data.ColorNames.UnionWith(SplitWords(e.InnerText));
                        break;
                }
            }
            return data;
        }

        private static string[] SplitWords(string text)
        {
            return (text ?? string.Empty).Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    /// <summary>
    /// Looks up the description of CSS properties. Custom properties (--name) all share one entry of type "variable".
    /// </summary>
    public class CssSchemaWrapper
    {
        private static CssSchemaWrapper _shared;

        private CssSchemaWrapper()
        {
        }

        public static CssSchemaWrapper Shared
        {
            get
            {
                if (_shared == null)
                {
                    _shared = new CssSchemaWrapper();
                }
                return _shared;
            }
        }

        /// <summary>The property's description; throws KeyNotFoundException for an unknown name.</summary>
        public CssPropertyInfo this[string name]
        {
            get
            {
                CssPropertyInfo info = CssData.Shared.Find(name);
                if (info == null)
                {
                    throw new KeyNotFoundException(name);
                }
                return info;
            }
        }

        public bool Contains(string name)
        {
            return CssData.Shared.Find(name) != null;
        }

        /// <summary>The names of the properties the schema describes.</summary>
        public IEnumerable<string> PropertyNames
        {
            get { return CssData.Shared.Properties.Keys; }
        }

        public bool TryGetValue(string name, out CssPropertyInfo info)
        {
            info = CssData.Shared.Find(name);
            return info != null;
        }

        /// <summary>The category of the property; "Other" for an unknown name.</summary>
        public string GetCategoryFor(string name)
        {
            CssPropertyInfo info = CssData.Shared.Find(name);
            return info == null ? CssData.OtherCategory : info.Category;
        }

        internal static bool IsInherited(string name)
        {
            CssPropertyInfo info = CssData.Shared.Find(name);
            return info != null && info.Inherited;
        }
    }

    /// <summary>
    /// The value keywords the editors offer: per property, for the font shorthand, and for media queries.
    /// </summary>
    public class CssExpressionValues
    {
        private static CssExpressionValues _shared;
        private StringList _font;
        private StringList _featuresWithoutValues;

        private CssExpressionValues()
        {
        }

        public static CssExpressionValues Shared
        {
            get
            {
                if (_shared == null)
                {
                    _shared = new CssExpressionValues();
                }
                return _shared;
            }
        }

        /// <summary>The keywords that make up a whole font shorthand value: the system fonts and the global keywords.</summary>
        public StringList Font
        {
            get
            {
                if (_font == null)
                {
                    _font = new StringList(GetValues("font"));
                }
                return _font;
            }
        }

        /// <summary>The value keywords of the property; empty for an unknown property or one without keywords.</summary>
        public string[] GetValues(string name)
        {
            CssPropertyInfo info = CssData.Shared.Find(name);
            return info == null ? new string[0] : (string[])info.Values.Clone();
        }

        /// <summary>The initial value of the property; null if unknown.</summary>
        public string GetDefault(string name)
        {
            CssPropertyInfo info = CssData.Shared.Find(name);
            return info == null ? null : info.DefaultValue;
        }

        /// <summary>Media features as (name, label), e.g. ("max-width", "Maximum width").</summary>
        public List<KeyValuePair<string, string>> MediaFeatureList
        {
            get { return new List<KeyValuePair<string, string>>(CssData.Shared.MediaFeatures); }
        }

        /// <summary>Media types as (name, label), e.g. ("print", "Print").</summary>
        public List<KeyValuePair<string, string>> MediaTypeList
        {
            get { return new List<KeyValuePair<string, string>>(CssData.Shared.MediaTypes); }
        }

        /// <summary>The media query operators as (name, label): not, only.</summary>
        public List<KeyValuePair<string, string>> MediaExpressionOperatorList
        {
            get { return new List<KeyValuePair<string, string>>(CssData.Shared.MediaOperators); }
        }

        /// <summary>Media features that may be written without a value, e.g. "(color)".</summary>
        public StringList MediaFeaturesThatDontNeedValues
        {
            get
            {
                if (_featuresWithoutValues == null)
                {
                    _featuresWithoutValues = new StringList(CssData.Shared.FeatureTypes
                        .Where(x => x.Value == CssMediaFeatureType.Bool)
                        .Select(x => x.Key)
                        .ToArray());
                }
                return _featuresWithoutValues;
            }
        }
    }
}
