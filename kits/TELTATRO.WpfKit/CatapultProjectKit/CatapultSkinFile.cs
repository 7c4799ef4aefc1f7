using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// The kind of output a skin styles.
    /// </summary>
    public enum SkinType
    {
        None,
        WebHelp2
    }

    /// <summary>
    /// The part of the output a component skin styles; None for a whole skin.
    /// </summary>
    public enum ComponentType
    {
        None,
        Template
    }

    /// <summary>
    /// A skin file (.flskn), or a language skin file (.fllng) that holds the strings of the output in one language:
    /// &lt;CatapultSkin SkinType="WebHelp2" ComponentType="None" TemplateName="" Language="en-US"&gt; with the skin's
    /// settings as attributes of &lt;WebHelpOptions&gt;, a component's settings as attributes of
    /// &lt;ComponentOptions Type="Template"&gt;, and the styles under &lt;Styles&gt; (see XmlComputedStylesDocument).
    /// </summary>
    public class CatapultSkinFile : CatapultFile
    {
        public CatapultSkinFile(CatapultProject project, IUrl url)
            : base(project, url)
        {
        }

        public static string Extension => "flskn";

        public static string LanguageSkinExtension => "fllng";

        public static string ExtensionList => Extension + ";" + LanguageSkinExtension;

        public bool IsLanguageSkin => SourceUrl.HasExtensionIn(LanguageSkinExtension);

        public SkinType SkinType => Enum.TryParse(Root.GetAttribute("SkinType"), out SkinType type) ? type : SkinType.None;

        public ComponentType ComponentType => Enum.TryParse(Root.GetAttribute("ComponentType"), out ComponentType type) ? type : ComponentType.None;

        public string TemplateName => Root.GetAttribute("TemplateName");

        private XmlElement Root => Document.DocumentElement;

        /// <summary>
        /// The skin's settings (name, value).
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetSkinEditorSettings()
        {
            return Settings(Root["WebHelpOptions"]);
        }

        /// <summary>
        /// The settings (name, value) of the component of the type; none for ComponentType.None.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetComponentSkinEditorSettings(ComponentType componentType)
        {
            return Settings(Root.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == "ComponentOptions" && x.GetAttribute("Type") == componentType.ToString()));
        }

        private static IEnumerable<KeyValuePair<string, string>> Settings(XmlElement element)
        {
            return element == null ? Enumerable.Empty<KeyValuePair<string, string>>()
                : element.Attributes.Cast<XmlAttribute>().Where(x => x.LocalName != "Type").Select(x => new KeyValuePair<string, string>(x.LocalName, x.Value)).ToList();
        }
    }
}
