/*
 * A WPF progress bar that builds a display string from a base text and a threshold label.
 * DisplayText is read-only and written only by UpdateDisplayText, which runs when Text, TextSquare
 * or the bar's Value changes. TextVisible and TextBoxStyle carry no change callback and do not
 * affect DisplayText.
 */
using System.Windows;

namespace TELTATRO.CoreControlsKit
{
    /// <summary>
    /// A label for a progress bar's value range: <see cref="TextIfGreaterThan"/> is shown while the
    /// progress is greater than <see cref="Value"/>.
    /// </summary>
    public class DoubleCompareToTextPair
    {
        /// <summary>
        /// The threshold is strict: with Value 0, the label appears once progress exceeds 0, not at
        /// 0.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// The pair raises no change notification, so editing Value or TextIfGreaterThan after
        /// assignment shows only at the next change of Text, TextSquare or the bar's Value.
        /// </summary>
        public string TextIfGreaterThan { get; set; }
    }

    /// <summary>
    /// A progress bar with a text over it (<see cref="Text"/>, shown when <see cref="TextVisible"/>,
    /// in a read-only text box styled with <see cref="TextBoxStyle"/>). While the value is greater
    /// than <see cref="TextSquare"/>'s Value, that pair's text goes before it ("Compiling... 45%").
    /// The shown text is <see cref="DisplayText"/>.
    /// </summary>
    public class ProgressBar : System.Windows.Controls.ProgressBar
    {
        public static readonly DependencyProperty TextVisibleProperty =
            DependencyProperty.Register("TextVisible", typeof(bool), typeof(ProgressBar), new PropertyMetadata(false));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ProgressBar), new PropertyMetadata(null, UpdateDisplayText));

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(ProgressBar), new PropertyMetadata(null));

        public static readonly DependencyProperty TextSquareProperty =
            DependencyProperty.Register("TextSquare", typeof(DoubleCompareToTextPair), typeof(ProgressBar), new PropertyMetadata(null, UpdateDisplayText));

        /// <summary>
        /// Only code holding this key can set DisplayText; here that is UpdateDisplayText alone.
        /// </summary>
        private static readonly DependencyPropertyKey DisplayTextPropertyKey =
            DependencyProperty.RegisterReadOnly("DisplayText", typeof(string), typeof(ProgressBar), new PropertyMetadata(null));

        public static readonly DependencyProperty DisplayTextProperty = DisplayTextPropertyKey.DependencyProperty;

        static ProgressBar()
        {
            // The default style is looked up under this type rather than the base ProgressBar's
            // key; AssemblyInfo places the generic theme dictionary in this assembly.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressBar), new FrameworkPropertyMetadata(typeof(ProgressBar)));
        }

        public bool TextVisible
        {
            get { return (bool)GetValue(TextVisibleProperty); }
            set { SetValue(TextVisibleProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Style TextBoxStyle
        {
            get { return (Style)GetValue(TextBoxStyleProperty); }
            set { SetValue(TextBoxStyleProperty, value); }
        }

        public DoubleCompareToTextPair TextSquare
        {
            get { return (DoubleCompareToTextPair)GetValue(TextSquareProperty); }
            set { SetValue(TextSquareProperty, value); }
        }

        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            // Value has no property callback here, so this override recomputes the text. Default
            // event args are passed because UpdateDisplayText never reads them.
            UpdateDisplayText(this, default(DependencyPropertyChangedEventArgs));
        }

        private static void UpdateDisplayText(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgressBar bar = (ProgressBar)d;
            string text = bar.Text;
            DoubleCompareToTextPair pair = bar.TextSquare;
            // Example: with Text "45%" and a pair of Value 0 and "Compiling...", a bar Value of 45
            // gives "Compiling... 45%", while Value 0 gives "45%". With Text null or empty, only
            // "Compiling..." is shown. An empty pair text leaves Text as it is.
            if (pair != null && bar.Value > pair.Value && !string.IsNullOrEmpty(pair.TextIfGreaterThan))
            {
                text = string.IsNullOrEmpty(text) ? pair.TextIfGreaterThan : pair.TextIfGreaterThan + " " + text;
            }
            bar.SetValue(DisplayTextPropertyKey, text);
        }
    }
}
