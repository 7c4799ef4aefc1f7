using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultWpfKit;

namespace TELTATRO.App
{
    internal static partial class Program
    {
        /// <summary>
        /// The stylesheet, branding and micro content editors come from CatapultWpfEditor; the
        /// meta tag set editor, which it does not make, opens by its file type. File > Properties shows a file's meta tags.
        /// </summary>
        static partial void JoinEditors(TELTATRO.AppKit.Application application)
        {
            application.EditorFactory = url => CatapultWpfEditor.CreateEditor(url)
                ?? (url.HasExtensionIn(CatapultMetaTagSetFile.ExtensionList) ? new MetaTagsEditor(application.Project) : null);
            application.PropertiesPages = editor => new[] { new MetaTagsDialogPage(application.Project, editor, editor.Document, editor.CurrentUrl) };
        }
    }
}
