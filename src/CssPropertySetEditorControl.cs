/*
 * Keeps one rule's property panel in step with its view model in both directions. A selection in
 * the flat list or the grouped tree is pushed to the model. Model changes to the active property,
 * medium, scroll position, filter or one-click mode are pushed back to whichever view is showing.
 * The XAML shows the list when GroupProperties is off and the tree when it is on, so selection and
 * scrolling branch on that flag. A value button opens a dedicated dialog or the shared popup; the
 * popup's edit is kept or dropped on close according to dialogChangesAccepted.
 */
namespace TELTATRO.CatapultWpfKit
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using TELTATRO.CoreKit;
	using TELTATRO.CssEditorKit;
	using TELTATRO.CssKit;
	using TELTATRO.WpfKit;
	using CssEditorApi;
	using WpfKit;

	/// <summary>
	/// Control for editing CSS properties. 
	/// </summary>
	public partial class CssPropertySetEditorControl : StyleSetBaseControl
	{
		#region Construction

		public CssPropertySetEditorControl()
		{
			InitializeComponent();
			Loaded += This_Loaded;
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// Escape and Return act only while the popup is open. The flag must be set before IsOpen
		/// goes false, because closing raises Popup_Closed, which reads it.
		/// </summary>
		private void CssPropertySetEditorControl_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				if (popup.IsOpen)
				{
					dialogChangesAccepted = false;
					popup.IsOpen = false;
					return;
				}
			}
			else if (e.Key == Key.Return)
			{
				if (popup.IsOpen)
				{
					dialogChangesAccepted = true;
					popup.IsOpen = false;
				}
			}
		}

		private void This_Loaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire again when the control re-enters the visual tree; the guard stops
			// the model and key handlers from being subscribed twice.
			if (!_loaded)
			{
				if (ViewModel is StyleEditorViewModel styleEditorViewModel)
				{
					styleEditorViewModel.PropertyChanged += ViewModel_PropertyChanged;
				}

				SetAddNewPropertyRowHeight();
				KeyDown += CssPropertySetEditorControl_KeyDown;

				_loaded = true;
			}
		}

		void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (ViewModel != null)
			{
				// A property node sets both category and name. A group node, or a cleared
				// selection where NewValue is null, sets the category to the group's name or null
				// and clears the selected property.
				if (e.NewValue is CssProperty prop)
				{
					ViewModel.ActivePropertyCategory = prop.Category;
					ViewModel.SelectedProperty = prop.Name;
				}
				else
				{
					CssPropertyGroup group = e.NewValue as CssPropertyGroup;
					ViewModel.ActivePropertyCategory = group?.Name;
					ViewModel.SelectedProperty = null;
				}
			}
		}

		void PropertiesView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (PropertiesView != null && ViewModel != null)
			{
				List<string> propertyNames = new List<string>();
				foreach (CssProperty prop in PropertiesView.SelectedItems)
				{
					// Rows collapsed through the Visible binding are left out of the names passed
					// to the model, except the one matching SelectedProperty.
					if (prop.Visible || prop.Name == ViewModel.SelectedProperty)
					{
						propertyNames.Add(prop.Name);
					}
				}

				ViewModel.SetSelectedProperties(propertyNames);
			}
		}

		private ListViewItem GetListViewItemForProperty(CssProperty property)
		{
			if (property == null)
				return null;

			// Returns null when no container has been generated for the item yet.
			return PropertiesView.ItemContainerGenerator.ContainerFromItem(property) as ListViewItem;
		}

		private TreeViewItem GetTreeViewItemForProperty(CssProperty property, bool forceGroupExpand = false)
		{
			if (property == null)
				return null;

			// The group is found by matching its name to the property's category. Without a match,
			// or without a group container, the result is null.
			CssPropertyGroup group = property.PropertySet.PropertyGroups.FirstOrDefault((x) => x.Name == property.Category);
			if (group != null)
			{
				TreeViewItem groupItem = CategoriesView.ItemContainerGenerator.ContainerFromItem(group) as TreeViewItem;
				if (groupItem != null)
				{
					if (forceGroupExpand)
					{
						// Setting the model flag expands the tree item through the TwoWay
						// IsExpanded binding; the UpdateLayout call below then creates the child
						// containers that the lookup needs.
						group.IsExpanded = true;
					}

					// Force load child nodes.
					groupItem.UpdateLayout();

					return groupItem.ItemContainerGenerator.ContainerFromItem(property) as TreeViewItem;
				}
			}

			return null;
		}

		/// <summary>
		/// Select a specific property. Group or category (optional) is required in order to
		/// load the right property when grouping is turned on.
		/// </summary>
		/// <param name="propertyName"></param>
		/// <param name="category"></param>
		public void SelectProperty(string propertyName, bool activateControl = false, string category = null)
		{
			// A "$multiple$" name is ignored, so the current selection stays as it is.
			if (propertyName != "$multiple$")
			{
				// The category narrows the lookup only when grouping is on; otherwise the group
				// passed is null.
				string group = (ViewModel.GroupProperties) ? category : null;
				var prop = PropertySet.GetProperty(propertyName, group);
				this.SelectProperty(prop, activateControl);
			}
		}

		public override void SelectProperty(CssProperty prop, bool activateControl = false)
		{
			if (ViewModel.GroupProperties)
			{
				TreeViewItem selItem;

				// A null property deselects the tree's current item. It is looked up first as a
				// property inside its expanded group, then as a group container.
				if (prop == null)
				{
					object selectedObject = CategoriesView.SelectedItem;
					if (selectedObject != null)
					{
						TreeViewItem selItem1 = GetTreeViewItemForProperty(selectedObject as CssProperty, true);
						if (selItem1 != null)
						{
							selItem1.IsSelected = false;
						}
						else
						{
							TreeViewItem selItem2 = CategoriesView.ItemContainerGenerator.ContainerFromItem(selectedObject) as TreeViewItem;
							if (selItem2 != null)
							{
								selItem2.IsSelected = false;
							}
						}
					}
					return;
				}
				
				selItem = GetTreeViewItemForProperty(prop, true);
				if (selItem != null)
				{
					if (selItem != CategoriesView.SelectedItem)
					{
						// Setting IsSelected raises TreeView_SelectedItemChanged, which updates
						// the model. An item that is already selected raises nothing, so the model
						// is set directly.
						if (!selItem.IsSelected)
						{
							selItem.IsSelected = true;
						}
						else
						{
							this.ViewModel.SelectedProperty = prop?.Name;
						}
					}
							
					if (activateControl)
					{
						this.FocusPropertyControl(selItem, true);
					}

					return;
				}
			}
			else
			{

				if (prop == null)
				{
					this.PropertiesView.SelectedItem = null;
					return;
				}

				ListViewItem item = this.GetListViewItemForProperty(prop);
				if (item != null)
				{
					// If the model already lists this property, the list selection is left alone,
					// so a model-driven call keeps an existing multi-selection.
					if (!this.ViewModel.SelectedProperties.Contains(prop.Name))
					{
						if (!item.IsSelected)
						{
							// Clearing first makes the row the only selected one; the change
							// reaches the model through PropertiesView_SelectionChanged.
							this.PropertiesView.SelectedItems.Clear();
							item.IsSelected = true;
						}
						else
						{
							this.ViewModel.SelectedProperty = prop?.Name;
						}
					}

					if (activateControl)
					{
						FocusPropertyControl(item, true);
					}

					return;
				}
			}
		
		}

		private void ItemsView_GotFocus(object sender, RoutedEventArgs e)
		{
			var ctrl = sender as FrameworkElement;
			if (ctrl != null && ctrl.DataContext != null)
			{
				// The sender's DataContext is the bound property set. Focus in either view makes
				// this set's medium and its selector the model's selection.
				CssPropertySet propSet = ctrl.DataContext as CssPropertySet;
				if (propSet != null && propSet.ViewModel != null)
				{
					propSet.ViewModel.SelectedMedium = propSet.Medium;
					propSet.ViewModel.SelectionType = CssEditorSelectionType.Selector;
				}
			}
		}

		private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// The flag is true only around the assignment, so a ScrollPosition notification raised
			// during it is ignored rather than scrolling this view back.
			if (ViewModel != null && e.VerticalChange != 0)
			{
				_isUserScrolling = true;
				ViewModel.ScrollPosition = e.VerticalOffset;
				_isUserScrolling = false;
			}
		}

		/// <summary>
		/// The new property UI should collapse if the user is not allowed to add new properties.
		/// </summary>
		private void SetAddNewPropertyRowHeight()
		{
			if (this.controlGrid != null && this.controlGrid.RowDefinitions != null && this.controlGrid.RowDefinitions.Count > 0)
			{
				// Example: CanAddNewProperty true gives a 32-pixel first row; false or anything
				// else gives 0, which collapses the add-property row.
				int newHeight = (PropertySet.CanAddNewProperty == true) ? 32 : 0;
				var newPropertyGridLength = new GridLength(newHeight);
				this.controlGrid.RowDefinitions[0].Height = newPropertyGridLength;
			}
		}

		public void SetScrollPosition(double position)
		{
			ScrollViewer scrollViewer;

			if (ViewModel.GroupProperties)
			{
				// These names must match the x:Name values in the XAML templates, or FindName
				// returns null and nothing scrolls.
				scrollViewer = CategoriesView.Template.FindName("_tv_scrollviewer_", CategoriesView) as ScrollViewer;
			}
			else
			{
				scrollViewer = PropertiesView.Template.FindName("_lv_scrollviewer_", PropertiesView) as ScrollViewer;
			}

			if (scrollViewer != null && scrollViewer.VerticalOffset != position)
			{
				scrollViewer.ScrollToVerticalOffset(position);
			}
		}

		protected void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (ViewModel == null)
			{
				return;
			}

			if (e.PropertyName == "ScrollPosition")
			{
				if (_isUserScrolling == true)
				{
					return;
				}

				this.SetScrollPosition(this.ViewModel.ScrollPosition);
				return;
			}

			if (e.PropertyName == "ActiveProperty")
			{
				// Every panel hears this change; only the panel whose selector is selected in the
				// model moves its selection and focuses the control.
				if (this.ViewModel.SelectedSelector == PropertySet.Selector)
				{
					this.SelectProperty(PropertySet.ActiveProperty, true, ViewModel.ActivePropertyCategory);
				}

				return;
			}
			else if (e.PropertyName == "SelectedMedium")
			{
				// Another medium is now selected, so this panel asks to drop its own selection.
				if (CssMedium.KeyEquals(ViewModel.SelectedMedium, PropertySet.Medium) == false)
				{
					this.SelectProperty(null, activateControl: false, category: ViewModel.ActivePropertyCategory);
				}
				return;
			}
			else if (e.PropertyName == "PropertyFilter")
			{
				SetAddNewPropertyRowHeight();
				return;
			}
			else if (e.PropertyName == "OneClickPropertySetMode")
			{
				// Leaving one-click mode closes an open popup, which in turn runs Popup_Closed.
				if (popup.IsOpen && ViewModel.OneClickPropertySetMode == false)
				{
					popup.IsOpen = false;
				}

				return;
			}


		}

		private void CategoriesView_KeyDown(object sender, KeyEventArgs e)
		{
			var group = CategoriesView.SelectedItem as CssPropertyGroup;

			// Return toggles a group's expansion; on a property row it does nothing.
			if (e.Key == Key.Return)
			{
				if (group != null)
				{
					group.IsExpanded = !group.IsExpanded;
				}
			}
		}
		private void Popup_Closed(object sender, EventArgs e)
		{
			// This runs on every close: OK, Cancel, Escape, Return, or a click outside, since
			// StaysOpen is false. A click outside leaves the flag at the true set when the popup
			// opened, so the edit is kept.
			if (ViewModel != null)
			{
				ViewModel.EndDialogOperation(dialogChangesAccepted);
				ViewModel.OneClickPropertySetMode = false;
			}
		}

		/// <summary>
		/// Invoke a popup (or a dialog) control when the input value button is clicked.
		/// </summary>
		/// <param name="prop"></param>
		/// <param name="placementTarget"></param>
		protected override void SetActivePopup(CssProperty prop, UIElement placementTarget)
		{
			if (prop != null)
			{
				bool setFocus = true;

				// Checks run in order, so a property name such as font-family wins over a type
				// check. Dialog paths refocus the clicked button; the popup path keeps focus
				// inside the popup.
				if (prop.Name == "font-family")
				{
					ActivateFontEditor(prop, placementTarget);
				}
				else if (prop.Type == "variable")
				{
					ActivateVariableDialog(prop);
				}
				else if (prop.Type == "mcImageUrl")
				{
					ActivateImageDialog(prop);
				}
				else if (prop.Name == "mc-auto-number-format")
				{
					ActivateAutoNumberFormatDialog(prop);
				}
				else if (prop.Name == "mc-conditions")
				{
					ActivateConditionsDialog(prop);
				}
				else if (prop.Name == "mc-format")
				{
					ActivateFormatDialog(prop);
				}
				else
				{
					popupContentControl.DataContext = prop;
					popupContentControl.ValueResolver = prop;
					popup.IsOpen = true;
					// Raising this notification makes the popup's bindings read the resolved value
					// of the newly bound property.
					prop.InvokePropertyChanged("ResolvedComputedValue");
					popupContentControl.Focus();

					if (prop.Type == "enum")
					{
						ViewModel.OneClickPropertySetMode = true;
						popupContentControl.Activate();
					}

					// The operation started here is ended in Popup_Closed. Accepting is the
					// default until Escape or Cancel clears it.
					this.ViewModel.StartDialogOperation();
					dialogChangesAccepted = true;

					setFocus = false;
				}

				if (setFocus)
				{
					placementTarget?.Focus();
				}
			}
		}

		private void DialogCancelClick(object sender, RoutedEventArgs e)
		{
			dialogChangesAccepted = false;
			popup.IsOpen = false;
		}

		private void DialogOkClick(object sender, RoutedEventArgs e)
		{
			dialogChangesAccepted = true;
			popup.IsOpen = false;
		}

		private void ControlGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Set keyboard focus on the grid so that PreviewKeyDown events are handled by the control.
			if (!controlGrid.IsKeyboardFocusWithin)
			{
				// A Grid is not focusable by default, so Focus would fail without this.
				controlGrid.Focusable = true;
				controlGrid.Focus();
			}
		}

		private void inputPopupButton_Click(object sender, RoutedEventArgs e)
		{
			// Closing an open popup first runs Popup_Closed, which ends its dialog operation
			// before a new one starts.
			if (popup.IsOpen)
			{
				popup.PlacementTarget = null;
				popup.IsOpen = false;
			}

			FrameworkElement ctrl = sender as FrameworkElement;

			if (ViewModel != null)
			{
				ViewModel.SelectionType = CssEditorSelectionType.List;
			}

			if (ctrl != null && ctrl.DataContext != null)
			{
				// The button's DataContext is the row's CssProperty, set by the value template.
				var prop = ctrl.DataContext as CssProperty;
				this.SetActivePopup(prop, ctrl);
			}
		}

		#endregion

		/// <summary>
		/// True only while a user scroll is being written to the model.
		/// </summary>
		private bool _isUserScrolling;

		/// <summary>
		/// Read in Popup_Closed to decide whether the popup's edit is kept.
		/// </summary>
		bool dialogChangesAccepted;

		private void popupContentControl_OnDialogIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// While the popup's content shows its own dialog, the popup stays open at zero height.
			// A NaN height returns it to automatic sizing afterwards.
			if ((bool)e.NewValue)
			{
				popup.StaysOpen = true;
				popup.Height = 0;
			}
			else
			{
				popup.StaysOpen = false;
				popup.Height = double.NaN;
			}
		}
	}
}
