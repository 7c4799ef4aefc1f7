using System;
using System.Collections.Generic;
using System.Linq;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.CssEditorKit
{
    /// <summary>
    /// An undoable edit of the stylesheet an editor shows. The stylesheet is the owner of the operation's manager: the
    /// CssEditor uses its document's CssStylesheet.OperationManager as its own.
    /// </summary>
    public abstract class CssEditorChange : Change
    {
        protected CssStylesheet Stylesheet
        {
            get
            {
                CssStylesheet stylesheet = Operation == null || Operation.OperationManager == null ? null : Operation.OperationManager.Owner as CssStylesheet;
                if (stylesheet == null)
                {
                    throw new OperationAppKitException("The change belongs to no stylesheet.");
                }
                return stylesheet;
            }
        }

        /// <summary>The @media blocks of the medium; none for the default medium ("").</summary>
        internal static IEnumerable<CssMedia> MediaBlocks(CssStylesheet stylesheet, string medium)
        {
            string key = CssMedium.NameKey(medium);
            return stylesheet.CollectMedia().Where(x => CssMedium.NameKey(x.MediaString) == key).ToList();
        }
    }

    /// <summary>Adds a rule to a medium: before the first @media block for "", else at the end of the medium's block, which is added if missing.</summary>
    public class AddRuleCssEditorChange : CssEditorChange
    {
        private readonly string _medium;
        private readonly CssRulesetItem _rule;
        private CssMedia _addedMedia;
        private bool _added;

        public AddRuleCssEditorChange(string medium, CssRulesetItem rule)
        {
            _medium = medium;
            _rule = rule;
        }

        public override void Do()
        {
            AddTo(Stylesheet);
        }

        public override void Undo()
        {
            RemoveFrom(Stylesheet);
        }

        /// <summary>Adds the rule unless the medium already has one of the same selectors.</summary>
        internal void AddTo(CssStylesheet stylesheet)
        {
            _added = false;
            _addedMedia = null;
            if (stylesheet.FindRule(_rule.Selectors, _medium) != null)
            {
                return;
            }
            if (CssMedium.NameKey(_medium).Length == 0)
            {
                CssItem firstMedia = stylesheet.Items.FirstOrDefault(x => x is CssMedia);
                stylesheet.Items.Insert(firstMedia == null ? stylesheet.Items.Count : stylesheet.Items.IndexOf(firstMedia), _rule);
            }
            else
            {
                CssMedia media = stylesheet.FindMedium(_medium);
                if (media == null)
                {
                    media = _addedMedia = new CssMedia(_medium);
                    stylesheet.Items.Add(media);
                }
                media.Items.Add(_rule);
            }
            _added = true;
        }

        internal void RemoveFrom(CssStylesheet stylesheet)
        {
            if (_added)
            {
                _rule.Remove();
            }
            if (_addedMedia != null)
            {
                stylesheet.Items.Remove(_addedMedia);
            }
        }
    }

    /// <summary>
    /// Sets a property of the rule of the selectors in a medium (a null value removes it); the rule is added when it is
    /// missing. The pseudo property "Comment" sets the rule's comment. Undo restores the declarations as they were.
    /// </summary>
    public class SetPropertyCssEditorChange : CssEditorChange
    {
        public const string CommentProperty = "Comment";

        private readonly string _medium;
        private readonly List<CssSelectorItem> _selectors;
        private readonly string _propertyName;
        private readonly string _value;
        private readonly CssRulesetItem _ruleset;
        private readonly CssDeclarationItem _declaration;
        private CssRulesetItem _rule;
        private AddRuleCssEditorChange _addRule;
        private List<Tuple<CssDeclarationItem, string>> _oldDeclarations;
        private string _oldComment;

        public SetPropertyCssEditorChange(string medium, CssSelectorItem selector, string propertyName, string value, CssRulesetItem ruleset, CssDeclarationItem declaration)
            : this(medium, new List<CssSelectorItem> { selector }, propertyName, value, ruleset, declaration)
        {
        }

        public SetPropertyCssEditorChange(string medium, List<CssSelectorItem> selectors, string propertyName, string value, CssRulesetItem ruleset, CssDeclarationItem declaration)
        {
            _medium = medium;
            _selectors = selectors;
            _propertyName = propertyName;
            _value = value;
            _ruleset = ruleset;
            _declaration = declaration;
        }

        public override void Do()
        {
            CssStylesheet stylesheet = Stylesheet;
            _addRule = null;
            // A rule of another copy of the stylesheet (the one a topic's layout read) stands for the rule of this one of its own selectors.
            List<CssSelectorItem> selectors = _ruleset != null ? _ruleset.Selectors : _selectors;
            _rule = (_ruleset != null && _ruleset.Stylesheet == stylesheet ? _ruleset : null) ?? stylesheet.FindRule(selectors, _medium);
            if (_rule == null)
            {
                if (_value == null)
                {
                    return;
                }
                _rule = new CssRulesetItem(selectors.ToList());
                _addRule = new AddRuleCssEditorChange(_medium, _rule);
                _addRule.AddTo(stylesheet);
            }
            if (_propertyName == CommentProperty)
            {
                _oldComment = _rule.Comment;
                _rule.Comment = _value;
                return;
            }
            _oldDeclarations = _rule.Declarations.Select(x => Tuple.Create(x, x.Value)).ToList();
            _rule.Set(_propertyName, _value, _declaration);
        }

        public override void Undo()
        {
            if (_rule == null)
            {
                return;
            }
            if (_propertyName == CommentProperty)
            {
                _rule.Comment = _oldComment;
            }
            else
            {
                _rule.Declarations.Clear();
                foreach (Tuple<CssDeclarationItem, string> old in _oldDeclarations)
                {
                    old.Item1.Value = old.Item2;
                    _rule.Declarations.Add(old.Item1);
                }
            }
            if (_addRule != null)
            {
                _addRule.RemoveFrom(Stylesheet);
            }
        }
    }

    /// <summary>
    /// Adds an @media block at InsertIndex among the stylesheet's items (-1: at the end), unless the medium has one; the
    /// default medium ("") always has.
    /// </summary>
    public class AddMediumCssEditorChange : CssEditorChange
    {
        private readonly CssMedia _media;
        private bool _added;

        public AddMediumCssEditorChange(CssMedia medium)
        {
            _media = medium;
            InsertIndex = -1;
        }

        public int InsertIndex { get; set; }

        public override void Do()
        {
            CssStylesheet stylesheet = Stylesheet;
            _added = CssMedium.NameKey(_media.MediaString).Length > 0 && stylesheet.FindMedium(_media.MediaString) == null;
            if (!_added)
            {
                return;
            }
            if (InsertIndex < 0 || InsertIndex > stylesheet.Items.Count)
            {
                stylesheet.Items.Add(_media);
            }
            else
            {
                stylesheet.Items.Insert(InsertIndex, _media);
            }
        }

        public override void Undo()
        {
            if (_added)
            {
                Stylesheet.Items.Remove(_media);
            }
        }
    }

    /// <summary>Renames every @media block of a medium; an empty new name (the default medium's) renames none.</summary>
    public class RenameMediumCssEditorChange : CssEditorChange
    {
        private readonly string _oldMedium;
        private readonly string _newMedium;
        private List<Tuple<CssMedia, string>> _renamed;

        public RenameMediumCssEditorChange(string oldMedium, string newMedium)
        {
            _oldMedium = oldMedium;
            _newMedium = newMedium;
        }

        public override void Do()
        {
            _renamed = CssMedium.NameKey(_newMedium).Length == 0 ? new List<Tuple<CssMedia, string>>()
                : MediaBlocks(Stylesheet, _oldMedium).Select(x => Tuple.Create(x, x.MediaString)).ToList();
            foreach (Tuple<CssMedia, string> media in _renamed)
            {
                media.Item1.MediaString = _newMedium;
            }
        }

        public override void Undo()
        {
            foreach (Tuple<CssMedia, string> media in _renamed)
            {
                media.Item1.MediaString = media.Item2;
            }
        }
    }

    /// <summary>
    /// Removes the rules of a medium: with <see cref="DeleteMedium"/> its @media blocks, else their content (the
    /// top level rules for the default medium). Undo puts them back where they were.
    /// </summary>
    public class ClearMediumCssEditorChange : CssEditorChange
    {
        private readonly string _medium;
        private List<Tuple<CssItemCollection, int, CssItem>> _removed;

        public ClearMediumCssEditorChange(string medium, bool deleteMedium)
        {
            _medium = medium;
            DeleteMedium = deleteMedium;
        }

        public bool DeleteMedium { get; private set; }

        public override void Do()
        {
            CssStylesheet stylesheet = Stylesheet;
            _removed = new List<Tuple<CssItemCollection, int, CssItem>>();
            if (CssMedium.NameKey(_medium).Length == 0)
            {
                RemoveWhere(stylesheet.Items, x => x is CssRulesetItem);
                return;
            }
            foreach (CssMedia media in MediaBlocks(stylesheet, _medium))
            {
                if (DeleteMedium)
                {
                    RemoveWhere(stylesheet.Items, x => x == media);
                }
                else
                {
                    RemoveWhere(media.Items, x => x is CssRulesetItem);
                }
            }
        }

        private void RemoveWhere(CssItemCollection items, Func<CssItem, bool> condition)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (condition(items[i]))
                {
                    _removed.Add(Tuple.Create(items, i, items[i]));
                    items.RemoveAt(i);
                }
            }
        }

        public override void Undo()
        {
            for (int i = _removed.Count - 1; i >= 0; i--)
            {
                _removed[i].Item1.Insert(_removed[i].Item2, _removed[i].Item3);
            }
        }
    }
}
