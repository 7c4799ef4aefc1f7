/*
 * Reports whether a bound IMaybe lacks a defined value, and returns false for null or non-IMaybe
 * input. It works one way only, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultWpfKit {
    public class IsUndefinedConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var maybe = value as IMaybe;
            return maybe != null ? !maybe.IsDefined : false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
