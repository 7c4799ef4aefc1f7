using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit.ControlsKit;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// The base of the WPF dialogs. Its own control template (Themes/Generic.xaml) puts the dialog's
    /// content above a button row: an option check box on the left (shown when it has content), then
    /// OK, No (shown when the dialog class declares the PART_NoButton template part) and Cancel.
    /// OK calls <see cref="SaveAndClose_Click"/>, Cancel <see cref="Cancel_Click"/>; both close the
    /// dialog with a DialogResult. The dialog keeps its settings in <see cref="Registry"/>, a key of
    /// the shared registry named after the dialog class; it is cleaned up and its settings are saved
    /// when it closes or is disposed.
    /// </summary>
    [TemplatePart(Name = PART_OkButton, Type = typeof(Button))]
    [TemplatePart(Name = PART_CancelButton, Type = typeof(Button))]
    [TemplatePart(Name = PART_OptionCheckbox, Type = typeof(CheckBox))]
    public class WpfDialog : Window, IDisposable, IResponder
    {
        public const string PART_OkButton = "PART_OkButton";
        public const string PART_CancelButton = "PART_CancelButton";
        public const string PART_NoButton = "PART_NoButton";
        public const string PART_OptionCheckbox = "PART_OptionCheckbox";

        protected Button _okButton;
        protected Button _cancelButton;
        private Button _noButton;
        private Registry _registry;
        private bool _disposed;

        static WpfDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WpfDialog), new FrameworkPropertyMetadata(typeof(WpfDialog)));
        }

        public WpfDialog()
        {
            WpfKitResources.AddTo(Resources);
            ShowInTaskbar = false;
            if (System.Windows.Application.Current?.MainWindow == this)
            {
                // the first window made becomes the main window; a dialog never stays it (its Owner is set to the main window)
                System.Windows.Application.Current.MainWindow = null;
            }
            System.Windows.Forms.Form activeForm = System.Windows.Forms.Form.ActiveForm;
            if (activeForm != null && System.Windows.Application.Current?.MainWindow == null)
            {
                // a dialog over the WinForms main window: it centres on and stays above that window
                new WindowInteropHelper(this).Owner = activeForm.Handle;
            }
        }

        /// <summary>
        /// The help topic id of the dialog (read by the application's help command).
        /// </summary>
        public string HelpSystemCSHID { get; set; }

        /// <summary>
        /// The dialog's settings: the key "Dialogs/&lt;class name&gt;" of the shared registry.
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

        public override void OnApplyTemplate()
        {
            DetachButtons();
            base.OnApplyTemplate();

            _okButton = GetTemplateChild(PART_OkButton) as Button;
            _cancelButton = GetTemplateChild(PART_CancelButton) as Button;
            _noButton = GetTemplateChild(PART_NoButton) as Button;

            if (_okButton != null)
            {
                _okButton.Click += SaveAndClose_Click;
            }
            if (_cancelButton != null)
            {
                _cancelButton.Click += Cancel_Click;
            }
            if (_noButton != null)
            {
                _noButton.Click += NoButton_Click;
                _noButton.Visibility = DeclaresTemplatePart(PART_NoButton) ? Visibility.Visible : Visibility.Collapsed;
            }
            InitializeStrings();
        }

        /// <summary>
        /// Sets the texts of the template's buttons. Derived dialogs set their own texts and call the base.
        /// </summary>
        protected virtual void InitializeStrings()
        {
            if (_okButton != null)
            {
                _okButton.Content = DeclaresTemplatePart(PART_NoButton) ? "_Yes" : "OK";
            }
            if (_cancelButton != null)
            {
                _cancelButton.Content = "Cancel";
            }
            if (_noButton != null)
            {
                _noButton.Content = "_No";
            }
        }

        /// <summary>
        /// OK: closes the dialog with DialogResult true.
        /// </summary>
        protected virtual void SaveAndClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Cancel: closes the dialog with DialogResult false.
        /// </summary>
        protected virtual void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #region IResponder

        public virtual IResponder GetNextResponder()
        {
            return null;
        }

        public virtual IResponder GetFirstResponder()
        {
            return this;
        }

        /// <summary>
        /// Handles a command sent to the dialog; the base handles none.
        /// </summary>
        public virtual bool OnCommand(CommandContext cc)
        {
            return false;
        }

        #endregion

        #region Closing and cleaning up

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Dispose();
        }

        /// <summary>
        /// Releases what the dialog holds (the template's button handlers); runs once, when the dialog
        /// closes or is disposed. Derived dialogs unhook their own handlers and call the base.
        /// </summary>
        protected virtual void CleanUp()
        {
            DetachButtons();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            CleanUp();
            if (_registry != null)
            {
                _registry.Dispose();
            }
        }

        private void DetachButtons()
        {
            if (_okButton != null)
            {
                _okButton.Click -= SaveAndClose_Click;
            }
            if (_cancelButton != null)
            {
                _cancelButton.Click -= Cancel_Click;
            }
            if (_noButton != null)
            {
                _noButton.Click -= NoButton_Click;
            }
        }

        #endregion

        private bool DeclaresTemplatePart(string name)
        {
            foreach (TemplatePartAttribute part in GetType().GetCustomAttributes<TemplatePartAttribute>(true))
            {
                if (part.Name == name)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
