/*
 * Lets the user pick a topic or snippet file, with an optional bookmark, and turns the choice into
 * a link string. When the window loads, an embedded file selector is created inside a Windows
 * Forms host. It is filtered to topic and snippet extensions and preselected from any incoming
 * MicroContentLink, whose fragment prefills the bookmark box. Selecting a file or folder clears
 * the bookmark, and the bookmark button asks HyperlinkProvider for one. OK or a double-click
 * rebuilds MicroContentLink from the selected file plus the bookmark text, and the dialog closes
 * only when a file is selected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.FileBrowserApi;
using TELTATRO.FileBrowserKit;
using TELTATRO.WpfKit;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// Interaction logic for MicroContentLinkDialog.xaml
    /// </summary>
    public partial class MicroContentLinkDialog : WpfDialog
    {
        /// <summary>
        /// Holds the link passed in by the caller, which seeds the initial selection, and later the
        /// link built on save.
        /// </summary>
        private string _link = null;                                    // the MicroContent link to store
        private MicroContentFileSelector _contentSelector = null;       // the embedded file selector


        // Constructor
        public MicroContentLinkDialog()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(MicroContentLinkDialog_Loaded);
        }


        // Properties
        public string MicroContentLink
        {
            get { return _link; }
            set
            {
                _link = value;
                // Blank or null text disables OK here, but the Loaded and FileSelected handlers
                // later reset the button from whether a file is selected.
                if (_okButton != null)
                    _okButton.IsEnabled = !string.IsNullOrWhiteSpace(_link);      // enable/disable button
            }
        }
        public CatapultProject Project { get; set; }
        public IHyperlinkProvider HyperlinkProvider { get; set; }


        public string BookmarkToolTip { get { return S.Get(196, "Bookmark"); } }


        /// <summary>
        /// Called once from the Loaded handler; _contentSelectorHost must already exist because the
        /// selector is parented to it and then placed in it.
        /// </summary>
        private void CreateContentSelector()
        {
            _contentSelector = new MicroContentFileSelector(Project);   // create the new file selector
            _contentSelector.ParentWindowsFormsHost = _contentSelectorHost; // host has to be created before
            _contentSelector.FileDoubleClicked += _contentSelector_FileDoubleClicked;


            // The link is parsed before the selector is initialised; a null or empty link means
            // nothing is preselected and the bookmark box stays empty.
            Url url = !string.IsNullOrEmpty(MicroContentLink) ? new Url(MicroContentLink, UrlParseOptions.None, UriKind.RelativeOrAbsolute) : null;
            _contentSelector.Init(null, null, true);
            // The default Standard tool strip is emptied and refilled with only the folder and
            // list toggles, a separator and the parent-folder command.
            CustomToolStrip rbStandard = _contentSelector.ToolStrips["Standard"];

            // clear existing items
            rbStandard.Items.Clear();

            new ViewToggleFoldersCommand().AddTo(_contentSelector, rbStandard);
            new ViewToggleFilesListCommand().AddTo(_contentSelector, rbStandard);
            Command.AddSeparatorTo(rbStandard);
            new ViewToParentFolderCommand().AddTo(_contentSelector, rbStandard);

            // The selector shows only files whose extensions are in the union of the topic and
            // snippet extension lists, converted to file patterns.
            _contentSelector.Filter = Url.ExtensionListToPatternList(FileExtensions.Union(FileExtensions.Topic, FileExtensions.Snippet));

            _contentSelector.Run();
            // The selector is attached to the host only after Run has been called.
            _contentSelectorHost.Child = _contentSelector;

            if (url != null)
            {
                _contentSelector.Select(url);
                if (!string.IsNullOrEmpty(url.PlainFragment))
                {
                    txtBookmark.Text = url.PlainFragment;
                }
            }

            // These handlers are attached after the initial Select, so preselection cannot clear
            // the bookmark just copied from the link; folder selection goes to the same handler.
            _contentSelector.FileSelected += new EventHandler(ContentSelector_FileSelected);
            _contentSelector.FolderSelected += new EventHandler(ContentSelector_FileSelected);
        }


        private void SelectBookmark()
        {
            // Does nothing without a provider or a selected file; a null result from PickBookmark
            // leaves the current bookmark and link unchanged.
            if (HyperlinkProvider != null && _contentSelector.SelectedFile != null)
            {
                string bookmark = HyperlinkProvider.PickBookmark(_contentSelector.SelectedFile, "", this);
                if (bookmark == null)
                    return;
                txtBookmark.Text = bookmark;
                Url url = new Url(_contentSelector.SelectedFile);
                url.PlainFragment = bookmark;
                // Updates the link at once, although SaveAndClose_Click rebuilds it from the file
                // and bookmark box anyway.
                MicroContentLink = url.ToString();
            }
        }

        public string WindowCaption { get { return S.Get(164, "Select File"); } }


        // Event handlers

        void MicroContentLinkDialog_Loaded(object sender, RoutedEventArgs e)
        {
            CreateContentSelector();
            // OK starts enabled only if the incoming link actually selected a file.
            _okButton.IsEnabled = _contentSelector.SelectedFile != null;

            Activate();
            _contentSelector.Focus();
        }

        /// <summary>
        /// Called when the user selects a new file in the content selector
        /// </summary>
        void ContentSelector_FileSelected(object sender, EventArgs e)
        {
            _okButton.IsEnabled = _contentSelector.SelectedFile != null;
            // Any bookmark belongs to the previous file, so it is dropped whenever the selection
            // changes.
            txtBookmark.Text = "";
        }

        protected override void SaveAndClose_Click(object sender, RoutedEventArgs e)
        {
            // With no file selected the click is ignored and the dialog stays open; an empty
            // bookmark box produces a link without a fragment.
            if (_contentSelector.SelectedFile != null)
            {
                Url url = new Url(_contentSelector.SelectedFile);
                if (!string.IsNullOrEmpty(txtBookmark.Text))
                {
                    url.PlainFragment = txtBookmark.Text;
                }
                MicroContentLink = url.ToString();
                base.SaveAndClose_Click(sender, e);
            }
        }


        private void btnBookmark_Click(object sender, RoutedEventArgs e)
        {
            SelectBookmark();
        }


        void _contentSelector_FileDoubleClicked(object sender, EventArgs e)
        {
            // A double-click goes through the same file check and link building as the OK button.
            this.SaveAndClose_Click(sender, new RoutedEventArgs()); // Process Doubleclick as ok
        }
    }
}
