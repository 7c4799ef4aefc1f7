using System.Linq;
using System.Xml;

namespace TELTATRO.XmlKit
{
    /// <summary>
    /// Helpers on XML nodes.
    /// </summary>
    public static partial class XmlNodeWrapper
    {
        /// <summary>The namespace of the program's own attributes on a document (prefix "TorbeTra").</summary>
        public const string TorbeTraNamespace = "http://www.teltatro.com/TorbeTra";

        /// <summary>The first child element named <paramref name="name"/>; null when there is none or <paramref name="parent"/> is null.</summary>
        public static XmlElement LookupChild(XmlNode parent, string name)
        {
            return parent?.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == name);
        }

        public static void SetTorbeTraAttributeString(XmlElement element, string name, string value)
        {
            element.SetAttribute(name, TorbeTraNamespace, value);
            XmlAttribute attribute = element.GetAttributeNode(name, TorbeTraNamespace);
            if (string.IsNullOrEmpty(attribute.Prefix))
            {
                attribute.Prefix = "TorbeTra";
            }
        }

        public static void RemoveTorbeTraAttribute(XmlElement element, string name)
        {
            element.RemoveAttribute(name, TorbeTraNamespace);
        }

        /// <summary>The index of <paramref name="node"/> among its parent's children of the same name.</summary>
        public static int GetSameSiblingsIndex(XmlNode node)
        {
            int index = 0;
            for (XmlNode sibling = node.PreviousSibling; sibling != null; sibling = sibling.PreviousSibling)
            {
                if (sibling.NodeType == node.NodeType && sibling.Name == node.Name)
                {
                    index++;
                }
            }
            return index;
        }

        /// <summary>The index of <paramref name="element"/> among the elements under <paramref name="root"/> in document order, <paramref name="root"/> being 0; -1 if it is not under it.</summary>
        public static int GetElementIndex(XmlElement root, XmlElement element)
        {
            int index = 0;
            foreach (XmlElement e in Elements(root))
            {
                if (e == element)
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary><paramref name="root"/> and the elements under it, in document order.</summary>
        public static System.Collections.Generic.IEnumerable<XmlElement> Elements(XmlElement root)
        {
            yield return root;
            foreach (XmlElement e in root.SelectNodes(".//*"))
            {
                yield return e;
            }
        }
    }

    /// <summary>
    /// Helpers on XML documents.
    /// </summary>
    public static partial class XmlDocumentWrapper
    {
        /// <summary>
        /// The element at <paramref name="index"/> in document order, counted from the document element
        /// (0) when <paramref name="fromDocumentElement"/>, else from its first descendant; null if there is none.
        /// </summary>
        public static XmlNode GetElementAt(XmlDocument document, int index, bool fromDocumentElement)
        {
            if (document?.DocumentElement == null || index < 0)
            {
                return null;
            }
            return XmlNodeWrapper.Elements(document.DocumentElement).Skip(fromDocumentElement ? index : index + 1).FirstOrDefault();
        }
    }
}
