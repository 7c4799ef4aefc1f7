// Stand-in for the host program's WYSIWYG XML editor (XmlEditorKit.XmlEditor and XmlPreviewEditor), which
// is not rebuilt: an editor that loads and saves an XML/XHTML document and shows it in a TextControl (the tree of its
// elements). Only the members src/ calls; the capability flags are kept for the callers, and CanSave stops saving.
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextKit;

namespace TELTATRO.XmlEditorKit
{
    /// <summary>The bar above the document that tells why it cannot be edited.</summary>
    public class InfoBar : Label
    {
        public InfoBar()
        {
            Dock = DockStyle.Top;
            AutoSize = false;
            Height = 40;
            Visible = false;
        }

        public string InfoText
        {
            get { return Text; }
            set { Text = value; }
        }
    }

    /// <summary>The topic editor: .htm, .html and .xml files.</summary>
    public class XmlEditor : Editor
    {
        public XmlEditor()
        {
            TextControl = new TextControl(this) { Dock = DockStyle.Fill };
            InfoBar = new InfoBar();
            TextControl.Controls.Add(InfoBar);
            Controls.Add(TextControl);
            CanOpenFiles = CanReload = CanSave = CanSaveAs = CanSaveTo = CanUseMenuStrip = SyncronizePaneImage = true;
        }

        public TextControl TextControl { get; }

        private XmlDocumentFinder _finder;

        public override IFindAndReplaceable GetFindAndReplaceable() => _finder ?? (_finder = new XmlDocumentFinder(this));

        public InfoBar InfoBar { get; }

        public override IPaneView PaneView => TextControl;

        public bool ReadOnly
        {
            get { return TextControl.BoxView.ReadOnly; }
            set { TextControl.BoxView.ReadOnly = value; }
        }

        public bool CanOpenFiles { get; set; }

        public bool CanReload { get; set; }

        public bool CanSave { get; set; }

        public bool CanSaveAs { get; set; }

        public bool CanSaveTo { get; set; }

        public bool UseInfoLook { get; set; }

        public bool CanUseMenuStrip { get; set; }

        public bool SyncronizePaneImage { get; set; }

        public virtual bool IsFrameEditor => true;

        public virtual bool SupportsAutoReload => true;

        public virtual bool CanSplitEdit => true;

        /// <summary>Prepares the editor to be placed in another control rather than shown as a document.</summary>
        public void PreInitAsComponent()
        {
            CanUseMenuStrip = false;
        }

        /// <summary>Init for an editor placed in another control.</summary>
        public void Init(object owner, object pane, bool asComponent)
        {
            Init();
        }

        /// <summary>Fills the tool strips and shows the info bar when it is enabled and the document is read-only.</summary>
        public override void Init()
        {
            base.Init();
            BuildStandardToolStripItems(TextControl.TopStrip);
            BuildStandardBottomToolStripItems(TextControl.BottomStrip);
            if (EnableInfoBar && ReadOnly)
            {
                InitInfoBar();
            }
        }

        protected virtual void BuildStandardToolStripItems(ToolStrip strip)
        {
            new EditUndoCommand().AddTo(this, strip);
            new EditRedoCommand().AddTo(this, strip);
            new EditNodeSelectParentCommand().AddTo(this, strip);
        }

        protected virtual void BuildStandardBottomToolStripItems(ToolStrip strip)
        {
        }

        protected virtual void InitInfoBar()
        {
        }

        /// <summary>The file properties command; the stand-in has no properties dialog.</summary>
        protected virtual bool OnFilePropertiesCommand(CommandContext cc)
        {
            cc.Enabled = false;
            return true;
        }

        public override bool Save()
        {
            return CanSave && base.Save();
        }

        public override bool Select(IUrl url)
        {
            return TextControl.BoxView.Select(url);
        }

        protected override void Open1(IUrl url)
        {
            XmlDocument document = new XmlDocument { PreserveWhitespace = true };
            using (XmlReader reader = XmlReader.Create(url.ToFileSystemPath(), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
            {
                document.Load(reader);
            }
            TextControl.LoadDocument(document, url);
        }

        protected override void OnOpened()
        {
            TextControl.BoxView.Activate();
        }

        public override MemoryStream SaveToMemory(IUrl url)
        {
            MemoryStream memory = new MemoryStream();
            TextControl.BoxDocument.XmlDocument.Save(memory);
            return memory;
        }

        /// <summary>Reads the file again when the program changed it (File > Properties saved it), with a new undo history.</summary>
        public override void OnMainThreadFileSetEvent(TELTATRO.CommonInterfacesKit.FileSetEventArgs e)
        {
            base.OnMainThreadFileSetEvent(e);
            if (CanReload && e.Action == TELTATRO.CommonInterfacesKit.FileSetAction.Modify && CurrentUrl != null && e.Targets.Contains(CurrentUrl))
            {
                Open1(CurrentUrl);
                OperationManager = new OperationManager(this);
                Modified = 0;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                TextControl.BoxView.Deactivate();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>A read-only XML editor that previews a document.</summary>
    public class XmlPreviewEditor : XmlEditor
    {
        public XmlPreviewEditor()
        {
            ReadOnly = true;
            CanSave = CanSaveAs = CanSaveTo = false;
        }
    }
}
