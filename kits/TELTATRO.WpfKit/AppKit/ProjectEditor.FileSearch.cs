using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.TextAnalysisKit;

namespace TELTATRO.AppKit
{
    public partial class ProjectEditor : IFileSearchProvider
    {
        public UrlList CollectSearchFiles(string fileSearchPatterns, IUrl folder, FileTreeOperation operation, HiddenAttributeOperation hidden)
        {
            return ProjectFileSearch.CollectFiles(GetCurrentProject(), fileSearchPatterns, folder, operation, hidden);
        }
    }

    /// <summary>
    /// The search of a project's files (apart from the editor, which is a WinForms control).
    /// </summary>
    public static class ProjectFileSearch
    {
        /// <summary>
        /// The files under <paramref name="folder"/>, or under the project's content folder when it is null (not the
        /// built output); none without a folder or inside a zip file.
        /// </summary>
        public static UrlList CollectFiles(CatapultProject project, string fileSearchPatterns, IUrl folder, FileTreeOperation operation, HiddenAttributeOperation hidden)
        {
            IUrl root = folder ?? project?.ContentFolder;
            if (root == null || root.IsZipFile)
            {
                return new UrlList();
            }
            return FileSystem.Shared.CollectFiles(root, fileSearchPatterns, operation, hidden);
        }
    }
}
