/*
 * Picks the editor template for a CSS declaration row from the item's PropertyType string.
 * StringItemTemplate is the fallback for anything it does not recognise. Templates come in through
 * the settable properties, and a property left unset makes SelectTemplate return null for the
 * types mapped to it.
 */
using TELTATRO.CssKit;
using System.Windows;
using System.Windows.Controls;

namespace TELTATRO.CatapultWpfKit
{
    public class CssDeclarationTemplateSelector : DataTemplateSelector
    {
        #region Templates
        public DataTemplate ColorTemplate { get; set; }
        public DataTemplate ImageListTemplate { get; set; }
        public DataTemplate EnumTemplate { get; set; }
        public DataTemplate GradientTemplate { get; set; }
        public DataTemplate BackgroundTemplate { get; set; }
        public DataTemplate CssBorderTemplate { get; set; }
        public DataTemplate CssLengthTemplate { get; set; }
        public DataTemplate CssFontTemplate { get; set; }
        public DataTemplate CssFontFamilyTemplate { get; set; }
        public DataTemplate TextEnumTemplate { get; set; }
        public DataTemplate StringItemTemplate { get; set; }
        public HierarchicalDataTemplate GroupTemplate { get; set; }
        public HierarchicalDataTemplate LabelTemplate { get; set; }
        #endregion

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not a CssDeclarationItem, including null, fail this cast and take the
            // string template below.
            CssDeclarationItem propVar = item as CssDeclarationItem;

            if (propVar == null)
            {
                // Lower level than the property name, use the plain string template
                return StringItemTemplate;
            }

            // Each branch compares PropertyType by exact, case-sensitive string equality, so a
            // value such as "Color" matches no branch and falls through to StringItemTemplate.
            if (propVar.PropertyType == "color")
            {
                return ColorTemplate;
            }
            else if (propVar.PropertyType == "image")
            {
                return ImageListTemplate;
            }
            else if (propVar.PropertyType == "enum")
            {
                return EnumTemplate;
            }
            else if (propVar.PropertyType == "gradient")
            {
                return GradientTemplate;
            }
            else if (propVar.PropertyType == "composite" && propVar is CssBackgroundDeclarationItem)
            {
                // A "composite" type gets the background template only when the item is a
                // CssBackgroundDeclarationItem; any other composite item matches no later branch
                // and ends at StringItemTemplate.
                return BackgroundTemplate;
            }
            else if (propVar.PropertyType == "border" || propVar.PropertyType == "composite-border")
            {
                return CssBorderTemplate;
            }
            else if (propVar.PropertyType == "length" || propVar.PropertyType == "enum-length" || propVar.PropertyType == "composite-enum-length")
            {
                // Plain lengths and both enum-length forms share one length editor.
                return CssLengthTemplate;
            }
            else if (propVar.PropertyType == "font-dropdown")
            {
                // "font-dropdown" selects CssFontTemplate while "font" selects
                // CssFontFamilyTemplate, so the two names cross over.
                return CssFontTemplate;
            }
            else if (propVar.PropertyType == "font")
            {
                return CssFontFamilyTemplate;
            }
            else if (propVar.PropertyType == "composite-enum")
            {
                return TextEnumTemplate;
            }

            return StringItemTemplate;
        }
    }
}
