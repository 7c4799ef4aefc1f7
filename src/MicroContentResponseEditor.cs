/*
 * Provides an XML text editor for a single micro content response, hosted inside a parent micro
 * content editor. Init turns off all file operations and chooses which elements the text control
 * allows. ReadOnly, used for linked responses, swaps snippet conditions for micro content
 * conditions and limits the context menu to user items. Commands go to the parent editor first,
 * and the info bar flag is stored on the parent. A Dummy instance is a placeholder that keeps only
 * the type label on its toolbars.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlEditorKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;

namespace TELTATRO.CatapultWpfKit
{
    public class MicroContentResponseEditor : XmlEditor
    {
        /// <summary>
        /// The parent editor gets the first chance at every command and holds the info bar flag
        /// shared by all response editors.
        /// </summary>
        private readonly MicroContentEditor microContentEditor;

        public MicroContentResponseEditor(MicroContentEditor microContentEditor, bool readOnly, bool enableInfoBar, bool dummy = false) {
            ReadOnly = readOnly;
            EnableInfoBar = enableInfoBar;

            this.microContentEditor = microContentEditor;
            Dummy = dummy;
        }

        /// <summary>
        /// When true, Init hides spaces and tags. Both toolbar builders also return before adding
        /// any command.
        /// </summary>
        public virtual bool Dummy { get; }
        public override bool IsFrameEditor => false;
        public override bool SupportsAutoReload => false;
        public override string RegistryRoot => "MicroContentResponseEditor";
        public override bool CanSplitEdit => false;

        public override string TypeLabel {
            get { return S.Get(204, "Response"); }
        }

        public override void Init() {
            // The base setup runs first, and the settings below are applied on top of it.
            base.Init();

            CanOpenFiles = false;
            CanReload = false;
            CanSave = false;
            CanSaveAs = false;
            CanSaveTo = false;
            UseInfoLook = true;

            TextControl.ViewSettings.IsSupportEditor = true;
            TextControl.ViewSettings.AllowMultimedia = true;
            TextControl.ViewSettings.AllowMimicMovieLink = true;
            TextControl.ViewSettings.AllowTogglerControl = true;
            TextControl.ViewSettings.AllowDropdownText = true;
            TextControl.ViewSettings.AllowExpandingText = true;
            TextControl.ViewSettings.AllowPopupText = true;
            TextControl.ViewSettings.AllowTextBox = true;
            TextControl.ViewSettings.AllowFootnote = true;
            TextControl.ViewSettings.AllowRelatedTopics = true;
            TextControl.ViewSettings.AllowConceptLink = true;
            TextControl.ViewSettings.AllowKeywordLink = true;

            TextControl.ViewSettings.AllowNamedDestination = false;
            TextControl.ViewSettings.AllowConcept = false;
            TextControl.ViewSettings.AllowKeyword = false;
            TextControl.ViewSettings.AllowPageBreak = false;
            TextControl.ViewSettings.AllowScript = false;

            TextControl.ViewSettings.ShowFileProperties = false;
            // Editable responses get snippet conditions. Read-only responses instead get micro
            // content conditions, user-only context menus and the document variables override.
            TextControl.ViewSettings.AllowSnippetConditions = !ReadOnly;
            TextControl.ViewSettings.AllowMicroContentConditions = ReadOnly;
            TextControl.ViewSettings.ShowMicroContentConditions = ReadOnly;
            TextControl.ViewSettings.ShowUserContextMenuOnly = ReadOnly;

            TextControl.LayoutSettings.AllowTagsInvisible = false;
            TextControl.LayoutSettings.AllowOrphanAndWidowControl = false;
            TextControl.LayoutSettings.ShowChangesOverride = false;
            TextControl.LayoutSettings.UseDocumentVariablesOverride = ReadOnly;

            if (Dummy) {
                TextControl.ViewSettings.ShowSpace = false;
                TextControl.LayoutSettings.ShowTags = false;
            }

            // The lists of tags to remove and unbind come from the micro content file type, so the
            // editor uses the same lists as that file.
            TextControl.ViewSettings.TagsToRemove = CatapultMicroContentFile.TagsToRemove;
            TextControl.ViewSettings.TagsToUnbind = CatapultMicroContentFile.TagsToUnbind;
        }

        public override bool OnCommand(CommandContext cc) {
            // When the parent editor handles the command, this method returns false and skips the
            // base handling. Otherwise the base editor handles it.
            if (microContentEditor.OnCommand(cc)) {
                return false;
            }

            return base.OnCommand(cc);
        }

        protected override bool OnFilePropertiesCommand(CommandContext cc) {
            // During an update pass the command is shown as disabled. Both paths return true, so
            // the base file properties handling never runs.
            if (cc.InUpdate) {
                cc.Enabled = false;
                return true;
            }

            return true;
        }

        protected override void BuildStandardToolStripItems(ToolStrip strip) {
            // The label is added only when no menu strip can be used. A Dummy editor stops after
            // that label.
            if (!CanUseMenuStrip && TypeLabel != null) {
                Command.AddLabelTo(strip, TypeLabel);
            }

            if (Dummy) {
                return;
            }

            Command.AddSeparatorTo(strip);
            new ViewSelectConditionalExpressionCommand().AddTo(this, strip);
            new MenuViewSelectMediumCommand().AddTo(this, strip);

            Command.AddSeparatorTo(strip);
            new TextHyperlinkInsertCommand().AddTo(this, strip);
            new TextCrossReferenceInsertCommand().AddTo(this, strip);
            new TextImageInsertCommand().AddTo(this, strip);
            new TextSnippetInsertCommand().AddTo(this, strip);

            Command.AddSeparatorTo(strip);
            new TextVariableInsertCommand().AddTo(this, strip);
            new MenuInsertCharacterCommand().AddTo(this, strip);

            Command.AddSeparatorTo(strip);
            new ViewToggleShowSpaceCommand().AddTo(this, strip);
            new MenuViewShowCommand().AddTo(this, strip);
            new ViewExpandAllTagsCommand().AddTo(this, strip);
            new ViewCollapseAllHeadingsCommand().AddTo(this, strip);
        }

        protected override void BuildStandardBottomToolStripItems(ToolStrip strip) {
            if (Dummy) {
                return;
            }

            new ViewWordCountCommand().AddTo(this, strip);
            Command.AddSeparatorTo(strip);

            // Web layout gets font scale controls. Other layout modes get page navigation, page
            // index and count, and view scale controls.
            if (TextControl.LayoutSettings.LayoutMode.IsWebLayout()) {
                Command.AddLabelTo(strip, S.Get(183, "Font Scale: "));
                new ViewFontScaleDecreaseCommand().AddTo(this, strip);
                new ViewFontScale100Command().AddTo(this, strip);
                new ViewFontScaleIncreaseCommand().AddTo(this, strip);
                new ViewFontScaleSetCommand().AddTo(this, strip);
            }
            else {
                new NavigateFirstPageCommand().AddTo(this, strip);
                new NavigatePreviousPageCommand().AddTo(this, strip);
                new NavigateNextPageCommand().AddTo(this, strip);
                new NavigateLastPageCommand().AddTo(this, strip);

                Command.AddSeparatorTo(strip);
                new NavigatePageIndexCommand().AddTo(this, strip);
                new NavigatePageCountCommand().AddTo(this, strip);

                Command.AddSeparatorTo(strip);
                new MenuViewScaleCommand().AddTo(this, strip);
                new ViewScaleDecreaseCommand().AddTo(this, strip);
                new ViewScaleIncreaseCommand().AddTo(this, strip);
                new ViewScaleSetCommand().AddTo(this, strip);
            }

            Command.AddSeparatorTo(strip);
            new ViewToggleShowConditionsCommand().AddTo(this, strip);

            Command.AddSeparatorTo(strip);
            new ViewToggleShowBlocksCommand().AddTo(this, strip);
            new ViewToggleShowSpansCommand().AddTo(this, strip);

            Command.AddSeparatorTo(strip);
            new ViewToggleShowHorizontalRulerCommand().AddTo(this, strip);
            new ViewToggleShowVerticalRulerCommand().AddTo(this, strip);
            new ViewToggleLayoutResizerCommand().AddTo(this, strip);

            Command.AddSeparatorTo(strip);
            new ViewToggleShowExpandCollapseCommand().AddTo(this, strip);
        }

        protected override void InitInfoBar() {
            // The text tells the user the response is linked and cannot be edited here.
            InfoBar.InfoText = S.Get(184, "This response cannot be edited because it is linked to a topic or snippet. You can either remove the link or open the topic or snippet to edit the content.");
            InfoBar.Visible = true;
        }

        public void Reload(XmlDocument doc, IUrl url = null) {
            // The view's user context menu list is read before the new document is loaded and
            // appended to the view's list afterwards. A null url keeps the current document's
            // source url.
            List<ToolStripItem> list = TextControl.BoxView.UserContextMenuItems;
            var document = new BoxDocument(BoxDocument.Mode.Concept);
            document.SourceUrl = url ?? TextControl.BoxDocument.SourceUrl;
            document.Load(doc);
            TextControl.LoadDocument(document, false);
            TextControl.BoxView.UserContextMenuItems.AddRange(list);
        }

        public override bool ShowInfoBar {
            // Stored on the parent editor, so every response editor under it shares one info bar
            // state.
            get { return microContentEditor.ShowInfoBar; }
            set { microContentEditor.ShowInfoBar = value; }
        }
    }
}
