using TELTATRO.CoreKit;
using TELTATRO.TextAnalysisKit;

namespace TELTATRO.AppKit
{
    public partial class ProjectEditor : IFileSearchProvider
    {
        /// <summary>
        /// The files under <paramref name="folder"/>, or under the project's folder when it is null; none without a
        /// folder or inside a zip file.
        /// </summary>
        public UrlList CollectSearchFiles(string fileSearchPatterns, IUrl folder, FileTreeOperation operation, HiddenAttributeOperation hidden)
        {
            IUrl root = folder ?? ProjectRootUrl;
            if (root == null || root.IsZipFile)
            {
                return new UrlList();
            }
            return FileSystem.Shared.CollectFiles(root, fileSearchPatterns, operation, hidden);
        }
    }
}
