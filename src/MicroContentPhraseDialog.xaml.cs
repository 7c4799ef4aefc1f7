/*
 * Collects a micro content phrase, with behaviour that depends on DialogMode. In NewLinkedContent
 * mode it loads the project's micro content sets into Files and shows a file combo box. As the
 * user types, SearchModel filters existing phrases into a popup that Up, Down and Return can
 * drive. On a confirmed close it looks for an exact phrase match and asks before replacing that
 * match's existing response or link. A hosted XmlPreviewEditor shows ResponseXml wrapped in an
 * html/body document. Window height and the last chosen file are stored in Registry under keys
 * built in the constructor, and property changes reach bindings through a weak event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit;
using TELTATRO.XmlEditorKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// Interaction logic for MicroContentPhraseDialog.xaml
    /// </summary>
    public partial class MicroContentPhraseDialog : WpfDialog, INotifyPropertyChanged
    {
        #region Embedded types

        public enum DialogMode
        {
            NewContent,
            NewPhrase,
            Edit,
            NewLinkedContent,
        }

        #endregion Embedded types

        #region Fields

        /// <summary>
        /// Backing store for PropertyChanged; raised only from SetProperty.
        /// </summary>
        private readonly WeakEvent<PropertyChangedEventHandler> _propertyChanged = new WeakEvent<PropertyChangedEventHandler>();

        private string _phrase = null;                                  // input phrase
        /// <summary>
        /// Set through SetProperty so bindings see changes; written to Registry on close.
        /// </summary>
        private int _windowHeight;
        /// <summary>
        /// One key per mode, for example Mode Edit gives "UI/Edit/Height", so each mode remembers
        /// its own height.
        /// </summary>
        private string _heightKey;                                      // key to store the window height 
        /// <summary>
        /// Keyed by the hash code of the project's SourceUrl, so the remembered file is per
        /// project.
        /// </summary>
        private string _lastFilesKey;
        /// <summary>
        /// Holds the unwrapped XML given to ResponseXml, not the html document shown in the editor.
        /// </summary>
        private string _microContentXml = null;
        private IUrl _microContentUrl;
        /// <summary>
        /// Filled lazily by the Files getter, and only in NewLinkedContent mode; otherwise it stays
        /// null.
        /// </summary>
        private CatapultFile[] _files;                                  // micro content files if creating new linked content
        private XmlPreviewEditor _responseEditor;                       // editor for response

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates a new instance of the dialog
        /// </summary>
        public MicroContentPhraseDialog(DialogMode mode, CatapultProject project)
        {
            // Mode and Project are set first because the registry keys and SearchModel depend on
            // them.
            Mode = mode;
            Project = project;
            HelpSystemCSHID = "Create_Micro_Content_Dialog";
            _heightKey = "UI/" + Mode + "/Height";
            _lastFilesKey = string.Format("LastFiles/{0}", Project.SourceUrl.GetHashCode());

            // SearchModel is created before InitializeComponent and stays null in other modes;
            // every handler that uses it checks Mode first.
            if (Mode == DialogMode.NewLinkedContent)
                SearchModel = new MicroContentSearchViewModel(Project, Files);

            InitializeComponent();
            // LoadSettings must follow InitializeComponent because setting SelectedFile writes to
            // _filesComboBox.
            LoadSettings();
            Loaded += new RoutedEventHandler(MicroContentPhraseDialog_Loaded);
            KeyDown += MicroContentPhraseDialog_KeyDown;

            // The editor is built after InitializeComponent so that _responseEditorHost exists to
            // receive it.
            _responseEditor = new XmlPreviewEditor();
            _responseEditor.PreInitAsComponent();
            _responseEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            _responseEditor.Init(null, null, true);

            _responseEditorHost.Child = _responseEditor;
        }

        #endregion Constructors

        #region Properties

        public DialogMode Mode { get; }

        public string MicroContentPhrase
        {
            get { return _phrase; }
            set
            {
                _phrase = value;
                RefreshOkButtonState();
            }
        }

        public MicroContentModel MicroContentItem { get; private set; }
        public MicroContentSearchViewModel SearchModel { get; private set; }

        public CatapultProject Project { get; }

        public System.Windows.Forms.IWin32Window ParentWindow { get; set; }

        public int WindowMinHeight
        {
            // Also the default height when no height has been stored for this mode.
            get { return Mode == DialogMode.NewLinkedContent ? 270 : 150; }
        }
        public int WindowHeight
        {
            get { return _windowHeight; }
            set
            {
                SetProperty(ref _windowHeight, value);
            }
        }

        public CatapultFile[] Files
        {
            get
            {
                // Loads and sorts the micro content sets once, ordered by their file-system path
                // relative to the content folder; in other modes this returns null.
                if (Mode == DialogMode.NewLinkedContent && _files == null)
                {
                    _files = Project.CollectMicroContentSets()
                        .Select(url => Project.LoadFile(url, false, true))
                        .OrderBy(file => file.SourceUrl.ToRelative(Project.ContentFolder).ToFileSystemPath())
                        .ToArray();
                }
                return _files;
            }
        }

        public CatapultFile SelectedFile
        {
            get { return _filesComboBox.SelectedItem as CatapultFile; }
            set
            {
                // Null selects index 0 rather than clearing the combo box; the getter returns null
                // whenever the selected item is not a CatapultFile.
                if (value == null)
                    _filesComboBox.SelectedIndex = 0;
                else
                    _filesComboBox.SelectedItem = value;
            }
        }

        public IUrl ResponseUrl
        {
            get { return _microContentUrl; }
            set
            {
                // The editor's CurrentUrl is set first because the ResponseXml setter loads its
                // document against that URL, so set ResponseUrl before ResponseXml.
                _responseEditor.CurrentUrl = value;
                SetProperty(ref _microContentUrl, value);
            }
        }

        public string ResponseXml
        {
            get { return _microContentXml; }
            set
            {
                // The value becomes the inner XML of a body with a grey background inside an html
                // element; setting InnerXml throws XmlException if the combined markup is not
                // well-formed.
                XmlNodeCreator body = new XmlNodeCreator("body");
                body.SetAttribute("style", "background-color:#F0F0F0;");
                body.AppendInnerXml(value);
                XmlNodeCreator html = new XmlNodeCreator("html");
                html.AppendInnerXml(body.OuterXml);
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.InnerXml = html.OuterXml;
                _responseEditor.TextControl.LoadDocument(doc, _responseEditor.CurrentUrl);
                SetProperty(ref _microContentXml, value);
            }
        }

        /// <summary>
        /// Gets if the files combo box should be visisble
        /// </summary>
        public Visibility FilesVisibility
        {
            get
            {
                if (Mode != DialogMode.NewLinkedContent)
                    return Visibility.Collapsed;

                // Shown only when there is a real choice; with exactly one file, LoadSettings
                // selects it and the combo box stays hidden.
                if (Files.Length > 1)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        #endregion Properties


        #region Methods

        protected virtual void LoadSettings()
        {
            WindowHeight = Registry.GetInt(_heightKey, WindowMinHeight);

            // One file selects that file; otherwise the file whose URL equals the stored string is
            // chosen, and no match or null Files ends up at index 0.
            SelectedFile = Files != null && Files.Length == 1 ? Files[0] : Files?.FirstOrDefault(file => file.SourceUrl.ToString() == Registry.GetString(_lastFilesKey, null));
            // leave this here, because the files have to be loaded first (which happens inside the Files property)
        }

        protected override void InitializeStrings()
        {
            _noneFileItem.Content = S.Get(165, "(none)");

            base.InitializeStrings();
        }

        protected virtual void SaveSettings()
        {
            // Runs from OnClosed, so both OK and Cancel store the height; the last file is stored
            // only when one is selected.
            Registry.Set(_heightKey, WindowHeight);

            if (SelectedFile != null)
                Registry.Set(_lastFilesKey, SelectedFile.SourceUrl.ToString());

        }


        protected override void CleanUp()
        {
            base.CleanUp();

            // These handlers are detached with new delegate instances, which still match because
            // delegate equality compares target and method.
            Loaded -= new RoutedEventHandler(MicroContentPhraseDialog_Loaded);
            KeyDown -= MicroContentPhraseDialog_KeyDown;
        }


        protected override void OnClosed(EventArgs e)
        {
            SaveSettings();
            base.OnClosed(e);
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            // Runs only when NewLinkedContent closes with DialogResult true, for example from OK
            // or Return.
            if (Mode == DialogMode.NewLinkedContent && DialogResult.HasValue && DialogResult.Value)
            {
                // The matching phrase's parent becomes MicroContentItem; when the user declines
                // the replace prompt, the close is cancelled and the dialog stays open.
                MicroContentItem = SearchModel.FindExactMatch(MicroContentPhrase, SelectedFile)?.Parent;
                if (MicroContentItem != null)
                {
                    // Asks only when the existing item already links somewhere or has a non-empty
                    // response, because confirming would overwrite that content.
                    if (!string.IsNullOrEmpty(MicroContentItem.LinkTo) || !MicroContentHelper.IsTopicEmpty(MicroContentItem.Response))
                    {
                        var userInfo = new UserAssistant();
                        userInfo.Caption = GlobalVariables.ProgramTitle;
                        e.Cancel = !userInfo.ConfirmOKCancel(S.Get(166, "Do you want to replace the existing response associated with the phrase?"));
                    }
                }
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// <see cref="INotifyPropertyChanged.PropertyChanged"/>
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged.Add(value); }
            remove { _propertyChanged.Remove(value); }
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values, compared with object.Equals, change nothing and raise no event;
            // propertyName is filled in with the calling property's name.
            if (object.Equals(storage, value))
                return false;

            storage = value;
            _propertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        private void SelectVariable()
        {
            using (SelectVariableDialog dlg = new SelectVariableDialog())
            {
                dlg.ShowPrintRelatedVariables = false;
                dlg.Project = Project;
                if (dlg.Run(ParentWindow) == System.Windows.Forms.DialogResult.OK)
                {
                    string str = VariableFormatter.FormatTextVariable(dlg.Selected);
                    // Any selected text is replaced by the formatted variable and the caret is
                    // placed after it; for example, selection start 6 and length 5 with a
                    // 4-character variable removes 5 characters and leaves the caret at 10.
                    int index = _phraseTextBox.SelectionStart;
                    int length = _phraseTextBox.SelectionLength;
                    if (length > 0)
                        _phraseTextBox.Text = _phraseTextBox.Text.Remove(index, length);

                    _phraseTextBox.Text = _phraseTextBox.Text.Insert(index, str);

                    _phraseTextBox.SelectionStart = index + str.Length;

                    VariableManager.Instance.AddToRecent(dlg.Selected);
                    _phraseTextBox.Focus();
                }
            }
        }

        /// <summary>
        /// Refreshs the enabled state of the Ok button
        /// </summary>
        private void RefreshOkButtonState()
        {
            if (_okButton != null)
                _okButton.IsEnabled = !string.IsNullOrWhiteSpace(_phrase) && SelectedFile != null;     // enable/disable button
        }

        /// <summary>
        /// Gets dialog window caption
        /// </summary>
        public string WindowCaption
        {
            get
            {
                switch (Mode)
                {
                    case DialogMode.NewContent:
                    case DialogMode.NewLinkedContent:
                        return S.Get(167, "Create Micro Content");
                    case DialogMode.NewPhrase:
                        return S.Get(168, "New Alternative Phrase");
                    default:
                        return S.Get(169, "Edit Phrase");
                }
            }
        }

        /// <summary>
        /// Gets file group box caption
        /// </summary>
        public string FileLabel
        {
            get { return S.Get(197, "Micro Content File"); }
        }


        /// <summary>
        /// Gets phrase group box caption
        /// </summary>
        public string PhraseLabel
        {
            get { return S.Get(198, "Phrase"); }
        }

        #endregion Methods


        #region Event handler

        void MicroContentPhraseDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the phrase is checked here; the file condition applies once
            // RefreshOkButtonState runs on a later phrase or file change.
            _okButton.IsEnabled = !string.IsNullOrWhiteSpace(_phrase);     // adapt button status
            if (_phrase != null)
                _phraseTextBox.SelectedText = _phrase;

            Activate();
            _phraseTextBox.Focus();
        }

        private void MicroContentPhraseDialog_KeyDown(object sender, KeyEventArgs e)
        {
            // Return closes as OK, except when OK or Cancel has focus, where the focused button
            // handles the key itself.
            if (e.Key == Key.Return && _okButton.IsEnabled && !_okButton.IsFocused && !_cancelButton.IsFocused)
            {
                DialogResult = true;
            }
        }


        private void _phraseTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down move the popup selection within its bounds and mark the key handled, so
            // the text box caret does not move.
            if (Mode == DialogMode.NewLinkedContent && SearchModel.Result.Count > 0)
            {
                if (e.Key == Key.Up)
                {
                    if (_lbFilteredPhrases.SelectedIndex > 0)
                        _lbFilteredPhrases.SelectedIndex--;
                    e.Handled = true;
                }
                else if (e.Key == Key.Down)
                {
                    if (_lbFilteredPhrases.SelectedIndex < _lbFilteredPhrases.Items.Count - 1)
                        _lbFilteredPhrases.SelectedIndex++;
                    e.Handled = true;
                }
                else if (e.Key == Key.Return)
                {
                    if (_lbFilteredPhrases.SelectedIndex >= 0 && _lbFilteredPhrases.SelectedIndex < _lbFilteredPhrases.Items.Count)
                    {
                        // Marking Return handled keeps the window's KeyDown handler from closing
                        // the dialog, so Return picks the highlighted phrase instead.
                        e.Handled = true;
                        SelectExistingItem();
                    }
                }
            }
        }

        private void SelectExistingItem()
        {
            MicroContentPhraseBaseModel result = _lbFilteredPhrases.SelectedItem as MicroContentPhraseBaseModel;
            if (result != null)
            {
                // Setting Text raises TextChanged, which can reopen the popup, so the popup is
                // closed only after this.
                _phraseTextBox.Text = result.Value;
                SelectedFile = SearchModel.GetCatapultFile(result);
            }

            _popupResults.IsOpen = false;
            _phraseTextBox.Focus();
        }

        private void _phraseTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Mode == DialogMode.NewLinkedContent)
            {
                // Each edit refilters the existing phrases, and the popup opens only when the
                // filter has results.
                SearchModel.Filter = _phraseTextBox.Text;
                _popupResults.IsOpen = SearchModel.HasResult;
            }
        }

        private void _lbFilteredPhrases_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SelectExistingItem();
        }

        private void _filesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshOkButtonState();
        }

        public override bool OnCommand(CommandContext cc)
        {
            // InsertVariableCommand is handled here; every other command goes to the base dialog.
            if (cc.Command is InsertVariableCommand)
            {
                return OnInsertVariableCommand(cc);
            }

            return base.OnCommand(cc);
        }

        private bool OnInsertVariableCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                // During the update pass the command is always reported enabled; otherwise it
                // opens the variable picker.
                cc.Enabled = true;
                return true;
            }
            else
            {
                SelectVariable();
                return true;
            }
        }


        #endregion Event handler

    }
}
