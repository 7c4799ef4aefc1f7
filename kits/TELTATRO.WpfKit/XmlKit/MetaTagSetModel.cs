using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit
{
    /// <summary>
    /// A meta tag set as one file sees it: the set's definition (a meta tag set file) with the file's values,
    /// or, with no DefinitionUrl, the file's own custom tags.
    /// </summary>
    /// <remarks>
    /// A meta tag set file: &lt;MetaTagSet Name Description Sealed ExcludeFromOutput&gt; with a
    /// &lt;MetaTag Name ContentType Description Enum EnumUrl Content/&gt; per tag (Content is the default value).
    /// A file's values lie in its container (GetContainerPath): &lt;MetaTagSet DefinitionUrl Sealed ExcludeFromOutput&gt;
    /// with &lt;MetaTag Name Content/&gt; per direct value, DefinitionUrl relative to the meta tag set folder; custom tags are
    /// &lt;MetaTag Name Content/&gt; directly in the container.
    /// </remarks>
    public class MetaTagSetModel : ObservableCollection<MetaTagModel>, IComparable<MetaTagSetModel>
    {
        public const string ContainerName = "MetaTagList";
        internal const string SetElement = "MetaTagSet";
        internal const string TagElement = "MetaTag";

        public string Name { get; set; }

        public string Description { get; set; }

        public bool Sealed { get; set; }

        public bool ExcludeFromOutput { get; set; }

        /// <summary>
        /// The absolute url of the meta tag set file; null for the custom set.
        /// </summary>
        public IUrl DefinitionUrl { get; set; }

        /// <summary>
        /// The project's meta tag set folder: a file names the set by its path from there.
        /// </summary>
        public IUrl MetaTagSetFolder { get; set; }

        /// <summary>
        /// The file whose values the set holds (and where SaveTags writes them).
        /// </summary>
        public IUrl Url { get; set; }

        /// <summary>
        /// Gives the value of a variable by its long name, for EvaluatedContent; null when variables are not evaluated.
        /// </summary>
        public Func<string, string> Variables { get; set; }

        /// <summary>
        /// Sets in name order, the custom set last.
        /// </summary>
        public int CompareTo(MetaTagSetModel other)
        {
            if (other == null)
            {
                return -1;
            }
            if ((DefinitionUrl == null) != (other.DefinitionUrl == null))
            {
                return DefinitionUrl == null ? 1 : -1;
            }
            int result = string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
            return result != 0 ? result : string.Compare(DefinitionUrl?.ToString(), other.DefinitionUrl?.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes the set as the meta tag set file <paramref name="document"/> of <paramref name="url"/>.
        /// </summary>
        public void SaveDefinitions(XmlDocument document, IUrl url, IUrl metaTagSetFolder)
        {
            XmlElement root = document.CreateElement(SetElement);
            SetAttribute(root, "Name", Name);
            SetAttribute(root, "Description", Description);
            SetAttribute(root, "Sealed", Sealed ? "true" : null);
            SetAttribute(root, "ExcludeFromOutput", ExcludeFromOutput ? "true" : null);
            foreach (MetaTagModel tag in this)
            {
                XmlElement element = (XmlElement)root.AppendChild(document.CreateElement(TagElement));
                SetAttribute(element, "Name", tag.Name);
                SetAttribute(element, "ContentType", FormatContentType(tag.ContentType));
                SetAttribute(element, "Description", tag.Description);
                SetAttribute(element, "Enum", tag.Enum);
                SetAttribute(element, "EnumUrl", tag.EnumUrl?.ToString());
                SetAttribute(element, "Content", tag.Content);
            }
            if (document.DocumentElement != null)
            {
                document.ReplaceChild(root, document.DocumentElement);
            }
            else
            {
                document.AppendChild(root);
            }
            document.PreserveWhitespace = false; // the rebuilt root has no whitespace of its own: SaveAsXhtml indents it
            DefinitionUrl = url;
            Url = url;
            MetaTagSetFolder = metaTagSetFolder;
        }

        public void SaveTags(XmlNode root, IUrl url)
        {
            SaveTags(root, url, true);
        }

        /// <summary>
        /// Writes the set's direct values into the container of <paramref name="root"/>, the root of the file
        /// <paramref name="url"/>, in place of those it held.
        /// </summary>
        /// <param name="removeEmptyContainer">Whether a container left with no values is removed.</param>
        public void SaveTags(XmlNode root, IUrl url, bool removeEmptyContainer)
        {
            XmlElement container = AcquireContainer(root, GetContainerPath(url));
            XmlDocument document = container.OwnerDocument;
            XmlElement parent = container;
            string definition = DefinitionUrl?.ToRelativeFileNameAndExtension(MetaTagSetFolder);
            if (definition != null)
            {
                parent = document.CreateElement(SetElement, container.NamespaceURI);
                foreach (XmlElement old in container.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName == SetElement && x.GetAttribute("DefinitionUrl") == definition).ToList())
                {
                    container.RemoveChild(old);
                    // the model holds none of the file's own values of a set sealed above it (MetaTagsHelper): they stay as they are
                    while (this.Any(x => x.Sealed) && old.HasChildNodes)
                    {
                        parent.AppendChild(old.FirstChild);
                    }
                }
                parent.SetAttribute("DefinitionUrl", definition);
                SetAttribute(parent, "Sealed", Sealed ? "true" : null);
                SetAttribute(parent, "ExcludeFromOutput", ExcludeFromOutput ? "true" : null);
            }
            else
            {
                foreach (XmlElement old in container.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName == TagElement).ToList())
                {
                    container.RemoveChild(old);
                }
            }
            foreach (MetaTagModel tag in this.Where(x => x.HasDirectValue && !string.IsNullOrEmpty(x.Name)))
            {
                XmlElement element = (XmlElement)parent.AppendChild(document.CreateElement(TagElement, container.NamespaceURI));
                element.SetAttribute("Name", tag.Name);
                SetAttribute(element, "Content", tag.Content);
            }
            if (parent != container && (parent.HasChildNodes || parent.Attributes.Count > 1))
            {
                container.AppendChild(parent);
            }
            if (removeEmptyContainer && !container.HasChildNodes)
            {
                container.ParentNode.RemoveChild(container);
            }
        }

        /// <summary>
        /// The path, from a file's root element, of the element that holds the file's meta tag values.
        /// </summary>
        public static string GetContainerPath(IUrl url)
        {
            if (url.HasExtensionIn(FileExtensions.MicroContent))
            {
                return "Properties/" + ContainerName;
            }
            if (url.HasExtensionIn(FileExtensions.Union(FileExtensions.Topic, FileExtensions.Snippet, FileExtensions.MasterPage)))
            {
                return "head/" + ContainerName;
            }
            return ContainerName;
        }

        /// <summary>
        /// The element at <paramref name="containerPath"/> under <paramref name="xmlNode"/>, made when missing.
        /// </summary>
        public static XmlElement AcquireContainer(XmlNode xmlNode, string containerPath)
        {
            XmlNode node = xmlNode is XmlDocument document ? document.DocumentElement : xmlNode;
            foreach (string name in containerPath.Split('/'))
            {
                XmlNode child = XmlNodeWrapper.LookupNode(node, name);
                if (child == null)
                {
                    child = node.PrependChild(node.OwnerDocument.CreateElement(name, node.NamespaceURI));
                }
                node = child;
            }
            return (XmlElement)node;
        }

        internal static string FormatContentType(MetaTagContentType type)
        {
            return type == MetaTagContentType.EnumCustom ? "EnumCustom" : type == MetaTagContentType.EnumUrl ? "EnumUrl" : "Text";
        }

        private static void SetAttribute(XmlElement element, string name, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                element.RemoveAttribute(name);
            }
            else
            {
                element.SetAttribute(name, value);
            }
        }
    }
}
