using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// Converts pixel sizes designed for 96 dpi to the screen's resolution.
    /// </summary>
    public static class DpiScaleHelper
    {
        public static int GetScaledIntX(int value)
        {
            return (int)Math.Round(value * GetDpi(true) / 96.0);
        }

        public static int GetScaledIntY(int value)
        {
            return (int)Math.Round(value * GetDpi(false) / 96.0);
        }

        private static double GetDpi(bool horizontal)
        {
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                return horizontal ? graphics.DpiX : graphics.DpiY;
            }
        }
    }

    public static class KeyboardHelper
    {
        [DllImport("user32.dll")]
        private static extern bool GetKeyboardState(byte[] keyState);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint code, uint mapType);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicode(uint virtualKey, uint scanCode, byte[] keyState, StringBuilder buffer, int bufferSize, uint flags);

        private const uint MAPVK_VK_TO_VSC = 0;

        /// <summary>
        /// The text the key produces with the current keyboard layout and modifier state (e.g. ":"
        /// for Shift+OemSemicolon on a US layout); an empty string for keys that type nothing.
        /// </summary>
        public static string KeyToUnicode(Key key)
        {
            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyState = new byte[256];
            if (!GetKeyboardState(keyState))
            {
                return string.Empty;
            }
            uint scanCode = MapVirtualKey((uint)virtualKey, MAPVK_VK_TO_VSC);
            StringBuilder buffer = new StringBuilder(4);
            // flag 4: do not change the keyboard state (dead keys stay pending)
            int count = ToUnicode((uint)virtualKey, scanCode, keyState, buffer, buffer.Capacity, 4);
            return count > 0 ? buffer.ToString(0, count) : string.Empty;
        }
    }

    public static class WpfNameHelper
    {
        private static readonly DependencyProperty ColumnNameProperty =
            DependencyProperty.RegisterAttached("ColumnName", typeof(string), typeof(WpfNameHelper), new PropertyMetadata(null));

        /// <summary>
        /// The x:Name of a data grid column. A column is not a FrameworkElement, so its name is only
        /// in the name scope of the XAML that declared it: the name scope of the nearest ancestor of
        /// the column's grid that has one. Null when the column is not named or not in a grid.
        /// </summary>
        public static string GetName(DataGridColumn column)
        {
            if (column == null)
            {
                return null;
            }
            string name = (string)column.GetValue(ColumnNameProperty);
            if (name != null)
            {
                return name;
            }
            DependencyObject current = GetDataGrid(column);
            while (current != null)
            {
                if (NameScope.GetNameScope(current) is NameScope scope)
                {
                    foreach (System.Collections.Generic.KeyValuePair<string, object> entry in scope)
                    {
                        if (entry.Value == column)
                        {
                            column.SetValue(ColumnNameProperty, entry.Key);
                            return entry.Key;
                        }
                    }
                }
                current = Extensions.VisualTreeExtensions.GetParent(current);
            }
            return null;
        }

        private static DataGrid GetDataGrid(DataGridColumn column)
        {
            // DataGridColumn.DataGridOwner is not public
            System.Reflection.PropertyInfo owner = typeof(DataGridColumn).GetProperty("DataGridOwner", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return owner != null ? owner.GetValue(column) as DataGrid : null;
        }
    }

    public static class WpfUtilities
    {
        /// <summary>
        /// The element itself or its nearest ancestor of type T (visual tree, then logical tree); null when there is none.
        /// </summary>
        public static T FindParent<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            return dependencyObject as T ?? Extensions.VisualTreeExtensions.GetVisualAncestor<T>(dependencyObject);
        }
    }

    /// <summary>
    /// Something that gives a data context, e.g. a tool bar that a WinForms editor hosts for its WPF view.
    /// </summary>
    public interface IDataContextProvider
    {
        object DataContext { get; set; }
    }

    /// <summary>
    /// A value control built around a combo box.
    /// </summary>
    public interface IComboProperty
    {
        ComboBox Combo { get; }
    }
}
