using System.Xml;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.CssEditorKit
{
    /// <summary>A set of properties shown in one grid: those of a selector in a medium, from one stylesheet or element.</summary>
    public interface IStylePropertySet
    {
        IStyleEditorViewModel ViewModel { get; }

        bool IsEditable { get; }

        IUrl SourceUrl { get; }

        string Selector { get; }

        string Medium { get; }

        XmlNode Node { get; }

        CssRulesetItem CssRuleset { get; }

        bool CanAddNewProperty { get; }

        string ActiveProperty { get; set; }

        /// <summary>The property of the name (in the group, when one is given); null if the set has none.</summary>
        CssProperty GetProperty(string propertyName, string group);
    }
}
