using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// The extensions of the file types, each a list separated by ';' (without dots), as
    /// <see cref="Url.HasExtensionIn(string)"/> and <see cref="Url.ExtensionListToPatternList"/> take them.
    /// </summary>
    public static class FileExtensions
    {
        public static string HtmlFile => "htm;html";

        public static string Topic => "htm;html";

        public static string Snippet => "flsnp";

        public static string MasterPage => "flmsp";

        public static string MicroContent => "flmco";

        public static string FlareProject => "flprj";

        public static string ConditionTagSet => "flcts";

        public static string Toc => "fltoc";

        public static string ReviewPackage => "flrev";

        public static string Contribution => "flcon";

        public static string XEditDocument => "flxed";

        /// <summary>
        /// The lists joined into one, each extension once (case ignored).
        /// </summary>
        public static string Union(params string[] extensionLists)
        {
            List<string> extensions = new List<string>();
            foreach (string list in extensionLists ?? new string[0])
            {
                if (string.IsNullOrEmpty(list))
                {
                    continue;
                }
                foreach (string extension in list.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string clean = extension.Trim();
                    if (clean.Length > 0 && !extensions.Any(x => string.Equals(x, clean, StringComparison.OrdinalIgnoreCase)))
                    {
                        extensions.Add(clean);
                    }
                }
            }
            return string.Join(";", extensions);
        }
    }
}
