/*
 * Bridges a binding between a bare CatapultTargetFile and its Maybe wrapper. Convert wraps a file
 * and turns a null source into Maybe.Null, and ConvertBack unwraps a Maybe back to its Value.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultWpfKit {
    /// <summary>
    /// Converts Maybe<CatapultTargetFile> to CatapultTargetFile and vice versa
    /// </summary>
    public class CatapultTargetFileToMaybeConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null) {
                return Maybe<CatapultTargetFile>.Null;
            }

            // Any other non-null type yields plain null rather than a Maybe, unlike the null case
            // above.
            var file = value as CatapultTargetFile;
            if (file == null) {
                return null;
            }

            return new Maybe<CatapultTargetFile>(file);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            Maybe<CatapultTargetFile> maybe;
            if (value is Maybe<CatapultTargetFile>) {
                maybe = (Maybe<CatapultTargetFile>)value;
            } else {
                return null;
            }
            return maybe.Value;
        }
    }
}
