using TELTATRO.AppKit;
using TELTATRO.CatapultWpfKit;

namespace TELTATRO.App
{
    internal static partial class Program
    {
        /// <summary>
        /// The formatting pane from CatapultWpfEditor, and the build and text analysis panes,
        /// which nothing in src/ creates.
        /// </summary>
        static partial void JoinPanes(MainWindow window)
        {
            var formatting = new Pane("LocalFormatting");
            window.ShowPane(formatting, CatapultWpfEditor.CreatePaneView(formatting));

            var builds = new BuildWindowEditor();
            builds.Connect(TELTATRO.AppKit.Application.Shared.BuildController);
            window.ShowPane(new Pane("Builds") { Title = "Builds" }, builds);

            window.ShowPane(new Pane("TextAnalysis") { Title = "Text Analysis" }, new LexicalAnalysisPaneView());
        }
    }
}
