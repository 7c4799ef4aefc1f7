/*
 * Base for WPF style-editing controls that show CSS properties bound through DataContext, which is
 * expected to be an IStylePropertySet supplying the ViewModel. The control handles the edit
 * commands (copy, cut, delete, paste, create style) and opens the dialogs and pickers that change
 * single property values. Copy writes the selected properties as "name: value;" lines to the
 * shared pasteboard. Paste wraps such text in a placeholder rule so the CSS reader can parse it
 * back into declarations. Those declarations are applied through one editor operation. Derived
 * controls must supply SetActivePopup and can override selection, paste, delete, create-style and
 * context-menu building.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.ControlsKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.WpfKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextApi;
using Application = TELTATRO.AppKit.Application;
using ColorProperty = TELTATRO.WpfKit.ColorProperty;
using Control = System.Windows.Forms.Control;
using Dialog = TELTATRO.AppKit.Dialog;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Key = System.Windows.Input.Key;

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// Acts as its own responder and pasteboard owner. The command router calls OnCommand here, and
	/// the pasteboard can call back ProvideData for the copied text.
	/// </summary>
	public abstract class StyleSetBaseControl : System.Windows.Controls.UserControl, IResponder, IResponderController, IPasteboardOwner
	{
		/// <summary>
		/// Created on first use by FontFamilyItem and set up by FontFamilyItemEditor; both
		/// accessors share it.
		/// </summary>
		protected PropertiesControlLeafItem _fontFamilyItem;

		protected CssFontFamilyItemEditor _fontFamilyItemEditor;

		protected StyleProperty _tempProperty;

		protected CssProperty _activeProperty;

		protected bool _loaded;

		/// <summary>
		/// Lazily creates the leaf item; it stays unconfigured until FontFamilyItemEditor is read.
		/// </summary>
		public PropertiesControlLeafItem FontFamilyItem
		{
			get
			{
				if (_fontFamilyItem == null)
				{
					_fontFamilyItem = new PropertiesControlLeafItem();
				}
				return _fontFamilyItem;
			}
		}

		/// <summary>
		/// On first access, builds a PropertiesControl only to parent the leaf item, names the item
		/// font-family, and asks ItemEditor.Create for a "font" editor. The result is cached only
		/// when it is a CssFontFamilyItemEditor. If the cast gives null, every later access repeats
		/// this setup and returns null.
		/// </summary>
		public CssFontFamilyItemEditor FontFamilyItemEditor
		{
			get
			{
				if (_fontFamilyItemEditor == null)
				{
					PropertiesControl propertiesControl = new PropertiesControl();
					FontFamilyItem.Parent = propertiesControl;
					FontFamilyItem.Name = "font-family";
					FontFamilyItem.Text = "font-family";
					FontFamilyItem.AllowEdit = true;
					FontFamilyItem.ItemEditor = ItemEditor.Create("font", "", "");
					_fontFamilyItemEditor = FontFamilyItem.ItemEditor as CssFontFamilyItemEditor;
				}
				return _fontFamilyItemEditor;
			}
		}

		/// <summary>
		/// Null whenever the DataContext is anything other than an IStylePropertySet.
		/// </summary>
		public IStylePropertySet PropertySet => base.DataContext as IStylePropertySet;

		public IStyleEditorViewModel ViewModel
		{
			get
			{
				IStylePropertySet propertySet = PropertySet;
				if (propertySet != null)
				{
					return propertySet.ViewModel;
				}
				return null;
			}
		}

		/// <summary>
		/// Calls SelectProperty and then puts each drop-down the element owns back into its
		/// previous open or closed state, so selecting cannot close a list the user has open. Text
		/// boxes and IntegerUpDown have no drop-down and only select. Any other element type also
		/// only selects.
		/// </summary>
		public void SelectPropertyAndMaintainDropDownState(FrameworkElement element, CssProperty property)
		{
			if (element is System.Windows.Controls.TextBox || element is IntegerUpDown)
			{
				SelectProperty(property);
				return;
			}
			if (element is System.Windows.Controls.ComboBox)
			{
				// Captured before selecting, because the restore after SelectProperty needs the
				// state from before the call.
				bool isDropDownOpen = (element as System.Windows.Controls.ComboBox).IsDropDownOpen;
				SelectProperty(property);
				(element as System.Windows.Controls.ComboBox).IsDropDownOpen = isDropDownOpen;
				return;
			}
			if (element is IComboProperty)
			{
				IComboProperty comboProperty = element as IComboProperty;
				bool isDropDownOpen2 = comboProperty.Combo.IsDropDownOpen;
				SelectProperty(property);
				comboProperty.Combo.IsDropDownOpen = isDropDownOpen2;
				return;
			}
			if (element is BorderProperty)
			{
				BorderProperty borderProperty = element as BorderProperty;
				// A BorderProperty has three separate combos (style, width, color), and each is
				// saved and restored on its own.
				bool isDropDownOpen3 = borderProperty.StyleComboBox.IsDropDownOpen;
				bool isDropDownOpen4 = borderProperty.WidthControl.Combo.IsDropDownOpen;
				bool isDropDownOpen5 = borderProperty.ColorControl.Combo.IsDropDownOpen;
				SelectProperty(property);
				borderProperty.StyleComboBox.IsDropDownOpen = isDropDownOpen3;
				borderProperty.WidthControl.Combo.IsDropDownOpen = isDropDownOpen4;
				borderProperty.ColorControl.Combo.IsDropDownOpen = isDropDownOpen5;
				return;
			}
			SelectProperty(property);
		}

		/// <summary>
		/// Does nothing in this class. Every selection path here funnels through this virtual
		/// method, so a derived control decides what selecting means.
		/// </summary>
		public virtual void SelectProperty(CssProperty prop, bool activateControl = false)
		{
		}

		/// <summary>
		/// Returns false for a null url. Otherwise it sends a FileOpenThisFileCommand through
		/// CommandRouter, starting at this control, and returns the router's result.
		/// </summary>
		protected bool TryOpenSourceFile(Url url)
		{
			if (url == null)
			{
				return false;
			}
			FileOpenThisFileCommand command = new FileOpenThisFileCommand(url);
			return CommandRouter.TryInvoke(this, this, command);
		}

		protected abstract void SetActivePopup(CssProperty prop, UIElement placementTarget);

		/// <summary>
		/// Returns the CssProperty bound as a FrameworkElement's DataContext, or null for any other
		/// sender or context.
		/// </summary>
		protected CssProperty GetProperty(object obj)
		{
			if (obj is FrameworkElement frameworkElement && frameworkElement.DataContext != null && frameworkElement.DataContext is CssProperty result)
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Hands the search for the next responder to CommandRouter, so commands not handled here
		/// can be offered further along.
		/// </summary>
		public IResponder GetNextResponder()
		{
			return CommandRouter.FindNextResponder(this);
		}

		public IResponder GetFirstResponder()
		{
			return this;
		}

		public void UpdateUI()
		{
		}

		/// <summary>
		/// Dispatches by command type, and both create-style commands share one handler. Any other
		/// command returns false, meaning not handled here.
		/// </summary>
		public virtual bool OnCommand(CommandContext cc)
		{
			if (cc.Command is EditCopyCommand)
			{
				return OnEditCopyCommand(cc);
			}
			if (cc.Command is EditCutCommand)
			{
				return OnEditCutCommand(cc);
			}
			if (cc.Command is EditDeleteCommand)
			{
				return OnEditDeleteCommand(cc);
			}
			if (cc.Command is EditPasteCommand)
			{
				return OnEditPasteCommand(cc);
			}
			if (cc.Command is FormatCreateStyleClassCommand)
			{
				return OnFormatCreateStyleCommand(cc);
			}
			if (cc.Command is FormatCreateStyleIDCommand)
			{
				return OnFormatCreateStyleCommand(cc);
			}
			return false;
		}

		/// <summary>
		/// Each edit handler works in two modes. When cc.InUpdate is set, it only sets cc.Enabled
		/// and returns true; otherwise it carries out the action. Copy is enabled only with a view
		/// model, a selected selector and at least one selected property.
		/// </summary>
		protected bool OnEditCopyCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = false;
				if (ViewModel != null && ViewModel.SelectedSelector != null && ViewModel.SelectedProperties.Count > 0)
				{
					cc.Enabled = true;
				}
				return true;
			}
			CopyTo(Pasteboard.Shared);
			return true;
		}

		/// <summary>
		/// Cut copies first and then reuses the delete handler. Because that call runs with
		/// InUpdate false, Delete actually runs.
		/// </summary>
		protected bool OnEditCutCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = false;
				// Unlike copy, cut also needs an editable property set and at least one selected
				// property set.
				if (ViewModel != null && PropertySet != null && PropertySet.IsEditable && ViewModel.SelectedSelector != null && ViewModel.IsAtLeastOneSelectedPropertySet(allowStylePropertySet: true))
				{
					cc.Enabled = true;
				}
				return true;
			}
			CopyTo(Pasteboard.Shared);
			return OnEditDeleteCommand(cc);
		}

		/// <summary>
		/// Enabled under the same conditions as cut, except that no selected selector is needed.
		/// </summary>
		private bool OnEditDeleteCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = false;
				if (ViewModel != null && PropertySet != null && PropertySet.IsEditable && ViewModel.IsAtLeastOneSelectedPropertySet(allowStylePropertySet: true))
				{
					cc.Enabled = true;
				}
				return true;
			}
			Delete();
			return true;
		}

		/// <summary>
		/// Paste needs an editable set, a view model with a selected selector, and data in either
		/// this control's own pasteboard format or system clipboard text.
		/// </summary>
		protected bool OnEditPasteCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = true;
				if (cc.Enabled)
				{
					try
					{
						// System clipboard access can throw, for example while another process
						// holds the clipboard. The catch turns that into a disabled command
						// instead of an exception during the update pass.
						string text = System.Windows.Clipboard.GetText(System.Windows.TextDataFormat.Text);
						cc.Enabled = (PropertySet != null && PropertySet.IsEditable && (Pasteboard.Shared.Contains(ClipboardFormat) || text != null) && ViewModel != null && ViewModel.SelectedSelector != null);
					}
					catch
					{
						cc.Enabled = false;
					}
				}
				return true;
			}
			Paste(InsertWhere.After);
			return true;
		}

		/// <summary>
		/// Always enabled and always reports handled, but the base class takes no action. It is
		/// virtual so a derived control can supply one.
		/// </summary>
		protected virtual bool OnFormatCreateStyleCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = true;
				return true;
			}
			return true;
		}

		/// <summary>
		/// Returns the copied-properties text for whatever format is requested.
		/// </summary>
		public object ProvideData(string format)
		{
			return GetCopiedProperties();
		}

		public void OnLostPasteboard(Pasteboard pb)
		{
		}

		/// <summary>
		/// Clears the pasteboard and declares this control as owner of both "text" and its own
		/// type-name format before storing the text. A later lookup under either format therefore
		/// finds this control.
		/// </summary>
		private void CopyTo(Pasteboard pboard)
		{
			pboard.Clear();
			pboard.Declare(this, "text");
			pboard.Declare(this, ClipboardFormat);
			pboard.SetData(string.Empty, GetCopiedProperties());
		}

		/// <summary>
		/// Writes one line per selected property, using that property's value for the currently
		/// selected medium. For example, selected property color with value red gives the line
		/// "color: red;". ViewModel must not be null here.
		/// </summary>
		public virtual string GetCopiedProperties()
		{
			StringWriter stringWriter = new StringWriter();
			foreach (string selectedProperty in ViewModel.SelectedProperties)
			{
				string valueString = ViewModel.GetValueString(ViewModel.SelectedMedium, selectedProperty);
				stringWriter.WriteLine($"{selectedProperty}: {valueString};");
			}
			return stringWriter.ToString();
		}

		/// <summary>
		/// The runtime type's full name, so each derived control class gets its own pasteboard
		/// format. Text copied from a different control class is not found under this format.
		/// </summary>
		public string ClipboardFormat => GetType().ToString();

		/// <summary>
		/// Prefers this control's own pasteboard format, falls back to system clipboard text, and
		/// throws an OperationAppKitException if both are null.
		/// </summary>
		protected virtual void Paste(InsertWhere where)
		{
			string text = (string)Pasteboard.Shared.GetData(ClipboardFormat);
			if (text == null)
			{
				text = System.Windows.Clipboard.GetText(System.Windows.TextDataFormat.Text);
			}
			if (text == null)
			{
				throw new OperationAppKitException(S.Get(211, "No paste data in clipboard"));
			}
			// Bare declarations are not a full rule, so the text becomes the body of a rule for
			// selector p. For example, "color: red;" parses into a ruleset with one declaration,
			// color = red.
			CssRulesetItem cssRulesetItem = CssReader.TryParseRule("p \n{\n " + text + "\n}");
			Editor editor = ViewModel.AcquireEditor(PropertySet.SourceUrl);
			// Nothing is changed if parsing fails, yields no declarations, or no editor is
			// acquired for the property set's source.
			if (cssRulesetItem != null && cssRulesetItem.Declarations != null && cssRulesetItem.Declarations.Count > 0 && editor != null)
			{
				Operation operation = editor.StartOperation(new EditPasteCommand().OperationName);
				// The medium is computed once from the set's selector and medium and then used for
				// every pasted declaration.
				string medium = ViewModel.MediumToUpdateForSelector(PropertySet.Selector, "test", PropertySet.Medium, editor);
				foreach (CssDeclarationItem declaration in cssRulesetItem.Declarations)
				{
					ViewModel.SaveNeeded = true;
					ViewModel.SetValue(declaration.Name, declaration.Value, PropertySet.Selector, medium, operation, editor, PropertySet.Node, PropertySet.CssRuleset);
				}
				// All declarations were set through the single operation started for the paste
				// command, and it is run once after the loop.
				operation.Run();
			}
		}

		/// <summary>
		/// Removes each selected property by setting its value to null in the property set's own
		/// medium, all inside one operation.
		/// </summary>
		protected virtual void Delete()
		{
			Editor editor = ViewModel.AcquireEditor(PropertySet.SourceUrl);
			if (editor != null)
			{
				Operation operation = editor.StartOperation(new EditDeleteCommand().OperationName);
				// Turned off before any value is set.
				operation.FullReload = false;
				foreach (string selectedProperty in ViewModel.SelectedProperties)
				{
					ViewModel.SaveNeeded = true;
					ViewModel.SetValue(selectedProperty, null, PropertySet.Selector, PropertySet.Medium, operation, editor, PropertySet.Node, PropertySet.CssRuleset);
				}
				operation.Run();
			}
		}

		/// <summary>
		/// Property and ruleset contexts get cut, copy, paste, delete and insert-variable items,
		/// while a property-set context gets paste only. A null element, a null context or any
		/// other context returns false and leaves the element's menu as it was.
		/// </summary>
		protected virtual bool BuildContextMenu(FrameworkElement element)
		{
			if (element == null || element.DataContext == null)
			{
				return false;
			}
			System.Windows.Controls.ContextMenu contextMenu = new System.Windows.Controls.ContextMenu();
			if (element.DataContext is CssProperty || element.DataContext is StyleRuleset)
			{
				contextMenu.Items.Add(new EditCutCommand());
				contextMenu.Items.Add(new EditCopyCommand());
				contextMenu.Items.Add(new EditPasteCommand());
				contextMenu.Items.Add(new EditDeleteCommand());
				contextMenu.Items.Add(new System.Windows.Controls.Separator());
				contextMenu.Items.Add(new TELTATRO.CssEditorApi.EditInsertCssVariableCommand());
				element.ContextMenu = contextMenu;
				return true;
			}
			if (element.DataContext is CssPropertySet)
			{
				contextMenu.Items.Add(new EditPasteCommand());
				element.ContextMenu = contextMenu;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Queues the activation on the dispatcher at Loaded priority, so it runs later rather than
		/// inside the current call.
		/// </summary>
		public void FocusPropertyControl(System.Windows.Controls.Control control, bool openDropDowns = false)
		{
			Action action = delegate
			{
				StyleEditorHelper.ActivatePropertyControl(control, openDropDowns);
			};
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, action);
		}

		/// <summary>
		/// Runs the dialog modally only when a primary editor exists; without one, the property is
		/// left unchanged. A Cancel result closes and disposes the dialog. Any other result copies
		/// the dialog's format text into the property first.
		/// </summary>
		protected void DialogStartEdit(Dialog dialog, CssProperty prop)
		{
			if (Application.Shared.PrimaryEditor != null)
			{
				if (dialog.Run(Application.Shared.PrimaryEditor) == DialogResult.Cancel)
				{
					DialogCancelEdit(dialog);
				}
				else
				{
					DialogEndEdit(dialog, prop);
				}
			}
		}

		protected void DialogCancelEdit(Dialog dialog)
		{
			if (dialog != null)
			{
				dialog.CloseDialog(DialogResult.Cancel);
				dialog.Dispose();
			}
		}

		/// <summary>
		/// Reads XmlFormat before DialogCancelEdit disposes the dialog. The property is assigned
		/// only when the text differs, so an unchanged value does not trigger a property set. A
		/// dialog of neither known type gives null.
		/// </summary>
		protected void DialogEndEdit(Dialog dialog, CssProperty prop)
		{
			string text = null;
			if (dialog is EditFormatDialog editFormatDialog)
			{
				text = editFormatDialog.XmlFormat;
			}
			if (dialog is EditAutoNumberFormatDialog editAutoNumberFormatDialog)
			{
				text = editAutoNumberFormatDialog.XmlFormat;
			}
			DialogCancelEdit(dialog);
			if (prop != null && text != prop.Value)
			{
				prop.Value = text;
			}
		}

		/// <summary>
		/// Entering a control selects its bound property, keeping the view model's selection in
		/// step with focus.
		/// </summary>
		protected void Control_GotFocus(object sender, RoutedEventArgs e)
		{
			if (sender is System.Windows.Controls.Control { DataContext: not null } control)
			{
				SelectPropertyAndMaintainDropDownState(control, control.DataContext as CssProperty);
			}
		}

		/// <summary>
		/// Only property, property-set and ruleset contexts keep a menu, and focus moves to the
		/// element first. The menu is cleared for other contexts, or when BuildContextMenu returns
		/// false.
		/// </summary>
		protected void Item_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			if (sender is FrameworkElement { DataContext: not null } frameworkElement)
			{
				if (frameworkElement.DataContext is CssProperty || frameworkElement.DataContext is CssPropertySet || frameworkElement.DataContext is StyleRuleset)
				{
					if (!frameworkElement.IsFocused)
					{
						frameworkElement.Focus();
					}
					if (!BuildContextMenu(frameworkElement))
					{
						frameworkElement.ContextMenu = null;
					}
				}
				else
				{
					frameworkElement.ContextMenu = null;
				}
			}
		}

		/// <summary>
		/// A right-click switches selection to property mode. The clicked property is selected only
		/// when it is not already among the selected names, so right-clicking inside a
		/// multi-selection keeps that selection.
		/// </summary>
		protected void Item_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseEventArgs e)
		{
			FrameworkElement frameworkElement = sender as FrameworkElement;
			if (ViewModel != null)
			{
				ViewModel.SelectionType = CssEditorSelectionType.Property;
				if (frameworkElement != null && frameworkElement.DataContext != null)
				{
					if (frameworkElement.DataContext is CssProperty item && !ViewModel.SelectedProperties.Contains(item.Name))
					{
						ViewModel.SelectedProperty = item.Name;
					}
					InitContextMenu(frameworkElement, e);
				}
			}
		}

		/// <summary>
		/// Gives the element an empty ContextMenu when it has none, so a menu object exists before
		/// the opening handler fills it.
		/// </summary>
		protected void InitContextMenu(object sender, EventArgs e)
		{
			if (sender is FrameworkElement { ContextMenu: null } frameworkElement)
			{
				frameworkElement.ContextMenu = new System.Windows.Controls.ContextMenu();
			}
		}

		protected void fontFamilyDialogButton_Click(object sender, RoutedEventArgs e)
		{
			if (sender is System.Windows.Controls.Button { DataContext: not null } button && button.DataContext is CssProperty prop)
			{
				ActivateFontEditor(prop, button);
			}
		}

		/// <summary>
		/// Points the shared font-family editor at prop and sizes the item to 150 by 20, scaled for
		/// DPI. The editor is placed at the target's top-left screen point raised by the scaled 31
		/// pixels, then the current value is loaded and editing starts. For example, a target at
		/// screen point (400, 300) with an unscaled offset of 31 puts the editor at (400, 269).
		/// </summary>
		protected void ActivateFontEditor(CssProperty prop, System.Windows.UIElement placementTarget)
		{
			if (prop != null && ViewModel != null)
			{
				ViewModel.SelectionType = CssEditorSelectionType.All;
				if (FontFamilyItemEditor != null)
				{
					FontFamilyItemEditor.ValueSetter = prop;
					FontFamilyItem.Width = DpiScaleHelper.GetScaledIntX(150);
					FontFamilyItem.Height = DpiScaleHelper.GetScaledIntY(20);
					Point point = placementTarget.PointToScreen(default(Point));
					FontFamilyItemEditor.X = (int)point.X;
					FontFamilyItemEditor.Y = (int)point.Y - DpiScaleHelper.GetScaledIntY(31);
					FontFamilyItem.Value = prop.Value;
					FontFamilyItem.ItemEditor.PrepareEdit(FontFamilyItem);
					FontFamilyItem.StartEdit();
				}
			}
		}

		/// <summary>
		/// Asks the editor's service provider, used as an IImageProvider, for an image, with this
		/// control's window as owner. The chosen name is escaped into a Url, which is replaced by a
		/// path relative to the editor's base when the editor uses relative links. The result is
		/// then written as a CSS url value. A null result leaves the property unchanged.
		/// </summary>
		protected void ActivateImageDialog(CssProperty prop)
		{
			if (prop == null || prop.PropertySet == null)
			{
				return;
			}
			Editor editor = ViewModel.AcquireEditor(prop.SourceUrl);
			if (editor != null)
			{
				IUrl url = ((IImageProvider)editor.ServiceProvider).PickImage(editor, null, null, new UrlList(), WpfIntegration.GetWin32Window(this));
				if (url != null)
				{
					Url url2 = new Url(Url.Escape(url.Name));
					if (editor.UseRelativeUrlLink)
					{
						url2 = url.ToRelative(editor.BaseUrl);
					}
					prop.Value = url2.ToCssUrl();
				}
			}
		}

		/// <summary>
		/// The dialog opens on the current value with position disabled and the property's
		/// stylesheet. The using declaration disposes it once this block ends.
		/// </summary>
		protected void ActivateAutoNumberFormatDialog(CssProperty prop)
		{
			if (prop != null)
			{
				string text = prop.Value;
				using EditAutoNumberFormatDialog editAutoNumberFormatDialog = new EditAutoNumberFormatDialog();
				editAutoNumberFormatDialog.EnablePosition = false;
				editAutoNumberFormatDialog.XmlFormat = text;
				editAutoNumberFormatDialog.Stylesheet = prop.Stylesheet;
				DialogStartEdit(editAutoNumberFormatDialog, prop);
			}
		}

		/// <summary>
		/// The inherited value, split on commas, is the starting selection. An accepted, non-null
		/// result is joined with ", ", so picking tags A and B stores "A, B". Nothing changes when
		/// the primary editor's service provider is not an IConditionTagProvider.
		/// </summary>
		protected void ActivateConditionsDialog(CssProperty prop)
		{
			if (prop == null)
			{
				return;
			}
			string inheritedValue = prop.InheritedValue;
			new SelectConditionTagsDialog();
			if (Application.Shared.PrimaryEditor.ServiceProvider is IConditionTagProvider conditionTagProvider)
			{
				StringList list = conditionTagProvider.SelectConditionTags(new StringList(inheritedValue, new char[1] { ',' }), this, out var accepted);
				if (accepted && list != null)
				{
					prop.Value = string.Join(", ", list);
				}
			}
		}

		protected void ActivateFormatDialog(CssProperty prop)
		{
			if (prop != null)
			{
				string value = prop.Value;
				using EditFormatDialog dialog = new EditFormatDialog
				{
					XmlFormat = value
				};
				DialogStartEdit(dialog, prop);
			}
		}

		/// <summary>
		/// Opens the variable dialog in edit mode, modal and centered on the main window, prefilled
		/// from prop. Cancelling, or returning a null name, changes nothing.
		/// </summary>
		protected void ActivateVariableDialog(CssProperty prop)
		{
			if (prop == null)
			{
				return;
			}
			_ = prop.Value;
			Editor editor = ViewModel.AcquireEditor(PropertySet.SourceUrl);
			string htmlElement = ((prop.SourceRule != null) ? prop.SourceRule.SelectorString : ViewModel.SelectedSelector);
			NewCssVariableWpfDialog newCssVariableWpfDialog = new NewCssVariableWpfDialog(editor, ViewModel);
			newCssVariableWpfDialog.Owner = System.Windows.Application.Current.MainWindow;
			newCssVariableWpfDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			newCssVariableWpfDialog.EditMode = true;
			newCssVariableWpfDialog.InitialVariableName = prop.Name;
			newCssVariableWpfDialog.VariableValue = prop.ComputedValue;
			newCssVariableWpfDialog.DefaultValue = prop.DefaultValue as string;
			newCssVariableWpfDialog.HtmlElement = htmlElement;
			if (newCssVariableWpfDialog.ShowDialog() == false || newCssVariableWpfDialog.VariableName == null)
			{
				return;
			}
			// The returned name goes through TrimNonAlphaNumericFromStart and Trim and then gets
			// the "--" prefix of a CSS custom property.
			string text = "--" + newCssVariableWpfDialog.VariableName?.TrimNonAlphaNumericFromStart()?.Trim();
			// A renamed variable is added as a new property in the selected selector and medium
			// with the entered value, and the old property's value is cleared. An unchanged name
			// only stores the new value.
			if (text != prop.Name)
			{
				Editor editor2 = ViewModel.AcquireEditor(PropertySet.SourceUrl);
				CssRulesetItem cssRuleset = PropertySet.CssRuleset;
				ViewModel.TryAddProperty(text, newCssVariableWpfDialog.VariableValue, ViewModel.SelectedSelector, ViewModel.SelectedMedium, editor2, cssRuleset);
				prop.Value = null;
			}
			else
			{
				prop.Value = newCssVariableWpfDialog.VariableValue;
			}
		}

		protected void mcFormatDialogButton(object sender, RoutedEventArgs e)
		{
			if (sender is System.Windows.Controls.Button { DataContext: not null } button)
			{
				ActivateFormatDialog(button.DataContext as CssProperty);
			}
		}

		protected void mcAutoNumberFormatDialogButton(object sender, RoutedEventArgs e)
		{
			if (sender is System.Windows.Controls.Button { DataContext: not null } button)
			{
				ActivateAutoNumberFormatDialog(button.DataContext as CssProperty);
			}
		}

		/// <summary>
		/// Switches selection to all before opening the derived control's popup anchored on the
		/// clicked element.
		/// </summary>
		protected void compositeDialogButton_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement frameworkElement = sender as FrameworkElement;
			ViewModel.SelectionType = CssEditorSelectionType.All;
			if (frameworkElement != null && frameworkElement.DataContext != null)
			{
				SetActivePopup(frameworkElement.DataContext as CssProperty, frameworkElement);
			}
		}

		/// <summary>
		/// Only Return on an element bound to a CssProperty commits anything; other keys pass
		/// through unhandled. A text box commits its Text, and a string PropertyBase commits its
		/// Value.
		/// </summary>
		protected void TextControl_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Return)
			{
				return;
			}
			if (!(sender is FrameworkElement { DataContext: var dataContext } frameworkElement))
			{
				return;
			}
			if (!(dataContext is CssProperty cssProperty))
			{
				return;
			}
			if (sender is System.Windows.Controls.TextBox textBox)
			{
				cssProperty.Value = textBox.Text;
			}
			else if (sender is TELTATRO.WpfKit.PropertyBase<string> propertyBase)
			{
				cssProperty.Value = propertyBase.Value;
			}
			// Focusable is toggled off and on before refocusing the element that just committed.
			frameworkElement.Focusable = false;
			frameworkElement.Focusable = true;
			frameworkElement.Focus();
		}

		/// <summary>
		/// Same commit-on-Return as text controls, taking the color picker's Value and refocusing
		/// it the same way.
		/// </summary>
		protected void ColorControl_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return && sender is ColorProperty colorProperty && colorProperty.DataContext is CssProperty cssProperty)
			{
				cssProperty.Value = colorProperty.Value;
				colorProperty.Focusable = false;
				colorProperty.Focusable = true;
				colorProperty.Focus();
			}
		}

		/// <summary>
		/// Opens the property's source file only when the property is inside the project and its
		/// SourceUrl is a Url. The url is tagged "selector:" followed by the selected selector,
		/// unless that selector is blank.
		/// </summary>
		protected void Property_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			CssProperty property = GetProperty(sender);
			if (property != null && property.IsInsideProject && property.SourceUrl is Url url)
			{
				if (!ViewModel.SelectedSelector.IsNullOrWhiteSpace())
				{
					url.Tag = "selector:" + ViewModel.SelectedSelector;
				}
				TryOpenSourceFile(url);
			}
		}

		/// <summary>
		/// Marks the bound property active while its text box holds keyboard focus; the lost-focus
		/// handler below clears the flag again.
		/// </summary>
		protected void Property_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			if (sender is System.Windows.Controls.TextBox { DataContext: CssProperty dataContext })
			{
				dataContext.IsActive = true;
			}
		}

		protected void Property_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			if (sender is System.Windows.Controls.TextBox { DataContext: CssProperty dataContext })
			{
				dataContext.IsActive = false;
			}
		}

		/// <summary>
		/// Marks the routed copy command handled without doing anything, which stops it from
		/// routing further.
		/// </summary>
		protected void CopyCommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			_ = e.Parameter;
			e.Handled = true;
		}

		/// <summary>
		/// Picking the "(default)" entry while the list is open resets the selection to none. The
		/// handler is detached around the reset so the SelectionChanged it raises does not re-enter
		/// this method.
		/// </summary>
		protected void ValueCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (sender is System.Windows.Controls.ComboBox { IsDropDownOpen: not false } comboBox && e.AddedItems != null && e.AddedItems.Count > 0 && e.AddedItems[0] as string == "(default)")
			{
				comboBox.SelectionChanged -= ValueCombo_SelectionChanged;
				comboBox.SelectedIndex = -1;
				comboBox.SelectionChanged += ValueCombo_SelectionChanged;
			}
		}
	}
}
