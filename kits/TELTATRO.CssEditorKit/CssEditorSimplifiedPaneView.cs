/*
 * Shows a stylesheet as three linked panes: a drop-down of its media, a list of the rules in the
 * chosen medium, and a grid of the chosen rule's declarations. Refresh rebuilds the media list,
 * LoadRules the rule list and LoadProperties the grid, and each step feeds the next. The _loading
 * flag silences the selection events while a list is refilled. When an IStyleEditorViewModel is
 * set, the chosen medium and selector are written to it and read back on the next rebuild, so the
 * selection survives a Refresh. Editing a grid value is deferred and then run as an editor
 * operation.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.ControlsKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorApi;
using TELTATRO.CssKit;

namespace TELTATRO.CssEditorKit
{
    /// <summary>
    /// The simplified view of the stylesheet editor: the media of the stylesheet, the rules of the selected medium and
    /// the declarations of the selected rule in a PropertiesControl. Editing a value (an empty one removes the
    /// declaration) runs a SetPropertyCssEditorChange.
    /// </summary>
    public class CssEditorSimplifiedPaneView : UserControl, ICssEditorView
    {
        /// <summary>
        /// Caption of the first media entry; SelectedMedium turns it back into the empty string
        /// that stands for the default medium.
        /// </summary>
        private const string DefaultMediumCaption = "(default)";

        private readonly ComboBox _media = new ComboBox();
        private readonly ListBox _rules = new ListBox();
        private readonly PropertiesControl _properties = new PropertiesControl();
        private ExpandedStylesheet _document;
        /// <summary>
        /// True while Refresh or LoadRules refills a list, so the SelectedIndexChanged handlers
        /// ignore selections the code itself makes.
        /// </summary>
        private bool _loading;

        public CssEditorSimplifiedPaneView()
        {
            _media.Dock = DockStyle.Top;
            _media.DropDownStyle = ComboBoxStyle.DropDownList;
            _media.SelectedIndexChanged += (sender, e) => OnMediumSelected();
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
            _rules.Dock = DockStyle.Fill;
            _rules.SelectedIndexChanged += (sender, e) => OnRuleSelected();
            _properties.Dock = DockStyle.Fill;
            _properties.ItemValueChanged += Properties_ItemValueChanged;
            split.Panel1.Controls.Add(_rules);
            split.Panel2.Controls.Add(_properties);
            // The fill container is added before the top-docked combo because WinForms docks the
            // last-added control first, so the combo takes the top strip and the split fills what
            // remains.
            Controls.Add(split);
            Controls.Add(_media);
        }

        public Editor Editor { get; set; }

        public CssEditor CssEditor
        {
            // Null when the Editor that is set is not a CssEditor.
            get { return Editor as CssEditor; }
            set { Editor = value; }
        }

        public INotifyPropertyChanged ViewModel { get; set; }

        public string HelpSystemCSHID { get; set; }

        public bool NeedsRefresh { get; set; }

        private IStyleEditorViewModel StyleViewModel
        {
            get { return ViewModel as IStyleEditorViewModel; }
        }

        private string SelectedMedium
        {
            get
            {
                string caption = _media.SelectedItem as string;
                // Both an empty selection and the default caption give the empty string.
                return caption == null || caption == DefaultMediumCaption ? string.Empty : caption;
            }
        }

        private CssRulesetItem SelectedRule
        {
            // The list holds RuleItem wrappers; the result is null when no rule is selected.
            get { return _rules.SelectedItem as RuleItem == null ? null : ((RuleItem)_rules.SelectedItem).Rule; }
        }

        public void Load(ExpandedStylesheet doc)
        {
            _document = doc;
            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();
            if (_document == null)
            {
                return;
            }
            _loading = true;
            // Read before the combo is cleared below, since clearing drops the current selection;
            // the view model's medium wins when a view model is set.
            string medium = StyleViewModel != null ? StyleViewModel.SelectedMedium : SelectedMedium;
            _media.Items.Clear();
            _media.Items.Add(DefaultMediumCaption);
            // The filter runs lazily against the growing item list, so a media string that
            // CollectMedia yields twice is added only once.
            foreach (CssMedia media in _document.Stylesheet.CollectMedia().Where(x => !_media.Items.Contains(x.MediaString)))
            {
                _media.Items.Add(media.MediaString);
            }
            // Index 0 stands for the empty medium. With items (default), screen, print and a
            // medium of "print", index 2 is chosen; if nothing matches, FirstOrDefault gives 0 and
            // the default entry is selected.
            int index = Enumerable.Range(0, _media.Items.Count).FirstOrDefault(i => CssMedium.KeyEquals(i == 0 ? string.Empty : (string)_media.Items[i], medium));
            _media.SelectedIndex = index;
            _loading = false;
            // Called directly because the guarded selection change above never reached
            // OnMediumSelected.
            LoadRules();
        }

        private void LoadRules()
        {
            string selector = StyleViewModel != null ? StyleViewModel.SelectedSelector : null;
            _loading = true;
            _rules.Items.Clear();
            // Rules are matched on the CssMedium.NameKey of their source medium's string (null
            // when the rule has no SourceMedia) against the key of the selected medium.
            string key = CssMedium.NameKey(SelectedMedium);
            foreach (CssRulesetItem rule in _document.Stylesheet.AllRules.Where(x => CssMedium.NameKey(x.SourceMedia == null ? null : x.SourceMedia.MediaString) == key))
            {
                _rules.Items.Add(new RuleItem(rule));
            }
            // Reset before selecting, so the selection below fires OnRuleSelected, which stores
            // the selector in the view model and fills the grid.
            _loading = false;
            // The view model's selector is restored if it exists in this medium; otherwise the
            // first rule is chosen. With no rules nothing is selected and the grid ends up empty.
            if (!TrySelectRule(selector) && _rules.Items.Count > 0)
            {
                _rules.SelectedIndex = 0;
            }
            // Also covers the cases where no selection event fired, such as an empty rule list.
            LoadProperties();
        }

        private bool TrySelectRule(string selector)
        {
            for (int i = 0; i < _rules.Items.Count; i++)
            {
                // Compares the exact selector text, and the first match wins.
                if (((RuleItem)_rules.Items[i]).Rule.ToSelectorString() == selector)
                {
                    _rules.SelectedIndex = i;
                    return true;
                }
            }
            return false;
        }

        private void LoadProperties()
        {
            _properties.Items.Clear();
            CssRulesetItem rule = SelectedRule;
            if (rule != null)
            {
                foreach (CssDeclarationItem declaration in rule.Declarations)
                {
                    // Each declaration becomes an editable row named after its property, so a rule
                    // that declares a name twice gives two rows.
                    _properties.Items.Add(new PropertiesControlLeafItem { Name = declaration.Name, Text = declaration.Name, Value = declaration.Value, AllowEdit = true });
                }
            }
            _properties.RefreshItems();
        }

        private void OnMediumSelected()
        {
            if (_loading)
            {
                return;
            }
            if (StyleViewModel != null)
            {
                StyleViewModel.SelectedMedium = SelectedMedium;
            }
            LoadRules();
        }

        private void OnRuleSelected()
        {
            if (_loading)
            {
                return;
            }
            if (StyleViewModel != null && SelectedRule != null)
            {
                StyleViewModel.SelectedSelector = SelectedRule.ToSelectorString();
            }
            LoadProperties();
        }

        private void Properties_ItemValueChanged(object sender, PropertiesControlLeafItem item)
        {
            CssRulesetItem rule = SelectedRule;
            if (rule == null || Editor == null)
            {
                return;
            }
            // the operation rebuilds the grid, which must wait until the grid's cell event has ended
            BeginInvoke(new Action(() =>
            {
                // SelectedMedium is read when the deferred action runs, while the rule was
                // captured when the event fired.
                Operation op = Editor.StartOperation("Set " + item.Name);
                // A blank or whitespace value is passed as null, which removes the declaration;
                // for example, clearing the value of color deletes it from the rule.
                op.AddChange(new SetPropertyCssEditorChange(SelectedMedium, rule.Selectors, item.Name, string.IsNullOrWhiteSpace(item.Value) ? null : item.Value, rule, null));
                op.Run();
            }));
        }

        public bool TryToSelect(string sel, bool checkStyleFilter = false)
        {
            // Looks only among the rules of the medium now shown, by exact selector text.
            return TrySelectRule(sel);
        }

        public void SelectPrimary()
        {
            _rules.Focus();
        }

        public void ReloadTagTree()
        {
        }

        public void RefreshMedia()
        {
        }

        public void HideView()
        {
            Visible = false;
        }

        public void ShowView()
        {
            Visible = true;
        }

        public void AddPropertyBagChanges(Operation op, PropertyBag bag)
        {
        }

        public void ClearCache()
        {
        }

        public void EndEditing()
        {
        }

        public void Load(IUrl url)
        {
        }

        public void Reload(Selection sel)
        {
            // Rebuilds everything from the document and restores the selection from the view
            // model.
            Refresh();
        }

        public void OnFileSystemChangedOutside(FileSystemEventArgs e)
        {
        }

        public void LoadSettings(Registry reg)
        {
        }

        public void SaveSettings(Registry reg)
        {
        }

        /// <summary>
        /// Wraps a rule so the list box shows its selector text through ToString, while
        /// SelectedRule can still get the rule back.
        /// </summary>
        private class RuleItem
        {
            public RuleItem(CssRulesetItem rule)
            {
                Rule = rule;
            }

            public CssRulesetItem Rule { get; private set; }

            public override string ToString()
            {
                return Rule.ToSelectorString();
            }
        }
    }
}
