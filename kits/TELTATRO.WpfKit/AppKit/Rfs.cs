using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// The file system as the editors query it (local files only).
    /// </summary>
    public static class Rfs
    {
        public static bool DoesDirectoryExist(IUrl url)
        {
            return url != null && url.DoesDirectoryExist();
        }
    }
}
