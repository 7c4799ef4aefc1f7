using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// A combo box that can show a default value: while <see cref="IsDefault"/> is set its text is
    /// grey and italic, telling the user that the value is not set but inherited or defaulted.
    /// </summary>
    public class DefaultValueComboBox : ComboBox
    {
        public static readonly DependencyProperty IsDefaultProperty =
            DependencyProperty.Register("IsDefault", typeof(bool), typeof(DefaultValueComboBox), new PropertyMetadata(false, IsDefaultChanged));

        public bool IsDefault
        {
            get { return (bool)GetValue(IsDefaultProperty); }
            set { SetValue(IsDefaultProperty, value); }
        }

        private static void IsDefaultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DefaultValueComboBox comboBox = (DefaultValueComboBox)d;
            if ((bool)e.NewValue)
            {
                comboBox.FontStyle = FontStyles.Italic;
                comboBox.SetResourceReference(ForegroundProperty, SystemColors.GrayTextBrushKey);
            }
            else
            {
                comboBox.ClearValue(FontStyleProperty);
                comboBox.ClearValue(ForegroundProperty);
            }
        }
    }

    /// <summary>
    /// The text box of the property and variable editors.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
    }

    /// <summary>
    /// The tree view of the property editors (its look comes from the style it is given).
    /// </summary>
    public class TreeView2 : TreeView
    {
    }

    /// <summary>
    /// A small "?" button that shows <see cref="HelpText"/> in a pop-up when clicked (and as its tool tip).
    /// <see cref="HelpSystemCSHID"/> names the help topic with more information.
    /// </summary>
    public class QuickHelpButton : Button
    {
        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.Register("HelpText", typeof(string), typeof(QuickHelpButton), new PropertyMetadata(null, HelpTextChanged));

        private readonly Popup _popup;
        private readonly TextBlock _popupText;

        public QuickHelpButton()
        {
            Content = "?";
            MinWidth = 18;
            Padding = new Thickness(2, 0, 2, 0);
            Focusable = false;
            _popupText = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 300, Margin = new Thickness(6) };
            _popup = new Popup
            {
                StaysOpen = false,
                AllowsTransparency = false,
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                Child = new Border
                {
                    Child = _popupText,
                    BorderThickness = new Thickness(1),
                    BorderBrush = SystemColors.ActiveBorderBrush,
                    Background = SystemColors.InfoBrush,
                },
            };
            _popupText.Foreground = SystemColors.InfoTextBrush;
        }

        public string HelpText
        {
            get { return (string)GetValue(HelpTextProperty); }
            set { SetValue(HelpTextProperty, value); }
        }

        /// <summary>
        /// The help topic id that explains the subject further.
        /// </summary>
        public string HelpSystemCSHID { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            if (!string.IsNullOrEmpty(HelpText))
            {
                _popup.IsOpen = !_popup.IsOpen;
            }
        }

        private static void HelpTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            QuickHelpButton button = (QuickHelpButton)d;
            button._popupText.Text = (string)e.NewValue;
            button.ToolTip = e.NewValue;
        }
    }
}
