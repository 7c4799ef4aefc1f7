/*
 * Hosts the response editor for whichever micro content node is selected, showing one child editor
 * at a time. Each editor is created when a node is first shown and is cached on the node, so
 * returning to that node reuses it. Nodes without a link get an editable editor loaded from the
 * stored response. Linked nodes get a read-only editor loaded from the link target, with unlink,
 * new link and open link menu items. When no node is shown, a lazily created Dummy editor fills
 * the pane. All editors use the parent editor's operation manager.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextKit;

namespace TELTATRO.CatapultWpfKit
{
    public class MicroContentResponseEditorWrapper : TELTATRO.AppKit.WinForms.PaneView, IUIUpdateConsumer
    {
        private const string HelpId = "Micro_Content_Editor";
        private MicroContentEditor _parentEditor;
        /// <summary>
        /// The placeholder editor, created on first use and reused after that.
        /// </summary>
        private MicroContentResponseEditor _defaultControl;
        /// <summary>
        /// The editor now added to Controls; it is swapped only in
        /// ReloadActiveResponseEditorIfNeeded.
        /// </summary>
        private MicroContentResponseEditor _control;

        public MicroContentResponseEditorWrapper(MicroContentEditor parentEditor) {
            HelpSystemCSHID = HelpId;
            MinimumSize = new Size(0, 0);
            _parentEditor = parentEditor;
        }

        public void ShowEmptyEditor() {
            ReloadActiveResponseEditorIfNeeded(null);
        }

        public void EditMicroContentResponse(MicroContentNode viewModel) {
            var control = viewModel.AssociatedResponseEditor;
            // A new editor is built only when the node has none cached.
            if (control == null) {
                // A blank or whitespace link counts as unlinked, so the stored response is loaded
                // into an editable editor.
                if (string.IsNullOrWhiteSpace(viewModel.LinkTo)) {
                    control = CreateNewResponseEditor(false, enableInfoBar: true);
                    control.TextControl.LoadDocument(MicroContentHelper.ResponseToDocument(viewModel.MicroContent.Response), _parentEditor.SavedUrl);
                    control.TextControl.BoxDocument.ResolveUrl = _parentEditor.SavedUrl;
                }
                else {
                    control = CreateNewResponseEditor(true, enableInfoBar: true);
                    var result = MicroContentHelper.LoadLink(
                        _parentEditor.BaseUrl,
                        viewModel.LinkTo,
                        new MicroContentHelper.LoadLinkOptions {
                            TryToLoadFromEditor = true,
                            ConditionTagExpression = viewModel.ConditionTagExpression,
                            VariablesOverride = viewModel.VariablesOverride,
                            Stylesheets = viewModel.Stylesheets,
                            OnlyLocalStylesheets = viewModel.OnlyLocalStylesheets
                        },
                        null,
                        EditorHelper.XmlDocumentLoader);

                    // The link is made absolute against the parent's base url, so the document and
                    // its relative references resolve from the target's location.
                    var url = new Url(viewModel.LinkTo);
                    url.MakeAbsolute(_parentEditor.BaseUrl);
                    control.TextControl.LoadDocument(result.Document, url);
                    control.TextControl.BoxDocument.ResolveUrl = url;

                    // The three commands are bound to the parent's view. The read-only setting
                    // shows only these user items in the context menu.
                    var items = control.TextControl.BoxView.UserContextMenuItems;
                    var view = (MicroContentEditorView)_parentEditor.PaneView;
                    var item = new ToolStripMenuItem();
                    new MicroContentUnlinkCommand().InitItem(view, item);
                    items.Add(item);
                    item = new ToolStripMenuItem();
                    new MicroContentSelectNewLinkCommand().InitItem(view, item);
                    items.Add(item);
                    item = new ToolStripMenuItem();
                    new MicroContentOpenLinkCommand().InitItem(view, item);
                    items.Add(item);
                }

                control.TextControl.BoxView.MicroContentTitle = viewModel.Title;
                control.TextControl.BoxView.MicroContentPhrase = viewModel.Phrase;
                // Cached on the node, so the next selection of this node reuses the editor.
                viewModel.AssociatedResponseEditor = control;
            }

            ReloadActiveResponseEditorIfNeeded(control);
        }

        public override void SelectPrimary() {
            // Focus goes to the hosted editor when it is enabled; otherwise the pane takes focus
            // itself.
            if (_control != null && _control.Enabled) {
                _control.SelectPrimary();
                return;
            }

            Focus();
        }

        public void InitiateUpdate() {
            _control?.UpdateUI();
        }

        public override IResponder GetFirstResponder() {
            return _control?.GetFirstResponder();
        }

        /// <summary>
        /// Loads the link target with relative links rewritten for the parent's location, without
        /// writing errors into the body, and returns its XML text.
        /// </summary>
        public string GetUnlinkedXml(MicroContentNode node) {
            var result = MicroContentHelper.LoadLink(
                _parentEditor.BaseUrl,
                node.LinkTo,
                new MicroContentHelper.LoadLinkOptions {
                    TryToLoadFromEditor = true,
                    UpdateRelativeLinks = true,
                    WriteErrorToBody = false,
                    ConditionTagExpression = node.ConditionTagExpression,
                    VariablesOverride = node.VariablesOverride,
                    Stylesheets = node.Stylesheets,
                    OnlyLocalStylesheets = node.OnlyLocalStylesheets,
                },
                new ChangeTracker(null),
                EditorHelper.XmlDocumentLoader);

            return result.Document.OuterXml;
        }

        public override bool OnCommand(CommandContext cc) {
            // Never handles commands here. Hosted editors send commands to the parent editor
            // themselves.
            return false;
        }

        private MicroContentResponseEditor CreateNewResponseEditor(bool readOnly, bool enableInfoBar = false, bool dummy = false) {
            var editor = new MicroContentResponseEditor(_parentEditor, readOnly, enableInfoBar, dummy) {
                CurrentUrl = _parentEditor.CurrentUrl
            };

            // The editor is initialized as a component before Init. The shared operation manager
            // is assigned only after Init.
            editor.PreInitAsComponent();
            editor.Dock = DockStyle.Fill;
            editor.SyncronizePaneImage = false;
            editor.Pane = _parentEditor.Pane;
            editor.Visible = true;
            editor.Init(null, null, true);
            editor.OperationManager = _parentEditor.OperationManager;
            editor.HelpSystemCSHID = HelpId;

            return editor;
        }

        private MicroContentResponseEditor GetDefaultEditor() {
            if (_defaultControl == null) {
                _defaultControl = CreateNewResponseEditor(true, dummy: true);
                _defaultControl.TextControl.LoadDocument(MicroContentHelper.ResponseToDocument(null));
            }

            return _defaultControl;
        }

        private void ReloadActiveResponseEditorIfNeeded(MicroContentResponseEditor control) {
            // A null control means showing the placeholder editor.
            if (control == null) {
                control = GetDefaultEditor();
            }

            // Nothing changes when the control is already hosted. The old control is only removed,
            // not disposed, and stays cached on its node.
            if (_control != control) {
                SuspendLayout();
                if (_control != null) {
                    Controls.Remove(_control);
                }

                _control = control;
                Controls.Add(_control);
                ResumeLayout();
            }
        }
    }
}
