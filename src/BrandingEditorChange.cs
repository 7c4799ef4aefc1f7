using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;

namespace TELTATRO.CatapultWpfKit
{
    public class BrandingEditorChange : Change
    {
        public BrandingEditor Editor
        {
            get
            {
                return this.Operation.Originator as BrandingEditor;
            }
        }

        public CssStylesheet Stylesheet
        {
            get
            {
                return Editor.Stylesheet;
            }
        }
    }

    public class SetTemplateBrandingEditorChange : BrandingEditorChange
    {
        private BrandingTemplate _template;
        private BrandingTemplate _previousTemplate;

        public SetTemplateBrandingEditorChange(BrandingTemplate template)
        {
            _template = template;
        }

        public override void Do()
        {
            _previousTemplate = Editor.ViewModel.CurrentTemplate;

            Editor.ViewModel.CurrentTemplate = _template;
        }

        public override void Undo()
        {
            Editor.ViewModel.CurrentTemplate = _previousTemplate;
        }
    }

    public class SetPropertyBrandingEditorChange : BrandingEditorChange
    {
        private string _selector;
        private string _propertyName;
        private string _value;
        private string _oldValue;
        private CssDeclarationItem _sourceDeclaration;
        private CssRulesetItem _rule;
        private CssRulesetItem _removeRule;
        private CssDeclarationItem _declaration;

        public SetPropertyBrandingEditorChange(string selector, string propertyName, string value, CssDeclarationItem declaration = null)
        {
            _selector = selector;
            _propertyName = propertyName;
            _value = value;
            _sourceDeclaration = declaration;
        }

        public override void Do()
        {
            var selector = new CssSelectorItem(_selector);
            var ruleset = _sourceDeclaration?.ParentRuleset;

            if (ruleset != null)
            {
                if (ruleset.Stylesheet != this.Stylesheet)
                {
                    // Our ruleset does not belong to the document stylesheet,
                    // so we have to get the matching rule from the document stylesheet
                    var index = ruleset.Stylesheet.AllRules.IndexOf(ruleset);
                    ruleset = this.Stylesheet.AllRules[index];
                }

                _rule = ruleset;
            }

            // If _sourceDeclaration is not part of declarations in _rule that was originally found 
            // (because declaration was not part of the stylesheet), then get the new declaration to edit.
            if (_sourceDeclaration?.ParentRuleset != null && _sourceDeclaration.ParentRuleset != _rule)
            {
                _declaration = _rule.Declarations[_sourceDeclaration.ParentRuleset.Declarations.IndexOf(_sourceDeclaration)];
            }
            else
            {
                _declaration = _sourceDeclaration;
            }

            if (_rule == null)
            {
                _rule = Stylesheet.FindRule(selector);
            }

            if (_rule != null && _propertyName == SetPropertyCssEditorChange.CommentProperty)
            {
                _oldValue = _rule.Comment;
                _rule.Comment = _value;
            }
            else if (_rule != null)
            {
                // We may perform "the same change" multiple times, for instance
                // when we do a search and replace in all files and there are
                // multiple matches within the same file. Since we add the change
                // to the operation each time, we need to handle the Do method
                // simply setting the property to the same value twice and ending of
                // with no change history.
                _oldValue = (_declaration != null) ? _declaration.Value : _rule.LookupNakedString(_propertyName);
                _rule.Set(_propertyName, _value, _declaration);
            }
            else if (selector != null)
            {
                _removeRule = Stylesheet.AddRule(selector);
                _removeRule.Set(_propertyName, _value, null);
            }
        }

        public override void Undo()
        {
            if (_removeRule != null)
            {
                _removeRule.Remove();
                _removeRule = null;
            }
            else if (_propertyName == SetPropertyCssEditorChange.CommentProperty)
            {
                _rule.Comment = _oldValue;
            }
            else
            {
                _rule.Set(_propertyName, _oldValue, _declaration);
            }
        }

        public override void PostDo()
        {
            base.PostDo();

            Editor.UpdateViewModel();
        }

        public override void PostUndo()
        {
            base.PostUndo();

            Editor.UpdateViewModel();
        }
    }
}
