using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>A stylesheet of the project; the stylesheet editor keeps its per-file settings (the selected media) here.</summary>
    public class CatapultCssFile : CatapultFile
    {
        public CatapultCssFile(CatapultProject project, IUrl url)
            : base(project, url)
        {
        }

        /// <summary>The settings of the stylesheet at <paramref name="sourceUrl"/>: a key of the shared registry named by its path in the project.</summary>
        public static Registry GetFileRegistry(CatapultProject project, IUrl sourceUrl)
        {
            string path = sourceUrl.ToFileSystemPath() ?? sourceUrl.ToString();
            if (project != null && project.BaseUrl != null && project.BaseUrl.IsPrefixOf(sourceUrl))
            {
                path = sourceUrl.ToRelative(project.BaseUrl).ToString();
            }
            return new Registry(new Registry(Registry.Shared, "Stylesheets"), path.Replace('\\', '/').Replace(":", string.Empty));
        }
    }
}
