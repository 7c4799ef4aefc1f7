/*
 * Turns an ItemsControl into a source and a target of item drags through attached properties, with
 * one drag at a time across all controls because the state is static. A press records the pointer
 * position and the item container under it. A move past the system drag distance resolves that
 * container to its item, keeps a DragInfo while the blocking DoDragDrop runs, then clears it and
 * any adorner. On the target, each DragEnter, DragOver and Drop builds a fresh DropInfo: the data
 * in this kit's format, the container under the pointer and an insert index chosen by the
 * pointer's half of that item. The DropHandler sets Effects on it, which are passed back to WPF
 * and decide whether the adorner is shown.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// What is being dragged: the item and the collection it comes from.
    /// </summary>
    public interface IDragInfo
    {
        object SourceItem { get; }

        /// <summary>
        /// The owning items control's ItemsSource, or its Items when no ItemsSource is set.
        /// </summary>
        IEnumerable SourceCollection { get; }
    }

    /// <summary>
    /// A drag over (or drop on) an items control: what is dragged and where it would go. The drop
    /// handler sets <see cref="Effects"/> (and optionally <see cref="DropTargetAdorner"/>) in DragOver
    /// to accept the drop.
    /// </summary>
    public interface IDropInfo
    {
        /// <summary>
        /// The dragged item.
        /// </summary>
        object Data { get; }

        /// <summary>
        /// The drag, when it started in a drag source of this kit; null otherwise.
        /// </summary>
        IDragInfo DragInfo { get; }

        /// <summary>
        /// The items collection of the items control under the mouse.
        /// </summary>
        IEnumerable TargetCollection { get; }

        /// <summary>
        /// The index in <see cref="TargetCollection"/> the item would be inserted at.
        /// </summary>
        int InsertIndex { get; }

        /// <summary>
        /// Starts as None on every new DropInfo, so the drop is refused and no adorner is drawn
        /// unless the handler sets it; the value is copied to the event's Effects.
        /// </summary>
        DragDropEffects Effects { get; set; }

        /// <summary>
        /// The adorner type that shows the drop position (one of <see cref="DropTargetAdorners"/>); null for none.
        /// </summary>
        Type DropTargetAdorner { get; set; }
    }

    /// <summary>
    /// Handles drags over and drops on an items control marked with DragDrop.IsDropTarget.
    /// </summary>
    public interface IDropTarget
    {
        /// <summary>
        /// Called on DragEnter and on each DragOver, only when the dragged data is in this kit's
        /// format.
        /// </summary>
        void DragOver(IDropInfo dropInfo);

        /// <summary>
        /// Gets a new DropInfo built at the drop point, so Effects set in DragOver do not carry
        /// over; what Drop sets is what the drag source is told.
        /// </summary>
        void Drop(IDropInfo dropInfo);
    }

    /// <summary>
    /// Values for IDropInfo.DropTargetAdorner; ShowAdorner creates them through Activator with the
    /// items control as the only constructor argument.
    /// </summary>
    public static class DropTargetAdorners
    {
        /// <summary>
        /// A line between the items where the dropped item would be inserted.
        /// </summary>
        public static Type Insert
        {
            get { return typeof(DropTargetInsertionAdorner); }
        }
    }

    /// <summary>
    /// Drag and drop of the items of an items control (a tree or a list), set by attached properties:
    /// IsDragSource lets the user drag an item, IsDropTarget accepts drops, which DropHandler decides on.
    /// </summary>
    public static class DragDrop
    {
        /// <summary>
        /// Only data stored under this format becomes IDropInfo.Data; drags of any other data give
        /// null Data and no handler call.
        /// </summary>
        private const string DataFormat = "TELTATRO.WpfKit.DragDrop";

        /// <summary>
        /// Changing it re-hooks the mouse events; it has an effect only on an ItemsControl.
        /// </summary>
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        /// <summary>
        /// Pointer position at the last left press, relative to the drag source control.
        /// </summary>
        private static Point _dragStart;
        /// <summary>
        /// The item container that was pressed; null when the press was not on an item, which stops
        /// any drag until the next press.
        /// </summary>
        private static FrameworkElement _dragContainer;
        /// <summary>
        /// Non-null only while DoDragDrop runs; it blocks a second drag and is handed to every
        /// DropInfo built meanwhile.
        /// </summary>
        private static DragInfo _dragInfo;
        /// <summary>
        /// The one adorner shown, on whichever drop target is under the pointer; null when none is
        /// shown.
        /// </summary>
        private static DropTargetAdorner _adorner;

        public static bool GetIsDragSource(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDragSourceProperty, value);
        }

        public static bool GetIsDropTarget(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDropTargetProperty, value);
        }

        public static IDropTarget GetDropHandler(DependencyObject obj)
        {
            return (IDropTarget)obj.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(DependencyObject obj, IDropTarget value)
        {
            obj.SetValue(DropHandlerProperty, value);
        }

        #region Drag source

        /// <summary>
        /// Handlers are removed before adding, so setting true twice does not subscribe twice.
        /// </summary>
        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ItemsControl itemsControl))
            {
                return;
            }
            itemsControl.PreviewMouseLeftButtonDown -= Source_PreviewMouseLeftButtonDown;
            itemsControl.PreviewMouseMove -= Source_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                itemsControl.PreviewMouseLeftButtonDown += Source_PreviewMouseLeftButtonDown;
                itemsControl.PreviewMouseMove += Source_PreviewMouseMove;
            }
        }

        private static void Source_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ItemsControl itemsControl = (ItemsControl)sender;
            _dragStart = e.GetPosition(itemsControl);
            // The nearest container above the clicked element; in a tree this is the innermost
            // TreeViewItem, so a child item is dragged rather than its parent.
            _dragContainer = GetContainer(itemsControl, e.OriginalSource as DependencyObject);
        }

        private static void Source_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ItemsControl itemsControl = (ItemsControl)sender;
            // Nothing to do without the left button, without a pressed item, or while a drag is
            // already running.
            if (e.LeftButton != MouseButtonState.Pressed || _dragContainer == null || _dragInfo != null)
            {
                return;
            }
            Vector moved = e.GetPosition(itemsControl) - _dragStart;
            // Both offsets must stay under the system minimum to keep waiting; with a 4 px
            // minimum, a move of (3, 2) does nothing and (5, 0) starts the drag.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            // The control that generated the container, e.g. the parent TreeViewItem for a nested
            // item, so item and collection come from that level.
            ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(_dragContainer) ?? itemsControl;
            object item = owner.ItemContainerGenerator.ItemFromContainer(_dragContainer);
            // Cleared before the checks so a failed lookup is not retried on every move.
            _dragContainer = null;
            // ItemFromContainer gives UnsetValue for an element its generator did not make.
            if (item == null || item == DependencyProperty.UnsetValue)
            {
                return;
            }
            _dragInfo = new DragInfo(item, owner.ItemsSource ?? owner.Items);
            try
            {
                // Blocks until the drop or cancel; the target may take the item as a move or a
                // copy.
                System.Windows.DragDrop.DoDragDrop(itemsControl, new DataObject(DataFormat, item), DragDropEffects.Move | DragDropEffects.Copy);
            }
            finally
            {
                // Runs even if DoDragDrop throws, and removes the adorner when the drag ended
                // without a DragLeave or Drop on a target.
                _dragInfo = null;
                RemoveAdorner();
            }
        }

        #endregion

        #region Drop target

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ItemsControl itemsControl))
            {
                return;
            }
            itemsControl.DragEnter -= Target_DragOver;
            itemsControl.DragOver -= Target_DragOver;
            itemsControl.DragLeave -= Target_DragLeave;
            itemsControl.Drop -= Target_Drop;
            // AllowDrop follows the property so that WPF raises the drag events only while it is
            // on.
            itemsControl.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                // DragEnter shares the DragOver handler so effects and adorner are right from the
                // first moment over the control.
                itemsControl.DragEnter += Target_DragOver;
                itemsControl.DragOver += Target_DragOver;
                itemsControl.DragLeave += Target_DragLeave;
                itemsControl.Drop += Target_Drop;
            }
        }

        private static void Target_DragOver(object sender, DragEventArgs e)
        {
            ItemsControl itemsControl = (ItemsControl)sender;
            IDropTarget handler = GetDropHandler(itemsControl);
            DropInfo dropInfo = CreateDropInfo(itemsControl, e);
            if (handler != null && dropInfo.Data != null)
            {
                // The handler is skipped for foreign data, which leaves Effects at None.
                handler.DragOver(dropInfo);
            }
            e.Effects = dropInfo.Effects;
            // Marked handled so the bubbling event does not reach drop targets further up the
            // tree.
            e.Handled = true;
            // The adorner is shown only for an accepted drop with an adorner type; otherwise any
            // adorner is removed.
            if (dropInfo.Effects != DragDropEffects.None && dropInfo.DropTargetAdorner != null)
            {
                ShowAdorner(itemsControl, dropInfo);
            }
            else
            {
                RemoveAdorner();
            }
        }

        private static void Target_DragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }

        private static void Target_Drop(object sender, DragEventArgs e)
        {
            // The adorner goes first, before the handler runs, whatever the handler does.
            RemoveAdorner();
            ItemsControl itemsControl = (ItemsControl)sender;
            IDropTarget handler = GetDropHandler(itemsControl);
            DropInfo dropInfo = CreateDropInfo(itemsControl, e);
            if (handler != null && dropInfo.Data != null)
            {
                handler.Drop(dropInfo);
            }
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        /// <summary>
        /// Hit-tests the pointer, takes the nearest item container and its generating control as
        /// target. Without a container the index is the end of the target's Items. Otherwise it is
        /// the container's index, plus one when the pointer is below half the item's header: header
        /// height 20 and Y 12 give index + 1 with after set, Y 8 keeps the index.
        /// </summary>
        private static DropInfo CreateDropInfo(ItemsControl itemsControl, DragEventArgs e)
        {
            object data = e.Data.GetDataPresent(DataFormat) ? e.Data.GetData(DataFormat) : null;
            FrameworkElement container = GetContainer(itemsControl, itemsControl.InputHitTest(e.GetPosition(itemsControl)) as DependencyObject);
            ItemsControl target = container != null ? ItemsControl.ItemsControlFromItemContainer(container) ?? itemsControl : itemsControl;
            int insertIndex = target.Items.Count;
            bool after = false;
            if (container != null)
            {
                insertIndex = target.ItemContainerGenerator.IndexFromContainer(container);
                Point position = e.GetPosition(container);
                double itemHeight = GetHeaderHeight(container);
                if (position.Y > itemHeight / 2)
                {
                    insertIndex++;
                    after = true;
                }
            }
            // TargetCollection is the target's ItemsSource when set, otherwise its Items.
            return new DropInfo(data, _dragInfo, target.ItemsSource ?? target.Items, insertIndex, container, after);
        }

        #endregion

        #region Adorner

        private static void ShowAdorner(ItemsControl itemsControl, DropInfo dropInfo)
        {
            // An adorner on another control or of another type is replaced; one on the same
            // control with the same type is reused.
            if (_adorner != null && (_adorner.AdornedElement != itemsControl || _adorner.GetType() != dropInfo.DropTargetAdorner))
            {
                RemoveAdorner();
            }
            if (_adorner == null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(itemsControl);
                if (layer == null)
                {
                    // Without an adorner layer nothing is shown, and the drag still works.
                    return;
                }
                _adorner = (DropTargetAdorner)Activator.CreateInstance(dropInfo.DropTargetAdorner, itemsControl);
                layer.Add(_adorner);
            }
            // The adorner reads its position from the current DropInfo, so it is redrawn for each
            // DragOver.
            _adorner.DropInfo = dropInfo;
            _adorner.InvalidateVisual();
        }

        private static void RemoveAdorner()
        {
            if (_adorner != null)
            {
                // Calling this with no adorner shown does nothing.
                AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
                _adorner = null;
            }
        }

        #endregion

        /// <summary>
        /// Walks up from the element until the items control, by visual parent for Visuals and
        /// logical parent otherwise. A container is a TreeViewItem, a ListBoxItem, or a
        /// ContentPresenter that an items control generated. Null when the walk reaches the items
        /// control or the root.
        /// </summary>
        private static FrameworkElement GetContainer(ItemsControl itemsControl, DependencyObject element)
        {
            while (element != null && element != itemsControl)
            {
                if (element is FrameworkElement frameworkElement && (element is TreeViewItem || element is ListBoxItem || element is ContentPresenter && ItemsControl.ItemsControlFromItemContainer(element) != null))
                {
                    return frameworkElement;
                }
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return null;
        }

        // the height of the item itself, without its expanded children
        internal static double GetHeaderHeight(FrameworkElement container)
        {
            // For a tree item only the template's PART_Header counts, so the halves used for the
            // insert index ignore the expanded children.
            if (container is TreeViewItem treeViewItem && treeViewItem.Template?.FindName("PART_Header", treeViewItem) is FrameworkElement header)
            {
                return header.ActualHeight;
            }
            return container.ActualHeight;
        }

        private sealed class DragInfo : IDragInfo
        {
            public DragInfo(object sourceItem, IEnumerable sourceCollection)
            {
                SourceItem = sourceItem;
                SourceCollection = sourceCollection;
            }

            public object SourceItem { get; }

            public IEnumerable SourceCollection { get; }
        }

        /// <summary>
        /// Internal so the insertion adorner can read TargetContainer and InsertAfterTarget.
        /// </summary>
        internal sealed class DropInfo : IDropInfo
        {
            public DropInfo(object data, IDragInfo dragInfo, IEnumerable targetCollection, int insertIndex, FrameworkElement targetContainer, bool insertAfterTarget)
            {
                Data = data;
                DragInfo = dragInfo;
                TargetCollection = targetCollection;
                InsertIndex = insertIndex;
                TargetContainer = targetContainer;
                InsertAfterTarget = insertAfterTarget;
            }

            public object Data { get; }

            public IDragInfo DragInfo { get; }

            public IEnumerable TargetCollection { get; }

            public int InsertIndex { get; }

            public DragDropEffects Effects { get; set; }

            public Type DropTargetAdorner { get; set; }

            public FrameworkElement TargetContainer { get; }

            /// <summary>
            /// True when InsertIndex was moved past TargetContainer because the pointer was in its
            /// lower half.
            /// </summary>
            public bool InsertAfterTarget { get; }
        }
    }

    /// <summary>
    /// The base of the adorners that show where a drop would go.
    /// </summary>
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // The adorner lies over the items control and must not take the mouse input meant for
            // it.
            IsHitTestVisible = false;
        }

        /// <summary>
        /// Set by DragDrop before each redraw.
        /// </summary>
        public IDropInfo DropInfo { get; set; }
    }

    /// <summary>
    /// Draws a line above or below the item under the mouse.
    /// </summary>
    public class DropTargetInsertionAdorner : DropTargetAdorner
    {
        /// <summary>
        /// One frozen pen shared by every instance.
        /// </summary>
        private static readonly Pen LinePen = CreatePen();

        public DropTargetInsertionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            DragDrop.DropInfo dropInfo = DropInfo as DragDrop.DropInfo;
            // Draws only for this kit's DropInfo whose container lies inside the adorned control;
            // drops at the end of a list (no container) draw nothing.
            if (dropInfo == null || dropInfo.TargetContainer == null || !AdornedElement.IsAncestorOf(dropInfo.TargetContainer))
            {
                return;
            }
            FrameworkElement container = dropInfo.TargetContainer;
            // Top edge of the item, or the bottom of its header when inserting after it.
            double y = dropInfo.InsertAfterTarget ? DragDrop.GetHeaderHeight(container) : 0;
            Point left = container.TranslatePoint(new Point(0, y), AdornedElement);
            // The line spans the container's width from its left edge, so in a tree it starts at
            // the item's indentation.
            Point right = new Point(left.X + container.ActualWidth, left.Y);
            drawingContext.DrawLine(LinePen, left, right);
        }

        private static Pen CreatePen()
        {
            Pen pen = new Pen(SystemColors.HighlightBrush, 2);
            pen.Freeze();
            return pen;
        }
    }
}
