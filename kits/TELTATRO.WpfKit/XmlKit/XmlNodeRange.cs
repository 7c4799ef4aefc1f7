using System;
using System.Globalization;
using System.Xml;

namespace TELTATRO.XmlKit
{
    /// <summary>
    /// A range of a document: from character <see cref="StartOffset"/> of the element at <see cref="StartElement"/>
    /// to character <see cref="EndOffset"/> of the element at <see cref="EndElement"/>, the elements counted in document
    /// order from the document element (0). Its text form is "startElement,startOffset,endElement,endOffset".
    /// </summary>
    public class XmlNodeRange
    {
        public XmlNodeRange(int startElement, int startOffset, int endElement, int endOffset)
        {
            StartElement = startElement;
            StartOffset = startOffset;
            EndElement = endElement;
            EndOffset = endOffset;
        }

        public XmlNodeRange(string rangeText)
        {
            string[] parts = rangeText.Split(',');
            if (parts.Length != 4)
            {
                throw new FormatException("A node range is 'startElement,startOffset,endElement,endOffset': " + rangeText);
            }
            StartElement = int.Parse(parts[0], CultureInfo.InvariantCulture);
            StartOffset = int.Parse(parts[1], CultureInfo.InvariantCulture);
            EndElement = int.Parse(parts[2], CultureInfo.InvariantCulture);
            EndOffset = int.Parse(parts[3], CultureInfo.InvariantCulture);
        }

        public int StartElement { get; }

        public int StartOffset { get; }

        public int EndElement { get; }

        public int EndOffset { get; }

        public override string ToString()
        {
            return string.Join(",", StartElement, StartOffset, EndElement, EndOffset);
        }
    }

    /// <summary>
    /// Builds one element as text: its attributes and inner xml.
    /// </summary>
    public class XmlNodeCreator
    {
        private readonly XmlElement _element;

        public XmlNodeCreator(string name)
        {
            _element = new XmlDocument().CreateElement(name);
        }

        public void SetAttribute(string name, string value)
        {
            _element.SetAttribute(name, value);
        }

        public void AppendInnerXml(string xml)
        {
            XmlDocumentFragment fragment = _element.OwnerDocument.CreateDocumentFragment();
            fragment.InnerXml = xml;
            _element.AppendChild(fragment);
        }

        public string OuterXml => _element.OuterXml;
    }
}
