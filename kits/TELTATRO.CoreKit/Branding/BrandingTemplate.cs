using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A branding template: a folder whose Branding-Template.xml names the template and defines its properties
    /// (name, type, group and default value).
    /// </summary>
    public class BrandingTemplate
    {
        public BrandingTemplate(string name, string url, IEnumerable<BrandingProperty> properties)
        {
            Name = name;
            Url = url;
            Properties = new List<BrandingProperty>(properties);
        }

        public string Name { get; private set; }

        /// <summary>The template folder, as a url text ending with '/'.</summary>
        public string Url { get; private set; }

        /// <summary>The property definitions, their values being the defaults.</summary>
        public IEnumerable<BrandingProperty> Properties { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
