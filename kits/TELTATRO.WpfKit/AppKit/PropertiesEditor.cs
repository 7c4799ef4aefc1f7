using System.IO;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// As the editor behind File > Properties, it holds the file's document while the properties dialog pages edit
    /// it and saves it on OK (the pages write into the document when it saves: OnSavingEvent).
    /// </summary>
    public partial class PropertiesEditor
    {
        public XmlDocument Document { get; private set; }

        protected override void Open1(IUrl url)
        {
            Document = new XmlDocument { PreserveWhitespace = true };
            Document.Load(url.ToFileSystemPath());
        }

        public override MemoryStream SaveToMemory(IUrl url)
        {
            MemoryStream stream = new MemoryStream();
            XmlDocumentWrapper.SaveAsXhtml(Document, stream);
            return stream;
        }
    }
}
