using TELTATRO.AppKit;

namespace TELTATRO.XmlTableStyleEditorKit
{
    /// <summary>The editor of table stylesheets, under the name the XML editor's table style commands know it by.</summary>
    public class XmlTableStyleEditor : PropertiesEditor
    {
    }
}
