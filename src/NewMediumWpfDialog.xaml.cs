/*
 * Builds a CSS medium name or media query in a WPF dialog and returns it in StringResult with any
 * "@media" removed. The free-text MediaString and its parts (not/only operator, media type, one
 * feature and its value) are kept in step: a new MediaString is parsed into the parts, and a
 * changed part rebuilds MediaString. The flags _parsingMedium and _controlValueChanged keep each
 * direction from re-triggering the other. As a query preset, the dialog builds a starting query
 * from PresetValue and registry defaults, then stores the feature and unit back on closing. It
 * also lists the stylesheets the editor collects, and has helpers that find or open an editor for
 * a URL.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CloudKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.WpfKit;
using TELTATRO.XmlEditorKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;

namespace TELTATRO.CatapultWpfKit
{
	public partial class NewMediumWpfDialog : WpfDialog, INotifyPropertyChanged
	{
		/// <summary>
		/// Handlers added to PropertyChanged are kept in this WeakEvent and raised through
		/// OnPropertyChanged.
		/// </summary>
		private WeakEvent<PropertyChangedEventHandler> _propertyChanged = new WeakEvent<PropertyChangedEventHandler>();

		#region Variables

		/// <summary>
		/// Help ids: the Loaded handler uses the "new" id when StringResult is empty on load, and
		/// the "rename" id otherwise.
		/// </summary>
		private String _newCSHID = "New_Medium";
		private String _renameCSHID = "Rename_Medium";
		private CssEditorViewModel _viewModel;

		/// <summary>
		/// Window heights that SetMode gives to both Height and MinHeight: 160 in "medium" mode and
		/// 185 in "mediaQuery" mode.
		/// </summary>
		private const int _collapsedHeight = 160;
		private const int _advancedHeight = 185;
		/// <summary>
		/// True while ParseMediumString pushes parsed parts into the properties, so
		/// UpdateMediumString returns early instead of rebuilding the text being parsed.
		/// </summary>
		private bool _parsingMedium;
		private String _mediaString;
		/// <summary>
		/// True while UpdateMediumString assigns MediaString, so the setter's ParseMediumString
		/// call returns before clearing fields and reparsing the string just built.
		/// </summary>
		private bool _controlValueChanged;
		private String _notOnlyOperator;
		private String _mediaType;
		private String _mediaFeature;
		private CssMediaExpression _mediaExpression;
		/// <summary>
		/// Maps the relative text shown in StylesheetSelector to the full stylesheet Url; created
		/// on first use by StylesheetUrls.
		/// </summary>
		private Dictionary<String, Url> _stylesheetUrls;
		private String _windowCaption;

		#endregion

		#region Properties

		public String WindowCaption
		{
			get { return _windowCaption; }
			set
			{
				if (_windowCaption != value)
				{
					_windowCaption = value;
					OnPropertyChanged("WindowCaption");
				}
			}
		}

		public String AddCaption
		{
			get { return TELTATRO.AppKit.SharedStrings.DialogOK; }
		}

		public String CancelCaption
		{
			get { return TELTATRO.AppKit.SharedStrings.DialogCancel; }
		}
		
		public CssEditorViewModel ViewModel
		{
			get { return _viewModel; }
			set
			{
				if (_viewModel != value)
				{
					_viewModel = value;
				}
			}
		}
		
		private CssEditor mEditor;
		/// <summary>
		/// An explicitly set editor wins; otherwise the view model's CssEditor is used, or null
		/// when there is no view model.
		/// </summary>
		public CssEditor Editor
		{
			get
			{
				if (mEditor != null)
				{
					return mEditor;
				}

				if (ViewModel == null)
				{
					return null;
				}

				return ViewModel.CssEditor;
			}
			set { mEditor = value; }
		}

		public String StringResult { get; set; }
		
		public String FocusedControl { get; set; }

		public String MediaString
		{
			get { return _mediaString; }
			set
			{
				if (value != _mediaString)
				{
					_mediaString = value;
					OnPropertyChanged("MediaString");
					ParseMediumString();
				}
			}
		}

		public List<KeyValuePair<String, String>> MediaFeatureList
		{
			get { return CssExpressionValues.Shared.MediaFeatureList; }
		}

		public List<KeyValuePair<String, String>> MediaTypeList
		{
			get { return CssExpressionValues.Shared.MediaTypeList; }
		}

		public List<KeyValuePair<String, String>> MediaExpressionOperatorList
		{
			get { return CssExpressionValues.Shared.MediaExpressionOperatorList; }
		}

		public String AndText
		{
			get { return "and"; }
		}

		/// <summary>
		/// "and" is needed only when a media type is present and the feature is complete: either
		/// one that needs no value, or a named feature with a non-blank value. Example: type
		/// "screen", feature "max-width", value "600px" gives true.
		/// </summary>
		public bool NeedsAnd
		{
			get
			{
				var ok = !this.MediaType.IsNullOrWhiteSpace() &&
						 (NoValueRequired(MediaFeature) ||
						  (!MediaFeature.IsNullOrWhiteSpace() && !FeatureValue.IsNullOrWhiteSpace()));
				return ok;
			}
		}

		/// <summary>
		/// Until a stylesheet is picked in the selector, this falls back to the view model's
		/// stylesheet path, then the set editor's, then "". StylesheetName falls back the same way,
		/// using the file name and extension.
		/// </summary>
		public String StylesheetUrl
		{
			get
			{
				if (ViewModel != null && mStylesheetUrl == null)
				{
					return ViewModel.Stylesheet.SourceUrl.ToFileSystemPath();
				}

				if (mEditor != null && mStylesheetUrl == null)
				{
					return mEditor.ViewModel.Stylesheet.SourceUrl.ToFileSystemPath();
				}

				if (mStylesheetUrl == null)
				{
					return "";
				}

				return mStylesheetUrl;
			}
		}

		private String mStylesheetUrl;

		public String StylesheetName
		{
			get
			{
				if (ViewModel != null && mStylesheetName == null)
				{
					return ViewModel.Stylesheet.SourceUrl.GetFileNameAndExtension();
				}

				if (mEditor != null && mStylesheetName == null)
				{
					return mEditor.ViewModel.Stylesheet.SourceUrl.GetFileNameAndExtension();
				}

				if (mStylesheetName == null)
				{
					return "";
				}

				return mStylesheetName;
			}
		}

		private String mStylesheetName;

		public String SaveStylesheet
		{
			get { return S.Get(132, "Save Stylesheet "); }
		}

		public bool HasMediaType { get { return !this.MediaType.IsNullOrWhiteSpace(); } }

		public bool HasMediaFeature { get { return !this.MediaFeature.IsNullOrWhiteSpace(); } }

		public CssMediaFeatureType MediaFeatureType
		{
			get { return CssMediaExpression.GetFeatureType(MediaFeature); }
		}

		public String NotOnlyOperator
		{
			get { return _notOnlyOperator; }
			set
			{
				if (value != _notOnlyOperator)
				{
					_notOnlyOperator = value;
					OnPropertyChanged("NotOnlyOperator");
					UpdateMediumString();
				}
			}
		}

		/// <summary>
		/// Created on demand with CssMediaFeature.None, so FeatureValue and the MediaFeature setter
		/// always have an expression to work on; ClearAllFields(false) nulls it to force a fresh
		/// one.
		/// </summary>
		public CssMediaExpression MediaExpression
		{
			get
			{
				if (_mediaExpression == null)
				{
					_mediaExpression = new CssMediaExpression(CssMediaFeature.None);
				}

				return _mediaExpression;
			}
			set
			{
				if (_mediaExpression != value)
				{
					_mediaExpression = value;
					OnPropertyChanged("MediaExpression");
				}
			}
		}

		public String MediaType
		{
			get { return _mediaType; }
			set
			{
				if (value != _mediaType)
				{
					_mediaType = value;
					OnPropertyChanged("MediaType");
					OnPropertyChanged("NeedsAnd");
					OnPropertyChanged("HasMediaType");
					UpdateMediumString();
				}
			}
		}

		public String MediaFeature
		{
			get { return _mediaFeature; }
			set
			{
				if (value != _mediaFeature)
				{
					// Clearing the feature also clears its value, which goes through FeatureValue
					// and can rebuild the string.
					if (value == null)
					{
						FeatureValue = String.Empty;
					}

					// The expression is retyped to the new feature before the field changes and
					// before notifications go out.
					MediaExpression.ChangeFeatureTo(value);

					_mediaFeature = value;
					OnMediaFeatureChanged();
					
					if (value == null || (value != null && !value.Trim().EndsWith(":")))
					{
							// There is possibility we are changing the feature if we are ending in a ':'.
							// In such a case we are assuming user just started writing in a custom feature, 
							// hence the feature is not yet done, so we should not call UpdateMediumString.
							UpdateMediumString();
					}
				}
			}
		}

		/// <summary>
		/// The value is stored in MediaExpression rather than in a field, so replacing
		/// MediaExpression also changes what this returns.
		/// </summary>
		public String FeatureValue
		{
			get { return MediaExpression.Value; }
			set
			{
				if (MediaExpression.Value != value)
				{
					MediaExpression.Value = value;
					OnPropertyChanged("FeatureValue");
					UpdateMediumString();
				}
			}
		}

		public Value PresetValue { get; set; }

		public String PresetMediaFeature { get; set; }

		public bool IsQueryPreset { get; set; }

		public StringList FeatureEnumValues
		{
			get
			{
				return CssMediaExpression.GetEnumValues(MediaFeature);
			}
		}

		public bool UsesRulerUnits { get; set; }

		public CatapultProject Project { get; set; }

		#endregion

		#region Initialization

		public bool SaveStylesheetEnabled { get; set; } = true;

		public float DefaultFontSize { get; set; } = 12;

		private Dictionary<String, Url> StylesheetUrls
		{
			get
			{
				if (_stylesheetUrls == null)
				{
					_stylesheetUrls = new Dictionary<string, Url>();
				}

				return _stylesheetUrls;
			}
		}

		public UrlList Stylesheets;

		/// <summary>
		/// DataContext is the dialog itself, so XAML bindings resolve against these properties.
		/// Preset settings such as IsQueryPreset and PresetValue are read only in the Loaded
		/// handler, so they may be set after construction.
		/// </summary>
		public NewMediumWpfDialog(CssEditorViewModel viewModel)
		{
			this.HelpSystemCSHID = _newCSHID;
			_viewModel = viewModel;
			this.DataContext = this;
			InitializeComponent();

			this.Loaded += NewMediumWpfDialog_Loaded;
		}

		void NewMediumWpfDialog_Loaded(object sender, RoutedEventArgs e)
		{
			if (IsQueryPreset)
			{
				_okButton.IsEnabled = true;
				this.mediaQuery.IsChecked = true;

				// Unit stored by SaveDefaults; "em" when none is saved.
				var fontSizeType = Registry.GetString("Unit", "em");
				
				if (UsesRulerUnits)
				{
					// The feature comes from PresetMediaFeature, or the stored default, or
					// "max-width".
					var feature = this.PresetMediaFeature ?? Registry.GetString("Feature", "max-width");
					MediaString = string.Format("screen and (" + feature + ": " + string.Format(CultureInfo.InvariantCulture, "{0:d}", PresetValue) + ")");
				}
				else
				{
					String value;
					
					if (fontSizeType.EqualsIgnoreCase("px"))
					{
						value = string.Format(CultureInfo.InvariantCulture, "{0:d}", PresetValue);
						MediaString = string.Format("screen and ({0}: {1}px)", Registry.GetString("Feature", "max-width"), value);
					}
					else if (fontSizeType.EqualsIgnoreCase("rem"))
					{
						// The rem and em branches convert PresetValue with GetEmFValue and format
						// it with "#.##", which allows at most two decimals and drops trailing
						// zeros: 1.5 gives "1.5", 2.0 gives "2".
						value = string.Format(CultureInfo.InvariantCulture, "{0:#.##}", PresetValue.GetEmFValue(Value.DefaultEmPixelConversion));
						MediaString = string.Format("screen and ({0}: {1}rem)", Registry.GetString("Feature", "max-width"), value);
					}
					else
					{
						value = string.Format(CultureInfo.InvariantCulture, "{0:#.##}", PresetValue.GetEmFValue(Value.DefaultEmPixelConversion));
						MediaString = string.Format("screen and ({0}: {1}em)", Registry.GetString("Feature", "max-width"), value);
					}
				}
				SetMode("mediaQuery");
			}
			else
			{
				_okButton.IsEnabled = false;
				MediaString = string.Empty;
			}

			// Whatever the branch, OK is enabled only when the built or cleared string is
			// non-blank.
			_okButton.IsEnabled = !MediaString.IsNullOrWhiteSpace();

			this.medium.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(RadioChanged);
			this.mediaQuery.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(RadioChanged);

			// An empty StringResult means a new entry; otherwise the dialog renames and preloads
			// the existing text.
			if (String.IsNullOrEmpty(StringResult))
			{
				this.HelpSystemCSHID = _newCSHID;
				WindowCaption = S.Get(133, "New Medium / Media Query");
			}
			else
			{
				this.HelpSystemCSHID = _renameCSHID;
				WindowCaption = S.Get(134, "Rename Medium / Modify Media Query");

				// detect whether it's a media query or medium and set the appropriate mode
				if (StringResult.Contains(" ") || StringResult.Contains(":") || StringResult.Contains("("))
				{
					this.mediaQuery.IsChecked = true;
					SetMode("mediaQuery");
				}

				this.mediaTextBox.Text = StringResult;
			}


			// Hidden, unlike Collapsed, keeps the layout space of the selector and checkbox.
			StylesheetSelector.Visibility = autoSave.Visibility = SaveStylesheetEnabled ? Visibility.Visible : Visibility.Hidden;

			this.Activate();
			this.mediaTextBox.Focus();
		}

		/// <summary>
		/// The radio button's Name is passed as the mode, so the names "medium" and "mediaQuery"
		/// must match the strings SetMode checks.
		/// </summary>
		void RadioChanged(object sender, MouseEventArgs e)
		{
			var rb = sender as RadioButton;
			if (rb == null)
			{
				return;
			}

			this.errorTextBox.Text = string.Empty;
			SetMode(rb.Name);
		}

		void CheckBoxChanged(object sender, MouseEventArgs e)
		{
			var chbx = sender as CheckBox;
			if (chbx == null)
			{
				return;
			}

			// An indeterminate checkbox counts as checked.
			SaveStylesheetEnabled = (chbx.IsChecked ?? true);
		}

		/// <summary>
		/// Any other mode string leaves the height unchanged.
		/// </summary>
		private void SetMode(string mode)
		{
			if (mode.Equals("medium"))
			{
				this.Height = this.MinHeight = _collapsedHeight;
			}
			else if (mode.Equals("mediaQuery"))
			{
				this.Height = this.MinHeight = _advancedHeight;
			}
		}

		private void OnPaste(object sender, DataObjectPastingEventArgs e)
		{
		}

		private void ClearAllFields(bool fullClear = true)
		{
			// A full clear goes through the setters, raising notifications and possibly rebuilding
			// the string. A partial clear writes only the backing fields, with no notifications.
			if (fullClear)
			{
				this.MediaFeature = null;
				this.MediaType = null;
				this.NotOnlyOperator = null;
				this.FeatureValue = null;
			}
			else
			{
				_mediaFeature = null;
				_mediaType = null;
				_notOnlyOperator = null;
				_mediaExpression = null;
			}
		}

		private void ParseMediumString(bool updateFields = true)
		{
			this.errorTextBox.Text = string.Empty;

			// When the media type combo is on its first item, the not/only combo is reset to its
			// first item.
			if (this.comboMediaType.SelectedIndex == 0)
			{
				this.comboNotOnly.SelectedIndex = 0;
			}

			if (_okButton != null)
			{
				_okButton.IsEnabled = (!this.MediaString.IsNullOrWhiteSpace());
			}

			// OK is updated above before this return, so a rebuild by UpdateMediumString still
			// enables or disables it.
			if (_controlValueChanged)
			{
				return; // Millisecond accurate update issue (avoiding updating the Source)
			}

			_parsingMedium = true;

			if (updateFields == true)
			{
				ClearAllFields();
			}

			if (_mediaString != null)
			{
				String oldMediaString = _mediaString.Trim();

				// Text ending in ':' is left unparsed as a feature still being typed; since the
				// full clear already ran, the part fields stay empty until more is typed.
				if (oldMediaString.EndsWith(":"))
				{
					_parsingMedium = false;
					return;
				}

				CssMedia m = CssReader.TryParseMedia(oldMediaString);

				if (m == null ||
				    m.MediaQueryList == null ||
				    m.MediaQueryList.Count < 1)
				{
					_parsingMedium = false;
					return;
				}

				// Only the first query, and below its first expression, feeds the fields; in
				// "screen, print" the "print" query is ignored.
				CssMediaQuery c = m.MediaQueryList[0];

				if (c.ExpressionType == CssExpressionType.Not ||
				    c.ExpressionType == CssExpressionType.Only)
				{
					// The enum name is lowercased, so Not becomes "not" and Only becomes "only".
					this.NotOnlyOperator = c.ExpressionType.ToString().ToLower();
				}

				this.MediaType = c.MediaType != null ? c.MediaType.ToLower() : null;

				if (c.Expressions != null && c.Expressions.Count > 0)
				{
					CssMediaExpression e = c.Expressions[0];
					// The parsed expression replaces the current one before MediaFeature is set,
					// so ChangeFeatureTo then acts on the parsed object.
					MediaExpression = e;
					
					// An expression whose feature is None sets no feature and no value.
					if (e.MediaFeature != CssMediaFeature.None)
					{
						MediaFeature = e.FeatureName;
						FeatureValue = e.Value;
					}
				}
			}

			_parsingMedium = false;
		}

		private void UpdateMediumString()
		{
			if (_parsingMedium)
			{
				return;
			}

			// Set before MediaString is assigned, so the setter's parse returns early; it is
			// cleared once the string is stored.
			_controlValueChanged = true;
			var mediaString = new System.Text.StringBuilder();

			// Parts go in a fixed order: operator, type, "and", then the feature. Example: "only",
			// "screen", "min-width", "40em" give "only screen and (min-width: 40em)".
			if (!this.NotOnlyOperator.IsNullOrWhiteSpace())
			{
				mediaString.AppendFormat("{0} ", this.NotOnlyOperator);
			}

			if (!this.MediaType.IsNullOrWhiteSpace())
			{
				mediaString.AppendFormat("{0} ", this.MediaType);
			}

			if (this.NeedsAnd)
			{
				mediaString.Append("and ");
			}
			
			// A feature that needs no value, with a blank value, is written without a colon as
			// "(feature)"; a blank feature adds nothing.
			if (this.NoValueRequired(_mediaFeature) && this.FeatureValue.IsNullOrWhiteSpace())
			{
				mediaString.AppendFormat("({0})", this._mediaFeature);
			}
			else if (!this._mediaFeature.IsNullOrWhiteSpace())
			{
				mediaString.AppendFormat("({0}: {1})", this._mediaFeature, this.FeatureValue);
			}

			// Trim removes the trailing space each part leaves, so a lone type "print" gives
			// "print".
			MediaString = mediaString.ToString().Trim();
			_controlValueChanged = false;
		}

		/// <summary>
		/// No value is required for some MediaFeatures, for example: 'portrait'
		/// (e.g. (portrait) void of ':' and FeatureValue).
		/// </summary>
		private bool NoValueRequired(String mediaFeature)
		{
			if (mediaFeature.IsNullOrWhiteSpace())
			{
				return false;
			}
			
			if (CssExpressionValues.Shared.MediaFeaturesThatDontNeedValues.Contains(mediaFeature))
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// ValidateMediaQuery validates a media query.
		/// Set the error text and return false of there is an error.
		/// </summary>
		private bool ValidateMediaQuery()
		{
			var validator = new CssMediaQueryValidator("MediaQuery");
			if (!validator.TryValidate(MediaString))
			{
				// The validator's message is shown after "* ", and focus returns to the text box.
				this.errorTextBox.Text = "* " + validator.LastExceptionString;
				this.mediaTextBox.Focus();
				return false;
			}

			return true;
		}

		private bool ValidateMedium(bool asMedium = true)
		{
			// Hyphens and underscores are removed, then every character must be a letter or digit:
			// "print-2" passes, "screen and" fails on the space. An empty string passes, since All
			// is true for an empty sequence.
			if (!this.MediaString.Trim().Replace("-", String.Empty).Replace("_", String.Empty).All(Char.IsLetterOrDigit))
			{
				this.errorTextBox.Text = S.Get(94, "* Input must be a single alphanumeric word");
				return false;
			}

			return true;
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// This is a cancel and close event handler
		/// </summary>
		protected override void Cancel_Click(Object sender, RoutedEventArgs e)
		{
			// Save defaults
			bool valid = this.ValidateText();

			// Defaults are stored even on cancel, but only when the text validates; ValidateText
			// runs either way and may set the error text.
			if (IsQueryPreset & valid)
			{
				SaveDefaults();
			}

			base.Cancel_Click(sender, e);
		}

		/// <summary>
		/// This is a save and close event handler
		/// </summary>
		protected override void SaveAndClose_Click(Object sender, RoutedEventArgs e)
		{
			bool valid = this.ValidateText();

			if (IsQueryPreset & valid)
			{
				SaveDefaults();
			}

			// An invalid entry keeps the dialog open, showing the error text set by validation.
			if (valid)
			{
				TryToAdd();
			}
		}

		private bool ValidateText()
		{
			// validate media or media query
			if (!this.mediaQuery.IsChecked.HasValue || !this.medium.IsChecked.HasValue)
			{
				this.errorTextBox.Text = S.Get(95, "Select medium or media query");
				return false;
			}

			if (this.mediaQuery.IsChecked.Value && !this.ValidateMediaQuery())
			{
				return false;
			}

			if (this.medium.IsChecked.Value && !this.ValidateMedium())
			{
				return false;
			}

			return true;
		}

		private void TryToAdd()
		{
			// strip @media off
			StringResult = Regex.Replace(MediaString, "@media", String.Empty, RegexOptions.IgnoreCase).Trim();
			this.DialogResult = true;
		}

		// Property changed
		public void OnMediaFeatureChanged()
		{
			// Bindings that depend on the feature are refreshed by name together.
			OnPropertyChanged("MediaFeature");
			OnPropertyChanged("FeatureEnumValues");
			OnPropertyChanged("FeatureValue");
			OnPropertyChanged("MediaFeatureType");
			OnPropertyChanged("FeatureValue");
			OnPropertyChanged("NeedsAnd");
			OnPropertyChanged("HasMediaFeature");
			OnPropertyChanged("MediaFeatureIsText");
			OnPropertyChanged("MediaFeatureIsLength");
			OnPropertyChanged("MediaFeatureIsNumber");
		}

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				this._propertyChanged.Add(value);
			}
			remove
			{
				this._propertyChanged.Remove(value);
			}
		}

		protected void OnPropertyChanged(String propertyName)
		{
			this.OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		protected void OnPropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			_propertyChanged.Raise(sender, e);
		}

		public Editor FindEditor(IUrl url)
		{
			if (url == null)
			{
				return null;
			}

			// The first entry of the application's editor list is searched for contained editors.
			Editor app = TELTATRO.AppKit.Application.Shared.Editors[0];

			if (app == null)
			{
				return null;
			}

			// If this is the style sheet, just return it
			if (url.HasExtensionIn("css") && !url.IsZipFile)
			{
				if (CssStylesheet.IsTableStyle(url))
				{
					// If we're a table style sheet, we want to return a properties editor
					PropertiesEditor propertiesEditor = app.FindContainedEditor(typeof (PropertiesEditor), url) as PropertiesEditor;

					if (propertiesEditor != null && !propertiesEditor.IsDisposed)
					{
						return propertiesEditor;
					}
				}

				CssEditor e = app.FindContainedEditor(typeof (CssEditor), url) as CssEditor;

				if (e != null && !e.IsDisposed)
				{
					return e;
				}
			}

			// Test to see if this is in a navigator
			Editor navigator = app.FindContainedEditor(typeof (XmlEditorKit.XmlEditor), url);

			if (navigator != null)
			{
				return navigator;
			}

			return null;
		}

		/// <summary>
		/// This method is responsible for finding and acquiring an editor.
		/// It searches for the editor, but failing that, opens one.
		/// </summary>
		public Editor AcquireEditor(IUrl url)
		{
			if (url == null)
			{
				// A null URL yields this dialog's Editor property.
				return Editor;
			}

			// First just look for the editor
			Editor newEditor = FindEditor(url);
			if (newEditor != null)
			{
				return newEditor;
			}

			Editor app = TELTATRO.AppKit.Application.Shared.Editors[0];
			Url openUrl = url.ToUrl();

			if (openUrl.HasExtensionIn("css"))
			{
				//	Otherwise open it hidden
				openUrl.Tag = "hidden";

				if (url.HasExtensionIn("css"))
				{
					if (CssStylesheet.IsTableStyle(openUrl))
					{
						CommandRouter.TryInvoke(app, this, new FileOpenThisFileCommand(openUrl), null);
						return app.FindContainedEditor(typeof (PropertiesEditor), url);
					}
					
					openUrl.OpenAs = "css";
				}

				CommandRouter.TryInvoke(app, this, new FileOpenThisFileCommand(openUrl), null);
				return app.FindContainedEditor(typeof (CssEditor), url);
			}

			// Non-CSS URLs prefer the current box view's editor, and only without one is the file
			// opened and looked up as any Editor.
			if (BoxView.CurrentBoxView != null && BoxView.CurrentBoxView.Editor != null)
			{
				return BoxView.CurrentBoxView.Editor;
			}

			CommandRouter.TryInvoke(app, this, new FileOpenThisFileCommand(openUrl), null);
			return app.FindContainedEditor(typeof(Editor), url);
		}

		private void SaveDefaults()
		{
			// Only media queries are stored, and only the first expression of the first query is
			// read.
			if (CssMedia.IsMediaQuery(MediaString))
			{
				var m = CssReader.TryParseMedia(MediaString);

				// Only width features, such as min-width or max-width, are stored as the default
				// feature.
				if (m.MediaQueryList[0].Expressions[0].MediaFeature.ToString()
					.ContainsIgnoreCase("width"))
				{
					this.Registry.Set("Feature", m.MediaQueryList[0].Expressions[0].MediaFeature.ToPunctuatedString());
				}

				if (m.MediaQueryList[0].Expressions[0].Value != null)
				{
					// "px" is checked first, then "rem", and anything else counts as "em".
					// Example: "40rem" contains no "px", so "rem" is stored.
					if (m.MediaQueryList[0].Expressions[0].Value.ContainsIgnoreCase("px"))
					{
						Registry.Set("Unit", "px");
					}
					else
					if (m.MediaQueryList[0].Expressions[0].Value.ContainsIgnoreCase("rem"))
					{
						Registry.Set("Unit", "rem");
					}
					else
					{
						Registry.Set("Unit", "em");
					}
				}
			}

			
			// Registry values are persisted through the application settings here, so the next
			// preset dialog reads them in its Loaded handler.
			Properties.Settings.Default.Save();
		}

		private void StylesheetSelector_Initialized(object sender, EventArgs e)
		{
			if (StylesheetSelector == null)
			{
				return;
			}

			var list = new UrlList();

			// Without an editor, the selector stays empty and Stylesheets is not set.
			if (Editor != null)
			{
				Editor.CollectStylesheets(list);
			}
			else
			{
				return;
			}

			this.Stylesheets = list;
			ReloadStylesheetSelector();
		}

		public void ReloadStylesheetSelector()
		{
			StylesheetSelector.Items.Clear();

			// Each URL is shown relative to the project's base URL, or to the view model editor's
			// project root when no project is set. Entries with the same relative text share one
			// dictionary key, and the later one wins.
			foreach (Url stylesheetUrl in Stylesheets)
			{
				Url relativeUrl;

				if (Project != null)
				{
					relativeUrl = stylesheetUrl.ToRelative(this.Project.BaseUrl);
				}
				else
				{
					relativeUrl = stylesheetUrl.ToRelative(ViewModel.Editor.ProjectRootUrl);
				}

				StylesheetUrls[relativeUrl.ToString()] = stylesheetUrl;
				StylesheetSelector.Items.Add(relativeUrl.ToString());
			}

			// When nothing is selected, the dictionary's first entry becomes the selection, which
			// also fires SelectionChanged.
			if (StylesheetSelector.SelectedItem == null && StylesheetUrls.Count > 0)
			{
				StylesheetSelector.SelectedItem = StylesheetUrls.First().Key;
			}
		}

		private void StylesheetSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var selector = (ComboBox) sender;
			if (selector.SelectedItem == null)
			{
				return;
			}

			// A picked name and URL take priority over the fallbacks in StylesheetName and
			// StylesheetUrl. Every item was added under a dictionary key, so the lookup finds it.
			mStylesheetName = selector.SelectedItem.ToString();
			mStylesheetUrl = StylesheetUrls[selector.SelectedItem.ToString()].ToString();
		}

		#endregion Event handlers
	}
}
