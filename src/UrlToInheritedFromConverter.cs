/*
 * Builds the caption that shows where an inherited meta value comes from, listing a converted name
 * for each source URL. It works one way only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit {
    public class UrlToInheritedFromConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is Maybe<List<IUrl>>) {
                var maybeUrls = (Maybe<List<IUrl>>)value;
                // An undefined Maybe gets a message saying the files take their values from
                // different places, and a defined one is unwrapped to its list.
                if (!maybeUrls.IsDefined) {
                    return S.Get(239, "Files take their values from different places");
                }
                value = maybeUrls.Value;
            }
            var list = value as List<IUrl>;
            // Null input, non-list input and empty lists produce no caption.
            if (list == null || list.Count == 0) {
                return null;
            }
            // Each URL is passed through UrlToFileTypeConverter and the results are joined with
            // commas, so two URLs give "Value is taken from A, B".
            var fileTypes = list.Select(x => UrlToFileTypeConverter.Convert(x) as string);
            return String.Format(S.Get(238, "Value is taken from {0}"), String.Join(", ", fileTypes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
