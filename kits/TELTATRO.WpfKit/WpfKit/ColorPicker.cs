/*
 * A colour picker control that holds a static palette shared by every instance and a selected
 * colour; the look and the palette display come from the default style for the type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// A palette of colours; clicking one makes it the <see cref="SelectedColor"/>.
    /// </summary>
    public class ColorPicker : Control
    {
        /// <summary>
        /// Defaults to black and binds two-way by default, so a binding on SelectedColor gets the
        /// chosen colour back without setting its Mode.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker), new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static ColorPicker()
        {
            // Points WPF at the style keyed by ColorPicker in the theme dictionary, which supplies
            // the template; without it the control would use the Control style and have no
            // template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        /// <summary>
        /// The colours the palette offers.
        /// </summary>
        public static IList<Color> StandardColors { get; } = new List<Color>
        {
            Colors.Black, Colors.DimGray, Colors.Gray, Colors.DarkGray, Colors.Silver, Colors.LightGray, Colors.Gainsboro, Colors.White,
            Colors.DarkRed, Colors.Red, Colors.OrangeRed, Colors.Orange, Colors.Gold, Colors.Yellow, Colors.YellowGreen, Colors.Green,
            Colors.DarkGreen, Colors.Teal, Colors.DarkCyan, Colors.Cyan, Colors.SkyBlue, Colors.DodgerBlue, Colors.Blue, Colors.Navy,
            Colors.Indigo, Colors.Purple, Colors.DarkViolet, Colors.Magenta, Colors.HotPink, Colors.Pink, Colors.SaddleBrown, Colors.Tan,
        };

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }
    }
}
