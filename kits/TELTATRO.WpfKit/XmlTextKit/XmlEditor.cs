// The XML (topic) editor and its view, in their plainest form: the stylesheet dialogs look for an open XML editor
// (FindContainedEditor(typeof(XmlEditor))) and for the view the user types in (BoxView.CurrentBoxView).
using TELTATRO.AppKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>The editor of XML documents (topics, snippets).</summary>
    public class XmlEditor : Editor
    {
    }

    /// <summary>The view of an XML editor; CurrentBoxView is the one with the focus, null if none.</summary>
    public class BoxView
    {
        public static BoxView CurrentBoxView { get; set; }

        public Editor Editor { get; set; }
    }
}
