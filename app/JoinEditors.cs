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
        /// The stylesheet, branding and micro content editors come from CatapultWpfEditor; the
        /// meta tag set editor, the topic editor (also for tables of contents) and the skin editors, which it does not make,
        /// open by their file types.
        /// File > Properties shows a file's meta tags.
        /// </summary>
        static partial void JoinEditors(TELTATRO.AppKit.Application application)
        {
            application.EditorFactory = url => CatapultWpfEditor.CreateEditor(url)
                ?? (url.HasExtensionIn(CatapultMetaTagSetFile.ExtensionList) ? new MetaTagsEditor(application.Project) : (Editor)null)
                ?? (url.HasExtensionIn(FileExtensions.Union(FileExtensions.HtmlFile, "xml", FileExtensions.Toc)) ? new TELTATRO.XmlEditorKit.XmlEditor() : (Editor)null)
                ?? (url.HasExtensionIn(CatapultSkinFile.ExtensionList) ? new CatapultSkinEditor((editor, viewModel) => viewModel is ILanguageSkinViewModel strings ? new LanguageSkinEditorView(strings, editor) : new SkinEditor { Editor = editor, ViewModel = (System.ComponentModel.INotifyPropertyChanged)viewModel }) : (Editor)null);
            application.PropertiesPages = editor => new[] { new MetaTagsDialogPage(application.Project, editor, editor.Document, editor.CurrentUrl) };
        }
    }
}
