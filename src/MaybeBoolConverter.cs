/*
 * Converts Maybe<bool> to a nullable bool for binding, with undefined becoming null, and turns a
 * bool back into a defined Maybe. Any non-bool input, including null, converts back as Undefined.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultWpfKit {
    public class MaybeBoolConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            Maybe<bool> val;
            if (value is Maybe<bool>) {
                val = ((Maybe<bool>)value);
            } else {
                // Values that are not Maybe<bool> pass through unchanged.
                return value;
            }
            return (val.IsDefined ? val.Value : (bool?)null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is bool) {
                return new Maybe<bool>((bool)value);
            }
            return Maybe<bool>.Undefined;
        }
    }
}
