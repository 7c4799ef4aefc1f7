/*
 * Tests that write small HTML files into a per-instance temporary folder and run
 * TextAnalysisController with its sentence length, punctuation and lexeme analyses turned on. They
 * check word, sentence, syllable and punctuation counts, readability and frequent words, and
 * analysis of a second file set kept apart. They also cover a whole-project run after a build,
 * micro content sets, and cancelling a run. Dispose deletes the folder after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.TextAnalysisKit.Controllers;
using Xunit;

namespace TELTATRO.Tests
{
    public class TextAnalysisTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test and calls Dispose after it, so each test has its own
        /// folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "TextAnalysisTests" + Guid.NewGuid().ToString("N"));
        private readonly Url _cat;
        private readonly Url _dogs;

        public TextAnalysisTests()
        {
            Directory.CreateDirectory(_folder);
            // Sentences of 2, 6 and 6 words; "table" has two syllables.
            _cat = Write("cat.htm", "<html><head><title>Skip me</title></head><body><h1>The cat</h1><p>The cat sat on the table. Did the <b>cat</b> see a dog?</p></body></html>");
            // Not well-formed: one sentence of 8 words; "beautiful" has three syllables.
            _dogs = Write("dogs.htm", "<html><body><p>Dogs run, dogs jump, and beautiful dogs play!<br></body></html>");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private Url Write(string name, string content)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, content);
            return new Url(path);
        }

        private static TextAnalysisController NewController()
        {
            // All three optional analyses are on so every count asserted below is produced.
            return new TextAnalysisController(null, null) { RunSentenceLengthAnalysis = true, RunPunctuationAnalysis = true, RunLexemeAnalysis = true };
        }

        [Fact]
        public async Task AnalysisCountsWordsSentencesSyllablesPunctuationAndLexemes()
        {
            TextAnalysisController controller = NewController();
            // A null second list means no comparison run.
            await controller.Analyze(new UrlList { _cat, _dogs }, null);

            var result = controller.TextAnalysis;
            Assert.True(controller.AnalysisComplete);
            Assert.False(result.HasComparison);
            Assert.Equal(2, result.Files);
            // cat.htm gives 2 + 6 + 6 = 14 words and dogs.htm 8, which makes 22; the title text is
            // not counted.
            Assert.Equal(22, result.Words);
            Assert.Equal(4, result.Sentences);
            Assert.Equal(25, result.Syllables);
            // 206.835 - 1.015 × (22 / 4) - 84.6 × (25 / 22) = 206.835 - 5.5825 - 96.136 ≈ 105.12,
            // which matches the Flesch reading ease formula.
            Assert.Equal(105.12, result.ReadingEase, 2);
            Assert.Equal(5.5, result.AverageSentenceLength);
            Assert.Equal(2, result.ShortestSentence);
            Assert.Equal(8, result.LongestSentence);
            // The period and question mark in cat.htm plus two commas and an exclamation mark in
            // dogs.htm make 5.
            Assert.Equal(5, result.PunctuationMarks);
            Assert.Equal(2, result.Punctuation[',']);
            // Words are lower-cased before counting, so the capitalized "The" in the heading and
            // text adds to "the": 4 in all.
            Assert.Equal("the", result.FrequentLexemes[0].Key);
            Assert.Equal(4, result.FrequentLexemes[0].Value);
            Assert.Contains("most frequent: the (4), cat (3), dogs (3)", result.Summary);
        }

        [Fact]
        public async Task ComparisonAnalysesTheSecondSetApart()
        {
            TextAnalysisController controller = NewController();
            // The first set alone has 14 words; dogs.htm is counted only in CompareTextAnalysis.
            await controller.Analyze(new UrlList { _cat }, new UrlList { _dogs });

            Assert.True(controller.TextAnalysis.HasComparison);
            Assert.Equal(14, controller.TextAnalysis.Words);
            Assert.Equal(8, controller.CompareTextAnalysis.Words);
            Assert.Equal(1, controller.CompareTextAnalysis.Sentences);
            // "dogs" leads with 3, ahead of words that occur once.
            Assert.Equal(new[] { "dogs", "and" }, controller.CompareTextAnalysis.FrequentLexemes.Take(2).Select(pair => pair.Key));
        }

        [Fact]
        public async Task WholeProjectCountsEachTopicOnceAfterABuild()
        {
            string folder = SampleProject.Create();
            try
            {
                // the build's copies of the topics
                Directory.CreateDirectory(Path.Combine(folder, "Output/Web/Topics"));
                // These build copies must not add to the counts: only the two topics and the
                // snippet are counted, so 3 files.
                File.Copy(Path.Combine(folder, "Content/Topics/Intro.htm"), Path.Combine(folder, "Output/Web/Topics/Intro.htm"));
                File.Copy(Path.Combine(folder, "Content/Topics/Next.htm"), Path.Combine(folder, "Output/Web/Topics/Next.htm"));
                TextAnalysisController controller = NewController();
                using (var project = SampleProject.Open(folder))
                {
                    await controller.Analyze(ProjectFileSearch.CollectFiles(project, "*.htm;*.flsnp", null, FileTreeOperation.Everything, HiddenAttributeOperation.None), null);
                }

                Assert.Equal(3, controller.TextAnalysis.Files);
                // "Intro" and "next" in Intro, "Next" in Next and "Note" in the snippet make 4
                // words; the meta tag adds none.
                Assert.Equal(4, controller.TextAnalysis.Words);
            }
            finally
            {
                // The sample project folder is removed even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task MicroContentSetCountsEveryResponse()
        {
            Url set = Write("Answers.flmco", "<MicroContentSet><MicroContent id=\"a\"><MicroContentPhrase>settings</MicroContentPhrase><MicroContentResponse>"
                + "<html><body><p>Open the settings page.</p></body></html></MicroContentResponse></MicroContent><MicroContent id=\"b\">"
                + "<MicroContentResponse><html><body>Type the new name here.</body></html></MicroContentResponse></MicroContent></MicroContentSet>");
            TextAnalysisController controller = NewController();
            await controller.Analyze(new UrlList { set }, null);

            // "Open the settings page." (4) plus "Type the new name here." (5) make 9. The phrase
            // "settings" is not counted, and the second response's text counts without a
            // paragraph.
            Assert.Equal(9, controller.TextAnalysis.Words);
            Assert.Equal(2, controller.TextAnalysis.Sentences);
        }

        [Fact]
        public async Task CancelStopsTheRunAndDropsItsResults()
        {
            TextAnalysisController controller = NewController();
            UrlList many = new UrlList();
            // 20000 copies keep the run busy long enough for Cancel to land while it is running.
            many.AddRange(Enumerable.Repeat(_cat, 20000));

            Task run = controller.Analyze(many, null);
            Assert.True(controller.IsRunning);
            controller.Cancel();
            // The awaited run finishes without throwing, and the cancelled run leaves no files
            // counted and an empty summary.
            await run;

            Assert.False(controller.IsRunning);
            Assert.False(controller.AnalysisComplete);
            Assert.Equal(0, controller.TextAnalysis.Files);
            Assert.Equal(string.Empty, controller.TextAnalysis.Summary);
        }
    }
}
