using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TELTATRO.CssEditorKit;
using TELTATRO.WpfKit;

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// Provides various helper methods that support the UI for editing styles.
	/// </summary>
	public static class StyleEditorHelper
	{
		/// <summary>
		/// Methode for selecting a property on a style. Encapslates a fix for a MWF bug, that will close drop downs
		/// when a property is selected.
		/// </summary>
		/// <param name="selectProperty">Method for selecting the property.</param>
		/// <param name="element">Form element where the mouse was performed, and which possibly will be removed
		/// due to a new binding of selection (and source data items).</param>
		/// <param name="property">Style property to be selected.</param>
		/// <example>
		/// <![CDATA[
		///   StyleEditorHelper.SelectPropertyAndMaintainDropDownState((p,b)=>this.SelectStyleProperty(p,true),e.OriginalSource as FrameworkElement,p);
		/// ]]>
		/// </example>
		public static void SelectPropertyAndMaintainDropDownState(Action<CssProperty,bool> selectProperty,FrameworkElement element,CssProperty property)
		{
			if (element is TextBox || element is IntegerUpDown)
			{
				// just select it, since text boxes will keep there settings in the view model
				selectProperty(property,false);

				return;
			}
			else if(element is ComboBox)
			{
				var comboBox = element as ComboBox;
				var isDropDownOpen = comboBox.IsDropDownOpen;

				selectProperty(property, false);

				(element as ComboBox).IsDropDownOpen = isDropDownOpen;

				return;
			}
			else if (element is IComboProperty)
			{
				var comboProperty = (element as IComboProperty);
				var isDropDownOpen = comboProperty.Combo.IsDropDownOpen;

				selectProperty(property, false);

				comboProperty.Combo.IsDropDownOpen = isDropDownOpen;
				
				return;
			}
			else if(element is BorderProperty)
			{
				var borderProperty = element as BorderProperty;
				var sBoxIsDropDownOpen = borderProperty.StyleComboBox.IsDropDownOpen;
				var widthIsDropDownOpen = borderProperty.WidthControl.Combo.IsDropDownOpen;
				var colorIsDropDownOpen = borderProperty.ColorControl.Combo.IsDropDownOpen;

				selectProperty(property, false);

				borderProperty.StyleComboBox.IsDropDownOpen = sBoxIsDropDownOpen;
				borderProperty.WidthControl.Combo.IsDropDownOpen = widthIsDropDownOpen;
				borderProperty.ColorControl.Combo.IsDropDownOpen = colorIsDropDownOpen;

				return;
			}

			// as a default is just select, it should be a text box
			selectProperty(property,false);

		}
		/// <summary>
		/// Gets the UI element to be used to set the focus on,
		/// basically element in the ValueControlContainer ([TELTATRO.CatapultWpfKit.CSSEditor]:StylePropertyControl).
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static UIElement GetElementFrom(UIElement source)
		{
			if (source == null)
				return null;

			for (int childIndex = 0; childIndex < VisualTreeHelper.GetChildrenCount(source); childIndex++)
			{
				var nextSource = VisualTreeHelper.GetChild(source, childIndex) as UIElement;
				if (nextSource != null)
				{

					// check if the nextSource is instance of value control
					if (IsValueControl(nextSource))
					{
						return nextSource;
					}

					// is not a value control, dive deeper into the children
					var retElement = GetElementFrom(nextSource);
					if (retElement != null && IsValueControl(retElement))
					{
						if (retElement is ColorProperty)
						{
							return (retElement as ColorProperty).Combo;
						}
						return retElement;
					}
				}
			}

			return null;
		}
		/// <summary>
		/// Checks whether the element is a element supposed to be in the StylePropertyControl.
		/// </summary>
		/// <param name="element">The element to check.</param>
		/// <returns></returns>
		public static bool IsValueControl(UIElement element)
		{
			if (element is ComboBox
			    || element is TextBox
			    || element is ColorProperty
			    || element is ImageProperty
			    || element is BorderProperty
			    || element is LengthProperty
			    || element is IntegerUpDown
			    || element is CssConditionsProperty)
				return true;

			return false;
		}
		/// <summary>
		/// Shampages and Stylebrowser activation. Already focus the UI elements
		/// that are supposed to be focused anyway without any precondition.
		/// </summary>
		/// <param name="control"></param>
		/// <param name="openDropDowns"></param>
		public static void ActivatePropertyControl(Control control, bool openDropDowns)
		{
			var cssProperty = control.DataContext as StyleProperty;
			var isColorProperty = false;
			if (cssProperty != null && cssProperty.Name.Contains("color"))
			{
				isColorProperty = true;
			}
			var pUIElement = control as UIElement;
			if (pUIElement != null)
			{
				var elementFrom = StyleEditorHelper.GetElementFrom(pUIElement);
				if (elementFrom != null)
				{
					elementFrom.Focusable = true;
					elementFrom.Focus();
					var elementFromCombo = elementFrom as ComboBox;
					if (elementFromCombo != null
						&& openDropDowns
						&& !isColorProperty)
					{
						elementFromCombo.IsDropDownOpen = true;
					}
					var elementFromTextBox = elementFrom as TextBox;
					if (elementFromTextBox != null)
					{
						elementFromTextBox.SelectionStart = 0;
						elementFromTextBox.SelectionLength = elementFromTextBox.Text.Length;
					}
				}
				else
				{
					pUIElement.Focus();
				}
			}
		}
	}
}
