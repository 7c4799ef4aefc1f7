using System;
using System.Collections.Generic;
using System.Linq;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// The kinds of value a CSS variable can hold. The strings are the editor kinds (CssPropertyInfo.CssType)
    /// of a property that takes such a value.
    /// </summary>
    public static class CssPropertyType
    {
        public const string Custom = "Custom";
        public const string Color = "color";
        public const string FontFamily = "font";
        public const string ImageUrl = "mcImageUrl";
        public const string Size = "enum-length";
        public const string Border = "composite-border";

        private static readonly string[] GenericFontFamilies = { "serif", "sans-serif", "monospace", "cursive", "fantasy", "system-ui" };

        /// <summary>
        /// Guesses the kind of a value: a color ("#0066cc", "rgb(0,0,0)", "red"), an image ("url(a.png)"),
        /// a size ("12px"), a border ("1px solid red"), a font family (a list of families, one of them in
        /// <paramref name="fontNames"/> or generic, quotes allowed) or else Custom.
        /// </summary>
        public static string DetectTypeFromValue(string value, HashSet<string> fontNames)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Custom;
            }
            string v = value.Trim();
            List<string> tokens = CssValueText.SplitTokens(v);
            if (tokens.Count == 1 && CssValueText.IsColor(v))
            {
                return Color;
            }
            if (tokens.Count == 1 && v.StartsWith("url(", StringComparison.OrdinalIgnoreCase))
            {
                return ImageUrl;
            }
            if (tokens.Count == 1 && CssValueText.IsLength(v))
            {
                return Size;
            }
            if (tokens.Count <= 3 && tokens.Any(CssValueText.IsBorderStyle)
                && tokens.All(t => CssValueText.IsBorderStyle(t) || CssValueText.IsLength(t) || CssValueText.IsColor(t) || CssValueText.IsBorderWidthKeyword(t)))
            {
                return Border;
            }
            foreach (string part in v.Split(','))
            {
                string family = part.Trim().Trim('\'', '"').Trim();
                if (family.Length == 0)
                {
                    continue;
                }
                if (GenericFontFamilies.Contains(family, StringComparer.OrdinalIgnoreCase))
                {
                    return FontFamily;
                }
                if (fontNames != null && (fontNames.Contains(family) || fontNames.Any(x => string.Equals(x, family, StringComparison.OrdinalIgnoreCase))))
                {
                    return FontFamily;
                }
            }
            return Custom;
        }

        /// <summary>
        /// A CSS property whose values are of the given kind (e.g. Color gives "color"); null for Custom, null or an unknown kind.
        /// </summary>
        public static string ToCssPropertyName(string propertyType)
        {
            switch (propertyType)
            {
                case Color:
                    return "color";
                case FontFamily:
                    return "font-family";
                case ImageUrl:
                    return "background-image";
                case Size:
                    return "font-size";
                case Border:
                    return "border";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The branding editor's kind for a value kind: Color, Font and Image; any other kind is a Label.
        /// </summary>
        public static BrandingPropertyType ToBrandingPropertyType(string propertyType)
        {
            switch (propertyType)
            {
                case Color:
                    return BrandingPropertyType.Color;
                case FontFamily:
                    return BrandingPropertyType.Font;
                case ImageUrl:
                    return BrandingPropertyType.Image;
                default:
                    return BrandingPropertyType.Label;
            }
        }
    }
}
