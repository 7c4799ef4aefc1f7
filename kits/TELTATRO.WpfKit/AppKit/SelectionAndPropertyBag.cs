using System.Collections.Generic;

namespace TELTATRO.AppKit
{
    /// <summary>What an editor's view selects after a reload: a path or node in the document, given as an object.</summary>
    public class Selection
    {
        public Selection(object target)
        {
            Target = target;
        }

        public object Target { get; private set; }
    }

    /// <summary>Property values by name, as a properties dialog hands them to the view that applies them.</summary>
    public class PropertyBag : Dictionary<string, object>
    {
    }
}
