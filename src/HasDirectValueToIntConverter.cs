/*
 * Maps a three-state Maybe<bool> to a radio-button index and back: 0 for false, 1 for true and 2
 * otherwise. ConvertBack turns 0 and 1 into False or True and every other input into Undefined.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultWpfKit {
    public class HasDirectValueToIntConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is Maybe<bool>) {
                Maybe<bool> val = (Maybe<bool>)value;
                if (Maybe.IsFalse(val)) {
                    return 0;
                } else if (Maybe.IsTrue(val)) {
                    return 1;
                }
            }
            // Reached both for input that is not a Maybe<bool> and for a Maybe that is neither
            // true nor false.
            return 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is int) {
                int radioId = (int)value;
                if (radioId == 0) {
                    return Maybe.False;
                } else if (radioId == 1) {
                    return Maybe.True;
                }
            }
            return Maybe<bool>.Undefined;
        }
    }
}
