using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace TELTATRO.WpfKit.Extensions
{
    /// <summary>
    /// Searches of the visual tree and helpers on WPF types.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first descendant of type T (depth first, in child order) that matches the predicate;
        /// null when there is none. Without a predicate the first descendant of type T is returned.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject parent, Func<T, bool> predicate = null) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            if (parent is FrameworkElement element)
            {
                element.ApplyTemplate();
            }
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found && (predicate == null || predicate(found)))
                {
                    return found;
                }
                T descendant = FindVisualChild(child, predicate);
                if (descendant != null)
                {
                    return descendant;
                }
            }
            return null;
        }

        /// <summary>
        /// The nearest visual ancestor of type T (the element itself not included); null past the root.
        /// </summary>
        public static T GetVisualAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject current = element != null ? GetParent(element) : null;
            while (current != null)
            {
                if (current is T found)
                {
                    return found;
                }
                current = GetParent(current);
            }
            return null;
        }

        internal static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(element);
                if (parent != null)
                {
                    return parent;
                }
            }
            return LogicalTreeHelper.GetParent(element);
        }

        /// <summary>
        /// Calls the handler once the generator has created the containers for its current items: at
        /// once (on the dispatcher, after layout) when they are generated, otherwise when its status
        /// changes to ContainersGenerated.
        /// </summary>
        public static void AfterContainersGenerated(this ItemContainerGenerator generator, EventHandler handler)
        {
            if (generator == null || handler == null)
            {
                return;
            }
            EventHandler statusChanged = null;
            statusChanged = delegate (object sender, EventArgs e)
            {
                if (generator.Status == GeneratorStatus.ContainersGenerated)
                {
                    generator.StatusChanged -= statusChanged;
                    handler(generator, EventArgs.Empty);
                }
            };
            if (generator.Status == GeneratorStatus.ContainersGenerated)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => handler(generator, EventArgs.Empty)));
            }
            else
            {
                generator.StatusChanged += statusChanged;
            }
        }

        /// <summary>
        /// Builds the WPF context menu for a WinForms menu strip (see <see cref="WpfIntegration.NewContextMenu"/>).
        /// </summary>
        public static ContextMenu NewContextMenu(this System.Windows.Forms.ContextMenuStrip strip)
        {
            return WpfIntegration.NewContextMenu(strip);
        }
    }
}
