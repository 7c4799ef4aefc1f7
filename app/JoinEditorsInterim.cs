using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultSkinEditorKit;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;

using Editor = TELTATRO.AppKit.Editor;

namespace TELTATRO.App
{
    internal static partial class Program
    {
        /// <summary>
        /// Until src/CatapultWpfEditor.cs is in the build (JoinEditors.cs then takes this file's place),
        /// each editor that compiles is opened here by its file type, one line an editor (`??` binds to the right, so each
        /// line's null is an Editor).
        /// </summary>
        static partial void JoinEditors(TELTATRO.AppKit.Application application)
        {
            application.EditorFactory = url => (Editor)null
                ?? (url.HasExtensionIn("css;ccst") && TELTATRO.AppKit.FileSystem.GetCssFileType(url) == TELTATRO.AppKit.CssFileType.Theme ? new BrandingEditor() : (Editor)null)
                ?? (url.HasExtensionIn(FileExtensions.Union(FileExtensions.HtmlFile, "xml")) ? new TELTATRO.XmlEditorKit.XmlEditor() : (Editor)null)
                ?? (url.HasExtensionIn(CatapultSkinFile.ExtensionList) ? new CatapultSkinEditor((editor, viewModel) => viewModel is ILanguageSkinViewModel strings ? new LanguageSkinEditorView(strings, editor) : new SkinEditor { Editor = editor, ViewModel = (System.ComponentModel.INotifyPropertyChanged)viewModel }) : (Editor)null)
                ?? (url.HasExtensionIn("css") && TELTATRO.AppKit.FileSystem.GetCssFileType(url) != TELTATRO.AppKit.CssFileType.Theme ? new CssEditorWpf() : (Editor)null)
                ?? (url.HasExtensionIn(CatapultMetaTagSetFile.ExtensionList) ? new MetaTagsEditor(application.Project) : (Editor)null)
                ?? (url.HasExtensionIn(CatapultMicroContentFile.ExtensionList) ? new MicroContentEditor() : (Editor)null);
            application.PropertiesPages = editor => new[] { new MetaTagsDialogPage(application.Project, editor, editor.Document, editor.CurrentUrl) };
        }
    }
}
