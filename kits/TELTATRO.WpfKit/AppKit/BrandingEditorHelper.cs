using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// The files of a branding template folder and the images of a theme stylesheet.
    /// </summary>
    public static class BrandingEditorHelper
    {
        /// <summary>The file in a template folder that defines the template's properties.</summary>
        public const string TemplateFileName = "Branding-Template.xml";

        /// <summary>The page in a template folder that previews the template.</summary>
        public const string PreviewFileName = "Preview.htm";

        private static readonly Regex CssUrlRegex = new Regex(@"^url\(\s*(['""]?)(.*)\1\s*\)$", RegexOptions.IgnoreCase);

        /// <summary>The preview shown when a template has no preview page.</summary>
        public static string DefaultPreviewUrl
        {
            get { return "about:blank"; }
        }

        /// <summary>The preview page of the template folder; <paramref name="defaultPreviewUrl"/> when it has none.</summary>
        public static string GetPreviewUrl(string templateFolder, string defaultPreviewUrl)
        {
            Url preview = string.IsNullOrEmpty(templateFolder) ? null : new Url(templateFolder, PreviewFileName);
            return preview != null && preview.DoesFileExist() ? preview.ToString() : defaultPreviewUrl;
        }

        /// <summary>The Branding-Template.xml of the template folder; null without a folder.</summary>
        public static IUrl GetXmlTemplateUrl(string templateFolder)
        {
            return string.IsNullOrEmpty(templateFolder) ? null : new Url(templateFolder, TemplateFileName);
        }

        /// <summary>The name of the template folder (its last segment); null without a folder.</summary>
        public static string GetTamplateName(string templateFolder)
        {
            return string.IsNullOrEmpty(templateFolder) ? null : new Url(templateFolder).Name;
        }

        /// <summary>
        /// The custom properties of the stylesheet's :root rule whose value is an image, url('...'), each with the
        /// image's url (relative ones taken against the stylesheet's folder).
        /// </summary>
        public static IEnumerable<KeyValuePair<CssDeclarationItem, IUrl>> CollectImageDeclarations(CssStylesheet stylesheet)
        {
            CssRulesetItem root = stylesheet.FindRule(new CssSelectorItem(":root"));
            if (root == null)
            {
                return Enumerable.Empty<KeyValuePair<CssDeclarationItem, IUrl>>();
            }
            return root.Declarations
                .Where(x => x is CssVariableDeclarationItem)
                .Select(x => new { Declaration = x, Match = CssUrlRegex.Match(x.Value.Trim()) })
                .Where(x => x.Match.Success)
                .Select(x => new KeyValuePair<CssDeclarationItem, IUrl>(x.Declaration, new Url(stylesheet.BaseUrl, x.Match.Groups[2].Value)))
                .ToList();
        }
    }
}
