using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// An integer field with up and down buttons (and the arrow keys). Unless its Value is bound
    /// otherwise, it edits the Value property of its data context.
    /// </summary>
    [TemplatePart(Name = PART_UpButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_DownButton, Type = typeof(ButtonBase))]
    public class IntegerUpDown : Control
    {
        public const string PART_UpButton = "PART_UpButton";
        public const string PART_DownButton = "PART_DownButton";

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(IntegerUpDown), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private ButtonBase _upButton;
        private ButtonBase _downButton;

        static IntegerUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(typeof(IntegerUpDown)));
        }

        public IntegerUpDown()
        {
            SetBinding(ValueProperty, new Binding("Value") { Mode = BindingMode.TwoWay });
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            if (_upButton != null)
            {
                _upButton.Click -= UpButton_Click;
            }
            if (_downButton != null)
            {
                _downButton.Click -= DownButton_Click;
            }
            base.OnApplyTemplate();
            _upButton = GetTemplateChild(PART_UpButton) as ButtonBase;
            _downButton = GetTemplateChild(PART_DownButton) as ButtonBase;
            if (_upButton != null)
            {
                _upButton.Click += UpButton_Click;
            }
            if (_downButton != null)
            {
                _downButton.Click += DownButton_Click;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                Value++;
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                Value--;
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            Value++;
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            Value--;
        }
    }
}
