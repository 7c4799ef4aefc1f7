using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// A part of a stylesheet at the level of rules: a ruleset, an @media block, a comment, or other text kept as written.
    /// </summary>
    public abstract class CssItem
    {
        internal CssItemCollection Owner;

        /// <summary>The stylesheet the item belongs to; null if it is in none.</summary>
        public CssStylesheet Stylesheet { get; private set; }

        internal virtual void SetStylesheet(CssStylesheet stylesheet)
        {
            Stylesheet = stylesheet;
        }

        internal abstract void Write(CssWriter writer);
    }

    /// <summary>
    /// The items of a stylesheet or of an @media block; keeps each item's stylesheet and medium up to date.
    /// </summary>
    public class CssItemCollection : Collection<CssItem>
    {
        private readonly CssStylesheet _stylesheet;
        private readonly CssMedia _media;

        internal CssItemCollection(CssStylesheet stylesheet, CssMedia media)
        {
            _stylesheet = stylesheet;
            _media = media;
        }

        /// <summary>The @media block whose items these are; null for the items of a stylesheet.</summary>
        internal CssMedia Media
        {
            get { return _media; }
        }

        private CssStylesheet OwnerStylesheet
        {
            get { return _media != null ? _media.Stylesheet : _stylesheet; }
        }

        protected override void InsertItem(int index, CssItem item)
        {
            Attach(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, CssItem item)
        {
            Detach(this[index]);
            Attach(item);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            Detach(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (CssItem item in this)
            {
                Detach(item);
            }
            base.ClearItems();
        }

        private void Attach(CssItem item)
        {
            if (item.Owner != null && item.Owner != this)
            {
                item.Owner.Remove(item);
            }
            item.Owner = this;
            item.SetStylesheet(OwnerStylesheet);
        }

        private static void Detach(CssItem item)
        {
            item.Owner = null;
            item.SetStylesheet(null);
        }
    }

    /// <summary>A comment between rules; Text is what stands between "/*" and "*/".</summary>
    public class CssCommentItem : CssItem
    {
        public CssCommentItem(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        internal override void Write(CssWriter writer)
        {
            writer.WriteComment(Text);
        }
    }

    /// <summary>Text kept and written as it was read: at-rules other than @media (e.g. @import, @font-face) and rules the reader could not parse.</summary>
    public class CssRawItem : CssItem
    {
        public CssRawItem(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        internal override void Write(CssWriter writer)
        {
            writer.WriteRaw(Text);
        }
    }

    /// <summary>
    /// A rule: a selector list and its declarations, e.g. "h1, h2 { color: red; }".
    /// </summary>
    public class CssRulesetItem : CssItem
    {
        public CssRulesetItem(CssSelectorItem selector)
            : this(new List<CssSelectorItem> { selector })
        {
        }

        public CssRulesetItem(List<CssSelectorItem> selectors)
        {
            Selectors = selectors ?? new List<CssSelectorItem>();
            Declarations = new CssDeclarationCollection(this);
        }

        public List<CssSelectorItem> Selectors { get; private set; }

        /// <summary>The first selector of the list.</summary>
        public CssSelectorItem PrimarySelector
        {
            get { return Selectors.FirstOrDefault(); }
        }

        public string SelectorString
        {
            get { return ToSelectorString(); }
        }

        public CssDeclarationCollection Declarations { get; private set; }

        /// <summary>The comment at the start of the rule's body (the text between "/*" and "*/"); null if none.</summary>
        public string Comment { get; set; }

        /// <summary>The @media block the rule is in; null for a rule of the default medium.</summary>
        public CssMedia SourceMedia
        {
            get { return Owner == null ? null : Owner.Media; }
        }

        public IUrl SourceUrl
        {
            get { return Stylesheet == null ? null : Stylesheet.SourceUrl; }
        }

        /// <summary>True if a declaration sets a property that children inherit (such as color or a custom property).</summary>
        public bool HasInheritedProperties
        {
            get { return Declarations.Any(x => CssData.IsVariableName(x.Name) || CssSchemaWrapper.IsInherited(x.Name)); }
        }

        /// <summary>The value of the (last) declaration of the property, without "!important"; null if the rule does not set it.</summary>
        public string LookupNakedString(string propertyName)
        {
            CssDeclarationItem declaration = Find(propertyName);
            return declaration == null ? null : declaration.Expression.Value;
        }

        /// <summary>Sets the property; a null value removes it.</summary>
        public void Set(string name, string val)
        {
            Set(name, val, null);
        }

        /// <summary>
        /// Sets the property, changing <paramref name="declaration"/> if it is given and belongs to this rule (or was removed
        /// from it by an earlier Set, in which case it is put back where it was). A null value removes the declaration:
        /// the given one, or else every declaration of the property.
        /// </summary>
        public void Set(string propertyName, string value, CssDeclarationItem declaration)
        {
            if (declaration != null && declaration.ParentRuleset == this)
            {
                if (value == null)
                {
                    RemoveDeclaration(declaration);
                }
                else
                {
                    declaration.Value = value;
                }
                return;
            }
            if (declaration != null && declaration.ParentRuleset == null && declaration.RemovedFrom == this && value != null)
            {
                declaration.Value = value;
                Declarations.Insert(Math.Min(Math.Max(declaration.RemovedIndex, 0), Declarations.Count), declaration);
                return;
            }
            if (value == null)
            {
                foreach (CssDeclarationItem item in Declarations.Where(x => NameEquals(x.Name, propertyName)).ToList())
                {
                    RemoveDeclaration(item);
                }
                return;
            }
            CssDeclarationItem existing = Find(propertyName);
            if (existing != null)
            {
                existing.Value = value;
            }
            else
            {
                Declarations.Add(CssDeclarationItem.Create(propertyName, value));
            }
        }

        /// <summary>Removes the rule from its stylesheet or @media block.</summary>
        public void Remove()
        {
            if (Owner != null)
            {
                Owner.Remove(this);
            }
        }

        /// <summary>The selectors joined with ", ".</summary>
        public string ToSelectorString()
        {
            return string.Join(", ", Selectors.Select(x => x.ToString()));
        }

        /// <summary>The declarations as "name: value;" joined with spaces, e.g. "color: red; margin: 0;".</summary>
        public string ToBodyString()
        {
            return string.Join(" ", Declarations.Select(x => x.Name + ": " + x.Value + ";"));
        }

        internal CssDeclarationItem Find(string propertyName)
        {
            return Declarations.LastOrDefault(x => NameEquals(x.Name, propertyName));
        }

        internal static bool NameEquals(string a, string b)
        {
            StringComparison comparison = CssData.IsVariableName(a) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return string.Equals(a == null ? null : a.Trim(), b == null ? null : b.Trim(), comparison);
        }

        private void RemoveDeclaration(CssDeclarationItem declaration)
        {
            int index = Declarations.IndexOf(declaration);
            Declarations.RemoveAt(index);
            declaration.RemovedFrom = this;
            declaration.RemovedIndex = index;
        }

        internal override void Write(CssWriter writer)
        {
            writer.WriteRuleset(this);
        }
    }

    /// <summary>The declarations of a rule; keeps each declaration's ParentRuleset up to date.</summary>
    public class CssDeclarationCollection : ObservableCollection<CssDeclarationItem>
    {
        private readonly CssRulesetItem _ruleset;

        internal CssDeclarationCollection(CssRulesetItem ruleset)
        {
            _ruleset = ruleset;
        }

        protected override void InsertItem(int index, CssDeclarationItem item)
        {
            if (item.ParentRuleset != null && item.ParentRuleset != _ruleset)
            {
                item.ParentRuleset.Declarations.Remove(item);
            }
            item.ParentRuleset = _ruleset;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, CssDeclarationItem item)
        {
            this[index].ParentRuleset = null;
            item.ParentRuleset = _ruleset;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].ParentRuleset = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (CssDeclarationItem item in this)
            {
                item.ParentRuleset = null;
            }
            base.ClearItems();
        }
    }

    /// <summary>
    /// A declaration "name: value", where the value may end in "!important".
    /// </summary>
    public class CssDeclarationItem
    {
        private static readonly Regex ImportantRegex = new Regex(@"\s*!\s*important\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        internal CssDeclarationItem(string name, string value)
        {
            Name = name.Trim();
            Value = value;
        }

        /// <summary>A declaration of the kind that fits the property: background, custom property (--name) or plain.</summary>
        internal static CssDeclarationItem Create(string name, string value)
        {
            string trimmed = name.Trim();
            if (CssData.IsVariableName(trimmed))
            {
                return new CssVariableDeclarationItem(trimmed, value);
            }
            if (string.Equals(trimmed, "background", StringComparison.OrdinalIgnoreCase))
            {
                return new CssBackgroundDeclarationItem(trimmed, value);
            }
            return new CssDeclarationItem(trimmed, value);
        }

        /// <summary>The property name; custom properties keep their "--".</summary>
        public string Name { get; private set; }

        /// <summary>The value as written, including a trailing " !important".</summary>
        public string Value
        {
            get { return Important ? Expression.Value + " !important" : Expression.Value; }
            set
            {
                string text = (value ?? string.Empty).Trim();
                Match match = ImportantRegex.Match(text);
                Important = match.Success;
                if (match.Success)
                {
                    text = text.Substring(0, match.Index).Trim();
                }
                Expression = CssExpressionItem.Parse(text);
            }
        }

        public bool Important { get; private set; }

        /// <summary>The value without "!important".</summary>
        public CssExpressionItem Expression { get; private set; }

        /// <summary>The kind of editor the property needs (CssPropertyInfo.CssType); "composite" for an unknown property.</summary>
        public string PropertyType
        {
            get
            {
                CssPropertyInfo info;
                return CssSchemaWrapper.Shared.TryGetValue(Name, out info) ? info.CssType : "composite";
            }
        }

        public CssRulesetItem ParentRuleset { get; internal set; }

        public CssStylesheet Stylesheet
        {
            get { return ParentRuleset == null ? null : ParentRuleset.Stylesheet; }
        }

        /// <summary>A comment written after the declaration (the text between "/*" and "*/"); null if none.</summary>
        public string Comment { get; set; }

        internal CssRulesetItem RemovedFrom { get; set; }

        internal int RemovedIndex { get; set; }

        public override string ToString()
        {
            return Name + ": " + Value;
        }
    }

    /// <summary>A custom property, "--name: value".</summary>
    public class CssVariableDeclarationItem : CssDeclarationItem
    {
        internal CssVariableDeclarationItem(string name, string value)
            : base(name, value)
        {
        }
    }

    /// <summary>
    /// The background shorthand, with its color, image, position and repeat parts picked out of the value.
    /// </summary>
    public class CssBackgroundDeclarationItem : CssDeclarationItem
    {
        private static readonly HashSet<string> RepeatKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "repeat", "repeat-x", "repeat-y", "no-repeat", "space", "round"
        };

        private static readonly HashSet<string> HorizontalKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "left", "right" };
        private static readonly HashSet<string> VerticalKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "top", "bottom" };
        private static readonly HashSet<string> SizeKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "auto", "cover", "contain" };

        internal CssBackgroundDeclarationItem(string name, string value)
            : base(name, value)
        {
        }

        /// <summary>The color part; null if the value has none.</summary>
        public CssExpressionItem BackgroundColor
        {
            get { return Part(Parse().Color); }
        }

        /// <summary>The image part (url(...), a gradient or none); null if the value has none.</summary>
        public CssExpressionItem BackgroundImage
        {
            get { return Part(Parse().Image); }
        }

        /// <summary>The horizontal position; null if the value has none.</summary>
        public CssExpressionItem BackgroundPositionX
        {
            get { return Part(Parse().PositionX); }
        }

        /// <summary>The vertical position; null if the value has none.</summary>
        public CssExpressionItem BackgroundPositionY
        {
            get { return Part(Parse().PositionY); }
        }

        /// <summary>The repeat part (one or two keywords); null if the value has none.</summary>
        public CssExpressionItem BackgroundRepeat
        {
            get { return Part(Parse().Repeat); }
        }

        private static CssExpressionItem Part(string text)
        {
            return text == null ? null : CssExpressionItem.Parse(text);
        }

        private class Parts
        {
            internal string Color;
            internal string Image;
            internal string PositionX;
            internal string PositionY;
            internal string Repeat;
        }

        private Parts Parse()
        {
            Parts parts = new Parts();
            List<string> positions = new List<string>();
            bool inSize = false;
            foreach (string token in CssValueText.SplitTokens(Expression.Value))
            {
                if (token == "/")
                {
                    inSize = true;
                    continue;
                }
                if (inSize)
                {
                    if (SizeKeywords.Contains(token) || CssValueText.IsLength(token))
                    {
                        continue;
                    }
                    inSize = false;
                }
                if (parts.Color == null && CssValueText.IsColor(token))
                {
                    parts.Color = token;
                }
                else if (parts.Image == null && CssValueText.IsImage(token))
                {
                    parts.Image = token;
                }
                else if (RepeatKeywords.Contains(token))
                {
                    parts.Repeat = parts.Repeat == null ? token : parts.Repeat + " " + token;
                }
                else if (HorizontalKeywords.Contains(token) || VerticalKeywords.Contains(token) || token.Equals("center", StringComparison.OrdinalIgnoreCase) || CssValueText.IsLength(token))
                {
                    positions.Add(token);
                }
            }
            if (positions.Count == 1)
            {
                if (VerticalKeywords.Contains(positions[0]))
                {
                    parts.PositionY = positions[0];
                }
                else
                {
                    parts.PositionX = positions[0];
                }
            }
            else if (positions.Count > 1)
            {
                bool swapped = VerticalKeywords.Contains(positions[0]) || HorizontalKeywords.Contains(positions[1]);
                parts.PositionX = swapped ? positions[1] : positions[0];
                parts.PositionY = swapped ? positions[0] : positions[1];
            }
            return parts;
        }
    }

    /// <summary>A value (or a part of one) as text.</summary>
    public class CssExpressionItem
    {
        private readonly string _text;

        public CssExpressionItem(string value)
        {
            _text = value ?? string.Empty;
        }

        public virtual string Value
        {
            get { return _text; }
        }

        public override string ToString()
        {
            return Value;
        }

        /// <summary>A single token ("#fff", "url(a.png)") gives a CssValueExpressionItem, anything else a plain expression.</summary>
        internal static CssExpressionItem Parse(string text)
        {
            string trimmed = (text ?? string.Empty).Trim();
            if (trimmed.Length > 0 && CssValueText.SplitTokens(trimmed).Count == 1)
            {
                return new CssValueExpressionItem(new CssToken(trimmed));
            }
            return new CssExpressionItem(trimmed);
        }
    }

    /// <summary>A value made of one token; changing the token's text changes the value of its declaration.</summary>
    public class CssValueExpressionItem : CssExpressionItem
    {
        public CssValueExpressionItem(CssToken token)
            : base(null)
        {
            Token = token;
        }

        public CssToken Token { get; private set; }

        public override string Value
        {
            get { return Token.Text ?? string.Empty; }
        }
    }

    /// <summary>One token of a value, e.g. "url('a.png')" or "#0066cc".</summary>
    public class CssToken
    {
        public CssToken(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
