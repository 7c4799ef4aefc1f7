using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A location: an absolute file url (file:///...), a url of another scheme, or a relative url.
    /// </summary>
    public interface IUrl
    {
        /// <summary>"file" for file urls, the scheme of other absolute urls, empty for a relative url.</summary>
        string Scheme { get; }

        /// <summary>The last segment of the path (file name with extension, or folder name).</summary>
        string Name { get; }

        /// <summary>The fragment (after '#') as written in the url, without '#'; null if none.</summary>
        string Fragment { get; }

        /// <summary>The fragment with its escapes decoded; null if none.</summary>
        string PlainFragment { get; }

        /// <summary>The editor type the url should be opened as (e.g. "css"); null means by extension.</summary>
        string OpenAs { get; }

        /// <summary>Extra information an opener passes along with the url (e.g. a selection).</summary>
        object Tag { get; }

        /// <summary>True if the url denotes a file inside (or being) a zip archive.</summary>
        bool IsZipFile { get; }

        Url Clone();

        Url ToUrl();

        Url ToFolder();

        Url ToBaseUrl();

        Url ToRelative(IUrl baseFolder);

        Url ToRelative(string baseFolder);

        string ToRelativeFileNameAndExtension(IUrl baseFolder);

        string ToFileSystemPath();

        string GetFileName();

        string GetFileNameAndExtension();

        bool HasExtensionIn(string extensionList);

        bool HasExtensionIn(IEnumerable<string> extensions);

        bool DoesFileExist();

        bool DoesDirectoryExist();

        bool EqualsPlain(IUrl other);

        bool EqualsPlainNoCase(IUrl other);

        bool IsPrefixOf(IUrl other);
    }
}
