using System.Collections.Generic;
using System.Xml;

using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit
{
    /// <summary>
    /// The meta tag sets of one file.
    /// </summary>
    public class MetaTagBundle : List<MetaTagSetModel>
    {
        /// <summary>
        /// Writes every set's direct values into the file <paramref name="url"/> of root <paramref name="xmlRootElement"/>.
        /// </summary>
        public void SaveMeta(XmlElement xmlRootElement, IUrl url)
        {
            foreach (MetaTagSetModel set in this)
            {
                set.SaveTags(xmlRootElement, url, false);
            }
        }

        /// <summary>
        /// Puts the meta tag container of <paramref name="newProps"/> in place of the one of <paramref name="xmlElement"/>
        /// when they differ; true when it did.
        /// </summary>
        public static bool UpdateIfNeeded(XmlElement xmlElement, IUrl sourceUrl, XmlElement newProps)
        {
            string path = MetaTagSetModel.GetContainerPath(sourceUrl);
            XmlNode current = XmlNodeWrapper.LookupNode(xmlElement, path);
            XmlNode updated = XmlNodeWrapper.LookupNode(newProps, path);
            if (XmlNodeWrapper.Equals(current, updated))
            {
                return false;
            }
            if (updated == null)
            {
                current.ParentNode.RemoveChild(current);
                return true;
            }
            XmlNode copy = xmlElement.OwnerDocument.ImportNode(updated, true);
            if (current != null)
            {
                current.ParentNode.ReplaceChild(copy, current);
            }
            else
            {
                XmlNode place = MetaTagSetModel.AcquireContainer(xmlElement, path);
                place.ParentNode.ReplaceChild(copy, place);
            }
            return true;
        }
    }
}
