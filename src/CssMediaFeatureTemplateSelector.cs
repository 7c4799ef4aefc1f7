/*
 * Chooses the WPF data template for a media feature value type. The item is read as a
 * CssMediaFeatureType, and each recognised type returns the matching template property set in
 * XAML. An item that is not that enum, including null, is treated as None and gets EmptyTemplate.
 */
using TELTATRO.CssKit;
using System.Windows;
using System.Windows.Controls;

namespace TELTATRO.CatapultWpfKit
{
    public class CssMediaFeatureTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EmptyTemplate { get; set; }
        public DataTemplate BoolTemplate { get; set; }
        public DataTemplate EnumTemplate { get; set; }
        public DataTemplate LengthTemplate { get; set; }
        public DataTemplate NumberTemplate { get; set; }
        public DataTemplate RatioTemplate { get; set; }
        public DataTemplate ResolutionTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Starting at None means that any item failing the type check below takes the None
            // branch.
            CssMediaFeatureType type = CssMediaFeatureType.None;

            if (item != null && item is CssMediaFeatureType) {
                type = (CssMediaFeatureType)item;
            }

            if (type == CssMediaFeatureType.None) {
                return EmptyTemplate;
            }
            else if (type == CssMediaFeatureType.Bool) {
                return BoolTemplate;
            }
            else if (type == CssMediaFeatureType.Enum) {
                return EnumTemplate;
            }
            else if (type == CssMediaFeatureType.Length) {
                return LengthTemplate;
            }
            else if (type == CssMediaFeatureType.Number) {
                return NumberTemplate;
            }
            else if (type == CssMediaFeatureType.Ratio) {
                return RatioTemplate;
            }
            else if (type == CssMediaFeatureType.Resolution) {
                return ResolutionTemplate;
            }

            // Any enum value not matched above also falls back to EmptyTemplate.
            return EmptyTemplate;
        }
    }
}
