/*
 * Finds and selects the TreeViewItem that shows a data item by searching the generated containers
 * depth first. Containers exist only after layout, so FindContainer applies each control's
 * template, forces layout when generation is unfinished, and expands collapsed branches so their
 * children get containers. A branch is collapsed again when the item is not in it; branches on the
 * found path stay expanded.
 */
using System.Windows.Controls;

namespace TELTATRO.WpfKit
{
    public static class TreeViewExtensions
    {
        /// <summary>
        /// Selects the tree item that shows <paramref name="item"/> and brings it into view. Collapsed
        /// branches are expanded while they are searched and collapsed again when the item is not in
        /// them. Returns false when no container shows the item.
        /// </summary>
        public static bool SetSelectedItem(this TreeView treeView, object item)
        {
            if (treeView == null || item == null)
            {
                return false;
            }
            TreeViewItem container = FindContainer(treeView, item);
            if (container == null)
            {
                return false;
            }
            container.IsSelected = true;
            container.BringIntoView();
            return true;
        }

        private static TreeViewItem FindContainer(ItemsControl parent, object item)
        {
            // Without the template and a layout pass, ContainerFromItem returns null for items
            // whose containers are not yet generated.
            parent.ApplyTemplate();
            if (parent.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                parent.UpdateLayout();
            }
            // A match among this level's own items wins over any deeper one.
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem direct)
            {
                return direct;
            }
            foreach (object child in parent.Items)
            {
                TreeViewItem childContainer = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                // Children without a generated container or without sub-items cannot hold the item
                // and are not expanded.
                if (childContainer == null || childContainer.Items.Count == 0)
                {
                    continue;
                }
                bool wasExpanded = childContainer.IsExpanded;
                if (!wasExpanded)
                {
                    childContainer.IsExpanded = true;
                    // Layout right after expanding generates the child containers before the
                    // recursive search looks for them.
                    childContainer.UpdateLayout();
                }
                TreeViewItem found = FindContainer(childContainer, item);
                if (found != null)
                {
                    return found;
                }
                // Only branches this search opened are collapsed again; ones the user had open
                // stay open.
                if (!wasExpanded)
                {
                    childContainer.IsExpanded = false;
                }
            }
            return null;
        }
    }
}
