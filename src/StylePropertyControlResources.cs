/*
 * The converters and template keys StylePropertyControl.xaml names: each key is the x:Key of one
 * of the value editor templates in the control's resources.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace TELTATRO.CatapultWpfKit
{
	public static class StylePropertyEditorResourceKeys
	{
		public const string BrushDropDownDataTemplateKey = "ValueEditorDataTemplate";
		public const string CssConditionDropDownDataTemplateKey = "CssConditionDataTemplate";
		public const string HueDropDownDataTemplateKey = "HuePickerDataTemplate";
		public const string ColorDropDownDataTemplateKey = "ColorEditorDataTemplate";
		public const string BackgroundDropDownDataTemplateKey = "BackgroundEditorDataTemplate";
		public const string BorderDropDownDataTemplateKey = "BorderEditorDataTemplate";
	}

	/// <summary>
	/// Bound to the value control itself: gives IsEnabled its own state back and dims the control (half opacity)
	/// while it is disabled.
	/// </summary>
	public class IsEnabledToOpacityConverter : MarkupExtension, IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			UIElement element = value as UIElement;
			bool enabled = element == null ? !(value is bool) || (bool)value : element.IsEnabled;
			if (element != null)
				element.Opacity = enabled ? 1.0 : 0.5;
			return targetType == typeof(bool) ? enabled : (enabled ? 1.0 : 0.5);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return this;
		}
	}

	/// <summary>Bound to the StylePropertyControl: the value editor takes the control's width (automatic until it is laid out).</summary>
	public class StylePropertyControlWidthConverter : MarkupExtension, IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			FrameworkElement element = value as FrameworkElement;
			return element == null || element.ActualWidth <= 0 ? double.NaN : element.ActualWidth;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return this;
		}
	}
}
