/*
 * Chooses the WPF data template for a style property by comparing its Type string against fixed
 * values. Each matching value returns its template property. Items that are not IStyleProperty, a
 * null Type, "Custom" and any unmatched string all get StringTemplate.
 */
using TELTATRO.CommonInterfacesKit;
using System.Windows;
using System.Windows.Controls;

namespace TELTATRO.CatapultWpfKit
{
    public class CssVariableTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StringTemplate { get; set; }
        public DataTemplate ColorTemplate { get; set; }
        public DataTemplate FontFamilyTemplate { get; set; }
        public DataTemplate BackgroundTemplate { get; set; }
        public DataTemplate ImageUrlTemplate { get; set; }
        public DataTemplate BorderTemplate { get; set; }
        public DataTemplate LengthTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The `as` cast yields null for other item types, so the first branch handles them as
            // well.
            var styleProp = item as IStyleProperty;

            if (styleProp == null || styleProp.Type == null || styleProp.Type == "Custom") {
                return StringTemplate;
            }
            else if (styleProp.Type == "color") {
                return ColorTemplate;
            }
            else if (styleProp.Type == "mcImageUrl") {
                return ImageUrlTemplate;
            }
            else if (styleProp.Type == "enum-length") {
                return LengthTemplate;
            }
            else if (styleProp.Type == "font") {
                return FontFamilyTemplate;
            }

            return StringTemplate;
        }
    }
}
