using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TELTATRO.AppKit;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// Bridges between the WinForms parts of the application and WPF.
    /// </summary>
    public static class WpfIntegration
    {
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// A WPF context menu with the items of a WinForms menu strip (recursively): menu items keep
        /// their text (with the mnemonic), image, shortcut text, enabled and checked state, and clicking
        /// one performs the click of the strip's item; separators stay separators (none at the ends or
        /// twice in a row); hidden items are left out. The strip's command items are updated from their
        /// routes (as the strip does when it opens) when the menu is made and each time it opens. Null
        /// for a null strip.
        /// </summary>
        public static ContextMenu NewContextMenu(System.Windows.Forms.ContextMenuStrip contextMenuStrip)
        {
            if (contextMenuStrip == null)
            {
                return null;
            }
            ContextMenu menu = new ContextMenu();
            menu.Tag = contextMenuStrip;
            menu.Opened += delegate
            {
                UpdateAndFill(menu, contextMenuStrip);
            };
            UpdateAndFill(menu, contextMenuStrip);
            return menu;
        }

        /// <summary>
        /// Writes to their sources the bindings that wait for the focused element to lose the focus (a value still being
        /// typed), on it and the elements above it, as the focus leaving would; a WinForms menu, close box or dialog button
        /// takes no focus. With <paramref name="scope"/>, the element with the logical focus in its focus scope (the
        /// keyboard focus went to another ElementHost).
        /// </summary>
        public static void UpdateFocusedSource(DependencyObject scope = null)
        {
            DependencyObject element = (scope != null ? FocusManager.GetFocusedElement(FocusManager.GetFocusScope(scope)) : Keyboard.FocusedElement) as DependencyObject;
            for (; element != null; element = (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element))
            {
                List<DependencyProperty> properties = new List<DependencyProperty>();
                LocalValueEnumerator values = element.GetLocalValueEnumerator();
                while (values.MoveNext())
                {
                    properties.Add(values.Current.Property);
                }
                // a binding that a template set (a TextBox's Text in a DataTemplate) is no local value: the element's own properties are asked too
                foreach (FieldInfo field in element.GetType().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
                {
                    if (field.GetValue(null) is DependencyProperty property && !properties.Contains(property))
                    {
                        properties.Add(property);
                    }
                }
                foreach (DependencyProperty property in properties)
                {
                    BindingExpression binding = BindingOperations.GetBindingExpression(element, property);
                    UpdateSourceTrigger trigger = binding?.ParentBinding.UpdateSourceTrigger ?? UpdateSourceTrigger.Explicit;
                    if (trigger == UpdateSourceTrigger.Default)
                    {
                        trigger = (property.GetMetadata(element) as FrameworkPropertyMetadata)?.DefaultUpdateSourceTrigger ?? UpdateSourceTrigger.PropertyChanged;
                    }
                    if (trigger == UpdateSourceTrigger.LostFocus)
                    {
                        binding.UpdateSource();
                    }
                }
            }
        }

        /// <summary>
        /// The window handle of the window that shows <paramref name="visual"/>, as a WinForms dialog owner.
        /// </summary>
        public static System.Windows.Forms.IWin32Window GetWin32Window(Visual visual)
        {
            HwndSource source = visual != null ? PresentationSource.FromVisual(visual) as HwndSource : null;
            IntPtr handle = source != null ? source.Handle : IntPtr.Zero;
            if (handle == IntPtr.Zero)
            {
                return System.Windows.Forms.Form.ActiveForm;
            }
            return new Win32Window(handle);
        }

        /// <summary>
        /// A WPF image of a WinForms image; null for null.
        /// </summary>
        public static ImageSource ToImageSource(System.Drawing.Image image)
        {
            if (image == null)
            {
                return null;
            }
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(image))
            {
                IntPtr hBitmap = bitmap.GetHbitmap(System.Drawing.Color.FromArgb(0));
                try
                {
                    BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    source.Freeze();
                    return source;
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
        }

        // the command items of the strip take their state from their routes, then the menu is rebuilt
        private static void UpdateAndFill(ContextMenu menu, System.Windows.Forms.ContextMenuStrip strip)
        {
            List<ICommandItem> commandItems = new List<ICommandItem>();
            CollectCommandItems(strip.Items, commandItems);
            CommandRouter.UpdateItems(commandItems);
            Fill(menu.Items, strip.Items);
        }

        private static void CollectCommandItems(System.Windows.Forms.ToolStripItemCollection items, List<ICommandItem> commandItems)
        {
            foreach (System.Windows.Forms.ToolStripItem item in items)
            {
                if (item.Tag is ICommandItem commandItem)
                {
                    commandItems.Add(commandItem);
                }
                if (item is System.Windows.Forms.ToolStripDropDownItem dropDown && dropDown.HasDropDownItems)
                {
                    CollectCommandItems(dropDown.DropDownItems, commandItems);
                }
            }
        }

        private static void Fill(ItemCollection target, System.Windows.Forms.ToolStripItemCollection items)
        {
            target.Clear();
            Control previous = null;
            foreach (System.Windows.Forms.ToolStripItem item in items)
            {
                if (!item.Available)
                {
                    continue;
                }
                if (item is System.Windows.Forms.ToolStripSeparator)
                {
                    // no separator at the start, none twice in a row
                    if (previous != null && !(previous is Separator))
                    {
                        previous = new Separator();
                        target.Add(previous);
                    }
                    continue;
                }
                previous = NewMenuItem(item);
                target.Add(previous);
            }
            if (previous is Separator)
            {
                target.Remove(previous);
            }
        }

        private static MenuItem NewMenuItem(System.Windows.Forms.ToolStripItem item)
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Header = ToAccessText(item.Text);
            menuItem.IsEnabled = item.Enabled;
            menuItem.ToolTip = string.IsNullOrEmpty(item.ToolTipText) ? null : item.ToolTipText;
            ImageSource image = ToImageSource(item.Image);
            if (image != null)
            {
                menuItem.Icon = new Image { Source = image, Width = 16, Height = 16 };
            }
            if (item is System.Windows.Forms.ToolStripMenuItem stripMenuItem)
            {
                menuItem.IsChecked = stripMenuItem.Checked;
                menuItem.InputGestureText = stripMenuItem.ShortcutKeyDisplayString ?? (stripMenuItem.ShortcutKeys != System.Windows.Forms.Keys.None
                    ? new System.Windows.Forms.KeysConverter().ConvertToString(stripMenuItem.ShortcutKeys) : null);
                if (stripMenuItem.HasDropDownItems)
                {
                    Fill(menuItem.Items, stripMenuItem.DropDownItems);
                    return menuItem;
                }
            }
            if (item is System.Windows.Forms.ToolStripLabel)
            {
                menuItem.IsEnabled = false;
                menuItem.FontWeight = FontWeights.Bold;
                return menuItem;
            }
            menuItem.Click += delegate
            {
                item.PerformClick();
            };
            return menuItem;
        }

        // WinForms marks the mnemonic with '&' ("&&" is a literal '&'), WPF with '_'
        private static string ToAccessText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            System.Text.StringBuilder result = new System.Text.StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '_')
                {
                    result.Append("__");
                }
                else if (c == '&' && i + 1 < text.Length && text[i + 1] == '&')
                {
                    result.Append('&');
                    i++;
                }
                else if (c == '&')
                {
                    result.Append('_');
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        private sealed class Win32Window : System.Windows.Forms.IWin32Window
        {
            public Win32Window(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
