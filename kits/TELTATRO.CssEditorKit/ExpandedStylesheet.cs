using System.IO;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.CssEditorKit
{
    /// <summary>
    /// The document of the stylesheet editor: the stylesheet as read from its file, and the cascade over it and the
    /// stylesheets it links (ComputedStylesheet), which Recompute reads again.
    /// </summary>
    public class ExpandedStylesheet
    {
        public ExpandedStylesheet()
        {
            Stylesheet = new CssStylesheet();
            ComputedStylesheet = new CssComputedStylesheet(Stylesheet);
        }

        public CssStylesheet Stylesheet { get; private set; }

        public CssComputedStylesheet ComputedStylesheet { get; private set; }

        /// <summary>Reads the file into the stylesheet (an unreadable file gives an empty one) and the stylesheets it links.</summary>
        public void Load(IUrl url)
        {
            Stylesheet.Load(url, false);
            Recompute();
        }

        /// <summary>Reads the linked stylesheets again.</summary>
        public void Recompute()
        {
            ComputedStylesheet.Recompute();
        }

        /// <summary>The stylesheet as its file holds it (UTF-8, no byte order mark).</summary>
        public MemoryStream SaveToMemory()
        {
            MemoryStream memory = new MemoryStream();
            CssWriter writer = CssWriter.Create(memory, false);
            Stylesheet.Write(writer, true);
            memory.Position = 0;
            return memory;
        }
    }
}
