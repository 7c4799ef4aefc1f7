using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// An @media block: its media text (a medium name such as "print" or a media query list) and the rules inside.
    /// </summary>
    public class CssMedia : CssItem
    {
        private string _mediaString;

        public CssMedia(string mediumString)
        {
            Items = new CssItemCollection(null, this);
            MediaString = mediumString;
        }

        /// <summary>The media text as written after "@media", e.g. "screen and (max-width: 48em)". Setting it parses it again.</summary>
        public string MediaString
        {
            get { return _mediaString; }
            set
            {
                _mediaString = CssMediaQueryParser.StripMediaKeyword(value);
                MediaQueryList = CssMediaQueryParser.Parse(_mediaString, out _) ?? new List<CssMediaQuery>();
            }
        }

        /// <summary>The parsed queries; empty if the media text is not a valid media query list.</summary>
        public List<CssMediaQuery> MediaQueryList { get; private set; }

        /// <summary>The rules, comments and other items inside the block.</summary>
        public CssItemCollection Items { get; private set; }

        /// <summary>The position of the block among the items of its stylesheet; -1 if it is in none.</summary>
        public int ChildIndex
        {
            get { return Owner == null ? -1 : Owner.IndexOf(this); }
        }

        internal IEnumerable<CssRulesetItem> Rules
        {
            get { return Items.OfType<CssRulesetItem>(); }
        }

        /// <summary>True for a media query ("screen and (max-width: 30em)", "not print"), false for a plain medium name ("print").</summary>
        public static bool IsMediaQuery(string mediaString)
        {
            if (string.IsNullOrWhiteSpace(mediaString))
            {
                return false;
            }
            string text = CssMediaQueryParser.StripMediaKeyword(mediaString);
            if (text.IndexOf('(') >= 0 || text.IndexOf(',') >= 0)
            {
                return true;
            }
            string first = text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            return string.Equals(first, "not", StringComparison.OrdinalIgnoreCase) || string.Equals(first, "only", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The value of the first max-width feature of the queries; null if there is none or it is not a length.</summary>
        public Value GetMaxWidthValue()
        {
            CssMediaExpression expression = MediaQueryList.SelectMany(x => x.Expressions).FirstOrDefault(x => x.MediaFeature == CssMediaFeature.MaxWidth);
            return expression == null ? null : Value.Parse(expression.Value);
        }

        internal override void SetStylesheet(CssStylesheet stylesheet)
        {
            base.SetStylesheet(stylesheet);
            foreach (CssItem item in Items)
            {
                item.SetStylesheet(stylesheet);
            }
        }

        internal override void Write(CssWriter writer)
        {
            writer.WriteMedia(this);
        }
    }

    public enum CssExpressionType
    {
        None,
        Not,
        Only
    }

    /// <summary>What kind of value a media feature takes.</summary>
    public enum CssMediaFeatureType
    {
        None,
        Bool,
        Enum,
        Length,
        Number,
        Ratio,
        Resolution
    }

    /// <summary>The media features; None stands for no feature or one the kit does not know.</summary>
    public enum CssMediaFeature
    {
        None,
        Width,
        MinWidth,
        MaxWidth,
        Height,
        MinHeight,
        MaxHeight,
        DeviceWidth,
        MinDeviceWidth,
        MaxDeviceWidth,
        DeviceHeight,
        MinDeviceHeight,
        MaxDeviceHeight,
        AspectRatio,
        MinAspectRatio,
        MaxAspectRatio,
        DeviceAspectRatio,
        MinDeviceAspectRatio,
        MaxDeviceAspectRatio,
        Orientation,
        Color,
        MinColor,
        MaxColor,
        ColorIndex,
        MinColorIndex,
        MaxColorIndex,
        Monochrome,
        MinMonochrome,
        MaxMonochrome,
        Resolution,
        MinResolution,
        MaxResolution,
        Scan,
        Grid
    }

    public static class CssMediaFeatureExtensions
    {
        /// <summary>The feature as written in CSS: MaxWidth gives "max-width"; None gives "".</summary>
        public static string ToPunctuatedString(this CssMediaFeature feature)
        {
            if (feature == CssMediaFeature.None)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in feature.ToString())
            {
                if (char.IsUpper(c) && sb.Length > 0)
                {
                    sb.Append('-');
                }
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }

        internal static CssMediaFeature FromName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return CssMediaFeature.None;
            }
            string compact = name.Trim().Replace("-", string.Empty);
            CssMediaFeature feature;
            if (compact.All(char.IsLetter) && Enum.TryParse(compact, true, out feature))
            {
                return feature;
            }
            return CssMediaFeature.None;
        }
    }

    /// <summary>One query of a media query list: [not|only] type [and (feature: value)]...</summary>
    public class CssMediaQuery
    {
        public CssMediaQuery()
        {
            Expressions = new List<CssMediaExpression>();
        }

        public CssExpressionType ExpressionType { get; set; }

        /// <summary>The media type ("screen", "print", or a custom medium name); null if the query has only features.</summary>
        public string MediaType { get; set; }

        public List<CssMediaExpression> Expressions { get; private set; }

        public override string ToString()
        {
            List<string> parts = new List<string>();
            if (ExpressionType != CssExpressionType.None)
            {
                parts.Add(ExpressionType.ToString().ToLowerInvariant());
            }
            if (MediaType != null)
            {
                parts.Add(MediaType);
            }
            foreach (CssMediaExpression expression in Expressions)
            {
                if (parts.Count > 0)
                {
                    parts.Add("and");
                }
                parts.Add(expression.ToString());
            }
            return string.Join(" ", parts);
        }
    }

    /// <summary>A media feature test, "(max-width: 48em)" or "(color)".</summary>
    public class CssMediaExpression
    {
        public CssMediaExpression(CssMediaFeature feature)
        {
            MediaFeature = feature;
            FeatureName = feature == CssMediaFeature.None ? null : feature.ToPunctuatedString();
        }

        public CssMediaFeature MediaFeature { get; private set; }

        /// <summary>The feature as written, e.g. "max-width"; also set for features the kit does not know.</summary>
        public string FeatureName { get; private set; }

        /// <summary>The value after the colon; null if the feature has none.</summary>
        public string Value { get; set; }

        /// <summary>Makes the expression test the named feature (null for none).</summary>
        public void ChangeFeatureTo(string value)
        {
            FeatureName = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
            MediaFeature = CssMediaFeatureExtensions.FromName(FeatureName);
        }

        /// <summary>The kind of value the named feature takes; None for an unknown feature.</summary>
        public static CssMediaFeatureType GetFeatureType(string mediaFeature)
        {
            CssMediaFeatureType type;
            if (mediaFeature != null && CssData.Shared.FeatureTypes.TryGetValue(mediaFeature.Trim(), out type))
            {
                return type;
            }
            return CssMediaFeatureType.None;
        }

        /// <summary>The keywords an Enum feature takes (e.g. portrait, landscape for orientation); empty otherwise.</summary>
        public static StringList GetEnumValues(string mediaFeature)
        {
            string[] values;
            if (mediaFeature != null && CssData.Shared.FeatureValues.TryGetValue(mediaFeature.Trim(), out values))
            {
                return new StringList(values);
            }
            return new StringList();
        }

        public override string ToString()
        {
            return Value == null ? "(" + FeatureName + ")" : "(" + FeatureName + ": " + Value + ")";
        }
    }

    /// <summary>Checks media query text and says what is wrong with it.</summary>
    public class CssMediaQueryValidator
    {
        /// <param name="v">What is being validated, used in the message for empty text (e.g. "MediaQuery").</param>
        public CssMediaQueryValidator(string v)
        {
            Label = v;
        }

        public string Label { get; private set; }

        /// <summary>Why the last text given to TryValidate was rejected; null after a success.</summary>
        public string LastExceptionString { get; private set; }

        public bool TryValidate(string mediaString)
        {
            if (string.IsNullOrWhiteSpace(mediaString))
            {
                LastExceptionString = "The " + Label + " is empty.";
                return false;
            }
            string error;
            List<CssMediaQuery> queries = CssMediaQueryParser.Parse(mediaString, out error);
            LastExceptionString = queries == null ? error : null;
            return queries != null;
        }
    }

    /// <summary>Medium names as keys: "" is the default medium.</summary>
    public static class CssMedium
    {
        private static readonly Regex WhiteRegex = new Regex(@"\s+", RegexOptions.CultureInvariant);
        private static readonly Regex ColonRegex = new Regex(@"\s*:\s*", RegexOptions.CultureInvariant);

        /// <summary>
        /// The key of a medium: trimmed, lower case, white space collapsed and written as in "(max-width: 48em)";
        /// null and blank give "", the default medium.
        /// </summary>
        public static string NameKey(string medium)
        {
            if (string.IsNullOrWhiteSpace(medium))
            {
                return string.Empty;
            }
            string key = WhiteRegex.Replace(CssMediaQueryParser.StripMediaKeyword(medium), " ");
            key = ColonRegex.Replace(key, ": ").Replace("( ", "(").Replace(" )", ")");
            return key.ToLowerInvariant();
        }

        /// <summary>True if the two media have the same key.</summary>
        public static bool KeyEquals(string medium1, string medium2)
        {
            return NameKey(medium1) == NameKey(medium2);
        }
    }

    /// <summary>Parses media query lists: "[not|only] type [and (feature[: value])]..." or "(feature[: value]) [and ...]", separated by commas.</summary>
    internal static class CssMediaQueryParser
    {
        internal static string StripMediaKeyword(string text)
        {
            string trimmed = (text ?? string.Empty).Trim();
            if (trimmed.StartsWith("@media", StringComparison.OrdinalIgnoreCase) && (trimmed.Length == 6 || !char.IsLetterOrDigit(trimmed[6]) && trimmed[6] != '-'))
            {
                trimmed = trimmed.Substring(6).Trim();
            }
            return trimmed;
        }

        /// <summary>The queries; null with an <paramref name="error"/> if the text is not a media query list.</summary>
        internal static List<CssMediaQuery> Parse(string text, out string error)
        {
            error = null;
            string trimmed = StripMediaKeyword(text);
            if (trimmed.Length == 0)
            {
                error = "The media query is empty.";
                return null;
            }
            List<string> parts = CssSelectorParser.SplitList(trimmed);
            if (parts == null)
            {
                error = "A bracket is not closed.";
                return null;
            }
            List<CssMediaQuery> queries = new List<CssMediaQuery>();
            foreach (string part in parts)
            {
                CssMediaQuery query = ParseQuery(part, out error);
                if (query == null)
                {
                    return null;
                }
                queries.Add(query);
            }
            return queries;
        }

        private static CssMediaQuery ParseQuery(string text, out string error)
        {
            error = null;
            CssMediaQuery query = new CssMediaQuery();
            int pos = 0;
            CssSelectorParser.SkipWhite(text, ref pos);
            if (pos >= text.Length)
            {
                error = "A media query of the list is empty.";
                return null;
            }
            bool expectAnd;
            if (CssSelectorParser.IsIdentStart(text, pos))
            {
                string word = CssSelectorParser.ReadIdent(text, ref pos);
                if (word.Equals("not", StringComparison.OrdinalIgnoreCase) || word.Equals("only", StringComparison.OrdinalIgnoreCase))
                {
                    query.ExpressionType = word.Equals("not", StringComparison.OrdinalIgnoreCase) ? CssExpressionType.Not : CssExpressionType.Only;
                    CssSelectorParser.SkipWhite(text, ref pos);
                    if (!CssSelectorParser.IsIdentStart(text, pos))
                    {
                        error = "A media type must follow '" + word + "'.";
                        return null;
                    }
                    word = CssSelectorParser.ReadIdent(text, ref pos);
                }
                if (word.Equals("and", StringComparison.OrdinalIgnoreCase))
                {
                    error = "A media type or a feature in parentheses must come before 'and'.";
                    return null;
                }
                query.MediaType = word;
                expectAnd = true;
            }
            else if (text[pos] == '(')
            {
                expectAnd = false;
            }
            else
            {
                error = "Unexpected '" + text[pos] + "' in the media query.";
                return null;
            }
            while (true)
            {
                CssSelectorParser.SkipWhite(text, ref pos);
                if (pos >= text.Length)
                {
                    return query;
                }
                if (expectAnd)
                {
                    if (!CssSelectorParser.IsIdentStart(text, pos) || !CssSelectorParser.ReadIdent(text, ref pos).Equals("and", StringComparison.OrdinalIgnoreCase))
                    {
                        error = "'and' expected in the media query.";
                        return null;
                    }
                    CssSelectorParser.SkipWhite(text, ref pos);
                }
                if (pos >= text.Length || text[pos] != '(')
                {
                    error = "'(' expected after 'and'.";
                    return null;
                }
                int close = CssSelectorParser.FindClose(text, pos, '(', ')');
                if (close < 0)
                {
                    error = "')' is missing in the media query.";
                    return null;
                }
                CssMediaExpression expression = ParseExpression(text.Substring(pos + 1, close - pos - 1), out error);
                if (expression == null)
                {
                    return null;
                }
                query.Expressions.Add(expression);
                pos = close + 1;
                expectAnd = true;
            }
        }

        private static CssMediaExpression ParseExpression(string text, out string error)
        {
            error = null;
            int colon = text.IndexOf(':');
            string name = (colon < 0 ? text : text.Substring(0, colon)).Trim();
            int pos = 0;
            if (!CssSelectorParser.IsIdentStart(name, 0) || CssSelectorParser.ReadIdent(name, ref pos).Length != name.Length)
            {
                error = "'" + name + "' is not a media feature.";
                return null;
            }
            string value = colon < 0 ? null : text.Substring(colon + 1).Trim();
            if (value != null && value.Length == 0)
            {
                error = "The media feature '" + name + "' needs a value after the colon.";
                return null;
            }
            if (value != null && !IsValidValue(CssMediaExpression.GetFeatureType(name), name, value))
            {
                error = "'" + value + "' is not a valid value for '" + name + "'.";
                return null;
            }
            CssMediaExpression expression = new CssMediaExpression(CssMediaFeature.None);
            expression.ChangeFeatureTo(name);
            expression.Value = value;
            return expression;
        }

        private static bool IsValidValue(CssMediaFeatureType type, string name, string value)
        {
            double number;
            switch (type)
            {
                case CssMediaFeatureType.Length:
                    return CssValueText.IsLength(value);
                case CssMediaFeatureType.Bool:
                case CssMediaFeatureType.Number:
                    return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int _);
                case CssMediaFeatureType.Ratio:
                    string[] terms = value.Split('/');
                    return terms.Length <= 2 && terms.All(x => double.TryParse(x.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number));
                case CssMediaFeatureType.Resolution:
                    Value resolution = Value.Parse(value);
                    return resolution != null && (resolution.Unit == "dpi" || resolution.Unit == "dpcm" || resolution.Unit == "dppx" || resolution.Unit == "x");
                case CssMediaFeatureType.Enum:
                    return CssMediaExpression.GetEnumValues(name).Contains(value.ToLowerInvariant());
                default:
                    return true;
            }
        }
    }
}
