using System;
using System.Windows.Controls;

namespace TELTATRO.CatapultMdiEditorApi
{
    /// <summary>
    /// Creates components of the assemblies that build on this one, by their type names.
    /// </summary>
    public static class ComponentLoader
    {
        /// <summary>The branding editor's toolbar; null when its assembly is not there.</summary>
        public static UserControl TryLoadBrandingEditorToolBar()
        {
            Type type = Type.GetType("TELTATRO.CatapultWpfKit.BrandingEditorToolBar, TELTATRO.CatapultWpfKit", false);
            return type == null ? null : Activator.CreateInstance(type) as UserControl;
        }
    }
}
