/*
 * Chooses between a composite and a single-value template for a property row. Background, font and
 * composite-length properties, including any subclasses, get CompositePropertyTemplate. Everything
 * else, including null and items that are not a CssProperty, gets SinglePropertyTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace TELTATRO.CatapultWpfKit
{
    public class CssPropertyTypeTemplateSelector : DataTemplateSelector
    {
        #region Templates
        public DataTemplate SinglePropertyTemplate { get; set; }
        public DataTemplate CompositePropertyTemplate { get; set; }
        #endregion

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            CssProperty prop = item as CssProperty;
            if (prop == null)
            {
                return SinglePropertyTemplate;
            }

            if (prop is CssBackgroundProperty || prop is CssFontProperty || prop is CssCompositeLengthProperty)
            {
                return CompositePropertyTemplate;
            }
            else
            {
                return SinglePropertyTemplate;
            }
        }
    }
}
