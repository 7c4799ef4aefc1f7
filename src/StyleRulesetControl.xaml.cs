/*
 * Edits one style ruleset's CSS properties in place. Property values change through a shared popup
 * or through dedicated dialogs, and new properties are added with an editable combo box. Deletes,
 * pastes, undo and redo go to the editor that owns the ruleset's source. The ruleset comes from
 * the DataContext, and changes go back through ViewModel calls that take an editor from
 * AcquireEditor, often followed by SaveEditor. The popup edits a scratch copy (_tempProperty), and
 * AcceptValueFromPopup copies the value into _activeProperty, so SetActivePopup must run first.
 * OneClickPropertySetMode is turned on for enum properties and cleared when the popup closes; it
 * decides whether the combo box or the scratch copy supplies the accepted value.
 */
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.ControlsKit;
using TELTATRO.CssEditorApi;
using TELTATRO.CssKit;
using TELTATRO.WpfKit.Extensions;
using TELTATRO.XmlKit;
using TELTATRO.XmlStylesKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TELTATRO.WpfKit;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Xml.Xsl;
using System.IO;
using System.Windows.Media.TextFormatting;
using System.Xml.Schema;
using System.Xml;
using Point = System.Windows.Point;

namespace TELTATRO.CatapultWpfKit
{
	public partial class StyleRulesetControl : StyleSetBaseControl
	{
		/// <summary>
		/// Null whenever the DataContext is anything other than a StyleRuleset, which is why
		/// handlers test it before use.
		/// </summary>
		public StyleRuleset Ruleset
		{
			get { return this.DataContext as StyleRuleset; }
		}

		public StyleRulesetControl()
		{
			InitializeComponent();
			// Attached at control level so Escape and Return bubbling up from any child reach the
			// popup and comment-box handling.
			KeyDown += This_KeyDown;
		}

		private void DialogCancelClick(object sender, RoutedEventArgs e)
		{
			popup.IsOpen = false;
		}

		private void DialogOkClick(object sender, RoutedEventArgs e)
		{
			AcceptValueFromPopup();
		}

		/// <summary>
		/// Chooses an editor in the order written: font-family by name, variable and mcImageUrl by
		/// type, then mc-auto-number-format, mc-conditions and mc-format by name, with anything
		/// else going to the shared popup. A font-family property whose type is variable still gets
		/// the font editor. An enum property opens the popup with its EnumItems listed and the
		/// drop-down already open.
		/// </summary>
		protected override void SetActivePopup(CssProperty prop, UIElement placementTarget)
		{
			if (prop == null)
				return;

			// Remembered so AcceptValueFromPopup knows which property to update.
			_activeProperty = prop;
			bool focusOnTarget = true;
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
				// Show the popup
				_tempProperty = prop.ToStyleProperty();
				// The popup edits a copy, so the live property is untouched until the value is
				// accepted; the content control, its value resolver and the combo box all bind to
				// that copy.
				popupContentControl.DataContext = _tempProperty;
				popupContentControl.ValueResolver = _tempProperty;
				popupComboBox.DataContext = _tempProperty;
				// Non-enum properties clear ItemsSource, so choices left from a previously edited
				// property don't remain.
				popupComboBox.ItemsSource = prop.Type == "enum" ? prop.EnumItems : null;
				popupComboBox.SelectedValue = prop.Value;
				if (prop.Type == "enum")
				{
					// In one-click mode AcceptValueFromPopup reads the combo's selected value
					// instead of the copy; Popup_Closed turns the mode back off.
					ViewModel.OneClickPropertySetMode = true;
				}
				popup.PlacementTarget = placementTarget;
				popup.IsOpen = true;
				if (prop.Type == "enum")
				{
					// With the list already open, a single click picks the value, which
					// PopupCombo_SelectionChanged then accepts.
					popupComboBox.IsDropDownOpen = true;
				}

				// Focus stays with the popup rather than returning to the placement target.
				focusOnTarget = false;
			}

			if (focusOnTarget)
			{
				// Dedicated editors leave focus on the clicked element; a null target is skipped.
				placementTarget?.Focus();
			}
		}
	
		/// <summary>
		/// Any value change in the popup editor is accepted at once, which also closes the popup.
		/// </summary>
		private void PopupContentControl_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			AcceptValueFromPopup();
		}

		private void This_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				if (popup.IsOpen)
				{
					popup.IsOpen = false;
				}

				// Escape while typing a comment puts back the ruleset's stored comment, discarding
				// the edit; if no comment was stored, comment entry mode ends.
				if (commentTextBox.IsFocused && Ruleset != null && commentTextBox.IsKeyboardFocused)
				{
					commentTextBox.Text = Ruleset.Comment;
					if (commentTextBox.Text.Length > 0)
					{
						commentTextBox.SelectAll();
					}
					else 
					{
						Ruleset.IsInputtingComment = false;
					}
				}
			}
			else if (e.Key == Key.Return)
			{
				if (popup.IsOpen)
				{
					WpfIntegration.UpdateFocusedSource();  // The popup's editor writes its value on LostFocus, and Enter moves no focus
					AcceptValueFromPopup();
				}

				if (commentTextBox.IsFocused)
				{
					commentTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();  // Synchronize the new value
					// Input mode ends only after the text has been pushed to the source; non-empty
					// text stays selected.
					Ruleset.IsInputtingComment = false;
					if (commentTextBox.Text.Length > 0)
					{
						commentTextBox.SelectAll();
					}
				}
			}
		}

		/// <summary>
		/// In one-click mode the value comes from the combo box selection, and a selection that
		/// isn't a string gives null; otherwise it comes from the scratch copy. Both fields are set
		/// by SetActivePopup, which must have run first.
		/// </summary>
		private void AcceptValueFromPopup()
		{
			if (ViewModel.OneClickPropertySetMode)
			{
				_activeProperty.Value = popupComboBox.SelectedValue as string;
			}
			else
			{
				_activeProperty.Value = _tempProperty.Value;
			}

			popup.IsOpen = false;
		}

		private void addPropertyButton_Click(object sender, RoutedEventArgs e)
		{
			ShowAddNewProperty();
		}

		/// <summary>
		/// SelectionChanged is detached while the text is cleared, so clearing cannot raise a
		/// selection that would be taken as a new property.
		/// </summary>
		private void HideAddNewProperty()
		{
			newPropertyComboBox.SelectionChanged -= newPropertyComboBox_SelectionChanged;
			newPropertyComboBox.Text = string.Empty;
			newPropertyComboBox.Visibility = Visibility.Hidden;
			addPropertyButton.Visibility = Visibility.Visible;
			newPropertyComboBox.SelectionChanged += newPropertyComboBox_SelectionChanged;
		}

		private void ShowAddNewProperty()
		{
			newPropertyComboBox.Visibility = Visibility.Visible;
			addPropertyButton.Visibility = Visibility.Hidden;
			// Forced because the combo was only just made visible and its PART_EditableTextBox may
			// not exist yet.
			newPropertyComboBox.ApplyTemplate();

			// Focus the textbox on the combobox templated control.
			TextBox textBox = newPropertyComboBox.Template.FindName("PART_EditableTextBox", newPropertyComboBox) as TextBox;
			if (textBox != null)
			{
				textBox.Focusable = true;
				textBox.Focus();

				// select any text currently in the textbox
				textBox.Select(0, textBox.Text.Length);
			}
		}
	
		public override void SelectProperty(CssProperty prop, bool activateControl = false)
		{
			
		}

		/// <summary>
		/// No paste happens when the ruleset's source has no editor; the save runs only when the
		/// paste set SaveNeeded and the editor is a CssEditor.
		/// </summary>
		protected override void Paste(InsertWhere where)
		{
			Editor editor = ViewModel.AcquireEditor(PropertySet.SourceUrl);
			if (editor != null)
			{
				base.Paste(where);
				if (ViewModel != null && ViewModel.SaveNeeded && editor is CssEditor)
				{
					ViewModel.SaveEditor(editor);
				}
			}
		}
		
		protected override void Delete()
		{
			Editor editor = ViewModel.AcquireEditor(PropertySet.SourceUrl);
			if (editor == null)
				return;
			// All removals join one operation and are applied together by the single Run call;
			// FullReload is turned off for it.
			Operation operation = editor.StartOperation(new EditDeleteCommand().OperationName);
			operation.FullReload = false;
			foreach (CssProperty item in PropertiesView.SelectedItems)
			{
				ViewModel.SaveNeeded = true;
				// Each selected declaration is removed by setting its value to null. SaveNeeded is
				// set only inside the loop, so an empty selection does not set it.
				ViewModel.SetValue(item.Name, null, PropertySet.Selector, PropertySet.Medium, operation, editor, PropertySet.Node, PropertySet.CssRuleset, item.Declaration);
			}

			operation.Run();

			if (ViewModel != null && ViewModel.SaveNeeded)
			{
				ViewModel.SaveEditor(editor);
			}
		}

		/// <summary>
		/// Iterates the ruleset rather than SelectedItems, so copied lines keep ruleset order and
		/// not click order; each selected property becomes one line such as "color: red;".
		/// </summary>
		public override string GetCopiedProperties()
		{			
			StringWriter sw = new StringWriter();
			foreach (CssProperty prop in Ruleset)
			{
				if (PropertiesView.SelectedItems.Contains(prop))
				{
					sw.WriteLine(string.Format("{0}: {1};", prop.Name, prop.Expression));
				}
			}

			return sw.ToString();
		}

		private void PropertiesView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Empty selections are not pushed, so the view model keeps its previous selected
			// property names.
			if (PropertiesView != null && ViewModel != null && PropertiesView.SelectedItems.Count > 0)
			{
				List<string> propertyNames = new List<string>();
				foreach (CssProperty property in PropertiesView.SelectedItems)
				{
					propertyNames.Add(property.Name);
				}

				// Sync up editor 
				ViewModel.SetSelectedProperties(propertyNames);
			}
		}

		/// <summary>
		/// For a clicked StyleRuleset the base menu items are replaced by Paste and Add Comment;
		/// rulesets and properties then both get a separator and Create Style Class. A missing menu
		/// returns false; otherwise the base result is returned.
		/// </summary>
		protected override bool BuildContextMenu(FrameworkElement element)
		{
			bool result = base.BuildContextMenu(element);
			if (element.ContextMenu == null)
			{
				return false;
			}

			if (element.DataContext is CssProperty || element.DataContext is StyleRuleset)
			{
				if (element.DataContext is StyleRuleset)
				{
					element.ContextMenu.Items.Clear();
					EditPasteCommand pasteCommand = new EditPasteCommand();
					element.ContextMenu.Items.Add(pasteCommand);

					EditAddCommentCommand commentCommand = new EditAddCommentCommand();
					element.ContextMenu.Items.Add(commentCommand);
				}

				FormatCreateStyleClassCommand formatCreateStyleClassCommand = new FormatCreateStyleClassCommand();


				element.ContextMenu.Items.Add(new Separator());
				element.ContextMenu.Items.Add(formatCreateStyleClassCommand);
				
			}
			return result;
		}

		/// <summary>
		/// Undo, redo, add-comment and insert-variable are handled here; any other command falls
		/// through to the base class.
		/// </summary>
		public override bool OnCommand(CommandContext cc)
		{
			if(cc.Command is EditUndoCommand)
				return OnEditUndoCommand(cc);
			if (cc.Command is EditRedoCommand)
				return OnEditRedoCommand(cc);
			if (cc.Command is EditAddCommentCommand)
				return OnFormatAddCommentCommand(cc);
			if (cc.Command is EditInsertCssVariableCommand)
				return OnEditInsertCssVariableCommand(cc);

			return base.OnCommand(cc);
		}

		/// <summary>
		/// The update pass only sets Enabled; otherwise the command goes to the ruleset's editor,
		/// and a CssEditor is saved straight afterwards.
		/// </summary>
		protected bool OnEditUndoCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = (Ruleset != null && Ruleset.IsEditable);
				return true;
			}

			if (Ruleset != null)
			{
				Editor editor = ViewModel.AcquireEditor(Ruleset.SourceUrl);
				if (editor != null)
				{
					bool result = CommandRouter.TryInvoke(editor, this, cc.Command, null);
					if (editor is CssEditor)
					{
						ViewModel.SaveEditor(editor);
					}
					return result;
				}
			}

			return false;
		}

		/// <summary>
		/// Same pattern as undo, forwarding redo to the ruleset's editor.
		/// </summary>
		protected bool OnEditRedoCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = (Ruleset != null && Ruleset.IsEditable);
				return true;
			}

			if (Ruleset != null)
			{
				Editor editor = ViewModel.AcquireEditor(Ruleset.SourceUrl);
				if (editor != null)
				{
					bool result = CommandRouter.TryInvoke(editor, this, cc.Command, null);
					if (editor is CssEditor)
					{
						ViewModel.SaveEditor(editor);
					}
					return result;
				}
			}

			return false;
		}

		/// <summary>
		/// Uses the box passed as the argument, or else the primary box of the current BoxView
		/// selection. The update pass enables it only for an editable ruleset with at most one
		/// block box selected that is not a comment, and never in text-edit-only views or when
		/// style operations are disabled.
		/// </summary>
		protected override bool OnFormatCreateStyleCommand(CommandContext cc)
		{
			IBox box = cc.Argument as IBox;
			BoxView cbv = BoxView.CurrentBoxView;
			if (box == null && cbv != null)
			{
				box = cbv.BoxSelection.PrimaryBoxForPropertyLookup;
			}

			if (cc.InUpdate)
			{
				if (cbv == null || cbv.BoxSelection == null || Ruleset == null || !Ruleset.IsEditable)
				{
					cc.Enabled = false;
					return true;
				}

				cc.Enabled = (box != null && cbv.BoxSelection.BlockBoxes.Count <= 1 && !box.IsComment);

				if (cbv.TextEditOnly)
				{
					cc.Enabled = false; // can't create a class/id if embedded in html content markup
				}

				if (cbv.DisableStyleOperations)
				{
					cc.Enabled = false;
				}
				return true;
			}

			// With no user stylesheet linked, the user is notified and the command aborted before
			// any dialog opens.
			if(cbv.CurrentLayout.ComputeUserStylesheetLinks(true).Count == 0)
			{
				cbv.NotifyNoStylesheet();
				cc.Aborted = true;
				return true;
			}
			

			XmlNode srcNode = box.SourceElement;
			using (CreateStyleDialog dlg = new CreateStyleDialog(null))
			{
				if (cc.Command is FormatCreateStyleClassCommand)
				{
					dlg.ClassOrID = "class";
				}
				else if (cc.Command is FormatCreateStyleIDCommand)
				{
					dlg.ClassOrID = "id";
				}
				dlg.SourceBox = box;

				if (dlg.Run(cbv) == System.Windows.Forms.DialogResult.Cancel)
				{
					cc.Aborted = true;
					return true;
				}

				cbv.AutoUpdateLinkedResources();

				cbv.Editor.BringEditorToFront(true);
				this.Focus();
				if (dlg.SetClass)
				{
					// A shallow clone of the element, with inline style removed and the chosen
					// class or id set, replaces the source element's attributes in one tracked
					// change.
					XmlNode newNode = srcNode.CloneNode(false);
					XmlNodeWrapper.SetAttribute(newNode, "style", null);
					XmlNodeWrapper.SetAttribute(newNode, dlg.ClassOrID, dlg.ClassOrIDName);

					Operation op = cbv.StartOperation(S.Get(213, "Set Class"), true);
					op.SelectionAfterDo = cbv.GenericSelection;
					TELTATRO.XmlTextKit.TextChange change = cbv.ChangeTracker.AddReplaceNodeAttributesChange(op, cbv.TrackChanges, srcNode, newNode, false);
					change.ResetStylesheets = false; // style sheet removal always slow - rebuild it once at the end
					op.Run();
				}
			}

			return true;
		}

		protected bool OnFormatAddCommentCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				// A ruleset without a selector never enables comment entry.
				cc.Enabled = (Ruleset != null && Ruleset.IsEditable && Ruleset.HasSelector);
				return true;
			}


			if (Ruleset != null)
			{
				// Turns on comment entry mode, then focuses the comment box with its text
				// selected.
				Ruleset.IsInputtingComment = true;
				commentTextBox.SelectAll();
				commentTextBox.Focus();
			}

			return true;
		}

		protected bool OnEditInsertCssVariableCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = (Ruleset != null && Ruleset.IsEditable && ViewModel != null && ViewModel.SelectedProperties.Count == 1);
				return true;
			}
			
			if (Ruleset != null && ViewModel != null)
			{
				Editor editor = ViewModel.AcquireEditor(Ruleset.SourceUrl);
				if (editor != null)
				{
					// Switched to Declaration while the dialog runs and restored on both the
					// cancel and the success path.
					CssEditorSelectionType selectionType = ViewModel.SelectionType;
					ViewModel.SelectionType = CssEditorSelectionType.Declaration;
					var dialog = new InsertCssVariableWpfDialog(ViewModel);
					dialog.Owner = System.Windows.Application.Current.MainWindow;
					dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					dialog.PropertyName = ViewModel.SelectedProperty;
					
					// Closing the dialog with false, or choosing no variable, aborts the command.
					if (dialog.ShowDialog() == false || dialog.VariableName == null)
					{
						ViewModel.SelectionType = selectionType;
						cc.Aborted = true;
						return true;
					}

					// A chosen name such as --main-color is stored as var(--main-color), replacing
					// the selected property's value.
					var varReferenceName = "var(" + dialog.VariableName + ")";

					ViewModel.SaveValue(ViewModel.SelectedProperty,
								varReferenceName,
								ViewModel.SelectedSelector,
								Ruleset.Medium,
								editor,
								Ruleset.Node,
								Ruleset.CssRuleset);

					ViewModel.SelectionType = selectionType;
				}
			}

			return true;
		}

		private void sourceUrl_Click(object sender, RoutedEventArgs e)
		{
			if (Ruleset != null && Ruleset.CssRuleset != null)
			{
				// Only Url sources are opened; a tag such as "selector:h1.title" passes the
				// ruleset's selector along with the open command.
				Url url = Ruleset.CssRuleset.SourceUrl as Url;
				if (url != null)
				{
					if (!Ruleset.Selector.IsNullOrWhiteSpace())
					{
						url.Tag = "selector:" + Ruleset.Selector;
					}
					CommandRouter.TryInvoke(this, this, new FileOpenThisFileCommand(url));
				}
			}
		}

		private void inputPopupButton_Click(object sender, RoutedEventArgs e)
		{
			// Any open popup is closed first, so the clicked property gets the popup freshly.
			if (popup.IsOpen)
			{
				popup.PlacementTarget = null;
				popup.IsOpen = false;
			}

			FrameworkElement button = sender as FrameworkElement;
			if (ViewModel != null)
			{
				ViewModel.SelectionType = CssEditorSelectionType.Declaration;
			}

			if (button != null && button.DataContext != null)
			{
				CssProperty prop = button.DataContext as CssProperty;
				SetActivePopup(prop, button);
			}
		}

		/// <summary>
		/// While a dialog from the popup's content is open, the popup stays open but collapses to
		/// zero height; on close, StaysOpen goes off and NaN restores automatic height.
		/// </summary>
		private void popupContentControl_OnDialogIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			bool isOpen = (bool)e.NewValue;
			if (isOpen)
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

		private void commentTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Since we may have come here because keyboard focus was lost but cursor hangs around ...
			// Clean up the comment textbox.
			if (Ruleset != null)
			{
				Ruleset.IsInputtingComment = false;
			}
		}

		private void newPropertyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only selections made while the drop-down is open count; selections that happen while
			// typing with the list closed are ignored, and typed names are committed through
			// newPropertyComboBox_KeyDown.
			if (e.AddedItems != null && e.AddedItems.Count > 0 && newPropertyComboBox.IsDropDownOpen)
			{
				string propertyName = e.AddedItems[0] as string;
				TryAddNewProperty(propertyName);
			}
		}

		/// <summary>
		/// An existing property is only selected. For a new one, the value is the view model's
		/// current value for the medium, else the property's default, else "inherit"; a name with
		/// neither becomes "name: inherit". Returns whether the view model accepted the property.
		/// </summary>
		private bool TryAddNewProperty(string propertyName)
		{
			if (ViewModel == null || Ruleset == null)
			{
				return false;
			}

			// Syncs the view model's selected selector to this ruleset before values are looked up
			// or added.
			if (!Ruleset.Selector.IsNullOrWhiteSpace() && Ruleset.Selector != ViewModel.SelectedSelector)
			{
				ViewModel.SelectedSelector = Ruleset.Selector;
			}

			var prop = Ruleset.GetProperty(propertyName);
			if (prop != null)
			{
				Ruleset.ActiveProperty = propertyName;
				SelectProperty(propertyName);
				return true;
			}
			else
			{
				string selectorName = newPropertyComboBox.Text;
				
				// Detached during the add and reattached afterwards, so changes to the combo
				// cannot re-enter this method.
				newPropertyComboBox.SelectionChanged -= newPropertyComboBox_SelectionChanged;
				CssExpressionItem item = ViewModel.GetValue(Ruleset.Medium, propertyName, false);
				string originalValue = item != null ? item.Value : null;
				var initialValue = CssProperty.GetDefaultValue(propertyName);
				string value = originalValue.IsNullOrWhiteSpace() ? (initialValue != null ? initialValue.ToString() : null) : originalValue;
				if (value.IsNullOrWhiteSpace())
				{
					value = "inherit";
				}
					
				Editor editor = ViewModel.AcquireEditor(Ruleset.SourceUrl);

				bool valid = false;
				if (editor != null)
				{
					valid = ViewModel.TryAddProperty(propertyName, value, Ruleset.Selector, Ruleset.Medium, editor, Ruleset.CssRuleset);	
				}

				newPropertyComboBox.SelectionChanged += newPropertyComboBox_SelectionChanged;
				if (!valid)
				{
					// If editor is null, assume we tried to enter something arbitrary.
					ShowAddNewProperty();
					// The rejected name is put back into the visible combo so it can be corrected.
					newPropertyComboBox.Text = propertyName;
				}
				else
				{
					// inspector notification regarding the property, preferably after the value has been applied in the editor.
					if (Ruleset != null)
					{
						Ruleset.AddProperty(propertyName, value); // We don't receive notification so do it manually.
						Ruleset.ActiveProperty = propertyName;
						// The new item's container doesn't exist yet, so selecting and focusing
						// wait until the list has generated containers.
						PropertiesView.ItemContainerGenerator.AfterContainersGenerated(delegate (object _, EventArgs e)
						{		
							SelectProperty(Ruleset.ActiveProperty);
						});
						
						HideAddNewProperty();
					}
				}

				return valid;
			}
		}

		/// <summary>
		/// Selects the property in the list and focuses the text box inside its container, with its
		/// text selected; if the container isn't generated yet, nothing gets focus.
		/// </summary>
		private void SelectProperty(string propertyName)
		{
			if (PropertiesView == null)
				return;

			CssProperty prop = Ruleset.GetProperty(propertyName);
			PropertiesView.SelectedItem = prop;
			ListBoxItem newItem = PropertiesView.ItemContainerGenerator.ContainerFromItem(prop) as ListBoxItem;
			TextBox textBox = newItem?.FindVisualChild<TextBox>();
			if (textBox != null)
			{
				textBox.SelectAll();
				textBox.Focus();
			}
		}

		/// <summary>
		/// Only acts when focus is outside the control: focuses the first property's container, or
		/// the add-property button if the list is empty. If the first container isn't generated,
		/// nothing is focused.
		/// </summary>
		public void TryToSelect()
		{
			if (!IsKeyboardFocusWithin)
			{
				if (PropertiesView != null && PropertiesView.Items != null && PropertiesView.Items.Count > 0)
				{
					FrameworkElement item = PropertiesView.ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement;
					if (item != null)
					{
						item.Focus();
					}
					return;
				}
				else
				{
					addPropertyButton.Focus();
				}
			}
		}

		private void newPropertyComboBox_LostFocus(object sender, RoutedEventArgs e)
		{
			HideAddNewProperty();
		}

		private void newPropertyComboBox_KeyDown(object sender, KeyEventArgs e)
		{
			string keyAsUnicode = TELTATRO.WpfKit.KeyboardHelper.KeyToUnicode(e.Key);
			// Return, Tab or a typed colon commit the name, so typing "color:" adds color; with
			// empty text a commit key cancels like Escape.
			bool committed = e.Key == Key.Return || e.Key == Key.Tab || keyAsUnicode == ":";
			if (committed && !String.IsNullOrWhiteSpace(newPropertyComboBox.Text))
			{
				TryAddNewProperty(newPropertyComboBox.Text);
				e.Handled = true;
			}
			else if (e.Key == Key.Escape || committed)
			{
				HideAddNewProperty();
				addPropertyButton.Focus();
				e.Handled = true;
			}
		}

		private void mainBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			TryToSelect();
		}

		private void PopupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (popup.IsOpen)
			{
				AcceptValueFromPopup();
			}
		}

		/// <summary>
		/// Cleared on every close, whether the value was accepted, cancelled or dismissed, so
		/// one-click mode never carries over to the next popup.
		/// </summary>
		private void Popup_Closed(object sender, EventArgs e)
		{
			if (ViewModel != null)
			{
				ViewModel.OneClickPropertySetMode = false;
			}
		}
	}
}
