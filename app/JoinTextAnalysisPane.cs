using TELTATRO.AppKit;
using TELTATRO.CatapultWpfKit;

namespace TELTATRO.App
{
    internal static partial class Program
    {
        /// <summary>
        /// The text analysis pane, which nothing in src/ creates.
        /// </summary>
        static partial void JoinTextAnalysisPane(MainWindow window)
        {
            window.ShowPane(new Pane("TextAnalysis") { Title = "Text Analysis" }, new LexicalAnalysisPaneView());
        }
    }
}
