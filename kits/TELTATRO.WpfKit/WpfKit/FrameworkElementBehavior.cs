using System.Windows;
using System.Windows.Interactivity;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// A behaviour of a FrameworkElement that hooks its events only while the element is loaded:
    /// <see cref="OnAttachEvents"/> runs when it is attached to a loaded element or the element loads,
    /// <see cref="OnDetachEvents"/> when the element unloads or the behaviour is detached.
    /// </summary>
    public class FrameworkElementBehavior<T> : Behavior<T> where T : FrameworkElement
    {
        private bool _eventsAttached;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.Unloaded += AssociatedObject_Unloaded;
            if (AssociatedObject.IsLoaded)
            {
                AttachEvents();
            }
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
            DetachEvents();
            base.OnDetaching();
        }

        /// <summary>
        /// Hooks the behaviour's events on <see cref="Behavior{T}.AssociatedObject"/>.
        /// </summary>
        protected virtual void OnAttachEvents()
        {
        }

        /// <summary>
        /// Unhooks what <see cref="OnAttachEvents"/> hooked.
        /// </summary>
        protected virtual void OnDetachEvents()
        {
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            AttachEvents();
        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            DetachEvents();
        }

        private void AttachEvents()
        {
            if (!_eventsAttached)
            {
                _eventsAttached = true;
                OnAttachEvents();
            }
        }

        private void DetachEvents()
        {
            if (_eventsAttached)
            {
                _eventsAttached = false;
                OnDetachEvents();
            }
        }
    }
}
