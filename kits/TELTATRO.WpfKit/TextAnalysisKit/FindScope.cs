using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.TextAnalysisKit
{
    /// <summary>
    /// Which files a search or text analysis looks at.
    /// </summary>
    public enum FindScope
    {
        None,
        CurrentDocument,
        SelectedFile,
        SelectedFolder,
        AllResultsSameFolder,
        AllOpenDocuments,
        WholeProject,
        ReviewPackage
    }

    /// <summary>
    /// The kind of document a search or text analysis looks in.
    /// </summary>
    public enum FindInFileEditorFileType
    {
        InHtml,
        InContrib,
        InReviewPackage,
        InLingo
    }

    /// <summary>
    /// Gives the files to search: the application's root editor, over the project's folder.
    /// </summary>
    public interface IFileSearchProvider
    {
        /// <summary>
        /// The files in <paramref name="folder"/> (the project's content folder when null) that match one of the
        /// ';'-separated patterns.
        /// </summary>
        UrlList CollectSearchFiles(string fileSearchPatterns, IUrl folder, FileTreeOperation operation, HiddenAttributeOperation hidden);
    }
}
