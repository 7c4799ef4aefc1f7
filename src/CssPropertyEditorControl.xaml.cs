/*
 * Shows the CssPropertySet held in DataContext in one of two tree views, a flat list or one
 * grouped by category, and keeps the tree selection in step with the set's SelectedProperty and
 * with whichever input control has focus. A combo box adds new properties by name through the
 * set's PaneManager, either when a completion item is picked or when Enter is pressed. Format
 * values are edited in modal dialogs run against the application's primary editor, and on
 * confirmation the dialog's XmlFormat is written back to the property. The pane given at
 * construction receives forwarded category expand events and supplies the stylesheet for the
 * auto-number dialog.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using TELTATRO.AppKit;
using TELTATRO.WpfKit;
using Key = System.Windows.Input.Key;
using UserControl = System.Windows.Controls.UserControl;
using TreeView = System.Windows.Controls.TreeView;
using TELTATRO.XmlFormatKit;
using TELTATRO.ThemeEditorKit;
using TELTATRO.XmlStylesEditorKit;

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// CssPropertyEditorControl.xaml 的交互逻辑
	/// </summary>
	public partial class CssPropertyEditorControl : UserControl
	{
		#region Fields

		/// <summary>
		/// Stored as given, possibly null; used only for forwarding expand events and reading the
		/// computed stylesheet.
		/// </summary>
		CssPropertySetPane _propertySetPane;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Write-only switch: true shows the category tree, false the flat list, and ActiveTreeView
		/// reads the visibility set here.
		/// </summary>
		public bool GroupProperties
		{
			set
			{
				if (value)
				{
					PropertiesTreeView.Visibility = Visibility.Collapsed;
					CategoriesTreeView.Visibility = Visibility.Visible;
				}
				else
				{
					CategoriesTreeView.Visibility = Visibility.Collapsed;
					PropertiesTreeView.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// Returns the flat list only when it is visible, and the category tree in every other
		/// case, even if both are collapsed.
		/// </summary>
		public TreeView ActiveTreeView
		{
			get 
			{ 
				if (PropertiesTreeView.Visibility == Visibility.Visible)
				{
					return PropertiesTreeView;
				}
				else
				{
					return CategoriesTreeView;
				}
			}
		}

		#endregion

		#region Construction

		public CssPropertyEditorControl(CssPropertySetPane propertySetPane = null)
		{
			_propertySetPane = propertySetPane;
			InitializeComponent();
		}

		#endregion Construction

		#region 事件回调方法

		// 属性列表的选中项改变
		void PropertiesTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Selecting a group node in the category tree yields a CssPropertyGroup, so the cast
			// gives null and the set's selection is cleared.
			CssPropertySet set = DataContext as CssPropertySet;
			if (set != null)
				set.SelectedProperty = e.NewValue as CssProperty;
		}

		public void CategoriesTreeView_ExpandedChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			this._propertySetPane.CategoriesTreeView_ExpandedChanged(sender, e);
		}

		// 可输入控件获取焦点 触发这个事件
		// 在左边的列表中选中对应的属性
		void Control_GotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			var control = sender as System.Windows.Controls.Control;
			if (control != null && control.DataContext != null)
			{
				// A DataContext that is not a CssProperty gives null here, and
				// GetControlForProperty then returns null, ending the handler.
				CssProperty prop = control.DataContext as CssProperty;

				TreeViewItem treeViewItem = GetControlForProperty(prop);
				if (treeViewItem == null)
					return;

				if (treeViewItem != ActiveTreeView.SelectedItem)
				{
					// Setting IsSelected raises SelectedItemChanged, which updates
					// SelectedProperty; an item already selected raises no event, so the else
					// branch sets it directly.
					if (treeViewItem.IsSelected == false)
					{
						treeViewItem.IsSelected = true;
					}
					else
					{
						// 解决：鼠标连击选择 多选控件，在右边可输入控件输入内容
						// 但是 左边只能选择部分的BUG
						prop.CssPropertySet.SelectedProperty = prop;
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the property is null or its container has not been generated, since
		/// ContainerFromItem gives null for items without a container, such as those in a collapsed
		/// group.
		/// </summary>
		private TreeViewItem GetControlForProperty(CssProperty property)
		{
			if (property == null)
			{
				return null;
			}

			if (ActiveTreeView == PropertiesTreeView)
			{
				return ActiveTreeView.ItemContainerGenerator.ContainerFromItem(property) as TreeViewItem;
			}
			else
			{
				CssPropertyGroup group = null;
				// Only the first group whose Name equals the property's Category is used.
				foreach (CssPropertyGroup i in CategoriesTreeView.Items)
				{
					if (i.Name == property.Category)
					{
						group = i;
						break;
					}
				}

				if (group != null)
				{
					TreeViewItem groupTreeViewItem = CategoriesTreeView.ItemContainerGenerator.ContainerFromItem(group) as TreeViewItem;

					if (groupTreeViewItem != null)
					{
						TreeViewItem treeViewItem = groupTreeViewItem.ItemContainerGenerator.ContainerFromItem(property) as TreeViewItem;
						return treeViewItem;
					}
				}

				return null;
			}
		}

		// 添加新属性
		void AddNewProperty(string propertyName)
		{
			CssPropertySet cssPropertySet = DataContext as CssPropertySet;
			// Blank or whitespace names are ignored; the property is added with a null value and
			// the input is then cleared.
			if (cssPropertySet != null && string.IsNullOrWhiteSpace(propertyName) == false)
			{
				cssPropertySet.PaneManager.TryAddProperty(propertyName, null);
				this.newPropertyDefaultValueComboBox.Text = string.Empty;
			}
		}

		// 键盘输入 或 选择补全选项 添加新的属性 
		void newPropertyDefaultValueComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (e.AddedItems != null && e.AddedItems.Count > 0)
			{
				// A non-string first item becomes null here, which AddNewProperty ignores.
				string propertyName = e.AddedItems[0] as string;
				AddNewProperty(propertyName);
			}
		}

		// 键盘输入后，直接按Enter键 添加新的属性
		void newPropertyDefaultValueComboBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				DefaultValueComboBox comboBox = sender as DefaultValueComboBox;
				// Text with a space is not added: "font-size" is added on Enter, "font size" is
				// not.
				if (comboBox != null
					&& string.IsNullOrWhiteSpace(comboBox.Text) == false
					&& comboBox.Text.Contains(' ') == false )
				{
					AddNewProperty(comboBox.Text.ToString());
				}
			}
		}

		/// <summary>
		/// Reattaches the handler detached in PreviewKeyDown; removing first keeps it from being
		/// attached twice if KeyUp arrives without a matching PreviewKeyDown.
		/// </summary>
		void newPropertyDefaultValueComboBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			this.newPropertyDefaultValueComboBox.SelectionChanged -= newPropertyDefaultValueComboBox_SelectionChanged;
			this.newPropertyDefaultValueComboBox.SelectionChanged += newPropertyDefaultValueComboBox_SelectionChanged;
		}

		void newPropertyDefaultValueComboBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			// 清除提示项
			this.newPropertyDefaultValueComboBox.Text = string.Empty;
		}

		void newPropertyDefaultValueComboBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Detached while a key is down so that selection changes made by the keyboard in the
			// dropdown do not add a property; only mouse picks or Enter do.
			this.newPropertyDefaultValueComboBox.SelectionChanged -= newPropertyDefaultValueComboBox_SelectionChanged;
		}

		// 鼠标点击属性列表
		void PropertiesTreeView_GotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			var treeView = sender as TreeView;
			var csspropertyset = treeView.DataContext as CssPropertySet;

			if (csspropertyset != null)
			{
				// Focusing the tree makes this set's medium the view model's selected medium.
				csspropertyset.ViewModel.SelectedMedium = csspropertyset.Medium;
			}
		}
		#endregion 事件回调方法

		#region 处理dialog的方法

		// 打开编辑模式 打开dialog 选择数值
		void mcFormatDialogButton(object sender, System.Windows.RoutedEventArgs e)
		{
			var button = sender as System.Windows.Controls.Button;
			if (button != null && button.DataContext != null)
			{
				CssProperty prop = button.DataContext as CssProperty;
				if (prop != null)
				{
					// The property's current value pre-fills the dialog.
					string mcFormatValue = prop.Value;

					EditFormatDialog dialog = new EditFormatDialog();
					dialog.XmlFormat = mcFormatValue;

					DialogStartEdit(dialog, prop);
				}
			}
		}

		// 打开编辑模式 打开dialog 选择数值
		void mcAutoNumberFormatDialogButton(object sender, System.Windows.RoutedEventArgs e)
		{
			var button = sender as System.Windows.Controls.Button;
			if (button != null && button.DataContext != null)
			{
				CssProperty prop = button.DataContext as CssProperty;
				if (prop != null)
				{
					string mcAutoNumberFormatValue = prop.Value;

					EditAutoNumberFormatDialog dialog = new EditAutoNumberFormatDialog();
					// Position editing is turned off, and the stylesheet comes from the owning
					// pane's view model.
					dialog.EnablePosition = false;
					dialog.XmlFormat = mcAutoNumberFormatValue;
					dialog.Stylesheet = _propertySetPane.PropertySet.ViewModel.ComputedStylesheet;

					DialogStartEdit(dialog, prop);
				}
			}
		}

		private void DialogStartEdit(Dialog dialog, CssProperty prop)
		{
			// Without a primary editor, no dialog is shown and the property is left unchanged.
			if (TELTATRO.AppKit.Application.Shared.PrimaryEditor != null)
			{
				var result = dialog.Run(TELTATRO.AppKit.Application.Shared.PrimaryEditor);
				// Any result other than Cancel counts as confirmation.
				if (result == System.Windows.Forms.DialogResult.Cancel)
				{
					DialogCancelEdit(dialog);
				}
				else
				{
					DialogEndEdit(dialog, prop);
				}
			}
		}

		private void DialogCancelEdit(Dialog dialog)
		{
			if (dialog != null)
			{
				dialog.CloseDialog(System.Windows.Forms.DialogResult.Cancel);
				dialog.Dispose();
			}
		}

		private void DialogEndEdit(Dialog dialog, CssProperty prop)
		{
			string valueFromDialog = null;

			// The value is read before DialogCancelEdit closes and disposes the dialog; reversing
			// the order would read from a disposed dialog.
			if (dialog is EditFormatDialog)
			{
				var dialogFormat = dialog as EditFormatDialog;
				if(dialogFormat != null)
				{
					valueFromDialog = dialogFormat.XmlFormat;
				}
			}

			if (dialog is EditAutoNumberFormatDialog)
			{
				var dialogFormat = dialog as EditAutoNumberFormatDialog;
				if(dialogFormat != null)
				{
					valueFromDialog = dialogFormat.XmlFormat;
				}
			}

			DialogCancelEdit(dialog);

			// The property is written only when the value differs, so an unchanged confirmation
			// does not run the setter.
			if (prop != null && valueFromDialog != prop.Value)
			{
				prop.Value = valueFromDialog;
			}
		}
				
		#endregion
	}
}
