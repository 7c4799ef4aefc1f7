using TELTATRO.AppKit;
using TELTATRO.CatapultWpfKit;

namespace TELTATRO.App
{
    internal static partial class Program
    {
        /// <summary>
        /// The text analysis pane, which nothing in src/ creates, and its command (RunAnalysisCommand, offered only by the
        /// ribbon's control data) in the Tools menu.
        /// </summary>
        static partial void JoinTextAnalysisPane(MainWindow window)
        {
            var view = new LexicalAnalysisPaneView();
            window.ShowPane(new Pane("TextAnalysis") { Title = "Text Analysis" }, view);
            window.AddMenuCommand("&Tools", CatapultWpfCommands.AnalyzerText, view);
        }
    }
}
