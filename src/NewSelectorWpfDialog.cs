/*
 * Builds a CSS selector string from an HTML element combo, class and ID boxes, pseudo class and
 * pseudo element combos, or a free-typed selector box, and keeps both views in step. Field edits
 * go to UpdateSelectorString, which composes the text and writes it into the selector box. Edits
 * to that box go to ParseSelectorString, which splits the parsed selector back into the fields.
 * Two flags, _parsingSelector and _selectorStringChanging, stop each direction from triggering the
 * other. On OK, ValidateSelector checks the identifiers, the syntax and duplicates in the editor's
 * stylesheet, and TryToAdd puts the selector and any comment into StringResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.WpfKit;

namespace TELTATRO.CatapultWpfKit
{
    public partial class NewSelectorWpfDialog : WpfDialog
    {
        #region Fields

        /// <summary>
        /// Source of the editor whose element list, pseudo class list and stylesheet the dialog
        /// reads; most methods assume it is set before the window loads.
        /// </summary>
        private CssEditorViewModel _viewModel;
        /// <summary>
        /// Window height while the advanced options are shown; the collapsed value matches the
        /// Height and MinHeight set in the XAML.
        /// </summary>
        private int _expandedHeight = 445;
        private int _collapsedHeight = 205;
        /// <summary>
        /// True while ParseSelectorString writes into the input controls, so their change events do
        /// not rebuild the selector text mid-parse.
        /// </summary>
        private bool _parsingSelector = false;
        /// <summary>
        /// True while UpdateSelectorString writes SelectorString, so AdvancedSelector_TextChanged
        /// does not parse the text back into the fields it came from.
        /// </summary>
        private bool _selectorStringChanging = false;
        /// <summary>
        /// Lazily built item list for the element combo; once built it is never rebuilt, even if
        /// ViewModel changes later.
        /// </summary>
        private List<string> _htmlElements;

        #endregion

        #region Captions

        /// <summary>
        /// The XAML binds to these captions through DataContext = this, so they must stay public
        /// properties.
        /// </summary>
        public string WindowCaption => S.Get(60, @"New Selector");
        public string InstructionsText => S.Get(61, @"Manually add selector or choose Options.");
        public string HtmlElementCaption => S.Get(62, @"HTML Element");
        public string ClassNameCaption => S.Get(63, @"Class Name");
        public string ExpanderCaption => S.Get(64, @"Advanced Options");
        public string AdvancedSelectorCaption => S.Get(65, @" Advanced Selector");
        public string PseudoClassCaption => S.Get(66, @"Pseudo Class");
        public string PseudoElementCaption => S.Get(67, @"Pseudo Element");
        public string PseudoExpressionCaption => S.Get(68, @"Pseudo Class Expression");
        public string IdentifierCaption => S.Get(69, @"Identifier (ID)");
        public string CommentsCaption => S.Get(70, @"Comments");
        public string AddCaption => SharedStrings.DialogOK;
        public string CancelCaption => SharedStrings.DialogCancel;

        #endregion
        #region Properties

        /// <summary>
        /// The setter only swaps the reference; nothing bound or cached is refreshed when it
        /// changes.
        /// </summary>
        public CssEditorViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                if (_viewModel != value)
                {
                    _viewModel = value;
                }
            }
        }

        /// <summary>
        /// Null when no view model was given, and several methods then dereference it without a
        /// check.
        /// </summary>
        public CssEditor Editor
        {
            get { return ViewModel == null ? null : ViewModel.CssEditor; }
        }

        /// <summary>
        /// Set only by TryToAdd on success: the selector, optionally followed by the comment
        /// separator and comment text.
        /// </summary>
        public string StringResult { get; set; }

        #endregion
        #region Public properties

        // Lets the caller choose which control gets focus when the dialog opens ("id", "pseudo", or the class name by default).
        public string FocusedControl { get; set; }

        /// <summary>
        /// Setting this also sizes the window, unlike toggling the expander by mouse, which goes
        /// through the Expanded and Collapsed handlers.
        /// </summary>
        public bool ShowAdvanced
        {
            get { return advancedOptionsExpander.IsExpanded; }
            set
            {
                advancedOptionsExpander.IsExpanded = value;

                if (advancedOptionsExpander.IsExpanded)
                {
                    this.Height = _expandedHeight;
                }
                else
                {
                    this.Height = _collapsedHeight;
                }
            }
        }

        /// <summary>
        /// Index 0 is always the "(generic)" entry, which the rest of the code treats as "no
        /// element"; real element names start at index 1.
        /// </summary>
        public List<string> HtmlElements
        {
            get
            {
                if (_htmlElements == null)
                {
                    _htmlElements = new List<string>();
                    // This entry must stay first: UpdateSelectorString skips index 0, and
                    // ParseSelectorString selects index 0 to mean generic.
                    _htmlElements.Add(S.Get(71, "(generic)"));
                    _htmlElements.AddRange(Editor.HtmlElements);
                }

                return _htmlElements;
            }
        }

        /// <summary>
        /// The items of the pseudo class and pseudo element combos: lower case, without the colon.
        /// </summary>
        public string[] PseudoClasses { get; } = { "active", "checked", "disabled", "empty", "enabled", "first-child", "first-of-type", "focus", "hover", "lang", "last-child", "last-of-type", "link", "not", "nth-child", "nth-last-child", "nth-last-of-type", "nth-of-type", "only-child", "only-of-type", "root", "target", "visited" };
        public string[] PseudoElements { get; } = { "after", "before", "first-letter", "first-line", "marker", "placeholder", "selection" };

        public string SelectorString
        {
            get
            {
                return advancedSelectorTextBox.Text;
            }

            set
            {
                advancedSelectorTextBox.Text = value;
            }
        }

        #endregion
        #region Construction

        /// <summary>
        /// Passing no view model leaves Editor null, and the element list binding would then fail
        /// when it reads Editor.HtmlElements.
        /// </summary>
        public NewSelectorWpfDialog(CssEditorViewModel viewModel = null)
            : base()
        {
            this.HelpSystemCSHID = "New_Style_Dialog";
            _viewModel = viewModel;

            // Set before InitializeComponent so the bindings in the XAML resolve against this
            // dialog as soon as it is built.
            this.DataContext = this;

            InitializeComponent();

            // The XAML handler is detached around the initial selection so that choosing
            // "(generic)" does not run UpdateSelectorString before the window is shown.
            htmlElementCombo.SelectionChanged -= InputControl_ValueChanged;
            htmlElementCombo.SelectedIndex = 0;
            htmlElementCombo.SelectionChanged += InputControl_ValueChanged;

            // Focus and the paste hook wait for Loaded because the controls cannot take focus
            // before then.
            this.Loaded += NewSelectorWpfDialog_Loaded;
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Chooses the first focused control from FocusedControl and selects any existing text so
        /// typing replaces it.
        /// </summary>
        private void NewSelectorWpfDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.FocusedControl == @"id")
            {
                idTextBox.Focus();
                idTextBox.Select(0, idTextBox.Text.Length);
            }
            else if (this.FocusedControl == "pseudo")
            {
                pseudoClassCombo.Focus();
            }
            else
            {
                classNameTextBox.Focus();
                classNameTextBox.Select(0, classNameTextBox.Text.Length);
            }

            // Only the class name box gets the paste hook.
            DataObject.AddPastingHandler(classNameTextBox, OnPaste);
        }

        /// <summary>
        /// Replaces pasted text with just its class name when the clipboard holds a whole CSS rule;
        /// any other text is pasted unchanged.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Without Unicode text there is nothing to parse, so the default paste goes ahead.
            if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true) == false)
            {
                return;
            }

            var rule = CssReader.TryParseRule(e.SourceDataObject.GetData(DataFormats.UnicodeText) as string);

            // Every link in the chain is checked because the parser returns null for text that is
            // not a rule, and a rule may have no class.
            if (rule != null && rule.PrimarySelector != null && rule.PrimarySelector.PrimarySelector != null && rule.PrimarySelector.PrimarySelector.PrimaryClass != null)
            {
                var dataObject = new DataObject(DataFormats.UnicodeText, rule.PrimarySelector.PrimarySelector.PrimaryClass);
                e.DataObject = dataObject;
            }
        }

        /// <summary>
        /// Clears all input fields.
        /// </summary>
        private void ClearAllFields()
        {
            // Clear all combo boxes
            htmlElementCombo.SelectedIndex = -1;

            // Clear textboxes
            classNameTextBox.Text = String.Empty;
            idTextBox.Text = String.Empty;
            // Index -1 means nothing is selected, so UpdateSelectorString leaves out the pseudo
            // class and pseudo element parts.
            pseudoClassCombo.SelectedIndex = -1;
            pseudoElementCombo.SelectedIndex = -1;
        }

        /// <summary>
        /// Parses the SelectorString into the input controls, optionally allowing no resetting of the controls before parsing.
        /// </summary>
        /// <param name="updateFields">Whether to reset the input controls before parsing.</param>
        private void ParseSelectorString(bool updateFields = true)
        {
            // Set first because ClearAllFields and every assignment below fire the XAML change
            // handlers, which check this flag.
            _parsingSelector = true;

            errorTextBox.Text = String.Empty;

            if (updateFields == true)
            {
                ClearAllFields();
            }

            // When updateFields is false this method only clears the error text, refreshes the
            // pseudo expression state and sets the OK button; every field write below is skipped.
            string selectorText = SelectorString.Trim();
            string tryParse = selectorText.ToAlphaNumericString("_");
            // Null when the text is not a selector the parser accepts; the field-filling branch is
            // then skipped and the fields stay cleared.
            CssSelectorItem selector = CssReader.TryParseSelector(selectorText);

            if (selectorText.IsNullOrWhiteSpace() || (tryParse.IsNullOrWhiteSpace() && SelectorString != "*"))
            {
                // When parsing the selector string, anything that doesn't result in identifiers will just be treated as a css selector too complex for simple selector dialog.
                //  If the selector was blank or had no letters or numbers, we want the Html element selected, thus the generic state of the control (when the dialog was created).
                if (updateFields == true)
                {
                    htmlElementCombo.SelectedIndex = 0; // this is the "(generic)" item
                }
            }
            else if (selectorText == "*") // not technically html element, but let's leave the item as "(generic)"
            {
                if (updateFields == true)
                {
                    htmlElementCombo.SelectedIndex = 0; // this is the "(generic)" item
                }
            }
            else if (selector != null && selector.PrimarySelector != null)
            {
                // Html Element
                if (selector.PrimarySelector.Name.IsNullOrWhiteSpace() == false)
                {
                    // The match ignores case, and SelectedItem is then set to the list's spelling,
                    // so "DIV" selects the list's "div".
                    if (Editor.HtmlElements.Contains(selector.PrimarySelector.Name, StringComparer.OrdinalIgnoreCase))
                    {
                        if (updateFields == true)
                        {
                            htmlElementCombo.SelectedItem = Editor.HtmlElements.First(x => string.Equals(x, selector.PrimarySelector.Name, StringComparison.OrdinalIgnoreCase));
                        }
                    }
                    else
                    {
                        if (updateFields == true)
                        {
                            htmlElementCombo.SelectedIndex = 0; // generic
                        }
                    }
                }

                // Class Name
                if (selector.PrimarySelector.PrimaryClass.IsNullOrWhiteSpace() == false)
                {
                    if (updateFields == true)
                    {
                        classNameTextBox.Text = selector.PrimarySelector.PrimaryClass;
                    }
                }
                // Identifier (ID)
                if (selector.PrimarySelector.PrimaryId.IsNullOrWhiteSpace() == false)
                {
                    if (updateFields == true)
                    {
                        idTextBox.Text = selector.PrimarySelector.PrimaryId;
                    }
                }

                // PseudoClass
                if (selector.PrimarySelector.PrimaryPseudoClass.IsNullOrWhiteSpace() == false)
                {
                    // Lowercased so the match against the combo items ignores case; for example
                    // ":HOVER" selects the "hover" item.
                    string pseudoClass = selector.PrimarySelector.PrimaryPseudoClass.ToLower();
                    string pseudoClassExpression = null;

                    if (pseudoClass.Contains('('))
                    {
                        // For "nth-child(2n+1)" the parts are "nth-child" and "2n+1)", and the
                        // trailing parenthesis is then dropped, leaving "2n+1" as the expression.
                        var parts = pseudoClass.Split('(');

                        if (parts.Length > 1)
                        {
                            pseudoClassExpression = parts[1];
                            pseudoClass = parts[0];

                            if (pseudoClassExpression.Length > 0 && pseudoClassExpression.Last() == ')')
                            {
                                pseudoClassExpression = pseudoClassExpression.Truncate(pseudoClassExpression.Length - 1);
                            }
                        }
                    }

                    // A pseudo class missing from the combo leaves nothing selected rather than
                    // adding a new item.
                    if (this.pseudoClassCombo.Items.Contains(pseudoClass))
                    {
                        if (updateFields == true)
                        {
                            pseudoClassCombo.SelectedItem = pseudoClass;
                        }
                    }
                    else
                    {
                        if (updateFields == true)
                        {
                            pseudoClassCombo.SelectedIndex = -1;
                        }
                    }

                    if (pseudoClassExpression != null && pseudoClassExpression.Length > 0)
                    {
                        if (updateFields == true)
                        {
                            pseudoExpressionTextBox.Text = pseudoClassExpression;
                        }
                    }
                }

                // PseudoElements

                if (selector.PrimarySelector.Pseudos != null && selector.PrimarySelector.Pseudos.Count > 0)
                {
                    if (updateFields == true)
                    {
                        pseudoElementCombo.SelectedIndex = -1;
                    }

                    // Each match overwrites the last, so when several pseudo elements are listed
                    // the last one in the combo wins.
                    foreach (var t in selector.PrimarySelector.Pseudos)
                    {
                        if (pseudoElementCombo.Items.Contains(t.ToLower()))
                        {
                            if (updateFields == true)
                            {
                                pseudoElementCombo.SelectedItem = t.ToLower();
                            }
                        }
                    }
                }
            }

            // Runs after the combos are set, so the expression box is editable only for the pseudo
            // class just selected.
            SetPseudoExpressionState();

            _parsingSelector = false;

            // OK is disabled only when the element combo has no selected value and the text is
            // blank; a blank selector with "(generic)" selected leaves it enabled.
            if (_okButton != null)
            {
                _okButton.IsEnabled = (htmlElementCombo.SelectedValue == null && selectorText.IsNullOrWhiteSpace()) ? false : true;
            }
        }

        /// <summary>
        /// Updates the SelectorString by parsing out the input controls.
        /// </summary>
        private void UpdateSelectorString()
        {
            // Raised before SelectorString is written, so the TextChanged handler on the selector
            // box does not parse the composed text back into the fields.
            _selectorStringChanging = true;
            string newSelector;

            // Tag Name
            string tagName = string.Empty;
            string id = string.Empty;
            string className = string.Empty;
            string pseudoClass = string.Empty;
            string pseudoClassExpression = string.Empty;
            string pseudoElement = string.Empty;

            // Index 0 is "(generic)" and adds no tag, so a class "btn" alone yields ".btn".
            if (htmlElementCombo.SelectedIndex > 0)
            {
                tagName = htmlElementCombo.SelectedItem as string;
            }

            if (classNameTextBox.Text.Length > 0)
            {
                className = "." + classNameTextBox.Text;
            }

            if (idTextBox.Text.Length > 0)
            {
                id = "#" + idTextBox.Text;
            }

            if (pseudoClassCombo.SelectedIndex >= 0)
            {
                // The expression is wrapped in parentheses only when a pseudo class is selected,
                // so text left in the expression box is ignored otherwise.
                pseudoClass = ":" + pseudoClassCombo.SelectedItem; 
                
                if (pseudoExpressionTextBox.Text.Length > 0)
                {
                    pseudoClassExpression = "(" + pseudoExpressionTextBox.Text + ")";                    
                }
            }

            if (pseudoElementCombo.SelectedIndex >= 0)
            {
                pseudoElement = "::" + pseudoElementCombo.SelectedItem;
            }

            // Fixed order: tag, ID, class, pseudo class, expression, pseudo element; for example
            // "div", "main", "btn", "nth-child", "2" and "before" give
            // "div#main.btn:nth-child(2)::before".
            newSelector = tagName + id + className + pseudoClass + pseudoClassExpression + pseudoElement;
            this.SelectorString = newSelector;
            _selectorStringChanging = false;

            // Called with false so the fields just edited are not cleared; it only refreshes the
            // error text, the expression state and the OK button.
            ParseSelectorString(false);
        }

        /// <summary>
        /// Sets the state of the PseudoExpression controls (Label and TextBox) based on the selected PseudoClass.
        /// </summary>
        private void SetPseudoExpressionState()
        {            
            // Null when no pseudo class is selected, which the check below treats as not taking an
            // expression.
            var pseudoClass = pseudoClassCombo.SelectedItem == null ? null : pseudoClassCombo.SelectedItem.ToString();

            if (pseudoClass.IsNullOrWhiteSpace() == false && Editor.PseudoClassesWithExpressions.Contains(pseudoClass))
            {
                pseudoExpressionLabel.IsEnabled = true;
                pseudoExpressionTextBox.IsReadOnly = false;               
            }
            else
            {
                pseudoExpressionLabel.IsEnabled = false;
                pseudoExpressionTextBox.IsReadOnly = true;
            }

            // The expression box is a tab stop only while it is visible and editable, so Tab skips
            // it when the expander is collapsed or the box is read-only.
            pseudoExpressionTextBox.IsTabStop = (advancedOptionsExpander.IsExpanded && pseudoExpressionTextBox.IsReadOnly == false);
        }

        /// <summary>
        /// Returns true if the class name, ID and HTML element are valid identifiers and the selector is valid and not yet in the stylesheet.
        /// </summary>
        private bool ValidateSelector()
        {
            // validate the class name
            if (classNameTextBox.Text.IsNullOrWhiteSpace() == false)
            {
                // The checks run in order and stop at the first failure, so only one error shows
                // at a time.
                var validate = new IdentifierValidator(S.Get(72, "Class"), false);

                if (validate.TryValidate(classNameTextBox.Text) == false)
                {
                    errorTextBox.Text = "* " + validate.LastExceptionString;
                    return false;
                }
            }

            // validate the id
            if (idTextBox.Text.IsNullOrWhiteSpace() == false)
            {
                var validate = new IdentifierValidator(S.Get(73, "ID"), false);

                if (validate.TryValidate(idTextBox.Text) == false)
                {
                    errorTextBox.Text = "* " + validate.LastExceptionString;
                    return false;
                }
            }

            // validate the HTMl element
            if (htmlElementCombo.Text.IsNullOrWhiteSpace() == false && htmlElementCombo.SelectedIndex != 0)
            {
                // See if its a legal identifier in case the user type it in.
                var validate = new IdentifierValidator(S.Get(74, "HTML Element"), false);
                validate.IsHtmlElement = true;

                if (validate.TryValidate(htmlElementCombo.Text) == false)
                {
                    errorTextBox.Text = "* " + validate.LastExceptionString;
                    return false;
                }
            }

            // The selector is rebuilt from its text, not from the fields, so a hand-typed selector
            // is checked the same way.
            var cssSelectorItem = CssReader.TryParseSelector(this.SelectorString);

            // Checks run blank, then syntax, then duplicate rule, then bare element; the syntax
            // check compares trimmed lengths, so any characters the parser drops or adds when
            // printing the selector count as invalid syntax.
            if (this.SelectorString.IsNullOrWhiteSpace())
            {
                errorTextBox.Text = "* " + S.Get(75, "The selector can not be blank.");
                return false;
            }
            else if (cssSelectorItem == null || cssSelectorItem.ToString().Trim().Length != this.SelectorString.Trim().Length)
            {
                errorTextBox.Text = "* " + S.Get(76, "Invalid selector syntax") + " (" + this.SelectorString + ")";
                return false;
            }
            else if (this.Editor != null && this.Editor.Document.Stylesheet.FindRule(cssSelectorItem, true) != null)
            {
                // Skipped when there is no editor, since there is then no stylesheet to search.
                errorTextBox.Text = "* " + S.Get(77, "Stylesheet already contains selector") + " (" + cssSelectorItem.ToString() + ")";
                return false;
            }
            else if (HtmlElements.Contains(cssSelectorItem.ToString().Trim()))
            {
                // Rejects a selector that is only an element name from the list, such as "p"; the
                // list also holds "(generic)", so that text is rejected here too.
                errorTextBox.Text = "* " + S.Get(96, "Stylesheet already contains basic selector") + " (" + cssSelectorItem.ToString() + ")";
                return false;
            }

            return true;
        }

        #endregion
        #region Base class event handlers

        protected override void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Dialog was cancelled, no data is to be provided.
            this.DialogResult = false;
        }

        /// <summary>
        /// OK runs validation first; on failure the dialog stays open with the error showing.
        /// </summary>
        protected override void SaveAndClose_Click(object sender, RoutedEventArgs e)
        {
            TryToAdd();
        }

        #endregion
        #region Private UI event handlers
       
        /// <summary>
        /// Attempts to add the Rule.
        /// </summary>
        private void TryToAdd()
        {
            // ValidateSelector writes its own message to errorTextBox, so a failure needs no more
            // handling here.
            if (this.ValidateSelector() == true)
            {
                // success!

                // Add comments if supplied
                string commentsString = null;

                if (commentsTextBox.Text.IsNullOrWhiteSpace() == false)
                {
                    // The separator lets the caller split the comment from the selector; without a
                    // comment StringResult is the selector alone.
                    commentsString = "¬" + commentsTextBox.Text;
                }

                // Setting DialogResult to true closes a window shown with ShowDialog and returns
                // true to the caller.
                this.StringResult = this.SelectorString + commentsString;
                // Close the dialog
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Shared handler for the element and pseudo combos and the field text boxes; it ignores
        /// changes made while a parse is writing into them.
        /// </summary>
        private void InputControl_ValueChanged(object sender, EventArgs e)
        {            
            if (this._parsingSelector == false)
            {
                UpdateSelectorString();
            }
        }

        /// <summary>
        /// Handles text typed into an editable combo: exact matches become a selection, whose
        /// SelectionChanged rebuilds the selector, and other text rebuilds it directly.
        /// </summary>
        private void Control_TextInput(object sender, TextCompositionEventArgs e)
        {
            if (this._parsingSelector == false)
            {
                var comboBox = sender as ComboBox;

                if (comboBox != null)
                {
                    // Items.Contains compares the strings exactly, so typed text that differs from
                    // an item only by case is not selected.
                    if (comboBox.Items.Contains(comboBox.Text))
                    {
                        comboBox.SelectedItem = comboBox.Text;
                    }
                    else
                    {
                        UpdateSelectorString();
                    }
                }
            }
        }

        /// <summary>
        /// Used to support editing of the Selector TextBox, and updating the input boxes (HTML element, class name, id, pseudo class and pseudo element).
        /// </summary>
        private void AdvancedSelector_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skipped while UpdateSelectorString writes the box, so composing from the fields does
            // not clear them again.
            if (_selectorStringChanging == false)
            {
                var selectorText = advancedSelectorTextBox.Text;
                bool resetFields = true;

                // Single characters always reset the fields; longer text ending in a letter, digit
                // or ")" counts as complete, so "a.b" resets and refills the fields while "a."
                // leaves them as they are.
                if (selectorText.Length > 1)
                {
                    var last = selectorText[selectorText.Length - 1];

                    // don't update input fields if input is only partially complete
                    if (char.IsLetterOrDigit(last) == false && last != ')')
                    {
                        // Without a reset the parse leaves the fields alone, so a half-typed
                        // selector does not blank them while the user types.
                        resetFields = false;
                    }
                }

                ParseSelectorString(resetFields);
            }
        }

        /// <summary>
        /// Handles the Collapsed event of the Expander control. Resizes the form to its smaller size.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            // Sets MinHeight too, so the window cannot be dragged back to the expanded height.
            this.Height = this.MinHeight = _collapsedHeight;
        }

        /// <summary>
        /// Handles the Expanded event of the Expander control. Raises the minimum height of the form to its larger size.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Only MinHeight is set; raising it above the current Height makes WPF grow the window
            // to the expanded size.
            this.MinHeight = _expandedHeight;
        }

        /// <summary>
        /// Checks if enter was hit while the Expander is focused and toggles ShowAdvanced if true. 
        /// </summary>
        private void Expander_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && advancedOptionsExpander.IsFocused == true)
            {
                // Marked handled so that Enter on the expander only toggles it and goes no
                // further.
                ShowAdvanced = !ShowAdvanced;
                e.Handled = true;
            }
        }
        #endregion
    }
}
