using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Markup;
using TELTATRO.WpfKit.Extensions;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// Shows a WinForms control (<see cref="Child"/>, the XAML content) in WPF through a
    /// <see cref="ScrollableWindowsFormsHost"/> (<see cref="Host"/>). Disposing it disposes the host
    /// and the control.
    /// </summary>
    [ContentProperty("Child")]
    public class WindowsFormsHostWrapper : ContentControl, IDisposable
    {
        public WindowsFormsHostWrapper()
        {
            Focusable = false;
            IsTabStop = false;
            Host = new ScrollableWindowsFormsHost();
            Content = Host;
        }

        public ScrollableWindowsFormsHost Host { get; }

        public System.Windows.Forms.Control Child
        {
            get { return Host.Child; }
            set { Host.Child = value; }
        }

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    /// <summary>
    /// A WindowsFormsHost that can sit in a WPF ScrollViewer: its window is clipped to the part of it
    /// that the nearest ancestor ScrollViewer (<see cref="ScrollViewer"/>) shows, since a child window
    /// would otherwise draw over the scroll viewer's edges.
    /// </summary>
    public class ScrollableWindowsFormsHost : WindowsFormsHost
    {
        [DllImport("user32.dll")]
        private static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool redraw);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateRectRgn(int left, int top, int right, int bottom);

        private ScrollViewer _scrollViewer;

        public ScrollableWindowsFormsHost()
        {
            Loaded += Host_Loaded;
            Unloaded += Host_Unloaded;
        }

        /// <summary>
        /// The ScrollViewer the host is in; null when it is not in one (or not loaded).
        /// </summary>
        public ScrollViewer ScrollViewer
        {
            get { return _scrollViewer; }
        }

        private void Host_Loaded(object sender, RoutedEventArgs e)
        {
            _scrollViewer = this.GetVisualAncestor<ScrollViewer>();
            if (_scrollViewer != null)
            {
                _scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            }
            UpdateClip();
        }

        private void Host_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_scrollViewer != null)
            {
                _scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
                _scrollViewer = null;
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateClip();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateClip();
        }

        private void UpdateClip()
        {
            if (_scrollViewer == null || Handle == IntPtr.Zero || !_scrollViewer.IsAncestorOf(this))
            {
                return;
            }
            // the viewport in the host's coordinates, in device pixels
            Rect viewport = new Rect(0, 0, _scrollViewer.ViewportWidth, _scrollViewer.ViewportHeight);
            Rect visible = _scrollViewer.TransformToDescendant(this).TransformBounds(viewport);
            visible.Intersect(new Rect(0, 0, ActualWidth, ActualHeight));
            PresentationSource source = PresentationSource.FromVisual(this);
            double scaleX = source != null ? source.CompositionTarget.TransformToDevice.M11 : 1.0;
            double scaleY = source != null ? source.CompositionTarget.TransformToDevice.M22 : 1.0;
            IntPtr region = visible.IsEmpty
                ? CreateRectRgn(0, 0, 0, 0)
                : CreateRectRgn((int)(visible.Left * scaleX), (int)(visible.Top * scaleY), (int)Math.Ceiling(visible.Right * scaleX), (int)Math.Ceiling(visible.Bottom * scaleY));
            // the window owns the region from now on
            SetWindowRgn(Handle, region, true);
        }
    }
}
