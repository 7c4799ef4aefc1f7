using System;
using System.Collections.Generic;
using System.IO;

using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectTemplateKit
{
    /// <summary>
    /// A folder of templates; its "Preview" folder holds the branding templates.
    /// </summary>
    public class TemplateFolder
    {
        public TemplateFolder(IUrl url)
        {
            Url = url;
        }

        public IUrl Url { get; private set; }
    }

    /// <summary>
    /// The template folders of the program.
    /// </summary>
    public class TemplateFolderManager
    {
        private static readonly TemplateFolderManager _shared = new TemplateFolderManager();

        public static TemplateFolderManager Shared
        {
            get { return _shared; }
        }

        /// <summary>The folder "Templates" that ships beside the program, when it is there.</summary>
        public IEnumerable<TemplateFolder> AllTemplateFolders
        {
            get
            {
                string folder = Path.Combine(AppContext.BaseDirectory, "Templates");
                if (Directory.Exists(folder))
                {
                    yield return new TemplateFolder(new Url(folder + Path.DirectorySeparatorChar));
                }
            }
        }
    }
}
