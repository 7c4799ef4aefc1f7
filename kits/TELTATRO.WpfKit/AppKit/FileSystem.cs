using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// How far CollectFiles and CollectFolders look: the given folder only, or its whole tree.
    /// </summary>
    public enum FileTreeOperation
    {
        FolderOnly,
        TopFolderOnly,
        Everything,
        AllFolders
    }

    /// <summary>
    /// Whether hidden files and folders are collected (None) or left out (DoNotShow).
    /// </summary>
    public enum HiddenAttributeOperation
    {
        None,
        DoNotShow
    }

    /// <summary>
    /// The kind of a stylesheet: a plain one, or one made from a branding template (Theme).
    /// </summary>
    public enum CssFileType
    {
        Standard,
        Branding,
        Theme
    }

    /// <summary>
    /// The file operations of the application: collecting, writing, deleting and opening files.
    /// </summary>
    public class FileSystem
    {
        // The comment a branding stylesheet starts with (written by CssKit's CssWriter).
        private const string BrandingTemplateMarker = "branding-template:";

        private static readonly FileSystem _shared = new FileSystem();

        public static FileSystem Shared
        {
            get { return _shared; }
        }

        /// <summary>
        /// The extension of the side file that holds the properties of a file that cannot hold
        /// them itself (a picture, a media file): "name.png.props".
        /// </summary>
        public static string PropertyFileExtension
        {
            get { return "props"; }
        }

        /// <summary>
        /// Theme for a stylesheet made from a branding template (it starts with the
        /// "branding-template:" comment), otherwise Standard.
        /// </summary>
        public static CssFileType GetCssFileType(IUrl url)
        {
            string path = url != null ? url.ToFileSystemPath() : null;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return CssFileType.Standard;
            }
            string text;
            using (StreamReader reader = new StreamReader(path))
            {
                char[] buffer = new char[1024];
                int count = reader.ReadBlock(buffer, 0, buffer.Length);
                text = new string(buffer, 0, count).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            }
            if (text.StartsWith("@charset", StringComparison.OrdinalIgnoreCase))
            {
                int end = text.IndexOf(';');
                text = end >= 0 ? text.Substring(end + 1).TrimStart() : string.Empty;
            }
            if (text.StartsWith("/*"))
            {
                int end = text.IndexOf("*/", StringComparison.Ordinal);
                string comment = end >= 0 ? text.Substring(2, end - 2) : text.Substring(2);
                if (comment.Trim().StartsWith(BrandingTemplateMarker, StringComparison.OrdinalIgnoreCase))
                {
                    return CssFileType.Theme;
                }
            }
            return CssFileType.Standard;
        }

        /// <summary>
        /// The files in <paramref name="folder"/> (and its subfolders for Everything and AllFolders)
        /// that match one of the ';'-separated patterns ("*.htm;*.html"; empty for all files).
        /// </summary>
        public UrlList CollectFiles(IUrl folder, string fileSearchPatterns, FileTreeOperation operation, HiddenAttributeOperation hidden)
        {
            UrlList result = new UrlList();
            string path = ExistingFolderPath(folder);
            if (path == null)
            {
                return result;
            }
            string[] patterns = SplitPatterns(fileSearchPatterns);
            foreach (string directory in CollectDirectories(path, IsRecursive(operation), hidden))
            {
                IEnumerable<string> files = patterns.SelectMany(pattern => SafeGetFiles(directory, pattern)).Distinct(StringComparer.OrdinalIgnoreCase);
                foreach (string file in files.OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    if (hidden == HiddenAttributeOperation.DoNotShow && IsHidden(file))
                    {
                        continue;
                    }
                    result.Add(new Url(file));
                }
            }
            return result;
        }

        /// <summary>
        /// The folders named <paramref name="name"/> in <paramref name="folder"/> (and, for
        /// Everything and AllFolders, below it).
        /// </summary>
        public IEnumerable<IUrl> CollectFolders(IUrl folder, string name, FileTreeOperation operation)
        {
            List<IUrl> result = new List<IUrl>();
            string path = ExistingFolderPath(folder);
            if (path == null)
            {
                return result;
            }
            SearchOption option = IsRecursive(operation) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (string directory in SafeGetDirectories(path, string.IsNullOrEmpty(name) ? "*" : name, option))
            {
                result.Add(new Url(directory + Path.DirectorySeparatorChar));
            }
            return result;
        }

        public bool DoesFileExist(IUrl url)
        {
            return url != null && File.Exists(url.ToFileSystemPath());
        }

        /// <summary>
        /// Deletes the file; false when it cannot be deleted.
        /// </summary>
        public bool TryDeleteFile(IUrl url)
        {
            try
            {
                File.Delete(url.ToFileSystemPath());
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes <paramref name="memory"/> to the file of <paramref name="url"/>, creating its
        /// folder; reports the error and returns false when the file cannot be written.
        /// </summary>
        public bool TryWriteToDisk(Stream memory, IUrl url)
        {
            string path = url.ToFileSystemPath();
            try
            {
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    memory.Position = 0;
                    memory.CopyTo(file);
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                new UserAssistant().ReportException(string.Format("The file {0} cannot be written - {1}", path, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Hands the file or folder to the shell with <paramref name="verb"/> ("default" opens it
        /// with the program the system associates with it).
        /// </summary>
        public void SendFile(string verb, IUrl url)
        {
            ProcessStartInfo info = new ProcessStartInfo(url.ToFileSystemPath());
            info.UseShellExecute = true;
            if (!string.IsNullOrEmpty(verb) && verb != "default")
            {
                info.Verb = verb;
            }
            Process.Start(info);
        }

        /// <summary>
        /// The file system path of <paramref name="folder"/> when that folder exists; else null.
        /// </summary>
        internal static string ExistingFolderPath(IUrl folder)
        {
            string path = folder != null ? folder.ToFileSystemPath() : null;
            return !string.IsNullOrEmpty(path) && Directory.Exists(path) ? path : null;
        }

        private static bool IsRecursive(FileTreeOperation operation)
        {
            return operation == FileTreeOperation.Everything || operation == FileTreeOperation.AllFolders;
        }

        private static string[] SplitPatterns(string patterns)
        {
            if (string.IsNullOrWhiteSpace(patterns))
            {
                return new[] { "*" };
            }
            return patterns.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
        }

        private static IEnumerable<string> CollectDirectories(string path, bool recursive, HiddenAttributeOperation hidden)
        {
            yield return path;
            if (!recursive)
            {
                yield break;
            }
            foreach (string directory in SafeGetDirectories(path, "*", SearchOption.TopDirectoryOnly).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
            {
                if (hidden == HiddenAttributeOperation.DoNotShow && IsHidden(directory))
                {
                    continue;
                }
                foreach (string inner in CollectDirectories(directory, true, hidden))
                {
                    yield return inner;
                }
            }
        }

        private static bool IsHidden(string path)
        {
            return (File.GetAttributes(path) & FileAttributes.Hidden) != 0;
        }

        private static string[] SafeGetFiles(string directory, string pattern)
        {
            try
            {
                return Directory.GetFiles(directory, pattern);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return new string[0];
            }
        }

        private static string[] SafeGetDirectories(string directory, string pattern, SearchOption option)
        {
            try
            {
                return Directory.GetDirectories(directory, pattern, option);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return new string[0];
            }
        }
    }
}
