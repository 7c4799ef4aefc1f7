/*
 * Chooses the DataTemplate for a branding property by its Type. Color, font, label and URL
 * properties each get their own assignable template, and everything else gets GenericTemplate.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
    public class BrandingPropertyTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ColorTemplate { get; set; }
        public DataTemplate GenericTemplate { get; set; }
        public DataTemplate FontTemplate { get; set; }
        public DataTemplate LabelTemplate { get; set; }
        public DataTemplate UrlTemplate { get; set; }

        #region Select Item Template
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            BrandingProperty property = item as BrandingProperty;
            if (property != null)
            {
                // Any other type, and any item that is not a BrandingProperty, falls through to
                // GenericTemplate. A template left unset yields null.
                if (property.Type == BrandingPropertyType.Color)
                {
                    return ColorTemplate;
                }
                else if (property.Type == BrandingPropertyType.Font)
                {
                    return FontTemplate;
                }
                else if (property.Type == BrandingPropertyType.Label)
                {
                    return LabelTemplate;
                }
                else if (property.Type == BrandingPropertyType.Url)
                {
                    return UrlTemplate;
                }
            }

            // Generic Case
            return GenericTemplate;
        }
        #endregion
    }
}
