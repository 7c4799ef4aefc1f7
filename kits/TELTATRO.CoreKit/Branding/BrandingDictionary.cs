using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// The branding templates that are known, read from their Branding-Template.xml files:
    /// <code>
    /// &lt;BrandingTemplate Name="Default"&gt;
    ///   &lt;Property Name="PrimaryColor" Type="Color" Group="Colors" Value="#0066cc"/&gt;
    /// &lt;/BrandingTemplate&gt;
    /// </code>
    /// A property without Type is a Label; one without Group goes to the group of its type.
    /// </summary>
    public class BrandingDictionary
    {
        public BrandingDictionary()
        {
            Templates = new List<BrandingTemplate>();
        }

        /// <summary>The templates read so far, each once.</summary>
        public List<BrandingTemplate> Templates { get; private set; }

        /// <summary>Reads the template files that are not read yet.</summary>
        public void Load(UrlList templateFiles)
        {
            foreach (Url file in templateFiles)
            {
                TryGetTemplate(file);
            }
        }

        /// <summary>
        /// The template of the Branding-Template.xml file: the one read before, else read now and kept;
        /// null when the file is missing or unreadable.
        /// </summary>
        public BrandingTemplate TryGetTemplate(IUrl templateFile)
        {
            if (templateFile == null)
            {
                return null;
            }
            string folder = templateFile.ToFolder().ToString();
            BrandingTemplate template = Templates.FirstOrDefault(x => Url.EqualPaths(x.Url, folder));
            if (template == null && templateFile.DoesFileExist())
            {
                template = Read(templateFile, folder);
                if (template != null)
                {
                    Templates.Add(template);
                }
            }
            return template;
        }

        /// <summary>The template's definition of the property (name compared ignoring case); null if none.</summary>
        public BrandingProperty Lookup(BrandingTemplate template, string name)
        {
            if (template == null)
            {
                return null;
            }
            return template.Properties.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static BrandingTemplate Read(IUrl templateFile, string folder)
        {
            XElement root;
            try
            {
                root = XDocument.Load(templateFile.ToFileSystemPath()).Root;
            }
            catch (Exception e) when (e is XmlException || e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
            List<BrandingProperty> properties = new List<BrandingProperty>();
            foreach (XElement element in root.Elements("Property"))
            {
                string name = ((string)element.Attribute("Name"))?.Trim().TrimStart('-');
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                BrandingPropertyType type;
                if (!Enum.TryParse((string)element.Attribute("Type"), true, out type))
                {
                    type = BrandingPropertyType.Label;
                }
                string group = (string)element.Attribute("Group") ?? BrandingProperty.GetGroupFromType(type);
                properties.Add(new BrandingProperty(name, type, (string)element.Attribute("Value") ?? string.Empty, group));
            }
            string templateName = (string)root.Attribute("Name") ?? templateFile.ToFolder().Name;
            return new BrandingTemplate(templateName, folder, properties);
        }
    }
}
