using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.TextAnalysisKit
{
    /// <summary>
    /// Which analyses a run makes.
    /// </summary>
    [Flags]
    public enum TextAnalysisKinds
    {
        None = 0,
        Reading = 1,
        SentenceLength = 2,
        Punctuation = 4,
        Lexemes = 8
    }

    /// <summary>
    /// The results of a text analysis over a set of files: the counts of words, sentences, syllables and punctuation
    /// marks, the reading ease, the sentence length statistics and the lexeme frequencies. Summary shows the analyses
    /// that were run.
    /// </summary>
    public class TextAnalysis : INotifyPropertyChanged
    {
        private static readonly Regex WordRegex = new Regex(@"[\p{L}\p{N}]+(?:['’-][\p{L}\p{N}]+)*");
        private static readonly Regex SentenceEndRegex = new Regex(@"(?<=[.!?]+['""’”)]*)\s+");
        private static readonly Regex VowelGroupRegex = new Regex("[aeiouy]+");
        private static readonly HashSet<string> BlockElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "td", "th", "dt", "dd", "pre", "blockquote", "br", "tr", "title", "caption"
        };
        private static readonly HashSet<string> SkippedElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "head", "script", "style" };

        private readonly List<int> _sentenceLengths = new List<int>();
        private readonly Dictionary<string, int> _lexemes = new Dictionary<string, int>();
        private readonly SortedDictionary<char, int> _punctuation = new SortedDictionary<char, int>();
        private bool _hasComparison;

        public TextAnalysis()
        {
        }

        internal TextAnalysis(TextAnalysisKinds kinds)
        {
            Kinds = kinds;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public TextAnalysisKinds Kinds { get; private set; }

        public int Files { get; private set; }

        public int Words { get; private set; }

        public int Sentences => _sentenceLengths.Count;

        public int Syllables { get; private set; }

        /// <summary>Flesch reading ease: 206.835 - 1.015 words per sentence - 84.6 syllables per word.</summary>
        public double ReadingEase => Words == 0 ? 0 : 206.835 - 1.015 * AverageSentenceLength - 84.6 * Syllables / Words;

        /// <summary>Flesch-Kincaid grade level: 0.39 words per sentence + 11.8 syllables per word - 15.59.</summary>
        public double GradeLevel => Words == 0 ? 0 : 0.39 * AverageSentenceLength + 11.8 * Syllables / Words - 15.59;

        /// <summary>Words per sentence.</summary>
        public double AverageSentenceLength => Sentences == 0 ? 0 : (double)Words / Sentences;

        public int ShortestSentence => Sentences == 0 ? 0 : _sentenceLengths.Min();

        public int LongestSentence => Sentences == 0 ? 0 : _sentenceLengths.Max();

        /// <summary>The standard deviation of the sentence lengths.</summary>
        public double SentenceLengthDeviation
        {
            get
            {
                double average = AverageSentenceLength;
                return Sentences == 0 ? 0 : Math.Sqrt(_sentenceLengths.Sum(length => (length - average) * (length - average)) / Sentences);
            }
        }

        /// <summary>The count of each punctuation mark.</summary>
        public IReadOnlyDictionary<char, int> Punctuation => _punctuation;

        public int PunctuationMarks => _punctuation.Values.Sum();

        public double PunctuationPerSentence => Sentences == 0 ? 0 : (double)PunctuationMarks / Sentences;

        /// <summary>The number of different words (lexemes), case ignored.</summary>
        public int UniqueWords => _lexemes.Count;

        /// <summary>The ten most frequent lexemes with their counts, the most frequent first.</summary>
        public IList<KeyValuePair<string, int>> FrequentLexemes =>
            _lexemes.OrderByDescending(pair => pair.Value).ThenBy(pair => pair.Key, StringComparer.Ordinal).Take(10).ToList();

        /// <summary>Set on the analysis when a second set of files is analysed beside it.</summary>
        public bool HasComparison
        {
            get { return _hasComparison; }
            set { _hasComparison = value; OnPropertyChanged("HasComparison"); }
        }

        /// <summary>The results of the analyses that were run, a line each; empty before a run.</summary>
        public string Summary
        {
            get
            {
                if (Files == 0)
                {
                    return string.Empty;
                }
                StringBuilder text = new StringBuilder();
                text.AppendLine(Format("{0} files, {1} words, {2} sentences", Files, Words, Sentences));
                if (Kinds.HasFlag(TextAnalysisKinds.Reading))
                {
                    text.AppendLine(Format("Reading ease {0:0.0}, grade level {1:0.0}", ReadingEase, GradeLevel));
                }
                if (Kinds.HasFlag(TextAnalysisKinds.SentenceLength))
                {
                    text.AppendLine(Format("Sentence length {0:0.0} words (shortest {1}, longest {2}, deviation {3:0.0})", AverageSentenceLength, ShortestSentence, LongestSentence, SentenceLengthDeviation));
                }
                if (Kinds.HasFlag(TextAnalysisKinds.Punctuation))
                {
                    text.AppendLine(Format("{0:0.00} punctuation marks per sentence: {1}", PunctuationPerSentence, string.Join("  ", _punctuation.Select(pair => pair.Key + " " + pair.Value))));
                }
                if (Kinds.HasFlag(TextAnalysisKinds.Lexemes))
                {
                    text.AppendLine(Format("{0} unique words; most frequent: {1}", UniqueWords, string.Join(", ", FrequentLexemes.Select(pair => pair.Key + " (" + pair.Value + ")"))));
                }
                return text.ToString();
            }
        }

        /// <summary>Forgets the results.</summary>
        public void Clear()
        {
            Files = 0;
            Words = 0;
            Syllables = 0;
            _sentenceLengths.Clear();
            _lexemes.Clear();
            _punctuation.Clear();
            HasComparison = false;
            OnPropertyChanged(string.Empty);
        }

        /// <summary>Analyses the text of each file in turn; stops with OperationCanceledException when cancelled.</summary>
        internal void AddFiles(IEnumerable<IUrl> files, CancellationToken cancellation)
        {
            foreach (IUrl file in files)
            {
                cancellation.ThrowIfCancellationRequested();
                AddText(ReadText(file.ToFileSystemPath()));
                Files++;
            }
        }

        /// <summary>Adds the sentences of <paramref name="text"/>: a paragraph (a line) ends a sentence, and so do . ! ? before a space.</summary>
        private void AddText(string text)
        {
            foreach (string paragraph in text.Split('\n'))
            {
                foreach (string sentence in SentenceEndRegex.Split(paragraph))
                {
                    AddSentence(sentence);
                }
            }
        }

        private void AddSentence(string sentence)
        {
            MatchCollection words = WordRegex.Matches(sentence);
            if (words.Count == 0)
            {
                return;
            }
            _sentenceLengths.Add(words.Count);
            foreach (Match word in words)
            {
                string lexeme = word.Value.ToLower(CultureInfo.InvariantCulture);
                Words++;
                Syllables += CountSyllables(lexeme);
                int count;
                _lexemes.TryGetValue(lexeme, out count);
                _lexemes[lexeme] = count + 1;
            }
            foreach (char c in sentence.Where(char.IsPunctuation))
            {
                int count;
                _punctuation.TryGetValue(c, out count);
                _punctuation[c] = count + 1;
            }
        }

        /// <summary>The vowel groups of the word, less a silent final e; at least one.</summary>
        private static int CountSyllables(string word)
        {
            int count = VowelGroupRegex.Matches(word).Count;
            if (count > 1 && word.EndsWith("e", StringComparison.Ordinal) && !word.EndsWith("le", StringComparison.Ordinal))
            {
                count--;
            }
            return Math.Max(1, count);
        }

        /// <summary>
        /// The text of a topic file: of its XML bodies (a micro content set has one per response; the whole document without
        /// one), with a line break after each body and block element; a file that is not well-formed loses its tags instead.
        /// </summary>
        private static string ReadText(string path)
        {
            string content = File.ReadAllText(path);
            XmlDocument document = new XmlDocument();
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(content), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                {
                    document.Load(reader);
                }
            }
            catch (XmlException)
            {
                string text = Regex.Replace(content, @"<(head|script|style)\b.*?</\1\s*>", "\n", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                return WebUtility.HtmlDecode(Regex.Replace(text, @"<[^>]*>", " "));
            }
            XmlNodeList bodies = document.SelectNodes("//*[local-name()='body']");
            StringBuilder builder = new StringBuilder();
            foreach (XmlNode body in bodies.Count > 0 ? bodies.Cast<XmlNode>() : new XmlNode[] { document.DocumentElement })
            {
                AppendText(body, builder);
                builder.Append('\n');
            }
            return builder.ToString();
        }

        private static void AppendText(XmlNode node, StringBuilder builder)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child is XmlText || child is XmlCDataSection || child is XmlWhitespace || child is XmlSignificantWhitespace)
                {
                    builder.Append(child.Value.Replace('\n', ' ').Replace('\r', ' '));
                }
                else if (child is XmlElement && !SkippedElements.Contains(child.LocalName))
                {
                    bool block = BlockElements.Contains(child.LocalName);
                    builder.Append(block ? "\n" : string.Empty);
                    AppendText(child, builder);
                    builder.Append(block ? "\n" : string.Empty);
                }
            }
        }

        private static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
