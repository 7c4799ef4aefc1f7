using TELTATRO.CoreKit;

namespace TELTATRO.App
{
    internal static partial class Program
    {
        /// <summary>
        /// Until src/CatapultWpfEditor.cs is in the build (JoinEditors.cs then takes this file's place),
        /// each editor that compiles is opened here by its file type, one line an editor.
        /// </summary>
        static partial void JoinEditors(TELTATRO.AppKit.Application application)
        {
            application.EditorFactory = url => null
                ?? (url.HasExtensionIn(TELTATRO.CatapultProjectKit.CatapultMetaTagSetFile.ExtensionList) ? new TELTATRO.CatapultWpfKit.MetaTagsEditor(application.Project) : null);
            application.PropertiesPages = editor => new[] { new TELTATRO.CatapultWpfKit.MetaTagsDialogPage(application.Project, editor, editor.Document, editor.CurrentUrl) };
        }
    }
}
