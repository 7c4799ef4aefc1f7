using TELTATRO.AppKit;
using TELTATRO.AppKit.FindAndReplace;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit
{
    /// <summary>
    /// Makes the matches that Find All finds in a micro content file: each one tagged with a
    /// <see cref="FindSelectionMicroContentInfo"/> that tells where it lies, and added to the context's Found list.
    /// </summary>
    public abstract class MicroContentEntryBuilder
    {
        private readonly IUrl _url;
        private readonly string _title;
        private readonly string _phrase;

        protected MicroContentEntryBuilder(IUrl url, string title, string phrase)
        {
            _url = url;
            _title = title;
            _phrase = phrase;
        }

        public FindSelection Build(FindAndReplaceContext fc, int element, int start, int length)
        {
            var info = new FindSelectionMicroContentInfo { Url = _url, Title = _title, Phrase = _phrase };
            SetPlace(info);
            var selection = new FindSelection { Element = element, Start = start, Length = length, Tag = info };
            fc.Found.Add(selection);
            return selection;
        }

        protected abstract void SetPlace(FindSelectionMicroContentInfo info);
    }

    /// <summary>Matches in a phrase.</summary>
    public class MicroContentPhraseEntryBuilder : MicroContentEntryBuilder
    {
        public MicroContentPhraseEntryBuilder(IUrl url, FindAndReplaceContext fc, string phrase) : base(url, null, phrase)
        {
        }

        protected override void SetPlace(FindSelectionMicroContentInfo info) => info.PartOfPhrase = true;
    }

    /// <summary>Matches in the meta tags of a micro content.</summary>
    public class MicroContentMetaTagsEntryBuilder : MicroContentEntryBuilder
    {
        public MicroContentMetaTagsEntryBuilder(IUrl url, string title, string phrase) : base(url, title, phrase)
        {
        }

        protected override void SetPlace(FindSelectionMicroContentInfo info) => info.PartOfMetaTags = true;
    }

    /// <summary>Matches in the meta tags of the file.</summary>
    public class MicroContentFileMetaTagsEntryBuilder : MicroContentEntryBuilder
    {
        public MicroContentFileMetaTagsEntryBuilder(IUrl url) : base(url, null, null)
        {
        }

        protected override void SetPlace(FindSelectionMicroContentInfo info) => info.FileMetaTags = true;
    }

    /// <summary>Matches in a response, found by the regular expression search.</summary>
    public class MicroContentXmlNodeEntryBuilder : MicroContentEntryBuilder
    {
        public MicroContentXmlNodeEntryBuilder(IUrl url, string title, string phrase) : base(url, title, phrase)
        {
        }

        protected override void SetPlace(FindSelectionMicroContentInfo info)
        {
        }
    }

    /// <summary>Matches in a response, found by the plain text search.</summary>
    public class MicroContentXmlTextEntryBuilder : MicroContentXmlNodeEntryBuilder
    {
        public MicroContentXmlTextEntryBuilder(IUrl url, FindAndReplaceContext fc, string title, string phrase) : base(url, title, phrase)
        {
        }
    }
}
