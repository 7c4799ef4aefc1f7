/*
 * Code-behind for a control whose button edits the conditions of the bound CSS property. It splits
 * the property's inherited value on commas to preselect tags and shows the tag provider's
 * selection dialog. It writes the chosen tags back as the property's value. Nothing changes if the
 * data context is not a CssProperty, no tag provider exists, the dialog is cancelled or the result
 * is null.
 */
using System.Windows;
using System.Windows.Controls;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CssEditorKit;

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// Interaction logic for CssConditionsProperty.xaml
	/// </summary>
	public partial class CssConditionsProperty : UserControl
	{
		public CssConditionsProperty()
		{
			InitializeComponent();
		}

		private void CssConditionsDialogButton_Click(object sender, RoutedEventArgs e)
		{
			var element = sender as FrameworkElement;

			if (element != null && element.DataContext != null)
			{
				var cssProperty = element.DataContext as CssProperty;

				if (cssProperty != null)
				{
					// The dialog starts from the inherited value, so conditions that only come
					// from an ancestor style also show up as selected.
					var orgValue = cssProperty.InheritedValue;

					var tagProvider = TELTATRO.AppKit.Application.Shared.PrimaryEditor.ServiceProvider as IConditionTagProvider;
					if (tagProvider != null)
					{
						bool dialogOk;
						var result = tagProvider.SelectConditionTags(new StringList(orgValue,','), this, out dialogOk);

						if (dialogOk && result != null)
						{
							// For example, the tags A and B are stored as "A, B".
							cssProperty.Value = string.Join(", ",result);
						}
					}
				}
			}
		}
	}
}
