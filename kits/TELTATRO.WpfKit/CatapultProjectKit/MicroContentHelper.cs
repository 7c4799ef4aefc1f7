using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// Conversions between a micro content's response (the text of an html document) and a document,
    /// the loading of a linked response, and the mapping of places in a micro content file (element
    /// indexes and node ranges, see <see cref="XmlNodeRange"/>) to the micro content, phrase or response they lie in.
    /// </summary>
    public static class MicroContentHelper
    {
        public class LoadLinkOptions
        {
            /// <summary>Take the linked file from the editor it is open in (this stand-in reads it through the loader).</summary>
            public bool TryToLoadFromEditor { get; set; }

            /// <summary>Rewrite the relative links of the loaded content so they hold from the micro content file.</summary>
            public bool UpdateRelativeLinks { get; set; }

            /// <summary>When the link cannot be loaded, put the error in the body; otherwise the body stays empty.</summary>
            public bool WriteErrorToBody { get; set; } = true;

            /// <summary>The linked file's text, when it is known already (the file may be gone).</summary>
            public string Data { get; set; }

            public string ConditionTagExpression { get; set; }

            public string VariablesOverride { get; set; }

            public IList<string> Stylesheets { get; set; }

            public bool OnlyLocalStylesheets { get; set; }
        }

        public class LoadLinkResult
        {
            public XmlDocument Document { get; set; }
        }

        public class ResponseElement
        {
            /// <summary>The index of the element within the response document (its html element 0).</summary>
            public int Element { get; set; }

            /// <summary>The MicroContentResponse element of the file.</summary>
            public XmlElement ResponseNode { get; set; }
        }

        public class FlmcoRange
        {
            public bool IsResponseRange { get; set; }

            /// <summary>For a range in a response: the range within the response document.</summary>
            public XmlNodeRange ResponseRange { get; set; }

            /// <summary>The index of the micro content in the file.</summary>
            public int MicroContentNodeIndex { get; set; }

            /// <summary>0 for the main phrase, n for the n-th alternative.</summary>
            public int PhraseIndex { get; set; }
        }

        /// <summary>The response text of an html document.</summary>
        public static string DocumentToResponse(XmlDocument document)
        {
            return document?.DocumentElement?.OuterXml ?? string.Empty;
        }

        /// <summary>The html document of a response; an empty one for no response. Loaded into <paramref name="into"/> when given.</summary>
        public static XmlDocument ResponseToDocument(string response, XmlDocument into = null)
        {
            XmlDocument document = into ?? new XmlDocument();
            string xml = string.IsNullOrWhiteSpace(response) ? "<html><body /></html>" : response.Trim();
            if (!xml.StartsWith("<html", StringComparison.Ordinal))
            {
                xml = "<html><body>" + xml + "</body></html>";
            }
            document.LoadXml(xml);
            return document;
        }

        public static bool TryResponseToDocument(string xml, out XmlDocument doc)
        {
            try
            {
                doc = ResponseToDocument(xml);
                return true;
            }
            catch (XmlException)
            {
                doc = null;
                return false;
            }
        }

        /// <summary>A document whose MetaTagList element holds the given meta tags.</summary>
        public static bool TryMetaTagsToDocument(string metaTagsProps, out XmlDocument doc)
        {
            doc = new XmlDocument();
            try
            {
                doc.LoadXml("<MetaTagList>" + metaTagsProps + "</MetaTagList>");
                return true;
            }
            catch (XmlException)
            {
                doc = null;
                return false;
            }
        }

        /// <summary>True when the response's body has no text and no element other than empty paragraphs and line breaks.</summary>
        public static bool IsTopicEmpty(string response)
        {
            if (!TryResponseToDocument(response, out XmlDocument doc))
            {
                return false;
            }
            XmlNode body = doc.DocumentElement["body"] ?? doc.DocumentElement;
            return string.IsNullOrWhiteSpace(body.InnerText)
                && body.SelectNodes(".//*").Cast<XmlElement>().All(e => e.Name == "p" || e.Name == "br");
        }

        /// <summary>
        /// Loads the response that <paramref name="link"/> (relative to <paramref name="baseUrl"/>, with an optional
        /// #bookmark naming the element to take) points to, as an html document. Conditions, variables and
        /// stylesheets of the options are not applied by this stand-in of the topic processor.
        /// </summary>
        public static LoadLinkResult LoadLink(IUrl baseUrl, string link, LoadLinkOptions options, ChangeTracker changeTracker, Func<IUrl, XmlDocument> loader)
        {
            var url = new Url(link);
            url.MakeAbsolute(baseUrl);
            XmlDocument document;
            try
            {
                if (options.Data != null)
                {
                    document = new XmlDocument();
                    document.LoadXml(options.Data);
                }
                else
                {
                    document = loader(url.ToPathOnly());
                }
                if (document?.DocumentElement == null)
                {
                    throw new FileNotFoundException(url.ToString());
                }
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException)
            {
                document = ResponseToDocument(null);
                if (options.WriteErrorToBody)
                {
                    XmlNode message = document.CreateElement("p");
                    message.InnerText = "The linked content cannot be loaded: " + e.Message;
                    document.DocumentElement["body"].AppendChild(message);
                }
                return new LoadLinkResult { Document = document };
            }

            string fragment = url.PlainFragment;
            if (!string.IsNullOrEmpty(fragment))
            {
                XmlElement bookmark = XmlNodeWrapper.Elements(document.DocumentElement)
                    .FirstOrDefault(e => e.GetAttribute("id") == fragment || e.GetAttribute("name") == fragment);
                if (bookmark != null)
                {
                    XmlElement content = bookmark.Name == "a" && bookmark.ParentNode is XmlElement parent ? parent : bookmark;
                    document = ResponseToDocument("<html><body>" + content.OuterXml + "</body></html>");
                }
            }

            if (options.UpdateRelativeLinks)
            {
                foreach (XmlElement element in XmlNodeWrapper.Elements(document.DocumentElement))
                {
                    foreach (string name in new[] { "href", "src" })
                    {
                        string value = element.GetAttribute(name);
                        if (value.Length > 0 && !value.StartsWith("#", StringComparison.Ordinal) && new Url(value).IsRelative)
                        {
                            element.SetAttribute(name, new Url(value).ToAbsoluteFile(url).ToRelative(baseUrl.ToUrl().ToBaseUrl()).ToString());
                        }
                    }
                }
            }
            return new LoadLinkResult { Document = document };
        }

        /// <summary>
        /// When the element at <paramref name="elementIndex"/> of a micro content file (document order, counted from the
        /// document element when <paramref name="fromDocumentElement"/>) lies in a response, gives its index in the response document.
        /// </summary>
        public static bool TryConvertFlmcoResponseElement(XmlElement xmlRoot, int elementIndex, bool fromDocumentElement, out ResponseElement elementWithinResponse)
        {
            elementWithinResponse = null;
            var element = (XmlElement)XmlDocumentWrapper.GetElementAt(xmlRoot.OwnerDocument, elementIndex, fromDocumentElement);
            XmlElement response = FindResponseAncestor(element);
            if (response == null || !(response.FirstChild is XmlElement html))
            {
                return false;
            }
            elementWithinResponse = new ResponseElement { Element = XmlNodeWrapper.GetElementIndex(html, element), ResponseNode = response };
            return true;
        }

        /// <summary>The micro content, phrase or response range that a range of a micro content file lies in; null if it lies in none.</summary>
        public static FlmcoRange ConvertFlmcoRange(XmlElement xmlRoot, XmlNodeRange range)
        {
            var start = (XmlElement)XmlDocumentWrapper.GetElementAt(xmlRoot.OwnerDocument, range.StartElement, true);
            XmlElement microContent = start;
            while (microContent != null && microContent.Name != MicroContentSetModel.MicroContentElement)
            {
                microContent = microContent.ParentNode as XmlElement;
            }
            if (microContent == null)
            {
                return null;
            }

            var result = new FlmcoRange { MicroContentNodeIndex = XmlNodeWrapper.GetSameSiblingsIndex(microContent) };
            XmlElement response = FindResponseAncestor(start);
            if (response != null && response.FirstChild is XmlElement html)
            {
                var end = (XmlElement)XmlDocumentWrapper.GetElementAt(xmlRoot.OwnerDocument, range.EndElement, true);
                result.IsResponseRange = true;
                result.ResponseRange = new XmlNodeRange(XmlNodeWrapper.GetElementIndex(html, start), range.StartOffset,
                    Math.Max(0, XmlNodeWrapper.GetElementIndex(html, end)), range.EndOffset);
            }
            else if (start.Name == MicroContentSetModel.PhraseElement)
            {
                result.PhraseIndex = XmlNodeWrapper.GetSameSiblingsIndex(start);
            }
            return result;
        }

        private static XmlElement FindResponseAncestor(XmlElement element)
        {
            for (XmlNode node = element; node != null; node = node.ParentNode)
            {
                if (node.Name == MicroContentSetModel.ResponseElement)
                {
                    return node == element ? null : (XmlElement)node;
                }
            }
            return null;
        }
    }
}
