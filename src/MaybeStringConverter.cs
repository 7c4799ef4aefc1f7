/*
 * Converts Maybe<string> for binding: an undefined Maybe shows as null, and other values pass
 * through. ConvertBack wraps any string, even an empty one, and maps null or non-string input to
 * Undefined.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultWpfKit {
    public class MaybeStringConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            Maybe<string> val;
            if (value is Maybe<string>) {
                val = ((Maybe<string>)value);
            } else {
                return value;
            }
            return (val.IsDefined ? val.Value : null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            var val = value as string;
            return val != null ? new Maybe<string>(val) : Maybe<string>.Undefined;
        }
    }
}
