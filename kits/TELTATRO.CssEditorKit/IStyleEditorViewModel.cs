using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.CssEditorKit
{
    /// <summary>
    /// The view model behind the property grids (the stylesheet editor's and the formatting pane's): the selection,
    /// the values of the selected selector, and the writes, which go through the editor of the stylesheet that holds the rule.
    /// </summary>
    public interface IStyleEditorViewModel : INotifyPropertyChanged
    {
        /// <summary>The stylesheet the view model shows.</summary>
        CssStylesheet Stylesheet { get; }

        CssComputedStylesheet ComputedStylesheet { get; }

        string SelectedSelector { get; set; }

        /// <summary>The selected selector as text ("" when none).</summary>
        string SelectedSelectorItem { get; }

        string SelectedMedium { get; set; }

        string SelectedProperty { get; set; }

        StringList SelectedProperties { get; }

        CssEditorSelectionType SelectionType { get; set; }

        string ActivePropertyCategory { get; set; }

        double ScrollPosition { get; set; }

        bool GroupProperties { get; }

        /// <summary>True while a popup sets a value with one click (an enum list).</summary>
        bool OneClickPropertySetMode { get; set; }

        bool SaveNeeded { get; set; }

        /// <summary>The images offered for image values: (caption, url).</summary>
        IList<Tuple<string, string>> Images { get; }

        void BuildImageList();

        void SetSelectedProperties(List<string> propertyNames);

        bool IsAtLeastOneSelectedPropertySet(bool allowStylePropertySet = true);

        void StartDialogOperation();

        void EndDialogOperation(bool dialogChangesAccepted);

        string GetValueString(string medium, string propertyName);

        CssExpressionItem GetValue(string medium, string propertyName, bool prioritizeExactMatch = false);

        /// <summary>The editor of the stylesheet at <paramref name="url"/>, opened if needed.</summary>
        Editor AcquireEditor(IUrl url);

        void SaveEditor(Editor editor);

        /// <summary>The medium a value set for the selector goes to.</summary>
        string MediumToUpdateForSelector(string selector, string value, string medium, Editor editor);

        /// <summary>Adds the change that sets the property to <paramref name="op"/>; a null value removes the property.</summary>
        void SetValue(string propertyName, string val, string selector, string medium, Operation op, Editor e = null, XmlNode node = null, CssRulesetItem ruleset = null, CssDeclarationItem declaration = null);

        /// <summary>Sets the property in an operation of its own.</summary>
        void SaveValue(string propertyName, string val, string selector, string medium, Editor e = null, XmlNode node = null, CssRulesetItem ruleset = null, CssDeclarationItem declaration = null);

        bool TryAddProperty(string propertyName, string value, string selector, string medium, Editor editor, CssRulesetItem ruleset);
    }
}
