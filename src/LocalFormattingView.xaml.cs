/*
 * Mirrors the current XML editor selection into a LocalFormattingViewModel and routes
 * style-related commands from this pane. InitiateUpdate works out the enabled and read-only flags
 * from the active BoxView and then calls LoadSelection. LoadSelection rebuilds the computed
 * stylesheet, selector and properties only when its snapshot no longer matches: the sheet in
 * mLastSheet, the change count in mLastCount, or the boxes in the view model's LastBoxes.
 * OnCommand handles creating a class or ID, undo and redo (forwarded to the editor found for
 * ActiveUrl), and the two view toggles. File system callbacks and project open or close refresh or
 * clear the master page list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using TELTATRO.AppKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.WpfKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;

namespace TELTATRO.CatapultWpfKit
{
    public partial class LocalFormattingView : PaneView, IUIUpdateConsumer, IFileSystemEventListener, IProjectTool
    {
        #region Fields

        /// <summary>
        /// Layout ChangeCount saved at the last rebuild; together with mLastSheet it lets
        /// LoadSelection skip recomputing when nothing changed.
        /// </summary>
        private int mLastCount;
        /// <summary>
        /// Computed stylesheet of the layout at the last rebuild, compared by reference against the
        /// layout's current one.
        /// </summary>
        private CssComputedStylesheet mLastSheet = null;
        private CssPropertyEditorCombo mControl;

        /// <summary>
        /// Typed view model; it stays null when ViewModel is given an object that is not a
        /// LocalFormattingViewModel, because of the `as` cast.
        /// </summary>
        LocalFormattingViewModel _viewModel;

        #endregion Fields


        #region Properties

        /// <summary>
        /// The setter moves the PropertyChanged subscription from the old model to the new one, so
        /// a replaced model is no longer listened to, and it keeps DataContext in step with the
        /// typed field.
        /// </summary>
        public System.ComponentModel.INotifyPropertyChanged ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                if (null != _viewModel)
                {
                    _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                }

                _viewModel = value as LocalFormattingViewModel;
                if (null != _viewModel)
                {
                    _viewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ViewModel_PropertyChanged);
                }

                DataContext = _viewModel;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// The view model is assigned through the property setter, so its handler and DataContext
        /// are in place before Loaded fires.
        /// </summary>
        public LocalFormattingView()
        {
            this.InitializeComponent();
            this.ViewModel = new LocalFormattingViewModel();
            this.mControl = new CssPropertyEditorCombo();
            this.Loaded += LocalFormattingView_Loaded;
            this.HelpSystemCSHID = "Formatting_Window_Pane";
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Binds the property set editor to the MasterPropertySet instance that exists at load
        /// time; this handler does not follow a later replacement of that instance.
        /// </summary>
        private void LocalFormattingView_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = _viewModel;
            propertySetEditor.DataContext = _viewModel.MasterPropertySet;
        }

        /// <summary>
        /// Does nothing when there is no primary editor. The pane is enabled only with a box view
        /// that has a top-level form, a focusable editor, a layout, a box for the attributes
        /// window, and is either writable or has ReadOnlySettings off. Example: a read-only view
        /// with ReadOnlySettings false is enabled, but styleInspectorVisible becomes false, so
        /// local styles are read-only.
        /// </summary>
        public void InitiateUpdate()
        {
            bool enabled;
            bool styleInspectorVisible = true;
            bool currentDocumentSupportsStyle = false;

            if (TELTATRO.AppKit.Application.Shared.PrimaryEditor != null)
            {
                var bv = BoxView.CurrentBoxView;
                enabled = (bv != null && bv.GetTopLevelForm() != null && bv.Editor != null && bv.Editor.CanFocus && bv.HasLayout && (!bv.ReadOnly || !bv.ReadOnlySettings));
                enabled = enabled && bv.GenericSelection.BoxForAttributesWindow != null;

                if (enabled)
                {
                    styleInspectorVisible = !BoxView.CurrentBoxView.ReadOnly && !BoxView.CurrentBoxView.ReadOnlySettings;
                    currentDocumentSupportsStyle = bv.Editor.CurrentUrl != null && !bv.Editor.CurrentUrl.HasExtensionIn(LocalFormattingViewModel.DisabledFileTypes);
                }

                _viewModel.IsStyleInspectorVisible = enabled;
                // currentDocumentSupportsStyle stays false unless enabled, so a disabled pane is
                // also marked read-only; an enabled pane is read-only in free review, for a review
                // document, or when the URL is missing or has a disabled extension.
                _viewModel.IsReadOnly = GlobalVariables.InFreeReview || !currentDocumentSupportsStyle || bv.IsReviewDocument;
                _viewModel.IsReadOnlyForLocalStyles = !styleInspectorVisible;
                _viewModel.IsLocalStyleEditorVisible = enabled;

                if (enabled)
                {
                    this.LoadSelection();
                }
            }
        }

        public void LoadSelection()
        {
            BoxView bv = BoxView.CurrentBoxView;
            if (bv == null)
            {
                return;
            }

            // Dismisses an active notification once the editor for the last CSS URL is gone or
            // disposed, or has unsaved modifications.
            Editor editor = _viewModel.FindEditor(_viewModel.LastCssUrl);
            if (editor != null && editor.IsDisposed)
            {
                editor = null;
            }

            if (_viewModel.IsNotificationActive)
            {
                if (editor == null || editor.Modified != 0)
                {
                    _viewModel.IsNotificationActive = false;
                }
            }

            GenericSelection startingSelection = bv.GenericSelection;
            List<IBox> newBoxes = new List<IBox>();
            object tag = null;
            // Caret, single-node and single-inside-node selections all reduce to
            // BoxForAttributesWindow, with its element name as the tag. Any other selection uses
            // every block box for property lookup and the selection's own tag.
            if (startingSelection != null)
            {
                BoxSelection boxSelection = bv.BoxSelection;
                if (boxSelection.IsCaret && boxSelection.BoxForAttributesWindow != null)
                {
                    newBoxes.Add(boxSelection.BoxForAttributesWindow);
                    tag = boxSelection.BoxForAttributesWindow.SourceElement.Name;
                }
                else if (boxSelection.SingleNodeBox != null && boxSelection.BoxForAttributesWindow != null)
                {
                    newBoxes.Add(boxSelection.BoxForAttributesWindow);
                    tag = boxSelection.BoxForAttributesWindow.SourceElement.Name;
                }
                else if (boxSelection.SingleInsideNodeBox != null && boxSelection.BoxForAttributesWindow != null)
                {
                    newBoxes.Add(boxSelection.BoxForAttributesWindow);
                    tag = boxSelection.BoxForAttributesWindow.SourceElement.Name;
                }
                else
                {
                    newBoxes = startingSelection.BlockBoxesForPropertyLookup;
                    tag = startingSelection.Tag;
                }
            }

            // Checks run from cheapest to dearest: sheet reference, box count, layout change
            // count, then a reference comparison of each box. Example: same sheet, two boxes both
            // unchanged, ChangeCount 7 then 7, means no rebuild.
            int existingCount = _viewModel.LastBoxes.Count;
            int newCount = newBoxes.Count;
            bool changeDetected = false;

            BoxLayout activeLayout = bv.CurrentLayout;
            if (mLastSheet != activeLayout.Stylesheet)
            {
                changeDetected = true;
            }
            else if (existingCount != newCount)
            {
                changeDetected = true;
            }
            else if (mLastCount != activeLayout.ChangeCount)
            {
                changeDetected = true;
            }
            else
            {
                for (int i = 0; i < newCount; i++)
                {
                    IBox existing = _viewModel.LastBoxes[i];
                    IBox newBox = newBoxes[i];
                    if (existing != newBox)
                    {
                        changeDetected = true;
                        break;
                    }
                }
            }

            if (changeDetected)
            {
                // The boxes are copied, so the saved snapshot does not alias the list taken from
                // the selection.
                List<IBox> newList = new List<IBox>();
                newList.AddRange(newBoxes);
                mLastSheet = activeLayout.Stylesheet;
                mLastCount = activeLayout.ChangeCount;
                _viewModel.ComputedStylesheet = mLastSheet;
                if (mLastSheet != null)
                {
                    // Only the first stylesheet of the computed sheet becomes the editable one.
                    // When the computed sheet is null, Stylesheet keeps its previous value.
                    _viewModel.Stylesheet = mLastSheet.Stylesheets[0];
                }

                // The computed style is looked up for a temporary "body" node, not for the
                // selected element.
                System.Xml.XmlNode nodeForLookup = CssComputedStylesheet.AquireTempLookupNode("body", null, null, null);
                _viewModel.ComputedStyle = _viewModel.ComputedStylesheet?.GetStyle(nodeForLookup);
                _viewModel.LastBoxes = newList;

                // The selector shown is "$multiple$" for a MultiplePropertyValue tag, otherwise
                // the tag converted by ToXmlToCssLongName, otherwise empty.
                if(startingSelection.Tag is MultiplePropertyValue)
                {
                    _viewModel.SelectedSelector = "$multiple$";
                }
                else if (tag != null)
                {
                    string lowC = CssSimpleSelectorItem.ToXmlToCssLongName(tag.ToString());
                    _viewModel.SelectedSelector = lowC;
                }
                else
                {
                    _viewModel.SelectedSelector = string.Empty;
                }

                TextSelectedSelector.Text = _viewModel.SelectedSelector;
                _viewModel.UpdateProperties();
            }

            // Rulesets are notified on every pass, even when no rebuild happened, so their editor
            // status follows changes like saves.
            if (_viewModel.InheritanceStack != null)
            {
                foreach (StyleRuleset r in _viewModel.InheritanceStack)
                {
                    r.OnEditorStatusChanged();
                }
            }

            // Cleared on every pass. OnFileSystemChangedOutside reads this flag and keeps
            // LastCssUrl only while it is set, so the pane's own CSS write does not count as an
            // outside change.
            _viewModel.JustModifiedCss = false;
        }

        protected void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void mainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(_viewModel != null)
            {
                if(_viewModel.MasterPropertySet != null)
                {
                    // Passes the new grid width, less 4, to the property set.
                    _viewModel.MasterPropertySet.PanelWidth = e.NewSize.Width-4;
                }
            }
        }

        /// <summary>
        /// Create class and create ID share one handler. Select-parent goes to the box view, or
        /// falls through to the base when there is none. Every unmatched command also goes to the
        /// base.
        /// </summary>
        public override bool OnCommand(CommandContext cc)
        {
            if (cc.Command is EditNodeSelectParentCommand)
            {
                var bv = BoxView.CurrentBoxView;
                if (null != bv)
                {
                    return bv.OnCommand(cc);
                }
            }
            else if (cc.Command is FormatCreateStyleClassCommand)
            {
                return OnFormatCreateStyleCommand(cc);
            }
            else if (cc.Command is FormatCreateStyleIDCommand)
            {
                return OnFormatCreateStyleCommand(cc);
            }
            else if (cc.Command is EditUndoCommand)
            {
                return OnEditUndoCommand(cc);
            }
            else if (cc.Command is EditRedoCommand)
            {
                return OnEditRedoCommand(cc);
            }
            else if (cc.Command is ViewToggleHideEmptyRulesCommand)
            {
                return OnViewToggleHideEmptyRulesCommand(cc);
            }
            else if (cc.Command is ViewToggleIncludeSystemStylesCommand)
            {
                return OnViewToggleIncludeSystemStylesCommand(cc);
            }

            return base.OnCommand(cc);
        }

        /// <summary>
        /// Serves both the class and the ID command. In the update phase it enables only for one
        /// non-comment block box, a writable view model, and a view that allows style operations
        /// and is not text-only. When executed it aborts if the layout has no user stylesheet
        /// links, and it also aborts when the dialog is cancelled.
        /// </summary>
        protected bool OnFormatCreateStyleCommand(CommandContext cc)
        {
            IBox box = cc.Argument as IBox;
            var bv = BoxView.CurrentBoxView;
            if (null == bv)
            {
                cc.Enabled = false;
                return true;
            }

            if (null == box)
            {
                box = bv.BoxSelection.PrimaryBoxForPropertyLookup;
            }

            if (cc.InUpdate)
            {
                cc.Enabled = (box != null) && bv.BoxSelection.BlockBoxes.Count <= 1
                    && !box.IsComment
                    && _viewModel != null
                    && !_viewModel.IsReadOnly;

                if (bv.TextEditOnly)
                {
                    cc.Enabled = false;
                }

                if (bv.DisableStyleOperations)
                {
                    cc.Enabled = false;
                }

                return true;
            }

            if (bv.CurrentLayout.ComputeUserStylesheetLinks(true).Count == 0)
            {
                bv.NotifyNoStylesheet();
                cc.Aborted = true;
                return true;
            }

            System.Xml.XmlNode elementToModify = box.SourceElement;

            // The dialog is built without a box view and receives the current view only through
            // Run. ClassOrID holds the attribute name the dialog will set.
            using (CreateStyleDialog dialog = new CreateStyleDialog(null))
            {
                dialog.HideCssEditor = true;
                if (cc.Command is FormatCreateStyleClassCommand)
                {
                    dialog.ClassOrID = "class";
                }
                else if (cc.Command is FormatCreateStyleIDCommand)
                {
                    dialog.ClassOrID = "id";
                }
                dialog.SourceBox = box;

                if (dialog.Run(bv) == System.Windows.Forms.DialogResult.Cancel)
                {
                    cc.Aborted = true;
                    return true;
                }

                bv.AutoUpdateLinkedResources();
                bv.Editor.BringEditorToFront(true);
                this.Focus();

                // The shallow clone copies the element's attributes but not its children. The copy
                // loses its inline style attribute and gains the chosen class or id. The edit is
                // then applied as a single "Set Class" operation that replaces the attributes,
                // with ResetStylesheets turned off.
                if (dialog.SetClass == true)
                {
                    System.Xml.XmlNode newNode = elementToModify.CloneNode(false);
                    XmlNodeWrapper.SetAttribute(newNode, "style", null);
                    XmlNodeWrapper.SetAttribute(newNode, dialog.ClassOrID, dialog.ClassOrIDName);
                    Operation operation = bv.StartOperation(S.Get(210, "Set Class"), true);
                    operation.SelectionAfterDo = bv.GenericSelection;
                    TELTATRO.XmlTextKit.TextChange change = bv.ChangeTracker.AddReplaceNodeAttributesChange(operation, bv.TrackChanges, elementToModify, newNode, false);
                    change.ResetStylesheets = false;
                    operation.Run();
                }
            }

            return true;
        }

        /// <summary>
        /// Always enabled in the update phase. Returns false when no editor is found for ActiveUrl.
        /// A successful undo in a CssEditor is followed by a FileSaveCommand, and SaveEditor runs
        /// for a CssEditor whatever the undo result.
        /// </summary>
        protected bool OnEditUndoCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            if (_viewModel != null)
            {
                Editor editor = _viewModel.FindEditor(_viewModel.ActiveUrl);
                if (null == editor)
                {
                    return false;
                }

                bool result = CommandRouter.TryInvoke(editor, this, cc.Command);
                if(result && editor is CssEditor)
                {
                    CommandRouter.TryInvoke(editor, this, new FileSaveCommand());
                }

                if(editor is CssEditor)
                {
                    _viewModel.SaveEditor(editor);
                }

                return result;
            }
            return false;
        }

        /// <summary>
        /// Like undo, but with no FileSaveCommand after a success. Returns false when there is no
        /// view model or no editor.
        /// </summary>
        protected bool OnEditRedoCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            if(_viewModel != null)
            {
                Editor editor = _viewModel.FindEditor(_viewModel.ActiveUrl);
                if(editor != null)
                {
                    bool result = CommandRouter.TryInvoke(editor, this, cc.Command);
                    if (editor is CssEditor)
                    {
                        _viewModel.SaveEditor(editor);
                    }

                    return result;
                }
            }

            return false;
        }

        /// <summary>
        /// Flips HideEmptyRules on execute, and reports the current value as the checked state
        /// during update.
        /// </summary>
        protected bool OnViewToggleHideEmptyRulesCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                cc.Checked = _viewModel.HideEmptyRules;
                return true;
            }

            if (_viewModel != null)
            {
                _viewModel.HideEmptyRules = !_viewModel.HideEmptyRules;
            }

            return true;
        }

        /// <summary>
        /// Same pattern as the hide-empty toggle, applied to IncludeSystemStyles.
        /// </summary>
        protected bool OnViewToggleIncludeSystemStylesCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                cc.Checked = _viewModel.IncludeSystemStyles;
                return true;
            }

            if (_viewModel != null)
            {
                _viewModel.IncludeSystemStyles = !_viewModel.IncludeSystemStyles;
            }

            return true;
        }

        #endregion Methods

        #region Event Handlers
        /// <summary>
        /// Hides the modified-stylesheet notification strip.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this._viewModel.IsNotificationActive = false;
        }
        #endregion

        #region IFileSystemEventListener Members

        public void OnFileSystemEventsReenabled()
        {
        }

        /// <summary>
        /// Refreshes master pages if any source in the file set has a master page extension.
        /// </summary>
        public void OnMainThreadFileSetEvent(FileSetEventArgs e)
        {
            if(e.Sources.Any(x => x.HasExtensionIn(FileExtensions.MasterPage)))
            {
                _viewModel?.RefreshMasterPages();
            }
        }

        /// <summary>
        /// When the editor for the last CSS URL still exists, an outside change to that same path
        /// is not the pane's own write, so the pane forgets LastCssUrl. Master page changes also
        /// trigger a refresh.
        /// </summary>
        public void OnFileSystemChangedOutside(FileSystemEventArgs e)
        {
            Url url = new Url(e.FullPath);
            if (url == null)
            {
                return;
            }

            if (_viewModel == null)
            {
                return;
            }

            if (_viewModel.FindEditor(_viewModel.LastCssUrl) != null)
            {
                if (!_viewModel.JustModifiedCss)
                {
                    if (Url.EqualPaths(_viewModel.LastCssUrl, url))
                    {
                        _viewModel.LastCssUrl = null;
                    }
                }
            }

            if (url.HasExtensionIn(FileExtensions.MasterPage))
            {
                _viewModel?.RefreshMasterPages();
            }
        }

        public void OnFileRenamedOutside(RenamedEventArgs e)
        {
        }

        #endregion IFileSystemEventListener Members

        #region IProjectTool Members

        /// <summary>
        /// Opening a project reloads the master page list.
        /// </summary>
        public void OpenTool(IProject project)
        {
            _viewModel?.RefreshMasterPages();
        }

        /// <summary>
        /// Closing the project empties the master page list; the collection object itself is kept.
        /// </summary>
        public void CloseTool()
        {
            _viewModel?.MasterPages?.Clear();
        }

        #endregion IProjectTool Members
    }
}
