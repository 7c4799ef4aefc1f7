/*
 * Builds a case-insensitive lookup of phrase models and their alternatives from every given file,
 * then runs a type-ahead search over it. Setting Filter or MaxResultNumber reruns FilterNodes,
 * which refills Result with the best substring matches. HasResult and the ExactMatch properties
 * read that result. FindExactMatch and GetCatapultFile answer per-file questions through a second
 * table, keyed by file and built in the same pass.
 */
namespace TELTATRO.CatapultWpfKit
{
    using TELTATRO.CatapultProjectKit;
    using TELTATRO.CoreKit;
    using TELTATRO.XmlKit;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class MicroContentSearchViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Keys are invariant lower-case texts across all files. When two files or entries share a
        /// text, the one read last wins.
        /// </summary>
        Dictionary<string, MicroContentPhraseBaseModel> _nodes;
        /// <summary>
        /// Holds the same entries split by file, so one text can map to different models in
        /// different files.
        /// </summary>
        Dictionary<CatapultFile, Dictionary<string, MicroContentPhraseBaseModel>> _all;
        string _filter;
        ObservableCollection<MicroContentPhraseBaseModel> _result;
        int _maxResultNumber;

        #endregion


        #region Constructors and Destructor

        public MicroContentSearchViewModel(CatapultProject project, CatapultFile[] files)
        {
            _nodes = new Dictionary<string, MicroContentPhraseBaseModel>();
            _all = new Dictionary<CatapultFile, Dictionary<string, MicroContentPhraseBaseModel>>();
            _result = new ObservableCollection<MicroContentPhraseBaseModel>();
            _filter = "";
            _maxResultNumber = 8;

            foreach (var file in files)
            {
                Url mcUrl = file.SourceUrl.ToUrl();
                MicroContentSet microContentSet = new MicroContentSet(project, mcUrl);

                _all[file] = new Dictionary<string, MicroContentPhraseBaseModel>();
                foreach (MicroContentModel microContentModel in microContentSet.Model)
                {
                    MicroContentPhraseModel phraseModel = microContentModel.Phrase;
                    // Alternatives are stored under their own texts, so searching for an
                    // alternative returns the alternative model and not its main phrase.
                    _nodes[phraseModel.Value.ToLowerInvariant()] = phraseModel;
                    _all[file][phraseModel.Value.ToLowerInvariant()] = phraseModel;
                    foreach (var alternativeNode in phraseModel.Alternatives)
                    {
                        _nodes[alternativeNode.Value.ToLowerInvariant()] = alternativeNode;
                        _all[file][alternativeNode.Value.ToLowerInvariant()] = alternativeNode;
                    }
                }
            }
        }
        #endregion


        #region Public Mathods

        public MicroContentPhraseBaseModel FindExactMatch(string phrase, CatapultFile microContentFile)
        {
            phrase = phrase.ToLowerInvariant();

            // An unknown file or text returns null rather than throwing.
            if (!_all.ContainsKey(microContentFile) || !_all[microContentFile].ContainsKey(phrase))
            {
                return null;
            }

            return _all[microContentFile][phrase];
        }

        /// <summary>
        /// Returns the first file whose entry for this text is the given model itself. If another
        /// model holds that text in a file, for example an alternative with the same text read
        /// later, that file is skipped and the result may be null.
        /// </summary>
        public CatapultFile GetCatapultFile(MicroContentPhraseBaseModel phraseModel)
        {
            string phrase = phraseModel.Value.ToLowerInvariant();

            foreach (KeyValuePair<CatapultFile, Dictionary<string, MicroContentPhraseBaseModel>> pair in _all)
            {
                if (pair.Value.TryGetValue(phrase, out var model) && model == phraseModel)
                {
                    return pair.Key;
                }
            }

            return null;
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// A match's rank is where the filter appears inside the key, and a full-text match is set
        /// to -1 so it sorts first. For example, filter "cat" over cat, catalog and bobcat gives
        /// -1, 0 and 3, so the order is cat, catalog, bobcat; ties sort by phrase text. A filter
        /// under 3 characters, or a limit of 0 or less, leaves Result empty.
        /// </summary>
        private void FilterNodes()
        {
            _result.Clear();

            var exactMatch = new List<Tuple<MicroContentPhraseBaseModel, int>>();

            if (!string.IsNullOrEmpty(_filter) && _filter.Length >= 3 && _maxResultNumber > 0)
            {
                string filter = _filter.ToLowerInvariant();
                foreach (var pair in _nodes)
                {
                    int index = pair.Key.IndexOf(filter);
                    if (index != -1)
                    {
                        if (index == 0 && filter.Length == pair.Key.Length)
                        {
                            index = -1;
                        }

                        exactMatch.Add(new Tuple<MicroContentPhraseBaseModel, int>(pair.Value, index));
                    }
                }
            }

            exactMatch.Sort((a, b) => {
                if (a.Item2 != b.Item2)
                {
                    return a.Item2.CompareTo(b.Item2);
                }

                return a.Item1.Value.CompareTo(b.Item1.Value);
            });

            // Only the top MaxResultNumber matches are kept, which is 8 unless changed.
            int limit = Math.Min(_maxResultNumber, exactMatch.Count);
            for (int i = 0; i < limit; ++i)
            {
                _result.Add(exactMatch[i].Item1);
            }
        }

        #endregion

        #region Public Properties

        public ObservableCollection<MicroContentPhraseBaseModel> Result
        {
            get { return _result; }
        }

        /// <summary>
        /// Filter phrases
        /// </summary>
        public string Filter
        {
            get { return _filter; }
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    FilterNodes();
                }
            }
        }

        /// <summary>
        /// has any results
        /// </summary>
        public bool HasResult
        {
            // A single result that exactly matches the filter counts as no result, so an exact hit
            // alone makes HasResult false.
            get { return _result.Count == 1 ? !ExactMatchPhrase : _result.Count > 0; }
        }

        /// <summary>
        /// only exact matches
        /// </summary>
        public bool ExactMatchPhrase
        {
            // True only when there is one result and it equals the filter, ignoring case.
            get { return _result.Count == 1 && string.Compare(_result[0].Value, _filter, StringComparison.InvariantCultureIgnoreCase) == 0; }
        }

        /// <summary>
        /// exact match and other results
        /// </summary>
        public bool ExactMatchPhraseAndOthers
        {
            // This works because FilterNodes sorts an exact match first, so only the first result
            // needs checking.
            get { return _result.Count > 0 && string.Compare(_result[0].Value, _filter, StringComparison.InvariantCultureIgnoreCase) == 0; }
        }

        public int MaxResultNumber
        {
            get { return _maxResultNumber;}
            // Changing the limit reruns the search with the current filter.
            set
            {
                if (_maxResultNumber!=value)
                {
                    _maxResultNumber = value;
                    FilterNodes();
                }
            }
        }

        #endregion

    }
}
