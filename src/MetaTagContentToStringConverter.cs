/*
 * A WPF binding converter that turns a MetaTagContentType value into a label for display; it
 * converts in one direction only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultWpfKit {
    public class MetaTagContentToStringConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The empty string is the fallback: null, any other type, or an enum member outside
            // the three cases below all return it.
            var text = string.Empty;
            if (value is MetaTagContentType) {
                switch ((MetaTagContentType)value) {
                    case MetaTagContentType.Text:
                        text = S.Get(240, "Text");
                        break;
                    case MetaTagContentType.EnumCustom:
                        text = S.Get(241, "List");
                        break;
                    case MetaTagContentType.EnumUrl:
                        text = S.Get(242, "File Tags");
                        break;
                }
            }
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // A two-way binding that writes back through this converter will throw, so use it only
            // for one-way display bindings.
            throw new NotImplementedException();
        }
    }
}
