/*
 * Turns a target file path string into a frozen WPF BitmapImage of its small type icon. The
 * System.Drawing image is sent through an in-memory PNG so that WPF can decode it. A non-string
 * value, a missing image or a decode failure all give DependencyProperty.UnsetValue.
 */
using System;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using System.Windows;

namespace TELTATRO.CatapultWpfKit
{
	public class TargetToImageConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var path = value as string;
			if (path == null)
				return DependencyProperty.UnsetValue;

			var url = new Url(path);
			var image = CatapultTargetFile.GetSmallImagePathForType(ExternalImageManager.Shared, url);

			// The parameterless MakeTransparent treats the colour of the lower-left pixel as
			// transparent; the pattern test also skips a null image safely.
			if (image is System.Drawing.Bitmap bitmap)
				bitmap.MakeTransparent();

			if (image == null)
				return DependencyProperty.UnsetValue;

			using (var ms = new System.IO.MemoryStream())
			{
				// PNG keeps the transparency set just above.
				image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				ms.Position = 0;
				var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
				try
				{
					bitmapImage.BeginInit();
					// OnLoad reads the whole stream during EndInit, so the using block may dispose
					// of the stream afterwards.
					bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
					bitmapImage.StreamSource = ms;
					bitmapImage.EndInit();
					// Freezing makes the image read-only, so other threads can use it too.
					bitmapImage.Freeze();

					return bitmapImage;
				}
				catch
				{
					return DependencyProperty.UnsetValue;
				}
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
