using System.IO;
using System.Text;
using System.Xml;

namespace TELTATRO.XmlKit
{
    public static partial class XmlDocumentWrapper
    {
        /// <summary>
        /// Writes <paramref name="document"/> to <paramref name="stream"/> as UTF-8 XML, indented unless the document keeps its
        /// whitespace (then as it is); the stream stays open.
        /// </summary>
        public static void SaveAsXhtml(XmlDocument document, Stream stream)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = !document.PreserveWhitespace, CloseOutput = false };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                document.Save(writer);
            }
        }
    }
}
