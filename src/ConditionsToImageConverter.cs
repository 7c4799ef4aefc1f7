/*
 * Turns a comma-separated condition string into a tiled WPF image brush. It asks the primary
 * editor's service provider, as a condition tag provider, to draw a checkered indicator bitmap for
 * those conditions. Conversion back is not supported.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
	internal class ConditionsToImageConverter :System.Windows.Data.IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			// The value is cast straight to string, so a bound value of any other type throws at
			// the cast.
			var conditionsList = new StringList((string)value, ',');
			var conditionTagProvider = Application.Shared.PrimaryEditor.ServiceProvider as IConditionTagProvider;
			var image = GraphicsHelper.GetIndicatorImageCheckered(conditionsList, conditionTagProvider);
			var imageBrush = new ImageBrush(Application.Shared.WpfIntegrationController.ConvertBitmapToBitmapSource(image));
			imageBrush.TileMode = TileMode.Tile;
			imageBrush.ViewportUnits = BrushMappingMode.Absolute;
			// An absolute viewport the size of the image makes each tile draw at the bitmap's own
			// size instead of one copy stretched over the target.
			imageBrush.Viewport = new System.Windows.Rect(0, 0, imageBrush.ImageSource.Width, imageBrush.ImageSource.Height);

			return imageBrush;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			// Only one-way bindings can use this converter.
			throw new System.NotSupportedException();
		}

		#endregion

	}
}
