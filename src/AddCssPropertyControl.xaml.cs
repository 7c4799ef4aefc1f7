/*
 * A combo box where the user picks or types a CSS property name and adds it to the
 * IStylePropertySet bound as DataContext. A dropdown selection while the list is open, or Return
 * with typed text, calls TryAddNewProperty. That method picks a starting value (source, then
 * default, then "inherit"), asks the view model to add the property and raises the bubbling
 * SelectionChanged event. The key and focus handlers detach the selection handler and attach it
 * again so that arrow keys or cleared text do not add a property by accident.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.WpfKit;

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// Interaction logic for AddCssPropertyControl.xaml
	/// </summary>
	public partial class AddCssPropertyControl : UserControl
	{
		/// <summary>
		/// Bubbles, so parent elements can react after each add attempt, whether or not it
		/// succeeded.
		/// </summary>
		public static readonly RoutedEvent SelectionChangedEvent
			= EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AddCssPropertyControl));

		public event RoutedEventHandler SelectionChanged
		{
			add { AddHandler(SelectionChangedEvent, value); }
			remove { RemoveHandler(SelectionChangedEvent, value); }
		}

		public IStylePropertySet StylePropertySet
		{
			get
			{
				return DataContext as IStylePropertySet;
			}
		}

		public IStyleEditorViewModel ViewModel
		{
			get
			{
				return StylePropertySet?.ViewModel;
			}
		}

		#region Construction

		public AddCssPropertyControl()
		{
			this.InitializeComponent();
		}

		#endregion Construction

		private void newPropertyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only selections made while the dropdown is open count, so selections made by typing
			// or keyboard moves in a closed box add nothing; a non-string item reaches
			// TryAddNewProperty as null.
			if (
				e.AddedItems != null
				&& e.AddedItems.Count > 0
				&& this.newPropertyComboBox.IsDropDownOpen
				)
			{
				var cssPropertyName = e.AddedItems[0] as string;

				this.TryAddNewProperty(cssPropertyName);
			}
		}

		private void newPropertyComboBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// Prevents selecting wrong item from dropdown list
			this.newPropertyComboBox.SelectionChanged -= this.newPropertyComboBox_SelectionChanged;
			// Clearing the text can change the selection, so the handler is detached meanwhile and
			// the clear adds nothing.
			this.newPropertyComboBox.Text = string.Empty;
			this.newPropertyComboBox.SelectionChanged += this.newPropertyComboBox_SelectionChanged;
		}

		private void newPropertyComboBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Return adds whatever text was typed, even a name that is not in the list; blank text
			// is ignored.
			if (e.Key == Key.Return)
			{
				var box = sender as ComboBox;
				if (box != null
					&& !string.IsNullOrWhiteSpace(box.Text)
					)
				{
					this.TryAddNewProperty(box.Text);
				}
			}
		}

		private void newPropertyComboBox_KeyUp(object sender, KeyEventArgs e)
		{
			// Prevents selecting wrong item from dropdown list
			this.newPropertyComboBox.SelectionChanged -= this.newPropertyComboBox_SelectionChanged;
			// Removing and then adding again leaves exactly one subscription, whether or not
			// PreviewKeyDown had detached it.
			this.newPropertyComboBox.SelectionChanged += this.newPropertyComboBox_SelectionChanged;
		}

		private void newPropertyComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Prevents selecting wrong item from dropdown list
			this.newPropertyComboBox.SelectionChanged -= this.newPropertyComboBox_SelectionChanged;

			if (e.Key == Key.Down)
			{
				var box = sender as ComboBox;

				if (box != null)
				{
					// Marking Down as handled stops the default move of the selection and opens
					// the list instead.
					e.Handled = true;
					box.IsDropDownOpen = true;
				}
			}
		}

		private bool TryAddNewProperty(string propertyName)
		{
			// Without a DataContext of the right type, it returns false and raises no event.
			if (this.ViewModel == null
				|| this.StylePropertySet == null)
				return false;

			// Keeps the view model's selected selector in step with this set's selector, but only
			// when this set's selector is not blank.
			if (!this.StylePropertySet.Selector.IsNullOrWhiteSpace()
				&& this.StylePropertySet.Selector != this.ViewModel.SelectedSelector)
			{
				this.ViewModel.SelectedSelector = this.StylePropertySet.Selector;
			}

			// Prevents selecting wrong item from dropdown list
			var typedText = this.newPropertyComboBox.Text;
			this.newPropertyComboBox.SelectionChanged -= this.newPropertyComboBox_SelectionChanged;

			// Default unset
			this.newPropertyComboBox.IsDefault = false;

			// Set the value that will be added
			// 1. Get from source
			CssExpressionItem contextProperty = this.ViewModel.GetValue(this.StylePropertySet.Medium, propertyName, false);
			var sourceValue = contextProperty?.Value;

			// 2. Check if the property has a default value
			var cssPropertyDefaultValue = CssProperty.GetDefaultValue(propertyName);
			var inheritingValue = cssPropertyDefaultValue?.ToString();

			// Take them in order: source > default > 'inherit'
			string initialValue;
			// Example: a blank source value and a property with no default give "inherit"; a blank
			// source value with a default uses the default's ToString().
			if (!sourceValue.IsNullOrWhiteSpace())
			{
				initialValue = sourceValue;
			}
			else if (!inheritingValue.IsNullOrWhiteSpace())
			{
				initialValue = inheritingValue;
			}
			else
			{
				initialValue = @"inherit";
			}

			var editor = this.ViewModel.AcquireEditor(this.StylePropertySet.SourceUrl);
			var success = this.ViewModel.TryAddProperty(propertyName, initialValue, this.StylePropertySet.Selector, this.StylePropertySet.Medium, editor, this.StylePropertySet.CssRuleset);

			// On failure, the typed text is restored, the box gets focus again and becomes the
			// default button, so the user can correct the text and press Return.
			if (!success)
			{
				this.newPropertyComboBox.IsDefault = true;
				this.newPropertyComboBox.Focus();
				this.newPropertyComboBox.Text = typedText;
			}

			// Enable handling when the list is dropping down again
			this.newPropertyComboBox.SelectionChanged += this.newPropertyComboBox_SelectionChanged;

			if (success
				&& this.StylePropertySet != null)
			{
				this.StylePropertySet.ActiveProperty = propertyName;
			}

			// Raised after both success and failure, as long as the DataContext check passed.
			this.RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));

			return success;
		}
	}
}
