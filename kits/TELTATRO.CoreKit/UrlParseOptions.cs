using System;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// How a url text is read when no <see cref="UriKind"/> is given.
    /// </summary>
    [Flags]
    public enum UrlParseOptions
    {
        /// <summary>A text without scheme or root is taken relative to the current directory and made absolute.</summary>
        None = 0,

        /// <summary>A text without scheme or root stays a relative url.</summary>
        Relative = 1,

        Default = Relative
    }
}
