/*
 * A WPF dialog for adding or editing a CSS custom property: it collects an HTML element, a
 * property type, a name and a value, and shows the resulting declaration as a live preview. The
 * dialog is its own data context, and its bound properties raise change notifications through
 * _propertyChanged. Name and value edits each rebuild VariableText. Picking a property type builds
 * a fresh StyleProperty whose Value changes flow back into VariableValue. On load it fills in
 * defaults, detects the type in edit mode, sets the help id and defers focus; Enter or OK
 * validates, and DialogResult becomes true only when validation passes.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using TELTATRO.AppKit;
using TELTATRO.ControlsKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.WpfKit;
using TELTATRO.WpfKit.Extensions;

namespace TELTATRO.CatapultWpfKit
{
  /// <summary>
  /// Interaction logic for NewCssVariableWpfDialog.xaml
  /// </summary>
  public partial class NewCssVariableWpfDialog: WpfDialog, INotifyPropertyChanged
  {
    #region Fields
    /// <summary>
    /// Supplies the computed stylesheet used for duplicate-name checks and the image list, and is
    /// handed to every StyleProperty built here.
    /// </summary>
    IStyleEditorViewModel _viewModel;
    private StringList _propertyTypes = null;
    private StringList _htmlElements = null;
    StringList _variables = null;
    Editor _editor;

    protected PropertiesControlLeafItem _fontFamilyItem;
    protected CssFontFamilyItemEditor _fontFamilyItemEditor;

    string _htmlElement = null;
    string _propertyType = null;
    string _variableName = null;
    /// <summary>
    /// Name the variable had when editing began; validation lets an edited variable keep this name
    /// without calling it a duplicate.
    /// </summary>
    string _initialVariableName = null;
    string _variableText = null;
    string _variableValue = null;
    string _errorText = null;
    private bool _editMode;
    bool _isError = false;
    StyleProperty _styleProperty = null;

    private string _editCSHID = @"Edit_CSS_Variable_Dialog";
    private string _newCSHID = @"Add_New_CSS_Variable_Dialog";

    /// <summary>
    /// Subscribers are kept here instead of in a plain delegate field, and the PropertyChanged
    /// accessors forward to it.
    /// </summary>
    readonly WeakEvent<PropertyChangedEventHandler> _propertyChanged = new WeakEvent<PropertyChangedEventHandler>();

    #endregion Fields

    #region Events
    public event PropertyChangedEventHandler PropertyChanged
    {
      add => _propertyChanged.Add(value);
      remove => _propertyChanged.Remove(value);
    }
    #endregion
    /// <summary>
    /// Raised with the dialog as sender whenever a value control reports that its dialog-is-open
    /// state changed.
    /// </summary>
    public event PropertyChangedCallback OnDialogIsOpenChanged;

    #region Properties
    public string WindowCaptionNew => S.Get("B291FBA2-883E-4FCC-9E5E-82A3EB5FDAE8|Add New CSS Variable");
    public string WindowCaptionEdit => S.Get("AF15C497-6457-434A-B665-04E8EE7A8940|Edit CSS Variable");
    public string HtmlElementCaption => S.Get("32BD620F-F918-4DEA-8795-99DD6C71A808|HTML Element");
    public string PropertyTypeCaption => S.Get("9B631C2D-A1E3-4F0F-A172-DF97C62DA12F|Property Type");
    public string PropertyComboWaterMark => S.Get("20872DC1-4DC4-4CD1-8184-BC8060024349|select property type");
    public string VariableNameCaption => S.Get("DF2C552C-CE88-43F9-8CBD-A8A5864FEF5E|Name");
    public string VariableValueCaption => S.Get("91395063-E8E6-4192-AF6D-18F276BFD688|Value");
    public string VariableTextCaption => S.Get("F5174432-2E13-4D59-85C8-A6B24741B205|Resulting CSS");
    public string NameDefault => S.Get("DB123661-C412-415C-B1A0-AC182C2DFABC|--variableName");
    public string ValueDefault => S.Get("CE036AF9-9CFA-4957-8748-9A72D52F7217|value");
    public string TypeDefault => CssPropertyType.Custom;
    public string HtmlElementDefault => ":root";
    public string VariableTextDefault => "--variableName: value;";

    public string AddCaption => SharedStrings.DialogOK;
    public string CancelCaption => SharedStrings.DialogCancel;
    /// <summary>
    /// Computed on each read, so EditMode's setter raises this name to refresh the title.
    /// </summary>
    public string WindowCaption => EditMode?WindowCaptionEdit:WindowCaptionNew;
    /// <summary>
    /// Besides the title, this flag decides type detection on load, the help id, which control gets
    /// focus, and whether a blank value passes validation; its setter notifies WindowCaption only,
    /// not EditMode itself.
    /// </summary>
    public bool EditMode
    {
      get => _editMode;
      set
      {
        if (_editMode != value)
        {
          _editMode = value;
          OnPropertyChanged(nameof(WindowCaption));
        }
      }
    }

    public StyleProperty StyleProperty
    {
      get => _styleProperty;
      set
      {
        if (_styleProperty != value)
        {
          _styleProperty = value;
          OnPropertyChanged();
        }
      }
    }
    /// <summary>
    /// The setter raises no change for VariableName itself, only through VariableText; the Loaded
    /// handler raises it explicitly so a name set before showing reaches the bindings.
    /// </summary>
    public string VariableName
    {
      get => _variableName;
      set
      {
        if (_variableName != value)
        {
          _variableName = value;
          UpdateVariableString();
        }
      }
    }
    public string InitialVariableName
    {
      get => _initialVariableName;
      set
      {
        if (_initialVariableName != value)
        {
          // Goes through the VariableName setter so the preview is rebuilt before the initial name
          // is recorded.
          this.VariableName = value;
          _initialVariableName = value;
        }
      }
    }
    /// <summary>
    /// If the trim of a name leaves "main", the result is "--main"; a null, empty or whitespace
    /// result gives null, which makes the preview null and fails the name check.
    /// </summary>
    public string VariableNameFixed => VariableName?.TrimNonAlphaNumericFromStart() is string name && !string.IsNullOrWhiteSpace(name) ? $"--{name}".Trim() : null;

    public string VariableValue
    {
      get => _variableValue;
      set
      {
        if (_variableValue != value)
        {
          _variableValue = value;
          // Order matters: the type may switch to Custom and rebuild StyleProperty before the
          // preview is rebuilt, and the image list is updated last.
          CheckPropertyType();
          UpdateVariableString();
          CheckImages(value);
        }
      }
    }

    public string DefaultValue
    {
      get;
      set;
    }

    public string ResolvedValue => this.VariableValue;

    public string HtmlElement
    {
      get => _htmlElement;
      set
      {
        if (_htmlElement != value)
        {
          _htmlElement = value;
          OnPropertyChanged();
        }
      }
    }

    public string PropertyType
    {
      get => _propertyType;
      set
      {
        if (_propertyType != value)
        {
          _propertyType = value;
          OnPropertyChanged();
          OnPropertyChanged(nameof(PropertyTypeIsDefault));
          InitializePropertyControl();
        }
      }
    }

    /// <summary>
    /// True while nothing is selected in the combo, which then shows its watermark; false before
    /// the combo exists.
    /// </summary>
    public bool PropertyTypeIsDefault => propertyComboBox != null ? propertyComboBox.SelectedIndex < 0 : false;

    public string VariableText
    {
      get => _variableText;
      set
      {
        if (_variableText != value)
        {
          _variableText = value;
          OnPropertyChanged();
        }
      }
    }

    public string ErrorText
    {
      get => _errorText;
      set
      {
        if (_errorText != value)
        {
          _errorText = value;
          OnPropertyChanged();
        }
      }
    }
    public bool IsError
    {
      get => _isError;
      set
      {
        if (_isError != value)
        {
          _isError = value;
          OnPropertyChanged();
        }
      }
    }

    public string StringResult { get; set; }
    public string FocusedControl { get; set; }

    /// <summary>
    /// Built on first read and reused afterwards.
    /// </summary>
    public StringList PropertyTypes
    {
      get
      {
        if (_propertyTypes == null)
        {
          _propertyTypes = new StringList(
            CssPropertyType.Custom,
            CssPropertyType.Color,
            CssPropertyType.FontFamily,
            CssPropertyType.ImageUrl,
            CssPropertyType.Size
        );
        }

        return _propertyTypes;
      }
    }

    public StringList HtmlElements
    {
      get
      {
        if (_htmlElements == null)
        {
          _htmlElements = new StringList(
            // sorted
            ":root", "html"
            );
        }

        return _htmlElements;
      }
    }
    /// <summary>
    /// Filled from the computed stylesheet on first read and cached, so later reads in the same
    /// dialog see the same names; validation uses it for duplicate checks.
    /// </summary>
    public StringList Variables
    {
      get
      {
        if (_variables == null)
        {
          // collect all variables
          _variables = new StringList();
          _viewModel.ComputedStylesheet.CollectVariableNames(_variables);
        }

        return _variables;
      }
    }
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
    /// On first use, attaches the leaf item to a new PropertiesControl, names it font-family and
    /// creates its editor; if the created editor is not a CssFontFamilyItemEditor the cast gives
    /// null and ActivateFontEditor does nothing.
    /// </summary>
    public CssFontFamilyItemEditor FontFamilyItemEditor
    {
      get
      {
        if (_fontFamilyItemEditor == null)
        {
          PropertiesControl propControl = new PropertiesControl();
          FontFamilyItem.Parent = propControl;
          FontFamilyItem.Name = "font-family";
          FontFamilyItem.Text = "font-family";
          FontFamilyItem.AllowEdit = true;
          FontFamilyItem.ItemEditor = ItemEditor.Create("font", "", "");
          _fontFamilyItemEditor = FontFamilyItem.ItemEditor as CssFontFamilyItemEditor;
        }

        return _fontFamilyItemEditor;
      }
    }
    #endregion Properties

    #region Construction

    public NewCssVariableWpfDialog(Editor editor, IStyleEditorViewModel viewModel)
    {
      this._editor = editor;
      this._viewModel = viewModel;
      // Set before InitializeComponent so the XAML bindings resolve against this dialog's
      // properties.
      DataContext = this;
      InitializeComponent();

      this.PreviewKeyDown += NewCssVariableWpfDialog_PreviewKeyDown;
      Loaded += NewCssVariableWpfDialog_Loaded;
    }

    private void NewCssVariableWpfDialog_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      // Keeps an element the caller supplied and falls back to :root only when none was set.
      this.HtmlElement = this.HtmlElement != null ? this.HtmlElement : this.HtmlElementDefault;
      OnPropertyChanged(nameof(VariableName));
      if (EditMode)
      {
        // Installed font names let the detection recognise a font value as a font-family type.
        HashSet<string> fontNames = FontManager.Shared.FontNames;
        this.PropertyType = CssPropertyType.DetectTypeFromValue(this.VariableValue, fontNames);
      }
      if (EditMode)
      {
        HelpSystemCSHID = _editCSHID;
      }
      else
      {
        HelpSystemCSHID = _newCSHID;
      }
      // Called even when the PropertyType setter already ran, because that setter skips an
      // unchanged type and the value control still needs its content.
      InitializePropertyControl();
      Action action = () => SetFocus();
      // Queued at Loaded priority so focus is set after the value editor's visuals exist.
      Dispatcher.BeginInvoke(DispatcherPriority.Loaded, action);
    }

    void NewCssVariableWpfDialog_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // While the combo's drop-down is open, Enter is left to the combo for choosing an item.
      if (e.Key == Key.Return && !propertyComboBox.IsDropDownOpen)
      {
        WpfIntegration.UpdateFocusedSource();  // the value editors write on LostFocus, and Enter moves no focus
        TryToAdd();
        e.Handled = true;
      }
    }
    private void InitializePropertyControl()
    {
      if (StyleProperty != null)
      {
        // Unhook the old property so its later Value changes no longer write into this dialog.
        StyleProperty.PropertyChanged -= StyleProperty_PropertyChanged;
      }

      // The new property of the chosen type receives the current value and default, so switching
      // type keeps what was typed; subscribing after setting Value keeps that assignment from
      // echoing back.
      StyleProperty = GetStyleProperty(PropertyType);
      StyleProperty.Value = VariableValue;
      StyleProperty.DefaultValue = DefaultValue;
      StyleProperty.PropertyChanged += StyleProperty_PropertyChanged;
      if (variableValueControl != null)
      {
        variableValueControl.Content = StyleProperty;
      }
    }

    private void SetFocus()
    {
      if (EditMode)
      {
        // In edit mode the name already exists, so focus goes to the value editor instead of the
        // name box.
        UserControl ctrl = variableValueControl.FindVisualChild<UserControl>();
        if (ctrl != null)
        {
          StyleEditorHelper.ActivatePropertyControl(ctrl, false);
        }
      }
      else
      {
        nameTextBox.Focus();
      }
    }

    private void StyleProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Value")
      {
        // Edits in the value editor reach VariableValue here, rerunning the type check, preview
        // and image update; the setter's equality check stops a loop.
        this.VariableValue = this.StyleProperty.Value;
      }
    }

    private void ClearAllFields()
    {
    }

    private StyleProperty GetStyleProperty(string propertyType)
    {
      // The property type is mapped to a CSS property name and wrapped as a StyleProperty bound to
      // this editor and view model.
      StyleProperty styleProperty = new CssProperty(CssPropertyType.ToCssPropertyName(propertyType)).ToStyleProperty();
      styleProperty.Editor = _editor;
      styleProperty.ViewModel = _viewModel;
      return styleProperty;
    }
    #endregion Construction

    #region Validation
    /// <summary>
    /// Checks stop at the first failure, so ErrorText holds one message; a later pass clears
    /// IsError but leaves the previous ErrorText in place.
    /// </summary>
    bool ValidateVariable()
    {
      bool isValid = true;
      if (HtmlElement.IsNullOrWhiteSpace())
      {
        ErrorText = S.Get("D03F7B22-27BF-4AFF-A184-E398654EAC72|HTML Element cannot be blank");
        isValid = false;
      }
      else if (string.IsNullOrWhiteSpace(VariableName))
      {
        ErrorText = S.Get("C023C46E-7C2C-4F85-9ABD-D8C74F01D37A|Variable name cannot be blank");
        isValid = false;
      }
      else if (!CssProperty.IsValidVariableName(VariableNameFixed))
      {
        ErrorText = CssProperty.InvalidVariableNameAlert;
        isValid = false;
      }
      else if (!EditMode && string.IsNullOrWhiteSpace(VariableValue))
      {
        ErrorText = S.Get("B72F17B9-CBB6-4727-A9BE-39FFAD196FCB|Variable value cannot be blank");
        isValid = false;
      }
      else if (Variables.Contains(VariableNameFixed))
      {
        // Editing --main without renaming passes because InitialVariableName equals the fixed
        // name; renaming it to an existing --accent fails.
        if (!EditMode || InitialVariableName != VariableNameFixed)
        {
          ErrorText = S.Get("661C1080-8FB7-4B73-9E24-7E583F210B18|Variable with the same name already exist");
          isValid = false;
        }
      }

      IsError = !isValid;
      return isValid;
    }
    #endregion Validation

    #region Events

    protected override void Cancel_Click(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult closes the modal dialog with false.
      DialogResult = false;
    }
    protected override void SaveAndClose_Click(object sender, RoutedEventArgs e)
    {
      TryToAdd();
    }
    private void TryToAdd()
    {
      // On failure the dialog stays open with IsError and ErrorText set for display.
      if (ValidateVariable())
      {
        DialogResult = true;
      }
    }
    private void ValueControl_OnDialogIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      RaiseDialogIsOpenChangedEvent(e);
    }
    void RaiseDialogIsOpenChangedEvent(DependencyPropertyChangedEventArgs e)
    {
      OnDialogIsOpenChanged?.Invoke(this, e);
    }
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      _propertyChanged.Raise(sender, e);
    }
    void CheckPropertyType()
    {
      // When adding with no type chosen, any value edit pins the type to Custom, which rebuilds
      // StyleProperty through the PropertyType setter.
      if (!EditMode && propertyComboBox.SelectedIndex < 0)
      {
        // user has selected default property - could be any
        PropertyType = CssPropertyType.Custom;
      }
    }

    void CheckImages(string newValue = null)
    {
      // Only for image URLs: the view model's list is rebuilt and the typed value is appended, as
      // both tuple items, when absent, then VariableValue is re-raised so bound controls refresh.
      if (PropertyType == CssPropertyType.ImageUrl)
      {
        _viewModel.BuildImageList();
        if (newValue is string)
        {
          string imageUrl = _viewModel.Images.FirstOrDefault(x => x.Item1 == newValue)?.Item1;
          if (imageUrl == null)
          {
            _viewModel.Images.Add(new Tuple<string, string>(newValue, newValue));
          }
        }
        OnPropertyChanged(nameof(VariableValue));
      }
    }

    void UpdateVariableString()
    {
      string name = VariableNameFixed;
      // Name --main with a blank value and DefaultValue red gives "--main: red;"; with both blank
      // it gives "--main:;".
      string value = !string.IsNullOrWhiteSpace(VariableValue) ? VariableValue: DefaultValue;
      string space = !string.IsNullOrWhiteSpace(value)? " ": string.Empty;
      VariableText = name != null ? $"{name}:{space}{value};" : null;
    }

    protected void ActivateFontEditor(StyleProperty prop, UIElement placementTarget)
    {
      if (prop != null && FontFamilyItemEditor != null)
      {
        FontFamilyItemEditor.ValueSetter = prop;
        // Sizes and offsets are scaled for DPI; the popup is placed 31 scaled units above the
        // target's top-left screen point.
        FontFamilyItem.Width = DpiScaleHelper.GetScaledIntX(150);
        FontFamilyItem.Height = DpiScaleHelper.GetScaledIntY(20);
        var pt = placementTarget.PointToScreen(new Point());
        FontFamilyItemEditor.X = (int)pt.X;
        FontFamilyItemEditor.Y = (int)pt.Y - DpiScaleHelper.GetScaledIntY(31);
        // ValueSetter is the dialog's StyleProperty, and the item starts with that property's
        // current value before editing begins.
        FontFamilyItem.Value = prop.Value;
        FontFamilyItem.ItemEditor.PrepareEdit(FontFamilyItem);
        FontFamilyItem.StartEdit();
      }
    }
    void inputPopupButton_Click(object sender, RoutedEventArgs e)
    {
      // The clicked control anchors the font popup's position.
      var button = sender as FrameworkElement;
      this.ActivateFontEditor(StyleProperty, button);
    }
    #endregion Events
  }
}
