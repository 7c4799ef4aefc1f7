/*
 * Maps a BuildActionStatus to a status brush: Running gives red, Postponed or Pending give yellow,
 * and Success, Queued or CacheValid give dark green.
 */
using System;
using System.Windows.Media;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
	public class BuildProgressStatusConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return Brushes.LimeGreen;

			var status = (BuildActionStatus)value;
			if (status == BuildActionStatus.Running)
				return Brushes.Red;
			if (status == BuildActionStatus.Postponed || status == BuildActionStatus.Pending)
				return Brushes.Yellow;
			if (
				status == BuildActionStatus.Success
				|| status == BuildActionStatus.Queued
				|| status == BuildActionStatus.CacheValid
				)
				return Brushes.DarkGreen;
			// A null value and any other status both give lime green.
			return Brushes.LimeGreen;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
