using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.XmlStylesKit
{
    /// <summary>
    /// The styles of a skin file (the &lt;Styles&gt; element of its document) as a tree of nodes, and the values
    /// they compute to: a property's own value, else the value of the skin setting it names, with the CSS
    /// variables of <see cref="VariableProvider"/> replaced by their values.
    /// </summary>
    public class XmlComputedStylesDocument
    {
        private static readonly Regex VariableRegex = new Regex(@"var\(\s*(--[\w-]+)\s*(?:,\s*([^)]*))?\)");
        private static readonly Regex UrlRegex = new Regex(@"url\(\s*(['""]?)([^'"")]+)\1\s*\)");

        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();

        public XmlComputedStylesDocument(XmlDocument document, CssComputedStylesheet variableProvider)
        {
            Document = document;
            VariableProvider = variableProvider;
            XmlElement styles = document.DocumentElement?["Styles"];
            Root = new XmlStyleNode(styles, null);
        }

        /// <summary>
        /// The skin file's document the nodes were read from.
        /// </summary>
        public XmlDocument Document { get; private set; }

        /// <summary>
        /// The stylesheet whose custom properties (var(--name)) the values may use; may be null.
        /// </summary>
        public CssComputedStylesheet VariableProvider { get; private set; }

        /// <summary>
        /// The node of &lt;Styles&gt;; its children are the top styles.
        /// </summary>
        public XmlStyleNode Root { get; private set; }

        public IEnumerable<XmlStyleNode> AllNodes
        {
            get { return Root.Descendants().Skip(1); }
        }

        /// <summary>
        /// Takes the skin's settings (name, value) and gives the properties whose value comes from a setting that changed.
        /// </summary>
        public IEnumerable<XmlStylePropertyNode> UpdateSkinSettingStyles(IEnumerable<KeyValuePair<string, string>> settings)
        {
            List<string> changed = new List<string>();
            foreach (KeyValuePair<string, string> setting in settings)
            {
                string old;
                if (!_settings.TryGetValue(setting.Key, out old) || old != setting.Value)
                {
                    _settings[setting.Key] = setting.Value;
                    changed.Add(setting.Key);
                }
            }
            return AllNodes.OfType<XmlStylePropertyNode>().Where(x => x.Setting != null && changed.Contains(x.Setting)).ToList();
        }

        /// <summary>
        /// The value the property's rule gets; empty when neither the skin nor a setting gives one. Relative urls
        /// are made absolute in double quotes, as the preview's script sends values in single quotes.
        /// </summary>
        public string ComputeValue(XmlStylePropertyNode property, IUrl baseFolder)
        {
            string value = property.Value;
            if (string.IsNullOrEmpty(value) && property.Setting != null)
            {
                _settings.TryGetValue(property.Setting, out value);
            }
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // Variables are looked up on the root element, which rules for html and for :root both match.
            value = VariableRegex.Replace(value, match =>
            {
                CssDeclarationItem declaration = VariableProvider?.LookupDeclaration(new CssSelectorItem("html:root"), match.Groups[1].Value);
                return declaration != null ? declaration.Value : match.Groups[2].Success ? match.Groups[2].Value.Trim() : match.Value;
            });
            return baseFolder == null ? value : UrlRegex.Replace(value, match =>
            {
                Url url = new Url(match.Groups[2].Value.Trim());
                return url.IsRelative ? "url(\"" + new Url(baseFolder, url.ToString()) + "\")" : match.Value;
            });
        }

        /// <summary>
        /// The value the skin file holds for the property.
        /// </summary>
        public string GetStoredValue(XmlStylePropertyNode property)
        {
            return property.Element.InnerText;
        }

        /// <summary>
        /// Writes the value to the skin file and to the node.
        /// </summary>
        public void SetValue(XmlStylePropertyNode property, string value)
        {
            property.Element.InnerText = value ?? string.Empty;
            property.Value = value;
        }
    }
}
