using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// A stylesheet: rules of the default medium, @media blocks with their rules, comments, and other at-rules kept as text.
    /// </summary>
    public class CssStylesheet
    {
        /// <summary>The comment that keeps BrandingTemplateUrl in the file: "/* branding-template: &lt;folder&gt; */".</summary>
        internal const string BrandingTemplateMarker = "branding-template:";

        private OperationManager _operationManager;

        public CssStylesheet()
        {
            Items = new CssItemCollection(this, null);
        }

        /// <summary>The top level items in file order.</summary>
        public CssItemCollection Items { get; private set; }

        /// <summary>The file the stylesheet was loaded from.</summary>
        public IUrl SourceUrl { get; set; }

        /// <summary>The url relative links in the stylesheet are resolved against (the folder of SourceUrl); null without SourceUrl.</summary>
        public IUrl BaseUrl
        {
            get { return SourceUrl == null ? null : SourceUrl.ToBaseUrl(); }
        }

        /// <summary>The branding template (a folder) the stylesheet was made from; written to and read from the file.</summary>
        public string BrandingTemplateUrl { get; set; }

        /// <summary>The undo history of edits to this stylesheet.</summary>
        public OperationManager OperationManager
        {
            get
            {
                if (_operationManager == null)
                {
                    _operationManager = new OperationManager(this);
                }
                return _operationManager;
            }
        }

        /// <summary>Every rule, in file order, including the rules inside @media blocks.</summary>
        public IList<CssRulesetItem> AllRules
        {
            get
            {
                List<CssRulesetItem> rules = new List<CssRulesetItem>();
                foreach (CssItem item in Items)
                {
                    if (item is CssRulesetItem)
                    {
                        rules.Add((CssRulesetItem)item);
                    }
                    else if (item is CssMedia)
                    {
                        rules.AddRange(((CssMedia)item).Rules);
                    }
                }
                return rules;
            }
        }

        /// <summary>
        /// Replaces the content with the file at <paramref name="url"/>. A file that cannot be read leaves the stylesheet
        /// empty, or throws if <paramref name="throwIfUnreadable"/> is set.
        /// </summary>
        public void Load(IUrl url, bool throwIfUnreadable)
        {
            Items.Clear();
            BrandingTemplateUrl = null;
            SourceUrl = url;
            string text;
            try
            {
                text = File.ReadAllText(url.ToFileSystemPath());
            }
            catch (Exception e) when (!throwIfUnreadable && (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException))
            {
                text = string.Empty;
            }
            CssReader.ReadStylesheet(text, Items);
            CssCommentItem first = Items.FirstOrDefault() as CssCommentItem;
            if (first != null && first.Text.Trim().StartsWith(BrandingTemplateMarker, StringComparison.OrdinalIgnoreCase))
            {
                BrandingTemplateUrl = first.Text.Trim().Substring(BrandingTemplateMarker.Length).Trim();
                Items.Remove(first);
            }
        }

        /// <summary>Writes the stylesheet; <paramref name="writeMetaData"/> adds the BrandingTemplateUrl comment at the top.</summary>
        public void Write(CssWriter writer, bool writeMetaData)
        {
            writer.WriteStylesheet(this, writeMetaData);
        }

        /// <summary>The rule of the default medium whose selector list is exactly <paramref name="selector"/>; null if none.</summary>
        public CssRulesetItem FindRule(CssSelectorItem selector)
        {
            return FindRule(selector, false);
        }

        /// <summary>The first rule whose selector list is exactly <paramref name="selector"/>, in the default medium, then (if <paramref name="includeMedia"/>) in the @media blocks.</summary>
        public CssRulesetItem FindRule(CssSelectorItem selector, bool includeMedia)
        {
            if (selector == null)
            {
                return null;
            }
            string key = selector.ToString();
            IEnumerable<CssRulesetItem> rules = includeMedia ? AllRules.OrderBy(x => x.SourceMedia == null ? 0 : 1) : RulesIn(string.Empty);
            return rules.FirstOrDefault(x => x.ToSelectorString() == key);
        }

        /// <summary>The first rule of the medium whose selector list is <paramref name="selectors"/>; null if none.</summary>
        public CssRulesetItem FindRule(List<CssSelectorItem> selectors, string medium)
        {
            if (selectors == null || selectors.Count == 0)
            {
                return null;
            }
            string key = string.Join(", ", selectors.Select(x => x.ToString()));
            return RulesIn(medium).FirstOrDefault(x => x.ToSelectorString() == key);
        }

        /// <summary>Adds an empty rule to the default medium, before the first @media block.</summary>
        public CssRulesetItem AddRule(CssSelectorItem selector)
        {
            return AddRule(string.Empty, selector);
        }

        /// <summary>Adds an empty rule to the medium: before the first @media block for the default medium (""), else at the end of the medium's block, which is added if missing.</summary>
        public CssRulesetItem AddRule(string medium, CssSelectorItem selectorItem)
        {
            CssRulesetItem rule = new CssRulesetItem(selectorItem);
            if (CssMedium.NameKey(medium).Length == 0)
            {
                CssItem firstMedia = Items.FirstOrDefault(x => x is CssMedia);
                Items.Insert(firstMedia == null ? Items.Count : Items.IndexOf(firstMedia), rule);
            }
            else
            {
                CssMedia media = FindMedium(medium);
                if (media == null)
                {
                    media = new CssMedia(medium);
                    Items.Add(media);
                }
                media.Items.Add(rule);
            }
            return rule;
        }

        /// <summary>The first @media block of the medium (compared by CssMedium.NameKey); null if none.</summary>
        public CssMedia FindMedium(string oldMedium)
        {
            string key = CssMedium.NameKey(oldMedium);
            if (key.Length == 0)
            {
                return null;
            }
            return Items.OfType<CssMedia>().FirstOrDefault(x => CssMedium.NameKey(x.MediaString) == key);
        }

        /// <summary>The @media blocks in file order.</summary>
        public List<CssMedia> CollectMedia()
        {
            return Items.OfType<CssMedia>().ToList();
        }

        /// <summary>Adds the names of the properties that this stylesheet's rules of the medium set for the element the selector describes.</summary>
        public void CollectUsedProperties(StringList ruleNames, string medium, CssSelectorItem selector)
        {
            if (selector == null || !selector.IsValid)
            {
                return;
            }
            CssElement element = CssElement.FromSelector(selector);
            foreach (CssRulesetItem rule in RulesIn(medium))
            {
                if (rule.Selectors.Any(x => x.Matches(element)))
                {
                    foreach (CssDeclarationItem declaration in rule.Declarations)
                    {
                        ruleNames.AddUnique(declaration.Name);
                    }
                }
            }
        }

        /// <summary>True for a table style: a .css file kept in a folder named "TableStyles".</summary>
        public static bool IsTableStyle(IUrl url)
        {
            if (url == null || !url.HasExtensionIn("css"))
            {
                return false;
            }
            string path = url.ToFileSystemPath() ?? url.ToString();
            string[] segments = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            return segments.Take(segments.Length - 1).Any(x => x.Equals("TableStyles", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The rules of the medium: the top level rules for "", else the rules of the medium's @media blocks.</summary>
        internal IEnumerable<CssRulesetItem> RulesIn(string medium)
        {
            string key = CssMedium.NameKey(medium);
            if (key.Length == 0)
            {
                return Items.OfType<CssRulesetItem>();
            }
            return Items.OfType<CssMedia>().Where(x => CssMedium.NameKey(x.MediaString) == key).SelectMany(x => x.Rules);
        }
    }
}
