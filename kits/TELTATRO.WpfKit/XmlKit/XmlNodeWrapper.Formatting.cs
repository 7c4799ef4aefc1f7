using System.Xml;

namespace TELTATRO.XmlKit
{
    public static partial class XmlNodeWrapper
    {
        /// <summary>Sets the attribute of the element <paramref name="node"/>, or removes it when <paramref name="value"/> is null.</summary>
        public static void SetAttribute(XmlNode node, string name, string value)
        {
            XmlElement element = (XmlElement)node;
            if (value == null)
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
