using System;
using System.Windows;

namespace TELTATRO.WpfKit.ControlsKit
{
    /// <summary>
    /// The kit's keyed resources (Themes/Resources.xaml: the default styles and icons that views
    /// name by key, such as DefaultDataGridCellStyle or DefaultIconFolderOpen16). PaneView,
    /// EditorView and WpfDialog merge them into their own resources; an application that has a WPF
    /// Application object can merge <see cref="Dictionary"/> into Application.Resources instead.
    /// </summary>
    public static class WpfKitResources
    {
        private static ResourceDictionary _dictionary;

        /// <summary>
        /// The dictionary, loaded once and shared.
        /// </summary>
        public static ResourceDictionary Dictionary
        {
            get
            {
                if (_dictionary == null)
                {
                    _dictionary = (ResourceDictionary)System.Windows.Application.LoadComponent(new Uri("/TELTATRO.WpfKit;component/Themes/Resources.xaml", UriKind.Relative));
                }
                return _dictionary;
            }
        }

        /// <summary>
        /// Merges the kit's resources into <paramref name="resources"/> (once).
        /// </summary>
        public static void AddTo(ResourceDictionary resources)
        {
            if (!resources.MergedDictionaries.Contains(Dictionary))
            {
                resources.MergedDictionaries.Add(Dictionary);
            }
        }
    }
}
