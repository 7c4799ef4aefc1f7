/*
 * A multi-binding converter that decides whether a style tree node's expander shows. values[0]
 * must be an XmlStyleNode and values[1] a Medium, or the result is null. The expander is hidden
 * when there are no children, when the only child is a property container, or when no child other
 * than a container is visible in the medium. Hidden, unlike Collapsed, keeps the expander's layout
 * space.
 */
using System;
using System.Linq;
using TELTATRO.CssEditorKit;
using TELTATRO.XmlStylesKit;

namespace TELTATRO.CatapultWpfKit
{
	public class XmlNodeExpanderVisibilityConverter : System.Windows.Data.IMultiValueConverter
	{
		#region IMultiValueConverter implementation

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Medium selectedMedium;
			var xmlStyleNode = values[0] as XmlStyleNode;
			if (xmlStyleNode != null)
			{
				object medium = values[1];

				if (medium is Medium)
					selectedMedium = (Medium)medium;
				else
					return null;
			}
			else
				return null;

			if (xmlStyleNode.Children.Count == 0)
			{
				return System.Windows.Visibility.Hidden;
			}

			// One property container alone carries no child nodes worth expanding.
			if (
				xmlStyleNode.Children.Count == 1
				&& xmlStyleNode.Children.FirstOrDefault() is XmlStylePropertyContainerNode
				)
			{
				return System.Windows.Visibility.Hidden;
			}

			// Only Children of a property container and parent themselves of invisible nodes (without children)
			if (!xmlStyleNode.Children.Any(x => !(x is XmlStylePropertyContainerNode) && x.IsVisibleInMedium(selectedMedium)))
			{
				return System.Windows.Visibility.Hidden;
			}

			return System.Windows.Visibility.Visible;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion IMultiValueConverter implementation
	}
}
