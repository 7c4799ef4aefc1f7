/*
 * Shows a modal dialog in which the user picks one CSS variable name, collected from the view
 * model's computed stylesheet, and confirms it. The dialog is its own DataContext, so its bindings
 * read the captions, Variables, VariableName, ErrorText and IsError properties, and setters raise
 * PropertyChanged through a weak event holder. Variables is built once, on first read, by
 * GetVariables. When the dialog loads, the first entry is selected only if it is enabled. Both the
 * Return key and the OK button go through TryToAdd, which sets DialogResult to true only after
 * ValidateVariable passes.
 */
namespace TELTATRO.CatapultWpfKit
{

  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  using TELTATRO.AppKit;
  using TELTATRO.CoreKit;
  using TELTATRO.CssEditorKit;
  using TELTATRO.WpfKit;


  /// <summary>
  /// A dialog for inserting a CSS variable reference (var(--name)).
  /// </summary>
  public partial class InsertCssVariableWpfDialog : WpfDialog, INotifyPropertyChanged
  {

    #region Constructors

    /// <summary>
    /// Standard Constructor.
    /// </summary>
    public InsertCssVariableWpfDialog(IStyleEditorViewModel viewModel = null)
    {

      this.HelpSystemCSHID = "Insert_CSS_Variable_Dialog";

      // The view model is stored before InitializeComponent, so a binding that reads Variables
      // while the XAML loads finds it set. The parameter defaults to null, but GetVariables
      // dereferences it without a check, so a view model must be present before Variables is first
      // read.
      _viewModel = viewModel;
      this.DataContext = this;

      InitializeComponent();

      // The handler is attached to the window's preview event, so Return is caught before the
      // focused child control sees it.
      this.PreviewKeyDown += new KeyEventHandler(InsertCssVariableWpfDialog_PreviewKeyDown);
      this.Loaded += new RoutedEventHandler(InsertCssVariableWpfDialog_Loaded);

    } // constructor


    private void InsertCssVariableWpfDialog_Loaded(object sender, RoutedEventArgs e)
    {
      // select the first variable if it is available
      if (Variables.Count > 0)
      {
        // Value is the enabled flag. The "no variables" placeholder has false, so in that case
        // nothing gets selected.
        if (Variables[0].Value)
        {
          variablesComboBox.SelectedIndex = 0;
        }
      }
    } // InsertCssVariableWpfDialog_Loaded


    private void InsertCssVariableWpfDialog_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        TryToAdd();
        // Return is marked handled even when validation fails, so it never reaches the control
        // that has focus.
        e.Handled = true;
      }
    } // InsertCssVariableWpfDialog_PreviewKeyDown

    #endregion Constructors


    private WeakEvent<PropertyChangedEventHandler>
                    _propertyChanged = new WeakEvent<PropertyChangedEventHandler>();


    public event PropertyChangedEventHandler PropertyChanged
    {
      add { _propertyChanged.Add(value); }
      remove { _propertyChanged.Remove(value); }
    } // PropertyChanged


    #region Properties


    public string WindowCaption
    {
      get { return S.Get(185, /* */ "Insert CSS Variable"); }
    } // WindowCaption


    public string ChooseVariableLabel
    {
      get { return S.Get(186, /* */ "Choose a variable to insert"); }
    } // ChooseVariableLabel


    public string NoVariablesLabel
    {
      get { return S.Get(187, /* */ "(No CSS variables available)"); }
    } // NoVariablesLabel


    public string VariableName
    {
      get { return _variableName; }

      set
      {
        // A notification is raised only on a real change, so assigning the same value again stays
        // silent.
        if (_variableName != value)
        {
          _variableName = value;
          OnPropertyChanged("VariableName");
        }
      }
    } // VariableName
    private string _variableName;


    public string PropertyName
    {
      get { return _propertyName; }

      set
      {
        if (_propertyName != value)
        {
          _propertyName = value;
          OnPropertyChanged("PropertyName");
        }
      }
    } // PropertyName
    private string _propertyName;


    public string ErrorText
    {
      get { return _errorText; }

      set
      {
        if (_errorText != value)
        {
          _errorText = value;
          OnPropertyChanged("ErrorText");
        }
      }
    } // ErrorText
    private string _errorText;


    public bool IsError
    {
      get { return _isError; }

      set
      {
        if (_isError != value)
        {
          _isError = value;
          OnPropertyChanged("IsError");
        }
      }
    } // IsError
    private bool _isError;


    public string AddCaption
    {
      get { return SharedStrings.DialogOK; }
    } // AddCaption


    public string CancelCaption
    {
      get { return SharedStrings.DialogCancel; }
    } // CancelCaption


    public IStyleEditorViewModel ViewModel
    {
      get { return _viewModel; }
      set
      {
        // The value is swapped without raising PropertyChanged and without clearing _variables, so
        // a list that is already cached still reflects the earlier view model.
        if (_viewModel != value)
        {
          _viewModel = value;
        }
      }
    } // ViewModel
    private IStyleEditorViewModel _viewModel;


    /// <summary>
    /// The list of variables defined (via property 'variable-name')
    /// in the current object and all its ancestors.
    /// Each pair is <variable-name (UI caption), isEnabled>.
    /// </summary>
    public List<KeyValuePair<string, bool>>
                                Variables
    {
      get
      {
        // The list is cached on the first read and never rebuilt for the life of the dialog.
        if (_variables == null)
        {
          _variables = GetVariables();
        }
        return _variables;
      }
    }
    private List<KeyValuePair<string, bool>> _variables = null;


    /// <summary>
    /// The result (string value) of a standard input dialog.
    /// </summary>
    public string StringResult
    {
      get;
      set;
    } // StringResult


    /// <summary>
    /// Holds the name of the initially focused control.
    /// </summary>
    public string FocusedControl
    {
      get;
      set;
    } // FocusedControl


    #endregion Properties


    #region Private Methods


    private List<KeyValuePair<string, bool>>
                                GetVariables()
    {
      // collect all variable names from the computed stylesheet:
      List<KeyValuePair<string, bool>> result = new List<KeyValuePair<string, bool>>();
      StringList names = new StringList();
      _viewModel.ComputedStylesheet.CollectVariableNames(names);
      // The names are sorted before the entries are built, so the names b and a become the entries
      // a and b, both enabled.
      names.Sort();
      if (names.Count == 0)
      {
        // A single disabled entry holding the placeholder caption is added in place of an empty
        // list, which leaves the combo box with something to show.
        result.Add(new KeyValuePair<string, bool>(NoVariablesLabel, false));
      }
      else
      {
        foreach (string name in names)
        {
          result.Add(new KeyValuePair<string, bool>(name, true));
        }
      }
      return result;
    } // GetVariables


    protected override void
                       Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // Setting DialogResult on a modal WPF window closes it and returns false to the caller of
      // ShowDialog.
      this.DialogResult = false;
    } // Cancel_Click


    protected override void
                       SaveAndClose_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      TryToAdd();
    } // SaveAndClose_Click


    #endregion Private Methods


    #region Protected Methods

    protected void
                 OnPropertyChanged(string propertyName = null)
    {
      OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }


    protected void
                 OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      _propertyChanged.Raise(sender, e);
    }


    /// <summary>
    /// The checks run in a fixed order: blank name, then syntax through CssProperty, then
    /// self-reference. The first failure sets ErrorText, and the later checks are skipped. For
    /// example, if VariableName equals PropertyName and passes the first two checks, the
    /// self-reference message is shown. A pass sets IsError to false but leaves the old ErrorText
    /// in place.
    /// </summary>
    protected bool ValidateVariable()
    {
      bool isValid = true;
      if (string.IsNullOrWhiteSpace(VariableName))
      {
        ErrorText = S.Get(139, /* */ "Select a variable to insert");
        isValid = false;
      }

      if (isValid && !CssProperty.IsValidVariableName(VariableName))
      {
        ErrorText = CssProperty.InvalidVariableNameAlert;
        isValid = false;
      }

      if (isValid && VariableName == PropertyName)
      {
        ErrorText = S.Get(140, /* */ "A CSS variable cannot reference itself");
        isValid = false;
      }

      IsError = !isValid;
      return isValid;

    } // ValidateVariable


    private void TryToAdd()
    {
      if (ValidateVariable())
      {
        // Setting this to true closes the dialog. When validation fails, the dialog stays open and
        // the error is shown through IsError and ErrorText.
        DialogResult = true;
      }
    } // TryToAdd

    #endregion Protected Methods

  } // class InsertCssVariableWpfDialog


} // namespace TELTATRO.CatapultWpfKit
