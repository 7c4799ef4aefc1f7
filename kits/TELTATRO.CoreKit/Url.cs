using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A url: an absolute file url, a url of another scheme (e.g. "resources:", "http:") or a relative url.
    /// Paths are kept with '/' separators and without escapes; a file url prints as file:///path.
    /// Two urls are equal when scheme, path and fragment are equal (ordinal); OpenAs, Tag and IsZipFile
    /// do not take part in equality.
    /// </summary>
    public class Url : IUrl, IEquatable<Url>
    {
        private const string FileScheme = "file";

        private static readonly string[] KnownImageExtensions =
        {
            "bmp", "emf", "gif", "hdp", "ico", "jpe", "jpeg", "jpg", "png", "svg", "tif", "tiff", "wdp", "webp", "wmf"
        };

        // null for a relative url; lower case otherwise
        private string _scheme;

        // '/' separated, unescaped; a trailing '/' marks a folder
        private string _path = string.Empty;

        // as written, without '#'; null if none
        private string _fragment;

        #region Constructors

        public Url(string text)
            : this(text, UrlParseOptions.Default)
        {
        }

        public Url(string text, UrlParseOptions options)
            : this(text, options, (options & UrlParseOptions.Relative) != 0 ? UriKind.RelativeOrAbsolute : UriKind.Absolute)
        {
        }

        public Url(string text, UrlParseOptions options, UriKind kind)
        {
            Parse(text, kind);
        }

        /// <summary>
        /// A copy of <paramref name="url"/>.
        /// </summary>
        public Url(IUrl url)
        {
            if (url != null)
            {
                CopyFrom(url.ToUrl());
            }
        }

        /// <summary>
        /// <paramref name="relative"/> taken relative to the folder <paramref name="baseFolder"/>
        /// (the inverse of <see cref="ToRelative(IUrl)"/>). An absolute text is taken as it is.
        /// </summary>
        public Url(IUrl baseFolder, string relative)
        {
            Parse(relative, UriKind.RelativeOrAbsolute);
            if (IsRelative && baseFolder != null)
            {
                Url folder = baseFolder.ToUrl();
                ResolveAgainst(folder, folder.GetFolderPath(true));
            }
        }

        public Url(string baseFolder, string relative)
            : this(string.IsNullOrEmpty(baseFolder) ? null : new Url(baseFolder), relative)
        {
        }

        private Url()
        {
        }

        #endregion

        #region Properties

        public string Scheme => _scheme ?? string.Empty;

        public bool IsRelative => _scheme == null;

        private bool IsFile => _scheme == FileScheme;

        public string Name
        {
            get
            {
                string path = _path.EndsWith("/") ? _path.Substring(0, _path.Length - 1) : _path;
                int slash = path.LastIndexOf('/');
                return slash >= 0 ? path.Substring(slash + 1) : path;
            }
            set
            {
                bool folder = _path.EndsWith("/") && _path.Length > 1;
                string path = folder ? _path.Substring(0, _path.Length - 1) : _path;
                int slash = path.LastIndexOf('/');
                _path = (slash >= 0 ? path.Substring(0, slash + 1) : string.Empty) + (value ?? string.Empty) + (folder ? "/" : string.Empty);
            }
        }

        /// <summary>
        /// The extension of <see cref="Name"/> without the dot; empty if none. Setting it replaces
        /// (or, with null or empty, removes) the extension.
        /// </summary>
        public string Extension
        {
            get
            {
                string name = Name;
                int dot = name.LastIndexOf('.');
                return dot >= 0 ? name.Substring(dot + 1) : string.Empty;
            }
            set
            {
                string baseName = GetFileName();
                string extension = value?.TrimStart('.');
                Name = string.IsNullOrEmpty(extension) ? baseName : baseName + "." + extension;
            }
        }

        public string Fragment
        {
            get { return _fragment; }
            set { _fragment = string.IsNullOrEmpty(value) ? null : value; }
        }

        public string PlainFragment
        {
            get { return _fragment == null ? null : Uri.UnescapeDataString(_fragment); }
            set { _fragment = string.IsNullOrEmpty(value) ? null : Uri.EscapeDataString(value); }
        }

        public string OpenAs { get; set; }

        public object Tag { get; set; }

        public bool IsZipFile { get; set; }

        /// <summary>
        /// True if the url ends with '/' or names an existing folder.
        /// </summary>
        public bool IsFolderPath
        {
            get
            {
                if (_path.EndsWith("/"))
                {
                    return true;
                }
                return IsFile && DoesDirectoryExist();
            }
        }

        /// <summary>
        /// The url without fragment, in lower case: a key for comparing locations.
        /// </summary>
        public string NormalizedPlainPath => FormatPlain().ToLowerInvariant();

        #endregion

        #region Conversions

        public Url Clone()
        {
            Url url = new Url();
            url.CopyFrom(this);
            return url;
        }

        public Url ToUrl()
        {
            return Clone();
        }

        public UrlList ToUrlList()
        {
            return new UrlList { Clone() };
        }

        /// <summary>
        /// The folder of the url (the url itself if it is a folder), ending with '/', without fragment.
        /// </summary>
        public Url ToFolder()
        {
            Url url = ToPathOnly();
            url._path = GetFolderPath(false);
            return url;
        }

        /// <summary>
        /// The url that links written relative to this file are resolved against: its folder.
        /// </summary>
        public Url ToBaseUrl()
        {
            return ToFolder();
        }

        /// <summary>
        /// A copy without fragment.
        /// </summary>
        public Url ToPathOnly()
        {
            Url url = Clone();
            url._fragment = null;
            return url;
        }

        public Url RemoveExtension()
        {
            Url url = Clone();
            url.Extension = null;
            return url;
        }

        /// <summary>
        /// This url relative to the folder <paramref name="baseFolder"/>; a copy of this url if it is
        /// relative already or has no common root with the folder.
        /// </summary>
        public Url ToRelative(IUrl baseFolder)
        {
            Url folder = baseFolder?.ToUrl();
            return MakeRelative(folder, folder?.GetFolderPath(true));
        }

        public Url ToRelative(string baseFolder)
        {
            return ToRelative(string.IsNullOrEmpty(baseFolder) ? null : new Url(baseFolder));
        }

        /// <summary>
        /// This url relative to the folder that contains the file <paramref name="file"/>.
        /// </summary>
        public Url ToRelativeFile(IUrl file)
        {
            Url fileUrl = file?.ToUrl();
            return MakeRelative(fileUrl, fileUrl?.GetParentPath());
        }

        public string ToRelativeFileNameAndExtension(IUrl baseFolder)
        {
            return ToRelative(baseFolder).FormatPlain();
        }

        /// <summary>
        /// This url resolved against <paramref name="baseUrl"/>: against the url itself if it is a folder,
        /// else against its folder. A copy of this url if it is absolute.
        /// </summary>
        public Url ToAbsolute(IUrl baseUrl)
        {
            Url url = Clone();
            url.MakeAbsolute(baseUrl);
            return url;
        }

        /// <summary>
        /// This url resolved against the folder that contains the file <paramref name="file"/>.
        /// </summary>
        public Url ToAbsoluteFile(IUrl file)
        {
            Url url = Clone();
            if (url.IsRelative && file != null)
            {
                Url fileUrl = file.ToUrl();
                url.ResolveAgainst(fileUrl, fileUrl.GetParentPath());
            }
            return url;
        }

        /// <summary>
        /// Resolves this url in place, as <see cref="ToAbsolute"/> does.
        /// </summary>
        public void MakeAbsolute(IUrl baseUrl)
        {
            if (IsRelative && baseUrl != null)
            {
                Url url = baseUrl.ToUrl();
                ResolveAgainst(url, url.GetFolderPath(false));
            }
        }

        /// <summary>
        /// The path in the notation of the file system (platform separators); null for a url of another scheme.
        /// </summary>
        public string ToFileSystemPath()
        {
            if (!IsFile && !IsRelative)
            {
                return null;
            }
            return Path.DirectorySeparatorChar == '/' ? _path : _path.Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The text shown to a user: the file system path of a file url, else the url.
        /// </summary>
        public string ToUIString()
        {
            return IsFile ? ToFileSystemPath() : ToString();
        }

        public Uri ToSystemUri()
        {
            return new Uri(ToString(), IsRelative ? UriKind.Relative : UriKind.Absolute);
        }

        /// <summary>
        /// The url as a CSS url value: url('...').
        /// </summary>
        public string ToCssUrl()
        {
            return "url('" + ToString().Replace("'", "\\'") + "')";
        }

        public override string ToString()
        {
            string text = FormatPlain();
            return _fragment == null ? text : text + "#" + _fragment;
        }

        #endregion

        #region Queries

        public string GetFileName()
        {
            string name = Name;
            int dot = name.LastIndexOf('.');
            return dot >= 0 ? name.Substring(0, dot) : name;
        }

        public string GetFileNameAndExtension()
        {
            return Name;
        }

        /// <summary>
        /// True if the extension is one of a list separated by ';' or ',' (entries may be written
        /// "ext", ".ext" or "*.ext"); case is ignored.
        /// </summary>
        public bool HasExtensionIn(string extensionList)
        {
            if (string.IsNullOrEmpty(extensionList))
            {
                return false;
            }
            return HasExtensionIn(extensionList.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public bool HasExtensionIn(IEnumerable<string> extensions)
        {
            if (extensions == null)
            {
                return false;
            }
            string extension = Extension;
            if (extension.Length == 0)
            {
                return false;
            }
            return extensions.Any(x => x != null && string.Equals(CleanExtension(x), extension, StringComparison.OrdinalIgnoreCase));
        }

        public bool DoesFileExist()
        {
            return IsFile && File.Exists(ToFileSystemPath());
        }

        public bool DoesDirectoryExist()
        {
            return IsFile && Directory.Exists(ToFileSystemPath());
        }

        /// <summary>
        /// True if both urls name the same location, fragments not compared.
        /// </summary>
        public bool EqualsPlain(IUrl other)
        {
            return EqualsPlain(other, StringComparison.Ordinal);
        }

        public bool EqualsPlainNoCase(IUrl other)
        {
            return EqualsPlain(other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True if <paramref name="other"/> lies in the folder this url names (or is that folder).
        /// </summary>
        public bool IsPrefixOf(IUrl other)
        {
            Url url = other?.ToUrl();
            if (url == null || !string.Equals(_scheme, url._scheme))
            {
                return false;
            }
            string folder = GetFolderPath(true);
            StringComparison comparison = IsFile ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            string path = url._path.EndsWith("/") ? url._path : url._path + "/";
            return path.StartsWith(folder, comparison);
        }

        #endregion

        #region Equality

        public bool Equals(Url other)
        {
            if (other == null)
            {
                return false;
            }
            return string.Equals(_scheme, other._scheme) && string.Equals(_path, other._path) && string.Equals(_fragment, other._fragment);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Url);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_scheme, _path, _fragment);
        }

        #endregion

        #region Static helpers

        /// <summary>
        /// True if both name the same location, case and a trailing '/' ignored. Each side may be an
        /// <see cref="IUrl"/> or a url text.
        /// </summary>
        public static bool EqualPaths(object url1, object url2)
        {
            Url a = ToUrlOrNull(url1);
            Url b = ToUrlOrNull(url2);
            if (a == null || b == null)
            {
                return a == null && b == null;
            }
            return string.Equals(a.NormalizedPlainPath.TrimEnd('/'), b.NormalizedPlainPath.TrimEnd('/'));
        }

        /// <summary>
        /// Escapes a name for use as a url segment.
        /// </summary>
        public static string Escape(string name)
        {
            return name == null ? null : Uri.EscapeDataString(name);
        }

        /// <summary>
        /// "htm;html" gives "*.htm;*.html".
        /// </summary>
        public static string ExtensionListToPatternList(string extensionList)
        {
            if (extensionList == null)
            {
                return null;
            }
            return string.Join(";", SplitExtensions(extensionList).Select(x => "*." + x));
        }

        /// <summary>
        /// "*.htm;*.html" gives "htm;html".
        /// </summary>
        public static string PatternListToExtensionList(string patternList)
        {
            if (patternList == null)
            {
                return null;
            }
            return string.Join(";", SplitExtensions(patternList));
        }

        public static bool IsKnownImageFileExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return false;
            }
            string clean = CleanExtension(extension);
            return KnownImageExtensions.Any(x => string.Equals(x, clean, StringComparison.OrdinalIgnoreCase));
        }

        private static Url ToUrlOrNull(object value)
        {
            if (value is IUrl url)
            {
                return url.ToUrl();
            }
            if (value is string text)
            {
                return new Url(text);
            }
            return null;
        }

        // the extensions of a list separated by ';' or ',', cleaned, empty ones left out
        private static IEnumerable<string> SplitExtensions(string list)
        {
            return list
                .Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => CleanExtension(x))
                .Where(x => x.Length > 0);
        }

        private static string CleanExtension(string extension)
        {
            string clean = extension.Trim();
            if (clean.StartsWith("*"))
            {
                clean = clean.Substring(1);
            }
            return clean.TrimStart('.');
        }

        #endregion

        #region Parsing and formatting

        private void CopyFrom(Url url)
        {
            _scheme = url._scheme;
            _path = url._path;
            _fragment = url._fragment;
            OpenAs = url.OpenAs;
            Tag = url.Tag;
            IsZipFile = url.IsZipFile;
        }

        private void Parse(string text, UriKind kind)
        {
            text = text ?? string.Empty;

            if (kind != UriKind.Relative)
            {
                if (text.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    ParseFileUrl(text.Substring(5));
                    return;
                }
                if (IsFileSystemPath(text))
                {
                    // a path of the file system is taken literally: no fragment, no escapes
                    _scheme = FileScheme;
                    _path = Normalize(text.Replace('\\', '/'), false);
                    return;
                }
                int colon = GetSchemeLength(text);
                if (colon > 0)
                {
                    _scheme = text.Substring(0, colon).ToLowerInvariant();
                    SplitFragment(text.Substring(colon + 1), out _path, out _fragment);
                    return;
                }
            }

            string path;
            SplitFragment(text, out path, out _fragment);
            _path = Normalize(Uri.UnescapeDataString(path.Replace('\\', '/')), true);

            if (kind == UriKind.Absolute)
            {
                _scheme = FileScheme;
                _path = Normalize(Path.GetFullPath(_path.Length == 0 ? "." : _path).Replace('\\', '/'), false);
            }
        }

        private void ParseFileUrl(string rest)
        {
            string path;
            SplitFragment(rest, out path, out _fragment);

            if (path.StartsWith("///"))
            {
                path = path.Substring(3);
                if (!IsDrivePath(path))
                {
                    path = "/" + path;
                }
            }
            else if (path.StartsWith("//"))
            {
                if (path.StartsWith("//localhost/", StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Substring(11);
                }
            }
            else if (path.StartsWith("/") && IsDrivePath(path.Substring(1)))
            {
                path = path.Substring(1);
            }

            _scheme = FileScheme;
            _path = Normalize(Uri.UnescapeDataString(path.Replace('\\', '/')), false);
            if (_path.StartsWith("/") && IsDrivePath(_path.Substring(1)))
            {
                _path = _path.Substring(1);
            }
        }

        private static void SplitFragment(string text, out string path, out string fragment)
        {
            int hash = text.IndexOf('#');
            if (hash < 0)
            {
                path = text;
                fragment = null;
                return;
            }
            path = text.Substring(0, hash);
            fragment = hash + 1 < text.Length ? text.Substring(hash + 1) : null;
        }

        private static bool IsDrivePath(string text)
        {
            return text.Length >= 2 && char.IsAsciiLetter(text[0]) && text[1] == ':' && (text.Length == 2 || text[2] == '/' || text[2] == '\\');
        }

        private static bool IsFileSystemPath(string text)
        {
            return IsDrivePath(text) || text.StartsWith("/") || text.StartsWith("\\");
        }

        // the index of the ':' that ends a scheme of two or more characters, else -1
        private static int GetSchemeLength(string text)
        {
            int colon = text.IndexOf(':');
            if (colon < 2 || !char.IsAsciiLetter(text[0]))
            {
                return -1;
            }
            for (int i = 1; i < colon; i++)
            {
                char c = text[i];
                if (!char.IsAsciiLetterOrDigit(c) && c != '+' && c != '-' && c != '.')
                {
                    return -1;
                }
            }
            return colon;
        }

        /// <summary>
        /// Removes "." and empty segments and resolves "..". A relative path keeps leading "..";
        /// an absolute path keeps its root ("C:/", "//server/", "/").
        /// </summary>
        private static string Normalize(string path, bool relative)
        {
            string root = relative ? string.Empty : GetRoot(path);
            // the root of "C:" is "C:/", longer than the path
            string rest = path.Substring(Math.Min(root.Length, path.Length));

            if (rest.Length == 0)
            {
                return root;
            }

            bool folder = rest.EndsWith("/");
            List<string> segments = new List<string>();
            foreach (string segment in rest.Split('/'))
            {
                if (segment.Length == 0 || segment == ".")
                {
                    continue;
                }
                if (segment == "..")
                {
                    if (segments.Count > 0 && segments[segments.Count - 1] != "..")
                    {
                        segments.RemoveAt(segments.Count - 1);
                    }
                    else if (root.Length == 0)
                    {
                        segments.Add(segment);
                    }
                    continue;
                }
                segments.Add(segment);
            }

            string result = root + string.Join("/", segments);
            if (folder && segments.Count > 0)
            {
                result += "/";
            }
            return result;
        }

        // the url without fragment
        private string FormatPlain()
        {
            if (IsRelative)
            {
                return EscapePath(_path);
            }
            if (IsFile)
            {
                string path = EscapePath(_path);
                if (path.StartsWith("//"))
                {
                    return "file:" + path;
                }
                if (path.StartsWith("/"))
                {
                    return "file://" + path;
                }
                return "file:///" + path;
            }
            return _scheme + ":" + _path;
        }

        private static string EscapePath(string path)
        {
            if (path.IndexOf('%') < 0 && path.IndexOf('#') < 0)
            {
                return path;
            }
            StringBuilder sb = new StringBuilder(path.Length + 8);
            foreach (char c in path)
            {
                if (c == '%')
                {
                    sb.Append("%25");
                }
                else if (c == '#')
                {
                    sb.Append("%23");
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The folder path ending with '/'. With <paramref name="isFolder"/> the url itself is taken as a
        /// folder; otherwise it is one only if it ends with '/' or names an existing folder.
        /// </summary>
        private string GetFolderPath(bool isFolder)
        {
            if (isFolder || IsFolderPath)
            {
                return _path.Length == 0 || _path.EndsWith("/") ? _path : _path + "/";
            }
            return GetParentPath();
        }

        // the path up to and including the last '/'
        private string GetParentPath()
        {
            string path = _path.EndsWith("/") && _path.Length > 1 ? _path.Substring(0, _path.Length - 1) : _path;
            int slash = path.LastIndexOf('/');
            return slash >= 0 ? path.Substring(0, slash + 1) : string.Empty;
        }

        private void ResolveAgainst(Url baseUrl, string folderPath)
        {
            _scheme = baseUrl._scheme;
            if (_path.Length == 0)
            {
                // only a fragment: the base itself
                _path = baseUrl._path;
                return;
            }
            if (IsRelative || IsFile)
            {
                _path = Normalize(folderPath + _path, IsRelative);
            }
            else
            {
                _path = folderPath + _path;
            }
        }

        private Url MakeRelative(Url baseUrl, string folderPath)
        {
            Url result = Clone();
            if (baseUrl == null || IsRelative || baseUrl.IsRelative || !string.Equals(_scheme, baseUrl._scheme))
            {
                return result;
            }

            StringComparison comparison = IsFile ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            string[] from = folderPath.EndsWith("/") ? folderPath.Substring(0, folderPath.Length - 1).Split('/') : folderPath.Split('/');
            string[] to = _path.Split('/');

            int common = 0;
            while (common < from.Length && common < to.Length - 1 && string.Equals(from[common], to[common], comparison))
            {
                common++;
            }
            // no common root (other drive or server)
            if (common == 0 || !string.Equals(GetRoot(folderPath), GetRoot(_path), comparison))
            {
                return result;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = common; i < from.Length; i++)
            {
                sb.Append("../");
            }
            sb.Append(string.Join("/", to.Skip(common)));

            result._scheme = null;
            result._path = sb.ToString();
            return result;
        }

        // "C:/", "//server/", "/" or empty
        private static string GetRoot(string path)
        {
            if (path.StartsWith("//"))
            {
                int slash = path.IndexOf('/', 2);
                return slash < 0 ? path : path.Substring(0, slash + 1);
            }
            if (IsDrivePath(path))
            {
                return path.Substring(0, 2) + "/";
            }
            return path.StartsWith("/") ? "/" : string.Empty;
        }

        private bool EqualsPlain(IUrl other, StringComparison comparison)
        {
            Url url = other?.ToUrl();
            if (url == null)
            {
                return false;
            }
            return string.Equals(_scheme, url._scheme) && string.Equals(_path, url._path, comparison);
        }

        #endregion
    }
}
