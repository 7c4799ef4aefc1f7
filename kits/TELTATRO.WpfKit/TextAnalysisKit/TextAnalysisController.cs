using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;

namespace TELTATRO.TextAnalysisKit.Controllers
{
    /// <summary>
    /// Runs the text analysis of the text analysis pane: the chosen analyses over a set of files, and over a second set
    /// to compare with, on a background task that Cancel stops. The results replace TextAnalysis and
    /// CompareTextAnalysis when the run ends; the pane is refreshed when a run starts and ends.
    /// </summary>
    public class TextAnalysisController : INotifyPropertyChanged
    {
        private readonly Action _refreshUI;
        private CancellationTokenSource _cancellation;
        private bool _runReadingAnalysis = true;
        private bool _runSentenceLengthAnalysis;
        private bool _runPunctuationAnalysis;
        private bool _runLexemeAnalysis;
        private bool _analysisComplete;

        /// <param name="stylesheetProvider">Taken for the host's stylesheets; the analysis reads the text alone.</param>
        /// <param name="refreshUI">Called when a run starts and when it ends.</param>
        public TextAnalysisController(IStylesheetProvider stylesheetProvider, Action refreshUI)
        {
            _refreshUI = refreshUI;
            TextAnalysis = new TextAnalysis();
            CompareTextAnalysis = new TextAnalysis();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool RunReadingAnalysis
        {
            get { return _runReadingAnalysis; }
            set { _runReadingAnalysis = value; OnPropertyChanged("RunReadingAnalysis"); }
        }

        public bool RunSentenceLengthAnalysis
        {
            get { return _runSentenceLengthAnalysis; }
            set { _runSentenceLengthAnalysis = value; OnPropertyChanged("RunSentenceLengthAnalysis"); }
        }

        public bool RunPunctuationAnalysis
        {
            get { return _runPunctuationAnalysis; }
            set { _runPunctuationAnalysis = value; OnPropertyChanged("RunPunctuationAnalysis"); }
        }

        public bool RunLexemeAnalysis
        {
            get { return _runLexemeAnalysis; }
            set { _runLexemeAnalysis = value; OnPropertyChanged("RunLexemeAnalysis"); }
        }

        public bool IsRunning => _cancellation != null;

        /// <summary>True after a run that was not cancelled.</summary>
        public bool AnalysisComplete
        {
            get { return _analysisComplete; }
            set { _analysisComplete = value; OnPropertyChanged("AnalysisComplete"); }
        }

        /// <summary>The results for the files analysed.</summary>
        public TextAnalysis TextAnalysis { get; private set; }

        /// <summary>The results for the files compared with them.</summary>
        public TextAnalysis CompareTextAnalysis { get; private set; }

        /// <summary>
        /// Analyses <paramref name="analyze"/>, and <paramref name="compare"/> when given, in the background. The task ends
        /// when the results are in place (on the caller's synchronization context when it has one).
        /// </summary>
        public Task Analyze(UrlList analyze, UrlList compare)
        {
            if (IsRunning)
            {
                return Task.CompletedTask;
            }
            TextAnalysisKinds kinds = (RunReadingAnalysis ? TextAnalysisKinds.Reading : 0) | (RunSentenceLengthAnalysis ? TextAnalysisKinds.SentenceLength : 0)
                | (RunPunctuationAnalysis ? TextAnalysisKinds.Punctuation : 0) | (RunLexemeAnalysis ? TextAnalysisKinds.Lexemes : 0);
            CancellationTokenSource cancellation = _cancellation = new CancellationTokenSource();
            TextAnalysis.Clear();
            CompareTextAnalysis.Clear();
            AnalysisComplete = false;
            Refresh();

            TaskScheduler scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
            return Task.Run(() =>
            {
                TextAnalysis result = new TextAnalysis(kinds);
                result.AddFiles(analyze, cancellation.Token);
                TextAnalysis comparison = new TextAnalysis(kinds);
                if (compare != null)
                {
                    comparison.AddFiles(compare, cancellation.Token);
                    result.HasComparison = true;
                }
                return Tuple.Create(result, comparison);
            }, cancellation.Token).ContinueWith(task =>
            {
                _cancellation = null;
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    TextAnalysis = task.Result.Item1;
                    CompareTextAnalysis = task.Result.Item2;
                    OnPropertyChanged("TextAnalysis");
                    OnPropertyChanged("CompareTextAnalysis");
                    AnalysisComplete = true;
                }
                Refresh();
                cancellation.Dispose();
                if (task.IsFaulted && !(task.Exception.InnerException is OperationCanceledException))
                {
                    throw task.Exception.InnerException;
                }
            }, CancellationToken.None, TaskContinuationOptions.None, scheduler);
        }

        /// <summary>Stops the running analysis; its results are dropped.</summary>
        public void Cancel()
        {
            _cancellation?.Cancel();
        }

        private void Refresh()
        {
            _refreshUI?.Invoke();
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
