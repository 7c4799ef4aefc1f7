/*
 * A one-way WPF binding converter that maps a BuildActionStatus to a localized status caption.
 * Null becomes DependencyProperty.UnsetValue, so the binding falls back to its fallback value.
 * NotStarted and any value outside the listed members give an empty string, and both Cancelled and
 * CancelRequested read "Cancelled". ConvertBack throws, so the converter works in one direction
 * only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
    public class BuildActionStatusToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }

            switch ((BuildActionStatus)value)
            {
                case BuildActionStatus.Complete:
                    return S.Get(4, "Build Complete");
                case BuildActionStatus.Error:
                    return S.Get(5, "Build Failed");
                case BuildActionStatus.Started:
                    return S.Get(6, "Building");
                case BuildActionStatus.NotStarted:
                    return string.Empty;
                case BuildActionStatus.PublishComplete:
                    return S.Get(7, "Publish Complete");
                case BuildActionStatus.PublishError:
                    return S.Get(8, "Publish Failed");
                case BuildActionStatus.PublishStarted:
                    return S.Get(9, "Publishing");
                case BuildActionStatus.Cancelled: 
                case BuildActionStatus.CancelRequested: 
                    return S.Get(10, "Cancelled");
                case BuildActionStatus.Unknown:
                    return S.Get(11, "Unknown");
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
