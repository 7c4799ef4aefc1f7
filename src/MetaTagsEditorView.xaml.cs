/*
 * Shows and edits the meta tag sets of one project file in a WPF view, rebuilding its view models
 * from the file's XML and an optional target. Load finds the XML root for a URL and works out from
 * the URL's extension which features apply. It then loads the targets and file tag sets and calls
 * UpdateMetaTags. That method can first write pending edits back into the XML, then saves the
 * expand state, refills MetaTagSetModels and MetaTagSetViewModels from MetaTagsHelper.GetMetaUI,
 * and restores the expand state. Handlers wired in the constructor pass subscriptions down to tags
 * and enum values and move focus to new or nearby items after layout. One ViewModelChangesTracker
 * records every edit, and the rename-gathering methods read it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.ControlsKit;
using TELTATRO.CoreKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.WpfKit;
using TELTATRO.WpfKit.ControlsKit;
using TELTATRO.WpfKit.Extensions;
using TELTATRO.XmlKit;
using System.Windows.Forms;
using System.Windows.Threading;
using TextBox = System.Windows.Controls.TextBox;
using ContextMenu = System.Windows.Controls.ContextMenu;

namespace TELTATRO.CatapultWpfKit {
    /// <summary>
    /// Interaction logic for MetaTagsEditorView.xaml
    /// </summary>
    public partial class MetaTagsEditorView : EditorView, IUIUpdateConsumer, INotifyPropertyChanged, IMetaTagsView {
        /// <summary>
        /// Registry value name under which the EvaluateVariables toggle is stored. LoadSettings
        /// reads it, and the EvaluateVariables setter writes it.
        /// </summary>
        private const string RegistryValueEvaluateVariables = "MetaTagsEvaluateVariables";

        /// <summary>
        /// Models behind MetaTagSetViewModels. UpdateMetaTags adds them in the same order, and
        /// SaveMeta writes them back into the XML.
        /// </summary>
        public MetaTagBundle MetaTagSetModels { get; } = new MetaTagBundle();
        /// <summary>
        /// True only while UpdateMetaTags clears and refills the lists. The collection handlers
        /// check it so the bulk rebuild does not trigger name validation or focus moves.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Set by SaveMeta once tracked edits have been written into the XML, so HasChanges stays
        /// true even when the tracker itself reports nothing.
        /// </summary>
        private bool _hasChanges;
        private bool _isDefinitionsMode = true;
        private bool _evaluateVariables;
        private bool _metaIsExcluded;
        private bool _supportIncludeToOutput;
        private bool _enableIncludeToOutput;
        private bool _supportMeta = true;
        private bool _supportSealed;
        private bool _supportTargets;
        private bool _hasCustomMeta;
        /// <summary>
        /// Expand state of the set that has no definition URL. That set cannot be keyed in
        /// _expanded, so it is stored separately.
        /// </summary>
        private bool _customExpanded;
        /// <summary>
        /// Backing field for DirectValuesMode. UpdateMetaTags recomputes it on every rebuild.
        /// </summary>
        private bool _directValuesMode;
        private IUrl _url;
        private CatapultTargetFile _target;
        /// <summary>
        /// Items for the target selector, sorted by path, with a final Maybe.Null entry that stands
        /// for no target. It stays null when SupportTargets was false at load.
        /// </summary>
        private List<Maybe<CatapultTargetFile>> _targets;
        /// <summary>
        /// Expand state that survives rebuilds. It is keyed by set definition URL, then by tag
        /// name, with the string.Empty key holding the set's own state.
        /// </summary>
        private Dictionary<IUrl, Dictionary<string, bool>> _expanded = new Dictionary<IUrl, Dictionary<string, bool>>();
        private IUrl _currentTopicTemplatePageUrl;
        private string _currentConditionalExpression;
        private VariableSet _currentVariables;
        /// <summary>
        /// Backs the explicit INotifyPropertyChanged event and is raised by SetProperty and by the
        /// setters of dependent properties.
        /// </summary>
        private WeakEvent<PropertyChangedEventHandler> _propertyChanged = new WeakEvent<PropertyChangedEventHandler>();
        private ViewModelChangesTracker _changesTracker;

        public ObservableCollection<CatapultFileTagSetFile> FileTagSetFiles { get; } = new ObservableCollection<CatapultFileTagSetFile>();
        public ObservableCollection<MetaTagSpecificEnumUrlNewCommand> FileTagSetCommands { get; } = new ObservableCollection<MetaTagSpecificEnumUrlNewCommand>();

        /// <summary>
        /// Registry must be assigned before LoadSettings, or the stored toggle is not read. The
        /// handlers are attached before any load, so additions made by the first UpdateMetaTags are
        /// seen.
        /// </summary>
        public MetaTagsEditorView(Editor editor) {
            HelpSystemCSHID = "Meta_Tags_Editor";

            InitializeComponent();

            this.Editor = editor;
            this.Registry = this.Editor.Registry;
            this.LoadSettings();

            this.MetaTagSetViewModels = new ViewModelCollection<MetaTagSet>();

            this.MetaTagSetViewModels.ItemPropertyChanged += this.ItemPropertyChanged;
            this.MetaTagSetViewModels.CollectionChanged += this.MetaTagSet_CollectionChanged;
            this.FileTagSetFiles.CollectionChanged += new NotifyCollectionChangedEventHandler(this.FileTagSetFiles_CollectionChanged);

            // The view is its own DataContext, so the XAML binds directly to these properties and
            // collections.
            this.DataContext = this;
        }

        public CatapultProject Project { get; set; }
        public Registry Registry { get; set; }
        public ViewModelCollection<MetaTagSet> MetaTagSetViewModels { get; }
        public bool IsPropertiesDialog { get { return false; } }

        public bool IsDefinitionsMode {
            get { return _isDefinitionsMode; }
            set { SetProperty(ref _isDefinitionsMode, value); }
        }

        /// <summary>
        /// EnableIncludeToOutput reads this value in its getter, so a change here also raises that
        /// property.
        /// </summary>
        public bool SupportIncludeToOutput {
            get { return _supportIncludeToOutput; }
            set {
                SetProperty(ref _supportIncludeToOutput, value);
                _propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(EnableIncludeToOutput)));
            }
        }

        public bool EnableIncludeToOutput {
            // Both flags must be true. For example, enabled = true with supported = false returns
            // false.
            get { return SupportIncludeToOutput && _enableIncludeToOutput; }
            set { SetProperty(ref _enableIncludeToOutput, value); }
        }

        public bool SupportSealed {
            get { return _supportSealed; }
            set { SetProperty(ref _supportSealed, value); }
        }

        public bool SupportTargets {
            get { return _supportTargets; }
            set { SetProperty(ref _supportTargets, value); }
        }

        /// <summary>
        /// The registry is written on every assignment, even when SetProperty finds the value
        /// unchanged. UpdateMetaTags forces the field to false without going through this setter,
        /// so the stored user choice is kept.
        /// </summary>
        public bool EvaluateVariables {
            get { return _evaluateVariables; }
            set {
                SetProperty(ref _evaluateVariables, value);
                Registry?.Set(RegistryValueEvaluateVariables, value);
            }
        }

        public bool DirectValuesMode {
            get { return _directValuesMode; }
            set { SetProperty(ref _directValuesMode, value); }
        }

        /// <summary>
        /// Created on first access. This makes HasChanges, the set view models and the rename
        /// gathering share one tracker instance.
        /// </summary>
        public ViewModelChangesTracker ChangesTracker {
            get {
                if (_changesTracker == null) {
                    _changesTracker = new ViewModelChangesTracker();
                }
                return _changesTracker;
            }
        }

        /// <summary>
        /// True when SaveMeta has already written edits, or when the tracker holds edits not yet
        /// written.
        /// </summary>
        public bool HasChanges {
            get { return _hasChanges || ChangesTracker.HasChanges; }
        }

        #region private properties

        /// <summary>
        /// DisplayMetadata, DisplayWarning and WarningMessage are computed from this field, so the
        /// setter raises them by hand. Unlike SetProperty, it raises them even when the value is
        /// unchanged.
        /// </summary>
        private bool SupportMeta {
            get { return _supportMeta; }
            set {
                _supportMeta = value;
                _propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(DisplayMetadata)));
                _propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(DisplayProgress)));
                _propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(DisplayWarning)));
                _propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(WarningMessage)));
            }
        }

        /// <summary>
        /// Same as SupportMeta: assigning it refreshes every display property derived from the two
        /// flags.
        /// </summary>
        private bool MetaIsExcluded {
            get { return _metaIsExcluded; }
            set {
                _metaIsExcluded = value;
                _propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(DisplayMetadata)));
                _propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(DisplayProgress)));
                _propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(DisplayWarning)));
                _propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(WarningMessage)));
            }
        }

        #endregion

        #region public properties

        public bool DisplayProgress { get { return false; } }
        /// <summary>
        /// DisplayWarning is the exact negation of this value. For example, supported with nothing
        /// excluded shows the metadata and hides the warning.
        /// </summary>
        public bool DisplayMetadata { get { return _supportMeta && !_metaIsExcluded; } }
        public bool DisplayWarning { get { return !_supportMeta || _metaIsExcluded; } }

        /// <summary>
        /// The excluded warning wins over the not-supported warning when both apply. Otherwise the
        /// message is empty.
        /// </summary>
        public string WarningMessage {
            get {
                if (_metaIsExcluded) {
                    return MetaTagsViewStrings.MetaIsExcludedWarning;
                }
                if (!_supportMeta) {
                    return MetaTagsViewStrings.MetaIsNotSupportedWarning;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// When any tag or enum value has an error, the new target is rejected. A deferred Target
        /// notification at Render priority then makes the bound selector read the unchanged value
        /// back. Otherwise the target is stored and the view is rebuilt with save = true, so edits
        /// made under the previous target reach the XML first.
        /// </summary>
        public CatapultTargetFile Target {
            get { return _target; }
            set {
                if (!Validate()) {
                    Dispatcher.InvokeAsync(() => {
                        _propertyChanged.Raise(this, new PropertyChangedEventArgs(nameof(Target)));
                    }, DispatcherPriority.Render);
                } else {
                    SetProperty(ref _target, value);
                    UpdateMetaTags(true, false);
                }
            }
        }

        public List<Maybe<CatapultTargetFile>> Targets {
            get { return _targets; }
        }

        public XmlElement XmlRootElement { get; private set; }

        #endregion

        #region public methods

        /// <summary>
        /// The current value serves as the default when the registry holds no entry.
        /// </summary>
        public void LoadSettings() {
            if (this.Registry != null) {
                this.EvaluateVariables = this.Registry.GetBool(RegistryValueEvaluateVariables, this.EvaluateVariables);
            }
        }

        /// <summary>
        /// Pictures and multimedia are edited through their property document, and
        /// FilePropertyWrapper may also give back a different URL, which becomes the edited URL.
        /// The project file uses the project's own document, and any other file is loaded through
        /// the project.
        /// </summary>
        public void Load(IUrl url) {
            IUrl targetUrl = url;
            XmlDocument xmlDocument;
            if (url.HasExtensionIn(CatapultPictureFile.ExtensionList) || url.HasExtensionIn(CatapultMultimediaFile.ExtensionList))
                xmlDocument = FilePropertyWrapper.GetFilePropertyDocument(url, out targetUrl, out var _);
            else if (url.Equals(Project.SourceUrl))
                xmlDocument = Project.Document;
            else {
                CatapultFile xmlCatapultFile = Project.LoadFile(url, false, false);
                xmlDocument = xmlCatapultFile.Document;
            }

            Load(xmlDocument.DocumentElement, targetUrl);
        }

        /// <summary>
        /// The order matters. The Support flags must be set before LoadTargets, which checks
        /// SupportTargets. _target is set through SetProperty rather than the Target setter, which
        /// avoids validation and the save step. FixOriginalValues runs last, so the freshly loaded
        /// state becomes the tracker's baseline.
        /// </summary>
        public void Load(XmlElement xmlRootElement, IUrl url) {
            this._url = url;
            this.XmlRootElement = xmlRootElement;

            this.LoadFileTagSets();

            this.SupportSealed = url.HasExtensionIn(CatapultTargetFile.ExtensionList);
            this.SupportIncludeToOutput = url.HasExtensionIn(CatapultTargetFile.ExtensionList);
            // Targets are offered only for ordinary content files. They are not offered for tag
            // set definitions, property files, multimedia, the project file itself, or target
            // files.
            this.SupportTargets = !url.HasExtensionIn(CatapultMetaTagSetFile.ExtensionList) &&
                                  !url.HasExtensionIn(FileSystem.PropertyFileExtension) &&
                                  !url.HasExtensionIn(CatapultMultimediaFile.ExtensionList) &&
                                  !url.Equals(Project.SourceUrl) &&
                                  !url.HasExtensionIn(CatapultTargetFile.ExtensionList);

            // Assigns the primary target, or null, with a single Target notification.
            this.SetProperty(ref this._target, this.LoadTargets(), nameof(Target));

            this.UpdateMetaTags(false, false);

            this.FixOriginalValues();
        }

        /// <summary>
        /// Each set writes its own stream. The value returned is the one from the last set in the
        /// list, or null when the list is empty.
        /// </summary>
        public MemoryStream Save(IUrl url) {
            MemoryStream saveFileTagSetsXml = null;
            foreach (var metaTagSet in MetaTagSetViewModels) {
                saveFileTagSetsXml = metaTagSet.SaveToMemoryStream(url);
            }
            return saveFileTagSetsXml;
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool SelectFromUrl(IUrl url) {
            return false;
        }

        /// <summary>
        /// Walks every tag in every set and stops at the first error. A tag's own error is checked
        /// before its enum values. The first Name error message is reported, and that element is
        /// brought into view and focused. Tags that do not implement INotifyDataErrorInfo are
        /// skipped, including their enum values.
        /// </summary>
        public bool Validate() {
            foreach (var metaTagSet in MetaTagSetViewModels) {
                foreach (var metaTag in metaTagSet.MetaTags) {
                    var notifyDataErrorInfo = metaTag as INotifyDataErrorInfo;
                    if (notifyDataErrorInfo != null) {
                        if (notifyDataErrorInfo.HasErrors || metaTag.HasEnumErrors) {
                            if (notifyDataErrorInfo.HasErrors) {
                                // cancel save
                                var errorMessage = notifyDataErrorInfo.GetErrors("Name").Cast<string>().ToArray()[0];
                                UA.ReportException(errorMessage);
                                ActivateMetaTagElement(metaTag);
                                return false;
                            }
                            foreach (var enumValueModel in metaTag.EnumValues) {
                                var notifyDataErrorInfoEnum = enumValueModel as INotifyDataErrorInfo;
                                if (notifyDataErrorInfoEnum != null) {
                                    if (notifyDataErrorInfoEnum.HasErrors) {
                                        string errorMessage = notifyDataErrorInfoEnum.GetErrors("Name").Cast<string>().ToArray()[0];
                                        UA.ReportException(errorMessage);
                                        ActivateEnumValueElement(enumValueModel);
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        void IUIUpdateConsumer.InitiateUpdate() { }

        #endregion

        #region commands

        /// <summary>
        /// Commands are matched by type in this order, and anything not matched goes to the base
        /// editor. Each handler follows one pattern: during cc.InUpdate it only sets Enabled,
        /// Checked or Visible, and otherwise it runs the command.
        /// </summary>
        public override bool OnCommand(CommandContext cc) {
            if (cc.Command is MetaTagFileTagSetsDialogCommand) return this.OnMetaTagFileTagSetsDialogCommand(cc);
            else if (cc.Command is MetaTagChangeFileTagSetCommand) return this.OnMetaTagChangeFileTagSetCommand(cc);
            else if (cc.Command is ShowVariablesCommand) return this.OnShowVariablesCommand(cc);
            else if (cc.Command is InsertVariableCommand) return this.OnInsertVariableCommand(cc);
            else if (cc.Command is MetaTagNewCommand) return this.OnMetaTagNewCommand(cc);
            else if (cc.Command is TreeExpandAllCommand) return this.OnExpandAllCommand(cc);
            else if (cc.Command is TreeCollapseAllCommand) return this.OnCollapseAllCommand(cc);
            else return base.OnCommand(cc);
        }

        /// <summary>
        /// cc.Argument is expected to be the TextBox the variable is inserted into.
        /// </summary>
        private bool OnInsertVariableCommand(CommandContext cc) {
            if (cc.InUpdate) {
                cc.Enabled = true;
                return true;
            }

            using (var dlg = new SelectVariableDialog()) {
                dlg.Project = this.RootEditor.GetCurrentProject();
                
                TextBox textBox = cc.Argument as TextBox;
                DialogResult result = dlg.Run(this.Editor);
                // Focus goes back to the text box after the dialog closes, whatever the dialog
                // result.
                textBox.Focus();
                if (result == DialogResult.OK) {
                    VariableManager.Instance.AddToRecent(dlg.Selected);

                    string variableToken = VariableFormatter.FormatTextVariable(dlg.Selected);

                    // по идее есть только два варианта. textBox.IsReadOnly=true для mms или mof и данный код эквивалетен вставке в конец. 
                    // по умолчанию вставка не в конец есть. 
                    if (textBox.IsReadOnly) {
                        MetaTag tag = textBox.DataContext as MetaTag;
                        string current = tag.Content ?? string.Empty;
                        tag.Content = current + variableToken;
                    } else {
                        string text = textBox.Text;
                        int start = textBox.SelectionStart;
                        int length = textBox.SelectionLength;
                        if (length > 0) {
                            text = text.Remove(start, length);
                        }
                        textBox.Text = text.Insert(start, variableToken);
                        textBox.SelectionStart = start + variableToken.Length;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Enabled only while metadata is displayed, and checked to match the current toggle.
        /// </summary>
        private bool OnShowVariablesCommand(CommandContext cc) {
            if (cc.InUpdate) {
                cc.Enabled = this.DisplayMetadata;
                cc.Checked = this.EvaluateVariables;
                return true;
            }

            // Flipping the toggle also stores it in the registry through the setter. Focus then
            // returns to the toolbar button.
            this.EvaluateVariables = !this.EvaluateVariables;

            btnShowVariables.Focus();
            Keyboard.Focus(btnShowVariables);

            return true;
        }

        private bool OnMetaTagChangeFileTagSetCommand(CommandContext cc) {
            if (cc.InUpdate) {
                cc.Enabled = true;
                return true;
            }

            // Points the tag's enum at the chosen file tag set URL, which was built relative to
            // the project when the menu was made.
            MetaTagChangeFileTagSetCommand cmd = cc.Command as MetaTagChangeFileTagSetCommand;
            if (cmd != null) {
                cmd.MetaTag.EnumUrl = cmd.Url;
            }

            return true;
        }

        /// <summary>
        /// Builds one menu entry per file tag set, using URLs relative to the project. The menu is
        /// turned into a WPF ContextMenu, attached to the tag's container and opened. If the
        /// container is not generated, no menu appears.
        /// </summary>
        private bool OnMetaTagFileTagSetsDialogCommand(CommandContext cc) {
            if (cc.InUpdate) {
                cc.Enabled = cc.Argument is MetaTag;
                return true;
            }

            // With no file tag sets in the project, a warning is shown instead of an empty menu.
            if (this.FileTagSetFiles.Count == 0) {
                this.UA.ReportWarning(MetaTagsViewStrings.NoFileTagSets);
                return true;
            }

            MetaTag metaTag = cc.Argument as MetaTag;

            ContextMenuStrip menu = this.NewContextMenuStrip();

            foreach (CatapultFileTagSetFile fileTagSet in this.FileTagSetFiles) {
                IUrl url = MetaTagsHelper.MakeEnumUrlRelative(fileTagSet.SourceUrl, this.Project);
                new MetaTagChangeFileTagSetCommand(metaTag, fileTagSet.Name, url).AddTo(this, menu);
            }

            ContextMenu wpfMenu = menu.NewContextMenu();

            FrameworkElement element = this.GetMetaTagElement(metaTag);

            if (element != null) {
                element.ContextMenu = wpfMenu;
                wpfMenu.IsOpen = true;
            }

            return true;
        }

        /// <summary>
        /// Enabled in definitions mode or when a custom meta set exists. The custom text command is
        /// shown only outside definitions mode.
        /// </summary>
        private bool OnMetaTagNewCommand(CommandContext cc) {
            if (cc.InUpdate) {
                cc.Enabled = this.IsDefinitionsMode || this._hasCustomMeta;

                // create only custom text meta if not in definitions mode
                if (cc.Command is MetaTagCustomTextNewCommand) {
                    cc.Visible = !this.IsDefinitionsMode;
                }
                return true;
            }

            IUrl enumUrl = null;
            MetaTagContentType? contentType = null;
            // The content type comes from the command's type. A command that matches none of the
            // three adds nothing, even if it carries an enum URL.
            if (cc.Command is MetaTagTextNewCommand)
                contentType = MetaTagContentType.Text;
            else if (cc.Command is MetaTagEnumCustomNewCommand)
                contentType = MetaTagContentType.EnumCustom;
            else if (cc.Command is MetaTagEnumUrlNewCommand)
                contentType = MetaTagContentType.EnumUrl;
            MetaTagSpecificEnumUrlNewCommand specificEnumUrlCommand = cc.Command as MetaTagSpecificEnumUrlNewCommand;
            if (specificEnumUrlCommand != null)
                enumUrl = specificEnumUrlCommand.EnumUrl;

            if (contentType != null) {
                MetaTagSet set;
                // Outside definitions mode, new tags go into the topic custom set, and nothing is
                // added if there is none. In definitions mode they go into the first set.
                if (this.IsDefinitionsMode == false) {
                    set = this.MetaTagSetViewModels.FirstOrDefault(x => x.IsTopicCustomMeta);
                } else {
                    set = this.MetaTagSetViewModels[0];
                }

                if (set == null) {
                    return true;
                }

                set.AddMetaTag(contentType.Value, cc.Command.OperationName, enumUrl);
            }
            return true;
        }

        /// <summary>
        /// Only available outside definitions mode and while metadata is shown. It expands every
        /// set but not the enum lists inside them.
        /// </summary>
        private bool OnExpandAllCommand(CommandContext cc) {
            if (cc.InUpdate) {
                cc.Enabled = this.DisplayMetadata;
                cc.Visible = !this.IsDefinitionsMode;
                return true;
            }

            foreach (MetaTagSet metaTagSet in this.MetaTagSetViewModels) {
                metaTagSet.IsExpanded = true;
            }

            return true;
        }

        /// <summary>
        /// Mirrors the expand command and collapses every set.
        /// </summary>
        private bool OnCollapseAllCommand(CommandContext cc) {
            if (cc.InUpdate) {
                cc.Enabled = this.DisplayMetadata;
                cc.Visible = !this.IsDefinitionsMode;
                return true;
            }

            foreach (MetaTagSet metaTagSet in this.MetaTagSetViewModels) {
                metaTagSet.IsExpanded = false;
            }

            return true;
        }

        #endregion

        #region Template methods

        /// <summary>
        /// Picks the first text box that is focusable, enabled, visible and either editable or
        /// showing a read-only caret. If there is none, it falls back to the first Expander.
        /// </summary>
        protected override IInputElement DefaultElement {
            get {
                return (IInputElement)gridMain.FindVisualChild<TextBox>(x => x.Focusable && x.IsEnabled && x.IsVisible && (!x.IsReadOnly || x.IsReadOnlyCaretVisible)) ?? 
                        gridMain.FindVisualChild<Expander>(x => true);
            }   
        }

        #endregion

        /// <summary>
        /// Returns the primary target, or null when none loads or when targets are not supported.
        /// Targets that fail to load are skipped. When SupportTargets is false, _targets is left as
        /// it was.
        /// </summary>
        private CatapultTargetFile LoadTargets() {
            CatapultTargetFile mainTarget = null;
            if (this.SupportTargets) {
                List<CatapultTargetFile> targets = new List<CatapultTargetFile>();

                IUrl primaryTargetUrl = Project.GetPrimaryTargetUrl();

                foreach (IUrl targetUrl in Project.CollectTargets()) {
                    CatapultTargetFile target = Project.TryLoadTarget(targetUrl);
                    if (target != null) {
                        targets.Add(target);
                        if (targetUrl.EqualsPlain(primaryTargetUrl)) {
                            mainTarget = target;
                        }
                    }
                }
                // Sorted by source path relative to each target's top folder, so the selector
                // order does not depend on the order CollectTargets returns.
                targets.Sort((x, y) => x.SourceUrl.ToRelative(x.TopFolder).ToFileSystemPath().CompareTo(y.SourceUrl.ToRelative(y.TopFolder).ToFileSystemPath()));

                _targets = new List<Maybe<CatapultTargetFile>>();
                foreach (var target in targets) {
                    _targets.Add(new Maybe<CatapultTargetFile>(target));
                }

                // The final Null entry lets the user choose no target.
                _targets.Add(Maybe<CatapultTargetFile>.Null);
            }

            return mainTarget;
        }

        /// <summary>
        /// Clearing raises Reset, which empties FileTagSetCommands. Each later add creates its
        /// matching command.
        /// </summary>
        private void LoadFileTagSets() {
            this.FileTagSetFiles.Clear();

            foreach (Url fileTagSetUrl in this.Project.CollectFileTagSets()) {
                this.AddFileTagSet(fileTagSetUrl);
            }
        }

        /// <summary>
        /// Does nothing while the tracker reports no edits.
        /// </summary>
        private void SaveMeta() {
            if (!this.ChangesTracker.HasChanges) {
                return;
            }

            _hasChanges = true;

            // For a tag set definition file, definitions are written only when exactly one set is
            // loaded. Other files get their values written into the root element.
            if (_url.HasExtensionIn(CatapultMetaTagSetFile.ExtensionList)) {
                if (MetaTagSetModels.Count == 1) {
                    MetaTagSetModels[0].SaveDefinitions(XmlRootElement.OwnerDocument, _url, this.Project.MetaTagSetFolder);
                }
            } else {
                MetaTagSetModels.SaveMeta(XmlRootElement, _url);
            }
        }

        /// <summary>
        /// Records expand state before a rebuild. Only enum tags (EnumCustom or EnumUrl) store
        /// IsExpandedEnum, under their tag name.
        /// </summary>
        private void SaveExpanded() {
            foreach (MetaTagSet metaTagSet in MetaTagSetViewModels) {
                // custom meta doesn't have definition url
                if (metaTagSet.DefinitionUrl == null) {
                    _customExpanded = metaTagSet.IsExpanded;
                    continue;
                }

                if (!_expanded.ContainsKey(metaTagSet.DefinitionUrl)) {
                    _expanded.Add(metaTagSet.DefinitionUrl, new Dictionary<string, bool>());
                }

                _expanded[metaTagSet.DefinitionUrl][string.Empty] = metaTagSet.IsExpanded;

                foreach (var metaTag in metaTagSet.MetaTags) {
                    if (metaTag.ContentType == MetaTagContentType.EnumCustom || metaTag.ContentType == MetaTagContentType.EnumUrl) {
                        _expanded[metaTagSet.DefinitionUrl][metaTag.Name] = metaTag.IsExpandedEnum;
                    }
                }
            }
        }

        /// <summary>
        /// defaultExpanded forces a set open. Otherwise the stored state is used, and a set never
        /// stored stays collapsed. Tags with no stored entry keep their own state.
        /// </summary>
        private void RestoreExpanded(MetaTagSet metaTagSet, bool defaultExpanded) {
            // custom meta doesn't have definition url
            if (metaTagSet.DefinitionUrl == null) {
                metaTagSet.IsExpanded = defaultExpanded || _customExpanded;
                return;
            }
            
            Dictionary<string, bool> tags;
            _expanded.TryGetValue(metaTagSet.DefinitionUrl, out tags);
            tags = tags ?? new Dictionary<string, bool>();
            
            bool isExpandedSet;
            tags.TryGetValue(string.Empty, out isExpandedSet);
            metaTagSet.IsExpanded = defaultExpanded || isExpandedSet;
            
            foreach (var metaTag in metaTagSet.MetaTags) {
                if (tags.TryGetValue(metaTag.Name, out var isExpandedMeta)) {
                    metaTag.IsExpandedEnum = isExpandedMeta;
                }
            }
        }

        /// <summary>
        /// A file tag set that fails to load is ignored. Adding one triggers the creation of its
        /// new-tag command.
        /// </summary>
        public void AddFileTagSet(IUrl url) {
            CatapultFileTagSetFile fileTagSet = this.Project.TryLoadFileTagSet(url);
            if (fileTagSet != null) {
                this.FileTagSetFiles.Add(fileTagSet);
            }
        }

        /// <summary>
        /// Remove a file tag set file from collection.
        /// </summary>
        /// <param name="url">File URL.</param>
        /// <param name="cleanEnum">Clean the enum values from the view model.</param>
        public void RemoveFileTagSet(IUrl url, bool cleanEnum = true) {
            // Matched by URL without regard to case. With cleanEnum = false, as in renames, the
            // existing enum values of referencing tags are kept.
            CatapultFileTagSetFile fileTagSet = this.FileTagSetFiles.FirstOrDefault(x => x.SourceUrl.EqualsPlainNoCase(url));
            if (fileTagSet != null) {
                this.FileTagSetFiles.Remove(fileTagSet);

                if (!cleanEnum) return;

                foreach (MetaTagSet set in MetaTagSetViewModels) {
                    foreach (MetaTag metaTag in set.MetaTags) {
                        // Only EnumUrl tags whose URL, once made relative to the project, equals
                        // the removed file lose their values. A change notification refreshes
                        // their lists.
                        if (metaTag.ContentType == MetaTagContentType.EnumUrl && MetaTagsHelper.MakeEnumUrlRelative(url, set.MetaTagsView.Project).EqualsPlainNoCase(metaTag.EnumUrl)) {
                            metaTag.EnumValues.Clear();
                            metaTag.ExecutePropertyChanged(nameof(MetaTag.EnumValues));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-reads the enum values of every EnumUrl tag that refers to the updated file.
        /// </summary>
        public void UpdateFileTagSet(IUrl url) {
            foreach (MetaTagSet set in MetaTagSetViewModels) {
                foreach (MetaTag metaTag in set.MetaTags) {
                    if (metaTag.ContentType == MetaTagContentType.EnumUrl &&
                        MetaTagsHelper.MakeEnumUrlRelative(url, set.MetaTagsView.Project).EqualsPlainNoCase(metaTag.EnumUrl)) {
                        metaTag.ParseEnum();
                        metaTag.ExecutePropertyChanged(nameof(MetaTag.EnumValues));
                    }
                }
            }
        }

        /// <summary>
        /// The old entry is removed without clearing enum values, and the new file is added. The
        /// tags' own EnumUrl values are not changed here.
        /// </summary>
        public void RenameFileTagSet(IUrl oldUrl, IUrl newUrl) {
            RemoveFileTagSet(oldUrl, false);
            AddFileTagSet(newUrl);
        }

        /// <summary>
        /// Outside definitions mode this returns an empty map. Each tag whose tracked Name went
        /// from a non-empty value to a different one is looked up in the files that use the old
        /// name. Each such file path then gets a selector that maps the old long name to the new
        /// one.
        /// </summary>
        public Dictionary<string, List<CatapultRenamedSelector>> GatherRenamedTags() {
            var result = new Dictionary<string, List<CatapultRenamedSelector>>();

            // only definitions mode support
            if (this.IsDefinitionsMode) {
                var changesInfo = ChangesTracker.GetItemsWithChangedProperty<MetaTag>(nameof(MetaTag.Name));
                var projectUrl = Project.BaseUrl;
                foreach (var item in changesInfo.Keys) {
                    var oldName = (string)changesInfo[item].OldValue;
                    var newName = item.Name;
                    if (!string.IsNullOrEmpty(oldName) && newName != oldName) {
                        var model = (MetaTagSet)item.ParentModel;
                        var files = Project.ContentAnalyzer.LookupFilesUsingMetaTag(oldName, model.DefinitionUrl);
                        if (files != null && files.Rows.Count > 0) {
                            // The long-name namespace is the definition file's path relative to
                            // MetaTagSetFolder. Old and new names share it because only the tag
                            // name changed.
                            var namespaceName = model.DefinitionUrl.ToRelativeFileNameAndExtension(Project.MetaTagSetFolder);
                            var fullOldName = MetaTagModel.FormatLongMetaTagName(namespaceName, oldName);
                            var fullNewName = MetaTagModel.FormatLongMetaTagName(namespaceName, newName);
                            foreach (var file in files.Rows) {
                                string filePath = (file as DataRow)?["Path"] as string;
                                var fileUrl = new Url(projectUrl, filePath);
                                // Entries are grouped by normalized file path, so a file that uses
                                // several renamed tags gets one list holding all of its selectors.
                                if (!result.TryGetValue(fileUrl.NormalizedPlainPath, out var currentFile)) {
                                    currentFile = new List<CatapultRenamedSelector>();
                                    result[fileUrl.NormalizedPlainPath] = currentFile;
                                }

                                currentFile.Add(new CatapultRenamedSelector {
                                    OldVarName = fullOldName,
                                    NewVarName = fullNewName,
                                    Path = fileUrl
                                });
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Works like GatherRenamedTags but for enum values. The file lookup uses the tag's
        /// original name, so files written before a tag rename are still found. The selector's
        /// definition, however, is built from the tag's current name.
        /// </summary>
        public Dictionary<string, List<CatapultRenamedSelector>> GatherRenamedTagEnumValues() {
            var result = new Dictionary<string, List<CatapultRenamedSelector>>();

            // only definitions mode support
            if (this.IsDefinitionsMode) {
                var changesInfo = ChangesTracker.GetItemsWithChangedProperty<MetaEnumValue>(nameof(MetaEnumValue.Name));
                var projectUrl = Project.BaseUrl;
                foreach (var item in changesInfo.Keys) {
                    var oldName = (string)changesInfo[item].OldValue;
                    var newName = item.Name;
                    if (!string.IsNullOrEmpty(oldName) && !string.Equals(oldName, newName)) {
                        var metaTag = (MetaTag)item.ParentModel;
                        var metaTagSet = (MetaTagSet)metaTag.ParentModel;
                        var metaTagName = (string)_changesTracker.GetOriginalValue(metaTag, nameof(MetaTag.Name));
                        var namespaceName = MetaTagModel.FormatLongMetaTagName(metaTagSet.DefinitionUrl.ToRelativeFileNameAndExtension(Project.MetaTagSetFolder), metaTag.Name);
                        var files = Project.ContentAnalyzer.LookupFilesUsingMetaEnumValue(metaTagName, oldName, metaTagSet.DefinitionUrl);
                        if (files != null && files.Rows.Count > 0) {
                            foreach (var file in files.Rows) {
                                string filePath = (file as DataRow)?["Path"] as string;
                                var fileUrl = new Url(projectUrl, filePath);
                                if (!result.TryGetValue(fileUrl.NormalizedPlainPath, out var currentFile)) {
                                    currentFile = new List<CatapultRenamedSelector>();
                                    result[fileUrl.NormalizedPlainPath] = currentFile;
                                }

                                currentFile.Add(new CatapultRenamedSelector {
                                    OldVarName = oldName,
                                    NewVarName = newName,
                                    OldVarDef = namespaceName,
                                    NewVarDef = namespaceName,
                                    Path = fileUrl
                                });
                            }
                        }
                    }
                }
            }

            
            return result;
        }

        #region changes tracker

        /// <summary>
        /// Makes the current values the tracker's baseline. Load calls it last, so loading itself
        /// never counts as an edit.
        /// </summary>
        public void FixOriginalValues() {
            ChangesTracker.ResetToInitialState();
        }

        #endregion

        /// <summary>
        /// Returns null when the container has not been generated, for example when it is
        /// virtualized or not yet laid out.
        /// </summary>
        private FrameworkElement GetMetaTagSetElement(MetaTagSet set) {
            return metaTagSetList.ItemContainerGenerator.ContainerFromItem(set) as FrameworkElement;            
        }

        /// <summary>
        /// Finds the inner ItemsControl whose DataContext is the tag's set and whose ItemsSource is
        /// bound to MetaTags, then asks its generator for the tag's container.
        /// </summary>
        private FrameworkElement GetMetaTagElement(MetaTag tag) {
            var setElement = GetMetaTagSetElement(tag.Set);
            var itemsControl = setElement?.FindVisualChild<ItemsControl>(x => x.DataContext == tag.Set && x.GetBindingExpression(ItemsControl.ItemsSourceProperty)?.ResolvedSourcePropertyName == nameof(MetaTagSet.MetaTags));
            var element = itemsControl?.ItemContainerGenerator.ContainerFromItem(tag);
            return element as FrameworkElement;
        }

        /// <summary>
        /// Same lookup one level down: an ItemsControl bound to the tag's EnumValues.
        /// </summary>
        private FrameworkElement GetMetaEnumValueElement(MetaEnumValue enumValue) {
            var tagElement = GetMetaTagElement(enumValue.MetaTag);
            var itemsControl = tagElement?.FindVisualChild<ItemsControl>(x => x.DataContext == enumValue.MetaTag && x.GetBindingExpression(ItemsControl.ItemsSourceProperty)?.ResolvedSourcePropertyName == nameof(MetaTag.EnumValues));
            var element = itemsControl?.ItemContainerGenerator.ContainerFromItem(enumValue);
            return element as FrameworkElement;
        }

        /// <summary>
        /// Keeps FileTagSetCommands in step with FileTagSetFiles. Removal matches by relative URL
        /// without regard to case. Replace and Move are ignored.
        /// </summary>
        private void FileTagSetFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Add) {
                foreach (CatapultFileTagSetFile fileTagSet in e.NewItems) {
                    IUrl url = MetaTagsHelper.MakeEnumUrlRelative(fileTagSet.SourceUrl, Project);
                    FileTagSetCommands.Add(new MetaTagSpecificEnumUrlNewCommand(fileTagSet.Name, url));
                }
            } else if (e.Action == NotifyCollectionChangedAction.Remove) {
                foreach (CatapultFileTagSetFile fileTagSet in e.OldItems) {
                    IUrl url = MetaTagsHelper.MakeEnumUrlRelative(fileTagSet.SourceUrl, Project);
                    FileTagSetCommands.RemoveAll(x => x.EnumUrl.EqualsPlainNoCase(url));
                }
            } else if (e.Action == NotifyCollectionChangedAction.Reset) {
                FileTagSetCommands.Clear();
            }
        }

        /// <summary>
        /// Wires the tag collection of each added set and the enum value collection of each of its
        /// tags, and unwires them when a set is removed.
        /// </summary>
        private void MetaTagSet_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Add) {
                foreach (MetaTagSet metaTagSetModel in e.NewItems) {
                    metaTagSetModel.MetaTags.CollectionChanged += this.MetaTag_CollectionChanged;

                    foreach (var mtm in metaTagSetModel.MetaTags) {
                        mtm.EnumValues.CollectionChanged += this.EnumValues_CollectionChanged;
                    }
                }
            } else if (e.Action == NotifyCollectionChangedAction.Remove) {
                foreach (MetaTagSet metaTagSetModel in e.OldItems) {
                    metaTagSetModel.MetaTags.CollectionChanged -= this.MetaTag_CollectionChanged;

                    foreach (var mtm in metaTagSetModel.MetaTags) {
                        mtm.EnumValues.CollectionChanged -= this.EnumValues_CollectionChanged;
                    }
                }
            }
        }

        /// <summary>
        /// During a rebuild, added tags are not wired here because the set handler wires them.
        /// Outside a rebuild, each new tag is wired, names are revalidated, and the last added tag
        /// is focused once layout has run.
        /// </summary>
        private void MetaTag_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Add) {
                if (_loading) {
                    return;
                }

                MetaTag lastTag = null;
                foreach (MetaTag newMetaTag in e.NewItems) {
                    newMetaTag.EnumValues.CollectionChanged += this.EnumValues_CollectionChanged;

                    newMetaTag.Set.MetaTags.ValidateNames();
                    lastTag = newMetaTag;
                }
                
                Dispatcher.InvokeAsync(() => {
                    ActivateMetaTagElement(lastTag);
                }, DispatcherPriority.Loaded);
            } else if (e.Action == NotifyCollectionChangedAction.Remove) {
                // Removed tags are unwired even during a rebuild.
                foreach (MetaTag oldMetaTag in e.OldItems) {
                    oldMetaTag.EnumValues.CollectionChanged -= EnumValues_CollectionChanged;
                }
                
                if (_loading) {
                    return;
                }
                
                MetaTag tag = e.OldItems[0] as MetaTag;                 
                tag.Set.MetaTags.ValidateNames();                

                // Focus moves to the tag now at the removed index, clamped to the last one. For
                // example, removing index 3 from 4 tags leaves 3 tags, so focus goes to index 2.
                // When no tags remain, index becomes -1 and nothing is focused.
                var total = tag.Set.MetaTags.Count;
                var index = e.OldStartingIndex;
                if (index >= total) {
                    index = total - 1;
                }
                
                if (index == -1) return;
                
                Dispatcher.InvokeAsync(() => {
                    ActivateMetaTagElement(tag.Set.MetaTags[index]);
                }, DispatcherPriority.Loaded);
            }
        }

        /// <summary>
        /// Added values focus the last new item after layout. After a removal, focus goes to the
        /// neighbouring value with the same clamping as for tags. When the list is empty, the tag
        /// itself is focused at once.
        /// </summary>
        private void EnumValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (_loading) {
                return;
            }
            
            if (e.Action == NotifyCollectionChangedAction.Add) {
                Dispatcher.InvokeAsync(() => {
                    ActivateEnumValueElement(e.NewItems[e.NewItems.Count - 1] as MetaEnumValue);
                }, DispatcherPriority.Loaded);
            } else if (e.Action == NotifyCollectionChangedAction.Remove) {
                MetaEnumValue enumValue = e.OldItems[0] as MetaEnumValue;
                var total = enumValue.MetaTag.EnumValues.Count;
                var index = e.OldStartingIndex;
                if (index >= total) {
                    index = total - 1;
                }
                
                if (index == -1) {
                    ActivateMetaTagElement(enumValue.MetaTag);
                    return;
                }

                Dispatcher.InvokeAsync(() => {
                    ActivateEnumValueElement(enumValue.MetaTag.EnumValues[index]);
                }, DispatcherPriority.Loaded);
            }
        }

        /// <summary>
        /// The set is expanded first so its tag containers can be generated before the lookup.
        /// </summary>
        private void ActivateMetaTagElement(MetaTag metaTag) {
            metaTag.Set.IsExpanded = true;

            FrameworkElement container = GetMetaTagElement(metaTag);
            SetElementFocus(container, metaTag, nameof(MetaTag.Name));
        }

        /// <summary>
        /// Both the set and the tag's enum list are expanded so the value's container exists.
        /// </summary>
        private void ActivateEnumValueElement(MetaEnumValue enumValue) {
            enumValue.MetaTag.Set.IsExpanded = true;
            enumValue.MetaTag.IsExpandedEnum = true;

            FrameworkElement container = GetMetaEnumValueElement(enumValue);
            SetElementFocus(container, enumValue, nameof(MetaEnumValue.Name));
        }

        /// <summary>
        /// Brings the container into view, then after layout focuses the text box whose DataContext
        /// is the item and whose Text is bound to the named property.
        /// </summary>
        private void SetElementFocus(FrameworkElement container, object dataContext, string propertyName) {
            if (container == null) {
                return;
            }
            
            container.BringIntoView();

            Dispatcher.InvokeAsync(() => {
                container.FindVisualChild<TextBox>(x => x.DataContext == dataContext && x.GetBindingExpression(TextBox.TextProperty)?.ResolvedSourcePropertyName == propertyName)?.Focus();
            }, DispatcherPriority.Loaded);
        }

        #region INotifyPropertyChanged

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged {
            add { _propertyChanged.Add(value); }
            remove { _propertyChanged.Remove(value); }
        }

        /// <summary>
        /// An equal value raises nothing and returns false. The property name defaults to the
        /// caller's member name.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName]string propertyName = null) {
            if (object.Equals(storage, value))
                return false;
            storage = value;
            _propertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        #endregion

        #region Special undo/redo handling

        /// <summary>
        /// When undo or redo touches a set, tag or enum value, the setter points ViewModel at the
        /// owning set and expands what is needed so the affected control can be seen.
        /// </summary>
        public PropertyChangeInfo LastUndoRedoProperty {
            get { return (PropertyChangeInfo)GetValue(LastUndoRedoPropertyProperty); }
            set {
                var viewModel = value?.ViewModel;
                switch (viewModel) {
                    case MetaTagSet metaTagSet:
                        ViewModel = metaTagSet;
                        break;
                    
                    case MetaTag metaTag:
                        ViewModel = metaTag.Set;
                        metaTag.Set.IsExpanded = true;
                        break;
                    
                    case MetaEnumValue enumValue:
                        ViewModel = enumValue.MetaTag.Set;
                        enumValue.MetaTag.Set.IsExpanded = true;
                        enumValue.MetaTag.IsExpandedEnum = true;
                        break;
                }

                SetValue(LastUndoRedoPropertyProperty, value);
            }
        }

        public static readonly DependencyProperty LastUndoRedoPropertyProperty = DependencyProperty.Register("LastUndoRedoProperty", typeof(PropertyChangeInfo), typeof(MetaTagsEditorView));

        /// <summary>
        /// Acts only while an undo or redo is running. Clearing the property before assigning the
        /// new info makes each assignment a separate change.
        /// </summary>
        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (sender is IViewModel sourceNode) {
                if (sourceNode?.OperationManager.RunningUndoOperation != null || sourceNode?.OperationManager.RunningRedoOperation != null) {
                    LastUndoRedoProperty = null;
                    LastUndoRedoProperty = new PropertyChangeInfo { ViewModel = sourceNode, Name = e.PropertyName };
                }
            }
        }
        #endregion

        /// <summary>
        /// These three setters only store the context for the next GetMetaUI call. They do not
        /// rebuild the view.
        /// </summary>
        public void SetCurrentTopicMasterPageUrl(IUrl topicMasterPageUrl) {
            this._currentTopicTemplatePageUrl = topicMasterPageUrl;
        }

        public void SetCurrentConditionalExpression(string conditionalExpression) {
            this._currentConditionalExpression = conditionalExpression;
        }

        public void SetCurrentVariables(VariableSet overriddenVariables) {
            this._currentVariables = overriddenVariables;
        }

        /// <summary>
        /// save = true writes pending edits first. Expand state is captured before the lists are
        /// cleared. updateFileTags reloads the file tag sets. The rest is rebuilt with _loading
        /// set, so collection handlers stay quiet.
        /// </summary>
        public void UpdateMetaTags(bool save, bool updateFileTags) {
            if (save) {
                this.SaveMeta();
            }

            this.SaveExpanded();

            _loading = true;
            _hasCustomMeta = false;

            this.MetaIsExcluded = false;
            MetaTagSetModels.Clear();
            MetaTagSetViewModels.Clear();

            // we should not be renewing the list of tagsets on events triggered by changing the tagset
            if (updateFileTags) {
                this.LoadFileTagSets();
            }

            // Meta is not supported when the selected target is DITA.
            this.SupportMeta = this._target == null || !this._target.IsDita;

            this.DirectValuesMode = this._target == null && 
                                    !this._url.HasExtensionIn(CatapultMetaTagSetFile.ExtensionList) &&
                                    !this._url.HasExtensionIn(CatapultTargetFile.ExtensionList) && 
                                    !this._url.Equals(Project.SourceUrl);

            // In direct values mode, variable evaluation is turned off through the field so the
            // stored registry preference stays unchanged.
            if (this.DirectValuesMode) {
                SetProperty(ref _evaluateVariables, false, nameof(EvaluateVariables));
            }

            if (this.SupportMeta) {
                var metaInfo = MetaTagsHelper.GetMetaUI(Project, XmlRootElement, _url, this.DirectValuesMode, new ChangeTracker(null), new SnippetCache(), EditorHelper.XmlDocumentLoader,
                    _target, null, null, _currentTopicTemplatePageUrl, _currentConditionalExpression, _currentVariables, true);

                // Sets open by default only when there are at most two. With three or more, each
                // set uses its saved state.
                bool defaultExpanded = metaInfo.Count <= 2;

                // Sets are ordered by their own comparison. Each is restored, added to both lists,
                // and then given the editor's operation manager and the shared tracker.
                foreach (var metaTagSetModel in metaInfo.OrderBy(x => x)) {
                    var metaTagSetViewModel = new MetaTagSet(this);
                    metaTagSetViewModel.Load(metaTagSetModel);

                    RestoreExpanded(metaTagSetViewModel, defaultExpanded);
                    MetaTagSetViewModels.Add(metaTagSetViewModel);

                    MetaTagSetModels.Add(metaTagSetViewModel.Model);

                    metaTagSetViewModel.OperationManager = this.Editor.OperationManager;
                    metaTagSetViewModel.ChangesTracker = ChangesTracker;

                    //set _hasCustomMeta to true if any
                    if (metaTagSetViewModel.IsTopicCustomMeta) {
                        _hasCustomMeta = true;
                    }
                }

                // Meta counts as excluded when supported but GetMetaUI produced no sets.
                this.MetaIsExcluded = MetaTagSetModels.Count == 0;
            }
            _loading = false;
        }
    }
}
