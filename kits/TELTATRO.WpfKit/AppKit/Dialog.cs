using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// The base of the WinForms dialogs and dialog pages. Run shows the dialog modally with OK and
    /// Cancel; a page added to a PropertiesDialog is shown in one of its tabs instead.
    /// </summary>
    /// <remarks>
    /// Before it is first shown the dialog is set up by InitLocalizedStrings, InitRegistry and
    /// OnDialogInit (HasInit is then true). OK asks OnValidateInput, which may cancel; Cancel calls
    /// CancelDialog. While shown, the dialog hears of file changes in the project.
    /// </remarks>
    public class Dialog : Form, IFileSystemEventListener
    {
        private Registry _registry;
        private Panel _buttonPanel;

        public Dialog()
        {
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
        }

        /// <summary>
        /// True once the dialog has been set up (InitLocalizedStrings, InitRegistry, OnDialogInit).
        /// </summary>
        public bool HasInit { get; set; }

        /// <summary>The help topic of the dialog.</summary>
        public string HelpSystemCSHID { get; set; }

        /// <summary>
        /// The dialog's settings: the key "Dialogs/type name" of the shared registry.
        /// </summary>
        public Registry Registry
        {
            get
            {
                if (_registry == null)
                {
                    _registry = new Registry(Registry.Shared, "Dialogs/" + GetType().Name);
                }
                return _registry;
            }
        }

        /// <summary>
        /// The PropertiesDialog that shows this page, or the dialog itself.
        /// </summary>
        public Dialog RootDialog
        {
            get { return OwnerDialog != null ? OwnerDialog.RootDialog : this; }
        }

        /// <summary>
        /// The dialog this one is a page of.
        /// </summary>
        public Dialog OwnerDialog { get; internal set; }

        /// <summary>
        /// The values the pages of the dialog changed, by path.
        /// </summary>
        public PropertyBag NewPropertyBag { get; } = new PropertyBag();

        #region Overridables

        /// <summary>
        /// Sets the texts of the dialog.
        /// </summary>
        public virtual void InitLocalizedStrings()
        {
        }

        /// <summary>
        /// Loads the dialog's settings from Registry.
        /// </summary>
        public virtual void InitRegistry()
        {
        }

        /// <summary>
        /// Fills the dialog before it is first shown.
        /// </summary>
        protected virtual void OnDialogInit(EventArgs e)
        {
        }

        /// <summary>
        /// Called when the dialog (or its page) becomes active.
        /// </summary>
        protected virtual void OnDialogActivated(EventArgs e)
        {
        }

        /// <summary>
        /// Called on OK; set e.Cancel to keep the dialog open.
        /// </summary>
        protected virtual void OnValidateInput(CancelEventArgs e)
        {
        }

        /// <summary>
        /// Called when the dialog is cancelled.
        /// </summary>
        public virtual void CancelDialog()
        {
        }

        /// <summary>
        /// Moves the focus to the dialog's main control.
        /// </summary>
        public virtual void SelectPrimary()
        {
            SelectNextControl(null, true, true, true, true);
        }

        public virtual void OnFileSystemChangedOutside(FileSystemEventArgs e)
        {
        }

        public virtual void OnFileRenamedOutside(RenamedEventArgs e)
        {
        }

        public virtual void OnFileSystemEventsReenabled()
        {
        }

        public virtual void OnMainThreadFileSetEvent(FileSetEventArgs e)
        {
        }

        #endregion

        #region Run

        /// <summary>
        /// Shows the dialog modally over <paramref name="owner"/> (an editor or a window).
        /// </summary>
        public DialogResult Run(IWin32Window owner)
        {
            InitDialog();
            AddButtons();
            Application.Shared.AddFileSystemListener(this);
            try
            {
                IWin32Window ownerWindow = FindOwnerWindow(owner);
                return ownerWindow != null ? ShowDialog(ownerWindow) : ShowDialog();
            }
            finally
            {
                Application.Shared.RemoveFileSystemListener(this);
            }
        }

        /// <summary>
        /// Closes the shown dialog with <paramref name="result"/>.
        /// </summary>
        public void CloseDialog(DialogResult result)
        {
            if (result == DialogResult.Cancel)
            {
                CancelDialog();
            }
            DialogResult = result;
            Close();
        }

        /// <summary>
        /// Sets the dialog up once: texts, settings, content.
        /// </summary>
        internal void InitDialog()
        {
            if (HasInit)
            {
                return;
            }
            InitLocalizedStrings();
            InitRegistry();
            OnDialogInit(EventArgs.Empty);
            HasInit = true;
        }

        /// <summary>
        /// Runs OnValidateInput; true when the input may be accepted.
        /// </summary>
        internal virtual bool ValidateDialog()
        {
            CancelEventArgs e = new CancelEventArgs();
            OnValidateInput(e);
            return !e.Cancel;
        }

        internal void ActivatePage(EventArgs e)
        {
            OnDialogActivated(e);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            SelectPrimary();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            OnDialogActivated(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (!e.Cancel && OwnerDialog == null && DialogResult != DialogResult.OK && DialogResult != DialogResult.Cancel)
            {
                // closed by the window's close box
                CancelDialog();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _registry != null)
            {
                _registry.Dispose();
                _registry = null;
            }
            base.Dispose(disposing);
        }

        private void AddButtons()
        {
            if (_buttonPanel != null || AcceptButton != null)
            {
                return;
            }
            Button ok = new Button { Text = SharedStrings.DialogOK, Size = new Size(80, 26) };
            Button cancel = new Button { Text = SharedStrings.DialogCancel, Size = new Size(80, 26), DialogResult = DialogResult.Cancel };
            ok.Click += (sender, e) =>
            {
                WpfKit.WpfIntegration.UpdateFocusedSource();
                if (ValidateDialog())
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            };
            cancel.Click += (sender, e) => CancelDialog();

            _buttonPanel = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            ok.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cancel.Location = new Point(_buttonPanel.Width - cancel.Width - 12, 7);
            ok.Location = new Point(cancel.Left - ok.Width - 8, 7);
            _buttonPanel.Controls.Add(ok);
            _buttonPanel.Controls.Add(cancel);
            Controls.Add(_buttonPanel);
            ClientSize = new Size(ClientSize.Width, ClientSize.Height + _buttonPanel.Height);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private static IWin32Window FindOwnerWindow(IWin32Window owner)
        {
            Control control = owner as Control;
            if (control != null)
            {
                Form form = control.IsHandleCreated ? control.FindForm() : null;
                return form ?? Form.ActiveForm;
            }
            return owner ?? Form.ActiveForm;
        }

        #endregion

        #region Static helpers

        /// <summary>
        /// Adds a filter "description (*.ext1;*.ext2)" for the ';'-separated extension list.
        /// </summary>
        public static void AddFilterExtensionList(FileDialog dlg, string description, string extensionList)
        {
            string patterns = Url.ExtensionListToPatternList(extensionList);
            AddFilter(dlg, description + " (" + patterns + ")|" + patterns);
        }

        /// <summary>
        /// Adds the filter "All Files (*.*)".
        /// </summary>
        public static void AddFilterAll(FileDialog dlg)
        {
            AddFilter(dlg, "All Files (*.*)|*.*");
        }

        /// <summary>
        /// Asks for a folder; null when the user cancels.
        /// </summary>
        public static IUrl SelectFolder(IWin32Window owner, string description)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = description;
                dlg.UseDescriptionForTitle = true;
                IWin32Window ownerWindow = FindOwnerWindow(owner);
                DialogResult result = ownerWindow != null ? dlg.ShowDialog(ownerWindow) : dlg.ShowDialog();
                if (result != DialogResult.OK || string.IsNullOrEmpty(dlg.SelectedPath))
                {
                    return null;
                }
                return new Url(dlg.SelectedPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            }
        }

        private static void AddFilter(FileDialog dlg, string filter)
        {
            dlg.Filter = string.IsNullOrEmpty(dlg.Filter) ? filter : dlg.Filter + "|" + filter;
        }

        #endregion
    }
}
