/*
 * Value converters and markup extensions for WPF bindings. BooleanConverter maps a boolean to one
 * of two strings and back, and returns itself from ProvideValue so XAML can create and configure
 * it inline. StringConverters.PercentageConverter shows a number as a rounded percentage and
 * parses it back. ThemeBrush maps a role name to a SystemColors brush when the markup is loaded.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace TELTATRO.CoreControlsKit
{
    /// <summary>
    /// Shows a boolean as text: <see cref="TrueString"/> or <see cref="FalseString"/>; usable as a
    /// markup extension ({ccm:BooleanConverter TrueString=Yes,FalseString=No}).
    /// </summary>
    public class BooleanConverter : MarkupExtension, IValueConverter
    {
        public string TrueString { get; set; } = bool.TrueString;

        public string FalseString { get; set; } = bool.FalseString;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a bool, null included, gives null.
            if (value is bool b)
            {
                return b ? TrueString : FalseString;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            if (text == null)
            {
                return DependencyProperty.UnsetValue;
            }
            // Compared ignoring case in the current culture, TrueString first. With Yes/No, "yes"
            // gives true and "maybe" gives UnsetValue; if both strings are equal, true wins.
            if (string.Equals(text, TrueString, StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }
            if (string.Equals(text, FalseString, StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }
            return DependencyProperty.UnsetValue;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    public static class StringConverters
    {
        /// <summary>
        /// A number from 0 to 100 as a whole percentage ("45%").
        /// </summary>
        public static IValueConverter PercentageConverter { get; } = new PercentConverter();

        private sealed class PercentConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null)
                {
                    return null;
                }
                double number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                // Math.Round rounds halves to even: 44.5 gives "44%", 45.5 gives "46%".
                return Math.Round(number).ToString("0", culture) + "%";
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Whitespace is trimmed before the percent signs, so " 45 % " becomes "45 ", which
                // NumberStyles.Float still parses to 45. The result is a double whatever
                // targetType is.
                string text = (value as string)?.Trim().TrimEnd('%');
                double number;
                if (text != null && double.TryParse(text, NumberStyles.Float, culture, out number))
                {
                    return number;
                }
                return DependencyProperty.UnsetValue;
            }
        }
    }

    /// <summary>
    /// A brush of the current Windows theme for a text role: {ccm:ThemeBrush NonEditableText}.
    /// Roles: ToolTipForeground (tool tip text), NonEditableText (read-only text), BooleanText (yes/no values).
    /// </summary>
    [MarkupExtensionReturnType(typeof(Brush))]
    public class ThemeBrush : MarkupExtension
    {
        public ThemeBrush()
        {
        }

        public ThemeBrush(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Lets XAML give the key positionally, as in {ccm:ThemeBrush NonEditableText}.
        /// </summary>
        [ConstructorArgument("key")]
        public string Key { get; set; }

        /// <summary>
        /// An unknown or null Key throws when ProvideValue runs, that is when the markup is loaded.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            switch (Key)
            {
                case "ToolTipForeground":
                    return SystemColors.InfoTextBrush;
                case "NonEditableText":
                    return SystemColors.ControlDarkDarkBrush;
                case "BooleanText":
                    return SystemColors.WindowTextBrush;
                default:
                    throw new ArgumentException("Unknown theme brush: " + Key);
            }
        }
    }
}
