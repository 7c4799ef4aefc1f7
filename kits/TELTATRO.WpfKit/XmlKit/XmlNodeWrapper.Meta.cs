using System.Linq;
using System.Xml;

namespace TELTATRO.XmlKit
{
    public static partial class XmlNodeWrapper
    {
        /// <summary>
        /// The element at the '/'-separated <paramref name="path"/> of element names under <paramref name="parent"/>
        /// (a document starts at its root element), or null.
        /// </summary>
        public static XmlNode LookupNode(XmlNode parent, string path)
        {
            XmlNode node = parent is XmlDocument document ? document.DocumentElement : parent;
            foreach (string name in path.Split('/'))
            {
                node = node?.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == name);
            }
            return node;
        }

        /// <summary>
        /// True when both nodes have the same names, attributes (in any order), text and children; white space
        /// between elements does not count.
        /// </summary>
        public static bool Equals(XmlNode a, XmlNode b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            if (a.NodeType != b.NodeType || a.LocalName != b.LocalName || a.NamespaceURI != b.NamespaceURI)
            {
                return false;
            }
            if (!(a is XmlElement) && !(a is XmlDocument))
            {
                return a.Value == b.Value;
            }
            if (a.Attributes != null && (a.Attributes.Count != b.Attributes.Count ||
                a.Attributes.Cast<XmlAttribute>().Any(x => b.Attributes[x.LocalName, x.NamespaceURI]?.Value != x.Value)))
            {
                return false;
            }
            XmlNode[] childrenA = a.ChildNodes.Cast<XmlNode>().Where(x => !(x is XmlWhitespace)).ToArray();
            XmlNode[] childrenB = b.ChildNodes.Cast<XmlNode>().Where(x => !(x is XmlWhitespace)).ToArray();
            return childrenA.Length == childrenB.Length && childrenA.Zip(childrenB, Equals).All(x => x);
        }
    }
}
