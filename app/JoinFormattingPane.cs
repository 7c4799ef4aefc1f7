using TELTATRO.AppKit;
using TELTATRO.CatapultWpfKit;

namespace TELTATRO.App
{
    internal static partial class Program
    {
        /// <summary>
        /// The formatting pane from CatapultWpfEditor.
        /// </summary>
        static partial void JoinFormattingPane(MainWindow window)
        {
            var formatting = new Pane("LocalFormatting");
            window.ShowPane(formatting, CatapultWpfEditor.CreatePaneView(formatting));
        }
    }
}
