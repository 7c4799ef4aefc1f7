/*
 * Hosts the stylesheet editor's two interchangeable views, an advanced WPF view and a simplified
 * Windows Forms view, and routes work to whichever one the view model's ShowAdvanced flag selects.
 * Both views share one CssEditorViewModel and one editor, so toggling changes only which view
 * renders and receives calls. Toolbar commands for selectors, media and CSS variables are handled
 * here: each shows a WPF dialog, then builds an editor change and runs it inside an Operation
 * started from the editor. View settings are stored in the editor registry and per-file medium
 * choices in the project's registry for the stylesheet, and file changes on disk trigger
 * recomputation or reloads.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorApi;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.WpfKit;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// Interaction logic for CssEditorViewContainer.xaml
    /// </summary>
    public partial class CssEditorViewContainer : EditorView, ICssEditorView
    {
        /// <summary>
        /// Shared with both views through the ViewModel setter; SelectedView reads its ShowAdvanced
        /// flag, so it must be set before any forwarding member is used.
        /// </summary>
        CssEditorViewModel _viewModel;
        protected virtual ICssEditorView AdvancedView { get { return _advancedView; } }
        protected virtual ICssEditorView SimplifiedView { get { return _simplifiedView; } }
        public ICssEditorView SelectedView
        {
            get
            {
                if (!_viewModel.ShowAdvanced)
                    return SimplifiedView;
                return AdvancedView;
            }
        }

        /// <summary>
        /// Reads the editor from the simplified view first, then the advanced view, then the view
        /// model, so a non-null simplified view wins even when its Editor is null; the setter
        /// assigns the same editor to both views so either can be shown.
        /// </summary>
        public CssEditor CssEditor
        {
            get
            {
                if (SimplifiedView != null)
                    return SimplifiedView.Editor as CssEditor;
                if (AdvancedView != null)
                    return AdvancedView.Editor as CssEditor;
                if (_viewModel != null)
                    return _viewModel.Editor as CssEditor;
                return null;
            }
            set
            {
                SimplifiedView.Editor = value;
                AdvancedView.Editor = value;
            }
        }

        /// <summary>
        /// Bridges the base Editor type to CssEditor; an editor of another type is stored as null.
        /// </summary>
        public override Editor Editor
        {
            get
            {
                return CssEditor;
            }
            set
            {
                CssEditor = value as CssEditor;
            }
        }

        public override INotifyPropertyChanged ViewModel
        {
            get { return _viewModel; }
            // Detaches from the old model before attaching to the new one, so events from a
            // replaced model no longer reach ViewModel_PropertyChanged, then hands the same model
            // to both views.
            set
            {
                if (_viewModel != null)
                    _viewModel.PropertyChanged -= ViewModel_PropertyChanged;

                _viewModel = value as CssEditorViewModel;

                if (_viewModel != null)
                    _viewModel.PropertyChanged += ViewModel_PropertyChanged;

                AdvancedView.ViewModel = _viewModel;
                SimplifiedView.ViewModel = _viewModel;
            }
        }

        public CssEditorViewContainer(CssEditor editor)
        {
            // Runs before the ViewModel assignment because that setter writes to AdvancedView and
            // SimplifiedView, which exist only after the XAML is loaded.
            InitializeComponent();
            ViewModel = new CssEditorViewModel(editor, true);
            ((CssEditorViewModel)ViewModel).OperationManager = editor.OperationManager;

            // Makes this container the binding source for the XAML toolbar and views.
            DataContext = this;
        }

        public bool NeedsRefresh
        {
            get
            {
                if (SelectedView == null) return false;
                return SelectedView.NeedsRefresh;
            }
            set
            {
                if (SelectedView != null) SelectedView.NeedsRefresh = value;
            }
        }

        public override IResponder GetFirstResponder()
        {
            // Yields null when the selected view does not implement IResponder.
            return (SelectedView as IResponder)?.GetFirstResponder();
        }

        public override bool OnCommand(CommandContext cc)
        {
            if (cc.Command is ViewToggleViewTypeCommand)
                return OnViewToggleViewTypeCommand(cc);

            // In the simplified view the medium to delete or clear comes from the view model's
            // selection; there is no return here, so the command still falls through to
            // base.OnCommand with that argument filled in.
            if (cc.Command is EditDeleteMediumCommand && !_viewModel.ShowAdvanced)
                {
                    cc.Argument = _viewModel.SelectedMedium;
                }

            if (cc.Command is EditClearSettingsCommand && !_viewModel.ShowAdvanced)
            {
                cc.Argument = _viewModel.SelectedMedium;
            }

            if (cc.Command is EditNewSelectorCommand)
                return OnEditNewSelectorCommand(cc);

            if (cc.Command is EditNewMediumCommand)
                return OnEditNewMediumCommand(cc);

            if (cc.Command is EditRenameMediumCommand)
                return OnEditRenameMediumCommand(cc);

            if (cc.Command is EditNewCssVariableCommand)
                return OnEditNewCssVariableCommand(cc);

            if (cc.Command is EditInsertCssVariableCommand)
                return OnEditInsertCssVariableCommand(cc);

            return base.OnCommand(cc);
        }

        protected bool OnViewToggleViewTypeCommand(CommandContext cc)
        {
            // During the update pass only the command state and button text are refreshed, and the
            // button is rewritten when the command's IsAdvanced disagrees with the view model or
            // the button has no caption yet.
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                cc.Checked = _viewModel.ShowAdvanced;

                if (cc.Command != null)
                {
                    ViewToggleViewTypeCommand cmd = cc.Command as ViewToggleViewTypeCommand;
                    if (cmd != null && (cmd.IsAdvanced != _viewModel.ShowAdvanced || ViewToggleButton.Content == null))
                    {
                        cmd.IsAdvanced = _viewModel.ShowAdvanced;
                        ViewToggleButton.Content = cmd.MenuTitle;
                        ViewToggleButton.ToolTip = cmd.ToolTipText;
                    }
                }

                return true;
            }

            // Saved before ShowAdvanced flips, because SaveSettings forwards to SelectedView and
            // this must still be the view being left.
            SaveSettings(Editor.Registry);

            _viewModel.ShowAdvanced = !_viewModel.ShowAdvanced;
            if (cc.Command != null)
            {
                ViewToggleViewTypeCommand cmd = cc.Command as ViewToggleViewTypeCommand;
                if (cmd != null)
                {
                    cmd.IsAdvanced = _viewModel.ShowAdvanced;
                    ViewToggleButton.Content = cmd.MenuTitle;
                    ViewToggleButton.ToolTip = cmd.ToolTipText;
                    if (!_viewModel.ShowAdvanced)
                    {
                        AdvancedView.HideView();
                        SimplifiedView.ShowView();
                    }
                }
            }

            // The registry now holds the new mode, overwriting the value SaveSettings just wrote
            // for the old mode.
            Editor.Registry.Set("ShowAdvanced", _viewModel.ShowAdvanced);

            // SelectedView now resolves to the other view, so this loads the current document into
            // the view being shown.
            Load(CssEditor.Document);

            if (_viewModel.ShowAdvanced)
            {
                _viewModel.InvokePropertyChangedOnPropertySets("IsActive");
            }

            // After the switch, the newly shown view selects its primary item and then tries to
            // reselect the selector that was selected before.
            SelectPrimary();
            TryToSelect(_viewModel.SelectedSelector);

            return true;
        }

        protected bool OnEditNewSelectorCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {

                cc.Enabled = true;
                return true;
            }

            CssEditorSelectionType prevSelectionType = _viewModel.SelectionType;
            // The selection type is forced to StylesheetRule while the dialog is open and restored
            // once it closes.
            _viewModel.SelectionType = CssEditorSelectionType.StylesheetRule;

            string newSelectorString = "";
            string medium;

            // Without an argument the selector comes from a dialog; an argument is used verbatim
            // as the selector text and goes into the empty medium.
            if (cc.Argument == null)
            {
                NewSelectorWpfDialog dlg = new NewSelectorWpfDialog(_viewModel);
                dlg.Owner = System.Windows.Application.Current.MainWindow;
                dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                // Prefills the dialog with the selected selector, or with its parent when the
                // selected one is blank.
                string selectorString = _viewModel.SelectedSelector;
                if (selectorString.IsNullOrWhiteSpace())
                    selectorString = _viewModel.SelectedSelectorParent;
                dlg.SelectorString = selectorString;

                CssEditorNode node = _viewModel.SelectedTagTreeNode;
                if (node != null)
                {
                    dlg.ShowAdvanced = node.NewSelectorShowAdvanced;
                    dlg.FocusedControl = node.NewSelectorFocusedControl;
                }

                bool? isOk = dlg.ShowDialog();

                _viewModel.SelectionType = prevSelectionType;

                if (isOk == false)
                {
                    cc.Aborted = true;
                    return true;
                }


                newSelectorString = dlg.StringResult;
                medium = _viewModel.SelectedMedium;
            }
            else
            {
                string s = cc.Argument.ToString();
                if (s != null)
                    newSelectorString = s;
                medium = "";
                _viewModel.SelectionType = prevSelectionType;
            }

            string comment = null;

            // The dialog result may carry a comment after a '¬' separator; for "h1¬Main heading"
            // the selector becomes "h1" and the comment "Main heading". Text after a second
            // separator is dropped.
            if (newSelectorString.Contains("¬"))
            {
                string[] sa = newSelectorString.Split('¬');
                if (sa.Length > 1)
                {
                    newSelectorString = sa[0];
                    comment = sa[1];
                }
            }

            var sel = new CssSelectorItem(newSelectorString);
            var rule = new CssRulesetItem(sel);

            // The rule and its optional comment go into one Operation, so running it applies both
            // changes together.
            Operation op = Editor.StartOperation(cc.Command.OperationName);

            var ch = new AddRuleCssEditorChange(medium, rule);
            op.AddChange(ch);

            if (!comment.IsNullOrWhiteSpace())
            {
                var chc = new SetPropertyCssEditorChange(medium, sel, "Comment", comment, null, null);
                op.AddChange(chc);
            }

            op.Run();

            return true;
        }

        protected bool OnEditNewMediumCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {

                cc.Enabled = true;
                return true;
            }

            CssEditorSelectionType prevSelectionType = _viewModel.SelectionType;
            _viewModel.SelectionType = CssEditorSelectionType.StylesheetRule;

            NewMediumWpfDialog dlg = null;
            string mediumString;

            // A string argument is taken directly as the media text and no dialog is shown; dlg
            // stays null, which also skips the save at the end.
            if (cc.Argument is string)
            {
                mediumString = (string)cc.Argument;
            }
            else
            {
                // Saving is off by default; the dialog can turn it on, and if it does the
                // stylesheet is saved after the new medium is added.
                dlg = new NewMediumWpfDialog(_viewModel) { SaveStylesheetEnabled = false };
                dlg.Owner = System.Windows.Application.Current.MainWindow;
                dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                // A Value in cc.Value marks a preset query; cc.Argument is then read as the
                // default font size.
                if (cc.Value is Value)
                {
                    Value presetValue = cc.Value as Value;
                    dlg.IsQueryPreset = true;
                    dlg.PresetValue = presetValue;
                    dlg.DefaultFontSize = (float) cc.Argument;
                }

                string medString = cc.Argument as string;
                if (medString != null)
                {
                    dlg.MediaString = medString;
                    dlg.IsQueryPreset = true;
                }

                dlg.StringResult = null;
                bool? isOk = dlg.ShowDialog();
                if (isOk == false)
                {
                    _viewModel.SelectionType = prevSelectionType;
                    cc.Aborted = true;
                    return true;
                }

                mediumString = dlg.StringResult;
            }

            // Text that TryParseMedia cannot parse still becomes a medium, built directly from the
            // raw string.
            var medium = CssReader.TryParseMedia(mediumString);

            // -1 is kept when the new medium has no max-width value or none of the existing media
            // qualify.
            int insertIndex = -1;
            if (medium == null)
                medium = new CssMedia(mediumString);

            var value = medium.GetMaxWidthValue();
            if (value != null)
            {
                // Stops at the first existing medium whose max-width compares lower than the new
                // one and takes its child index. If values compare by size, existing media of 1200
                // and 800 with a new 1000 give 800's index, placing the new medium before it.
                foreach (var med in CssEditor.Document.Stylesheet.CollectMedia())
                {
                    var val = med.GetMaxWidthValue();
                    if (val != null && value.CompareTo(val) > 0)
                    {
                        insertIndex = med.ChildIndex;
                        break;
                    }

                }
            }

            Operation op = Editor.StartOperation(cc.Command.OperationName);

            var ch = new AddMediumCssEditorChange(medium)
                     {
                         InsertIndex = insertIndex
                     };
            op.AddChange(ch);

            op.Run();

            if (dlg != null && dlg.SaveStylesheetEnabled)
            {
                CommandRouter.TryInvoke(CssEditor, this, new FileSaveCommand(), null);
            }

            // Restored here on the success path; the aborted branch above restores it before it
            // returns.
            _viewModel.SelectionType = prevSelectionType;

            return true;
        }

        protected bool OnEditRenameMediumCommand(CommandContext cc)
        {
            // The medium to rename comes from the command argument, falling back to the
            // highlighted medium.
            string oldMedium = cc.Argument != null ? cc.Argument.ToString() :
                _viewModel.HighlightedMedium != null ? _viewModel.HighlightedMedium : null;

            // Blank names and the "NEW_MEDIUM" entry yield no medium, which keeps the command
            // disabled during the update pass.
            var media = oldMedium.IsNullOrWhiteSpace() || oldMedium == "NEW_MEDIUM" ? null : _viewModel.Stylesheet.FindMedium(oldMedium);

            if (cc.InUpdate)
            {
                cc.Enabled = media != null;
                return true;
            }

            // Looks for a medium of the same name inherited through the computed stylesheet; when
            // there is one, the user must confirm because only the local medium is renamed.
            var inStyle =
                _viewModel.ComputedStylesheet.FindInheritedMedium(oldMedium, media);

            if (inStyle != null)
            {
                UA.Format(S.Get(131, "This medium is also inherited. The inherited medium will not be renamed. \n\nDo you want to proceed?"), oldMedium);
                if (!UA.ConfirmYesNo())
                {
                    cc.Aborted = true;
                    return true;
                }
            }

            CssEditorSelectionType prevSelectionType = _viewModel.SelectionType;
            _viewModel.SelectionType = CssEditorSelectionType.StylesheetRule;
            NewMediumWpfDialog dlg = new NewMediumWpfDialog(_viewModel);
            // Prefills the dialog with the current name; the dialog's StringResult then holds the
            // new name.
            dlg.StringResult = oldMedium;
            dlg.Owner = System.Windows.Application.Current.MainWindow;
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            bool? isOk = dlg.ShowDialog();
            if (isOk == false)
            {
                _viewModel.SelectionType = prevSelectionType;
                cc.Aborted = true;
                return true;
            }

            string newMedium = dlg.StringResult;
            Operation op = Editor.StartOperation(cc.Command.OperationName);
            var ch = new RenameMediumCssEditorChange(oldMedium, newMedium);
            op.AddChange(ch);
            op.Run();

            // As with a new medium, the stylesheet is saved only when the dialog has saving
            // enabled.
            if (dlg.SaveStylesheetEnabled)
            {
                CommandRouter.TryInvoke(CssEditor, this, new FileSaveCommand(), null);
            }

            _viewModel.SelectionType = prevSelectionType;

            return true;
        }

        protected bool OnEditNewCssVariableCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                // Adding variables is offered only in the advanced view.
                cc.Enabled = _viewModel != null && _viewModel.ShowAdvanced;
                return true;
            }

            CssEditorSelectionType prevSelectionType = _viewModel.SelectionType;
            _viewModel.SelectionType = CssEditorSelectionType.StylesheetRule;

            NewCssVariableWpfDialog dlg = new NewCssVariableWpfDialog(Editor, _viewModel);
            dlg.Owner = System.Windows.Application.Current.MainWindow;
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            // A string default argument on the command preselects the element that will hold the
            // variable.
            if (cc.Command.DefaultArgument is string htmlElement)
                dlg.HtmlElement = htmlElement;

            bool? isOk = dlg.ShowDialog();
            // A dialog with no variable name counts as cancelled.
            if (isOk == false || dlg.VariableName == null)
            {
                cc.Aborted = true;
                return true;
            }

            // The dialog's name goes through TrimNonAlphaNumericFromStart and then gets the "--"
            // prefix; the variable is set as a property on a selector built from the chosen
            // element, in the selected medium.
            string variableName = "--" + dlg.VariableName.TrimNonAlphaNumericFromStart();
            CssSelectorItem sel = new CssSelectorItem(dlg.HtmlElement);

            Operation op = Editor.StartOperation(cc.Command.OperationName);
            SetPropertyCssEditorChange ch = new SetPropertyCssEditorChange(_viewModel.SelectedMedium, sel, variableName,
                dlg.VariableValue, null, null);
            op.AddChange(ch);
            op.Run();

            _viewModel.SelectionType = prevSelectionType;

            return true;
        }

        protected bool OnEditInsertCssVariableCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                // Inserting needs the advanced view, a selected selector and exactly one selected
                // property, which receives the var() value.
                cc.Enabled = _viewModel != null
                    && _viewModel.SelectedSelector != null
                    && _viewModel.SelectedProperties.Count == 1
                    && _viewModel.ShowAdvanced;
                return true;
            }

            CssEditorSelectionType prevSelectionType = _viewModel.SelectionType;
            _viewModel.SelectionType = CssEditorSelectionType.StylesheetRule;

            InsertCssVariableWpfDialog dlg = new InsertCssVariableWpfDialog(_viewModel);
            dlg.Owner = System.Windows.Application.Current.MainWindow;
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            dlg.PropertyName = _viewModel.SelectedProperty;
            bool? isOk = dlg.ShowDialog();
            if (isOk == false || dlg.VariableName == null)
            {
                cc.Aborted = true;
                return true;
            }

            // For a dialog name of "--brand" the property value becomes "var(--brand)".
            string variableValue = "var(" + dlg.VariableName + ")";
            CssSelectorItem sel = _viewModel.SelectedSelectorItem;
            Operation op = Editor.StartOperation(cc.Command.OperationName);
            // Each change is run as it is added to the operation.
            op.RunEachChange = true;
            SetPropertyCssEditorChange ch =
                new SetPropertyCssEditorChange(_viewModel.SelectedMedium, sel, _viewModel.SelectedProperty, variableValue, null, null);
            op.AddChange(ch);
            op.Run();

            _viewModel.SelectionType = prevSelectionType;

            return true;
        }

        /// <summary>
        /// This and the ICssEditorView members that follow forward to the view chosen by
        /// ShowAdvanced and do nothing when that view is null.
        /// </summary>
        public void AddPropertyBagChanges(Operation op, PropertyBag bag)
        {
            if (SelectedView != null) SelectedView.AddPropertyBagChanges(op, bag);
        }

        public void ClearCache()
        {
            if (SelectedView != null) SelectedView.ClearCache();
        }

        public void EndEditing()
        {
            if (SelectedView != null) SelectedView.EndEditing();
        }

        public void Load(IUrl url)
        {
            if (SelectedView != null) SelectedView.Load(url);
        }

        public void Load(ExpandedStylesheet doc)
        {
            if (SelectedView != null) SelectedView.Load(doc);
        }

        public void Reload(Selection sel)
        {
            if (SelectedView != null) SelectedView.Reload(sel);
        }

        public void Refresh()
        {
            if (SelectedView != null) SelectedView.Refresh();
        }

        public void HideView()
        {
            if (SelectedView != null) SelectedView.HideView();
        }

        public void ShowView()
        {
            if (SelectedView != null) SelectedView.ShowView();
        }

        public void RefreshMedia()
        {
            if (SelectedView != null) SelectedView.RefreshMedia();
        }

        public void OnFileSystemChangedOutside(FileSystemEventArgs e)
        {
            // Used for both the stylesheet-link check and the extension tests below.
            Url url = new Url(e.FullPath, default(UrlParseOptions), UriKind.RelativeOrAbsolute);
            if (url == null || _viewModel == null || _viewModel.CssEditor == null)
                return;

            // A changed CSS file matters only when the computed stylesheet links to that path; the
            // view model then recomputes and the selected view refreshes.
            if (url.HasExtensionIn("css"))
            {
                CssComputedStylesheet CssComputedStylesheet = _viewModel?.CssEditor?.Document?.ComputedStylesheet;

                if (CssComputedStylesheet != null && 
                    CssComputedStylesheet.Links != null &&
                    CssComputedStylesheet.Links.FirstOrDefault(x => Url.EqualPaths(x.Link, url)) != null)
                {
                    _viewModel.NeedsRecompute = true;
                    SelectedView.NeedsRefresh = true;
                }
            }

            // Master page files refresh the view model's master pages and are not forwarded; every
            // other file, CSS files included, is passed to the selected view.
            if (url.HasExtensionIn("flmsp"))
            {
                _viewModel.RefreshMasterPages();
            }
            else if (SelectedView != null)
                SelectedView.OnFileSystemChangedOutside(e);
        }

        public void ReloadTagTree()
        {
            if (SelectedView != null) SelectedView.ReloadTagTree();
        }

        public override void SelectPrimary()
        {
            if (SelectedView != null) SelectedView.SelectPrimary();
        }

        public bool TryToSelect(string sel, bool checkStyleFilter = false)
        {
            if (SelectedView != null) return SelectedView.TryToSelect(sel, checkStyleFilter);
            return false;
        }

        public void LoadSettings(Registry reg)
        {
            // The current mode is the default when the registry has no entry.
            _viewModel.ShowAdvanced = reg.GetBool("ShowAdvanced", _viewModel.ShowAdvanced);

            var project = TELTATRO.AppKit.Application.Shared.PrimaryEditor as ICatapultProjectProvider;
            if (project != null && _viewModel != null && _viewModel.Stylesheet != null && _viewModel.Stylesheet.BaseUrl != null)
            {
                // Medium choices are stored per stylesheet file in the project's registry; media
                // are loaded first if none are present, so the restored selection has items to
                // match.
                var reg2 = CatapultCssFile.GetFileRegistry(project.Project, _viewModel.Stylesheet.SourceUrl);
                if (_viewModel.MediaItems == null || _viewModel.MediaItems.Count < 1)
                {
                    _viewModel.LoadMedia(true);
                }

                // The stored name is passed through CssMedium.NameKey before it is assigned.
                _viewModel.SelectedMedium = CssMedium.NameKey(reg2.GetString("SelectedMedium",
                                                                             _viewModel.SelectedMedium));
                var mediums = reg2.GetStringList("SelectedMediums");
                // "(default)" in storage stands for the default medium's empty name; an empty list
                // becomes a single default entry, so at least one medium is always selected.
                int idx = mediums.IndexOf("(default)");
                if (idx >= 0)
                    mediums[idx] = string.Empty;
                if (mediums.Count == 0)
                    mediums.Add(string.Empty);
                    
                _viewModel.SelectedMediums = mediums;
            }

            _viewModel.PropertyFilter = (CssPropertyFilter) reg.GetEnum("PropertyFilter", CssPropertyFilter.Default);
            _viewModel.StyleFilter = (CssTagGroup) reg.GetEnum("StyleFilter", CssTagGroup.None);
            _viewModel.GroupProperties = reg.GetBool("GroupProperties", true);
            // The hide flags are stored inverted and read inverted, so they round-trip; with no
            // stored value (true) both flags come out false.
            _viewModel.HideInheritedProperties = !reg.GetBool("HideInheritedProperties", true);
            _viewModel.HideExtraProperties = !reg.GetBool("HideExtraProperties", true);

            // Runs after the view model is filled, so the selected view sees the restored filters.
            SelectedView.LoadSettings(reg);
        }

        public void SaveSettings(Registry reg)
        {
            reg.Set("ShowAdvanced", _viewModel.ShowAdvanced);

            var project = TELTATRO.AppKit.Application.Shared.PrimaryEditor as ICatapultProjectProvider;
            if (project != null && _viewModel != null && _viewModel.Stylesheet != null && _viewModel.Stylesheet.BaseUrl != null)
            {
                var reg2 = CatapultCssFile.GetFileRegistry(project.Project, _viewModel.Stylesheet.SourceUrl);
                reg2.Set("SelectedMedium", _viewModel.SelectedMedium);
                // The reverse of the mapping in LoadSettings: the first empty medium name is
                // written as "(default)" in a copy of the view model's list, and the copy is
                // stored.
                var mediums = _viewModel.SelectedMediums;
                int idx = mediums.IndexOf(string.Empty);
                if (idx >= 0)
                    mediums[idx] = "(default)";
                reg2.SetList("SelectedMediums", mediums);
            }

            reg.Set("PropertyFilter", _viewModel.PropertyFilter.ToString());
            reg.Set("StyleFilter", _viewModel.StyleFilter.ToString());
            reg.Set("GroupProperties", _viewModel.GroupProperties);
            // Inverted to match the inverted reads in LoadSettings.
            reg.Set("HideInheritedProperties", !_viewModel.HideInheritedProperties);
            reg.Set("HideExtraProperties", !_viewModel.HideExtraProperties);
            reg.Set("Selector", _viewModel.SelectedSelector);

            if (SelectedView != null)
            {
                SelectedView.SaveSettings(reg);
            }
        }

        protected void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // In the advanced view the delete-medium menu item carries the selected medium as its
            // parameter, updated when the medium changes or the advanced view is switched on; the
            // simplified view gets its argument in OnCommand instead.
            if (_viewModel.ShowAdvanced && e.PropertyName == "SelectedMedium")
            {
                deleteMediumMenuItem.CommandParameter = _viewModel.SelectedMedium;
            }
            if (e.PropertyName == "ShowAdvanced" && _viewModel.ShowAdvanced)
            {
                deleteMediumMenuItem.CommandParameter = _viewModel.SelectedMedium;
            }
        }

        public override bool PerformClose()
        {
            // Disposes only when the base close succeeds, so a cancelled close leaves the view
            // usable.
            bool retval = base.PerformClose();
            if (retval)
            {
                Dispose();
            }
            return retval;
        }
        public void Dispose()
        {
            // Releases the view model first, then detaches the editor from the simplified view
            // before disposing it and its host.
            if (_viewModel != null)
                _viewModel.Dispose();

            if (_simplifiedView != null)
            {
                _simplifiedView.CssEditor = null;
                _simplifiedView.Dispose();
            }

            if (_simplifiedViewWrapper != null)
                _simplifiedViewWrapper.Dispose();

            // Data contexts are cleared and panel children removed to drop bindings, after which
            // the field references and logical children are released.
            if (_toolBar != null)
                _toolBar.DataContext = null;

            if (_dockPanel != null)
                _dockPanel.Children.Clear();

            if (_advancedView != null)
                _advancedView.DataContext = null;

            _advancedView = null;
            _simplifiedView = null;

            RemoveLogicalChild(_dockPanel);
            RemoveLogicalChild(_toolBar);
            RemoveLogicalChild(_controlGrid);

            _toolBar = null;
            _dockPanel = null;
            _controlGrid = null;
        }
    }
}
