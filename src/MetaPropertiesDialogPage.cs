/*
 * Hosts the WPF MetaPropertiesPaneView inside a Windows Forms dialog page through an ElementHost
 * and forwards the dialog lifecycle to it. Each constructor builds the host first, then creates
 * the view, sets its Project, calls the matching Init overload and attaches the view as the host's
 * child. Registry setup, activation, cancelling and selection go straight to the view. When input
 * is validated, the view is asked to validate, and if it holds direct values they are exported
 * into the root dialog's new property bag under prop/meta.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultWpfKit {
    /// <summary>
    /// A dialog with meta-property editor
    /// </summary>
    public class MetaPropertiesDialogPage : Dialog, IMetaTagsViewer {
        /// <summary>
        /// Key under which the exported meta properties are stored in the root dialog's
        /// NewPropertyBag.
        /// </summary>
        private static readonly PropertyPath BagPath = new PropertyPath("prop", "meta");
        private readonly MetaPropertiesPaneView _view;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost _wpfHost;

        /// <summary>
        /// Initializes a new instance of the MetaPropertiesDialog.
        /// </summary>
        /// <param name="url">An URL to a file that is been altered</param>
        public MetaPropertiesDialogPage(CatapultProject project, IUrl url) {
            // InitializeComponent must run first because it creates _wpfHost, which the last step
            // of each constructor assigns.
            InitializeComponent();

            _view = new MetaPropertiesPaneView();
            _view.Project = project;
            _view.Init(url);
            _wpfHost.Child = _view;
        }

        /// <summary>
        /// Initializes a new instance of the MetaPropertiesDialog.
        /// </summary>
        /// <param name="urls">URLs to files that are being altered</param>
        public MetaPropertiesDialogPage(CatapultProject project, IEnumerable<IUrl> urls) {
            InitializeComponent();

            _view = new MetaPropertiesPaneView();
            _view.Project = project;
            _view.Init(urls);
            _wpfHost.Child = _view;
        }

        /// <summary>
        /// Initializes a new instance of the MetaPropertiesDialog.
        /// </summary>
        public MetaPropertiesDialogPage(CatapultProject project, IUrl url, XmlElement rootElement) {
            InitializeComponent();

            _view = new MetaPropertiesPaneView();
            _view.Project = project;
            _view.Init(url, rootElement);
            _wpfHost.Child = _view;
        }

        public override void InitLocalizedStrings() {
            base.InitLocalizedStrings();
            _wpfHost.Text = S.Get(243, "elementHost1");
            this.Text = S.Get(244, "Meta Tags");
        }

        public override void SelectPrimary() {
            _view.SelectPrimary();
        }

        public override void InitRegistry() {
            base.InitRegistry();
            _view.Registry = this.Registry;
            // The view receives the registry before LoadSettings is called on it.
            _view.LoadSettings();
        }

        public override void CancelDialog() {
            base.CancelDialog();
            // Cancelling also stops any background task the view is running.
            _view.CancelBackgroundTask();
        }

        protected override void OnValidateInput(System.ComponentModel.CancelEventArgs e) {
            // Continues only if base validation passed, and a failed view validation cancels the
            // dialog. The bag is written only when the view reports direct values in memory and
            // Export returns a non-null bag.
            base.OnValidateInput(e);
            if (e.Cancel) {
                return;
            }
            if (!_view.Validate()) {
                e.Cancel = true;
                return;
            }
            if (_view.DirectValuesAreInMemory) {
                var bag = _view.Export();
                if (bag != null) {
                    this.RootDialog.NewPropertyBag[BagPath] = bag;
                }
            }
        }

        protected override void OnDialogActivated(EventArgs e) {
            base.OnDialogActivated(e);
            _view.Activate();
        }

        public void SetMasterPage(IUrl masterPageUrl) {
            _view.TopicMasterPageUrl = masterPageUrl;
        }

        public void SetSnippetConditionalExpression(String conditionalExpression) {
            _view.SnippetConditionalExpression = conditionalExpression;
        }

        public void SetOverriddenVariables(VariableSet overriddenVariables) {
            _view.VariableSet = overriddenVariables;
        }

        /// <summary>
        /// This member and SetEnableIncludeToOutput below do nothing in this dialog.
        /// </summary>
        public void UpdateMetaTags(bool updateFileTags) {
            // NOOP
        }

        public void SetEnableIncludeToOutput(bool value) {
            // NOOP
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this._wpfHost = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // _wpfHost
            // 
            this._wpfHost.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right;
            this._wpfHost.Location = new System.Drawing.Point(12, 12);
            this._wpfHost.Name = "_wpfHost";
            this._wpfHost.Size = new System.Drawing.Size(498, 355);
            this._wpfHost.TabIndex = 0;
            this._wpfHost.Text = "elementHost1";
            this._wpfHost.Child = null;
            // 
            // MetaPropertiesDialogPage
            // 
            this.ClientSize = new System.Drawing.Size(522, 379);
            this.Controls.Add(this._wpfHost);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(538, 418);
            this.Name = "MetaPropertiesDialogPage";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Meta Tags";
            this.ResumeLayout(false);
        }
    }
}
