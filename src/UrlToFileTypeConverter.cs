/*
 * Gives a file type label for an IUrl. The label comes from CatapultProject.GetFileType, with
 * changes for project, micro content and snippet extensions. The static Convert also serves
 * callers outside bindings.
 */
using System;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
	public class UrlToFileTypeConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Convert(value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Any value that is not an IUrl gives null.
		/// </summary>
		public static object Convert(object value)
		{
			string fileName = null;

			if (value is IUrl url)
			{
				fileName = CatapultProject.GetFileType(url);

				// The "Project" label is used only when GetFileType found nothing; because the
				// branches are chained, the later checks run only when this one fails.
				if (fileName == null && url.HasExtensionIn(FileExtensions.FlareProject))
				{
					fileName = S.Get(218, "Project");
				}
				else if (url.HasExtensionIn(FileExtensions.MicroContent) && !string.IsNullOrEmpty(url.Fragment))
				{
					fileName = S.Get(219, "Response");
				}
				else if (url.HasExtensionIn(FileExtensions.Snippet))
				{
					// Adds the file name after the type, as "type: name"; a null type gives just
					// ": " before the name.
					fileName = fileName + ": " + url.GetFileName();
				}
			}

			return fileName;
		}
	}
}
