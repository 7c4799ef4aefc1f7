using TELTATRO.AppKit;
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
            application.EditorFactory = url => (Editor)null
                ?? (url.HasExtensionIn("css;ccst") && FileSystem.GetCssFileType(url) == CssFileType.Theme ? new TELTATRO.CatapultWpfKit.BrandingEditor() : null);
        }
    }
}
