/*
 * Debounces typing into a search request: each text change restarts a 400 ms dispatcher timer
 * whose tick raises Search, while emptying the box, pressing Enter or clicking the template's
 * cancel button raises it at once. RaiseSearch reads the text once and awaits each subscribed
 * handler in turn before calling the next.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// A filter box: raises <see cref="Search"/> with its text a moment after the user stops typing,
    /// at once on Enter, and with an empty text when it is cleared (Escape or its clear button,
    /// whose tool tip is <see cref="CancelToolTip"/>).
    /// </summary>
    [TemplatePart(Name = PART_CancelButton, Type = typeof(ButtonBase))]
    public class SearchTextBox : TextBox
    {
        public const string PART_CancelButton = "PART_CancelButton";

        public static readonly DependencyProperty CancelToolTipProperty =
            DependencyProperty.Register("CancelToolTip", typeof(string), typeof(SearchTextBox), new PropertyMetadata("Clear"));

        private readonly DispatcherTimer _delay;
        private ButtonBase _cancelButton;

        static SearchTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
        }

        public SearchTextBox()
        {
            // The timer runs on the control's own dispatcher, so Delay_Tick runs on the UI thread
            // and may read Text directly.
            _delay = new DispatcherTimer(DispatcherPriority.Input, Dispatcher);
            _delay.Interval = TimeSpan.FromMilliseconds(400);
            _delay.Tick += Delay_Tick;
        }

        /// <summary>
        /// Raised with the text to search for; the handlers run one after the other.
        /// </summary>
        public event Func<string, Task> Search;

        public string CancelToolTip
        {
            get { return (string)GetValue(CancelToolTipProperty); }
            set { SetValue(CancelToolTipProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            // Unhooking the old button first means a template applied again does not leave a stale
            // button clearing this box, nor a second Click handler.
            if (_cancelButton != null)
            {
                _cancelButton.Click -= CancelButton_Click;
            }
            base.OnApplyTemplate();
            _cancelButton = GetTemplateChild(PART_CancelButton) as ButtonBase;
            if (_cancelButton != null)
            {
                _cancelButton.Click += CancelButton_Click;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Stopping before starting restarts the wait on every keystroke; keys at 0, 300 and
            // 600 ms give one search at about 1000 ms.
            _delay.Stop();
            // Empty text is searched at once, so clearing by Escape or the cancel button reaches
            // the handlers without the delay.
            if (string.IsNullOrEmpty(Text))
            {
                RaiseSearch();
            }
            else
            {
                _delay.Start();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                // Stops a pending tick from raising the same search a second time after Enter.
                _delay.Stop();
                RaiseSearch();
                return;
            }
            // Escape on an already empty box is left to the base handling.
            if (e.Key == Key.Escape && !string.IsNullOrEmpty(Text))
            {
                e.Handled = true;
                Clear();
                return;
            }
            base.OnKeyDown(e);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Clear();
            Focus();
        }

        private void Delay_Tick(object sender, EventArgs e)
        {
            // A DispatcherTimer repeats, so it is stopped here to make one pause give one search.
            _delay.Stop();
            RaiseSearch();
        }

        private async void RaiseSearch()
        {
            Func<string, Task> search = Search;
            if (search == null)
            {
                return;
            }
            // Read once, so every handler gets the same string even if the user types while an
            // earlier handler is awaited.
            string text = Text;
            foreach (Func<string, Task> handler in search.GetInvocationList())
            {
                // An exception from a handler ends the loop and leaves this async void method on
                // the dispatcher.
                await handler(text);
            }
        }
    }
}
