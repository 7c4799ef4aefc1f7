using TELTATRO.AppKit;
using TELTATRO.CatapultWpfKit;

namespace TELTATRO.App
{
    internal static partial class Program
    {
        /// <summary>
        /// The formatting pane, as CatapultWpfEditor.CreatePaneView gives it for "LocalFormatting"; CreatePaneView takes
        /// this place once CatapultWpfEditor is in the build.
        /// </summary>
        static partial void JoinFormattingPane(MainWindow window)
        {
            var formatting = new Pane("LocalFormatting") { Title = "Formatting", Image = new ViewOpenLocalFormattingPaneCommand().Image };
            window.ShowPane(formatting, new LocalFormattingView());
        }
    }
}
