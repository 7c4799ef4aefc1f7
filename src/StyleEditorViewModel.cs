/*
 * The view model behind the property grids: the selected selector, medium and properties, the
 * values the cascade gives them, and the writes, which become SetPropertyCssEditorChanges in an
 * operation of the editor of the stylesheet that holds the rule. The stylesheet editor's view
 * model (CssEditorViewModel) and the formatting pane's derive from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.CssEditorKit
{
	public abstract class StyleEditorViewModel : PropertyChangedBase, IStyleEditorViewModel
	{
		/// <summary>
		/// The default medium's cascade. Per-medium cascades are built from its Stylesheet and
		/// cached in _computedByMedium.
		/// </summary>
		protected CssComputedStylesheet _computedStylesheet;
		protected bool _groupProperties = true;
		protected IList<Tuple<string, string>> _images;
		protected CssPropertySet _masterPropertySet;
		protected bool _needsActivePropertiesReset;
		protected CssPropertyFilter _propertyFilter;
		protected string _selectedSelector;

		/// <summary>
		/// Cascades keyed by the medium's NameKey, built on first request. The cache is emptied
		/// whenever ComputedStylesheet is replaced or ClearComputedStylesheets runs.
		/// </summary>
		private readonly Dictionary<string, CssComputedStylesheet> _computedByMedium = new Dictionary<string, CssComputedStylesheet>();
		/// <summary>
		/// The empty string stands for the default medium, so a new model starts on it.
		/// </summary>
		private string _selectedMedium = string.Empty;
		private string _selectedProperty;
		private CssEditorSelectionType _selectionType;
		private CssStyle _computedStyle;
		private bool _isReadOnly;
		private bool _isReadOnlyForLocalStyles;
		private string _selectedPropertyDescription;
		private string _selectedPropertyName;
		private string _selectedPropertySyntax;
		/// <summary>
		/// Opened by StartDialogOperation and consumed by EndDialogOperation; null while no popup
		/// is open.
		/// </summary>
		private Operation _dialogOperation;

		protected StyleEditorViewModel()
		{
			SelectedProperties = new StringList();
			AvailableProperties = new ObservableCollection<string>();
			// Keys ignore case, so "Color" and "color" share one entry and one shown flag.
			AllProperties = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
			ActiveRelevantProperties = new StringList();
			ActiveSetProperties = new StringList();
			LocalUsedProperties = new Dictionary<string, StringList> { { string.Empty, new StringList() } };
			MasterPages = new StringList();
		}

		#region Editor and stylesheet

		public abstract Editor Editor { get; }

		public virtual CssStylesheet Stylesheet => ComputedStylesheet?.Stylesheet;

		public CssComputedStylesheet ComputedStylesheet
		{
			get => _computedStylesheet;
			set
			{
				_computedStylesheet = value;
				// The cached cascades were built from the previous stylesheet, so they are dropped
				// and rebuilt lazily.
				_computedByMedium.Clear();
				OnPropertyChanged("ComputedStylesheet");
			}
		}

		/// <summary>The style the cascade gives the element the formatting pane shows.</summary>
		public CssStyle ComputedStyle
		{
			get => _computedStyle;
			set { _computedStyle = value; OnPropertyChanged("ComputedStyle"); }
		}

		public bool IsReadOnly
		{
			get => _isReadOnly;
			set { _isReadOnly = value; OnPropertyChanged("IsReadOnly"); }
		}

		public bool IsReadOnlyForLocalStyles
		{
			get => _isReadOnlyForLocalStyles;
			set { _isReadOnlyForLocalStyles = value; OnPropertyChanged("IsReadOnlyForLocalStyles"); }
		}

		/// <summary>The cascade of the stylesheet for the medium (the default medium's rules and the medium's own).</summary>
		public virtual CssComputedStylesheet GetComputedStylesheet(string medium)
		{
			string key = CssMedium.NameKey(medium);
			// The default medium, or having no stylesheet, answers with the default cascade and
			// caches nothing. For "print", the first call builds a cascade for that key and stores
			// it, and later calls reuse it.
			if (key.Length == 0 || Stylesheet == null)
				return ComputedStylesheet;
			if (!_computedByMedium.TryGetValue(key, out CssComputedStylesheet computed))
				_computedByMedium[key] = computed = new CssComputedStylesheet(Stylesheet, key);
			return computed;
		}

		/// <summary>Reads the cascades again (after an edit or a change of a linked file).</summary>
		protected void ClearComputedStylesheets()
		{
			// The cache is emptied and the default cascade is recomputed in place; per-medium
			// cascades are rebuilt on their next request.
			_computedByMedium.Clear();
			ComputedStylesheet?.Recompute();
		}

		public virtual Editor FindEditor(IUrl url)
		{
			// The model's own editor answers when there is no url, no editor, or the url's path
			// matches its current one. Otherwise the first shared editor that is not disposed and
			// has a matching path is returned, or null.
			if (url == null || Editor == null || (Editor.CurrentUrl != null && Url.EqualPaths(Editor.CurrentUrl, url)))
				return Editor;
			return TELTATRO.AppKit.Application.Shared.Editors.FirstOrDefault(x => !x.IsDisposed && x.CurrentUrl != null && Url.EqualPaths(x.CurrentUrl, url));
		}

		public virtual Editor AcquireEditor(IUrl url)
		{
			// When no open editor matches, the model's editor opens one; without a model editor
			// the result is null.
			return FindEditor(url) ?? Editor?.OpenEditorForUrl(url);
		}

		public virtual void SaveEditor(Editor e)
		{
			e?.Save();
		}

		#endregion

		#region Selection

		public virtual string SelectedSelector
		{
			get => _selectedSelector;
			set
			{
				// OnSelectorChanged runs only on a real change, so setting the same selector again
				// refreshes nothing.
				if (_selectedSelector != value)
				{
					_selectedSelector = value;
					OnSelectorChanged();
				}
			}
		}

		/// <summary>
		/// The selector is parsed anew on each read. Blank or null text gives null without parsing.
		/// </summary>
		public CssSelectorItem SelectedSelectorItem => SelectedSelector.IsNullOrWhiteSpace() ? null : CssReader.TryParseSelector(SelectedSelector);

		/// <summary>
		/// The interface gets the parsed selector as text, or an empty string when none is
		/// selected.
		/// </summary>
		string IStyleEditorViewModel.SelectedSelectorItem => SelectedSelectorItem?.ToString() ?? string.Empty;

		public virtual string SelectedMedium
		{
			get => _selectedMedium;
			set
			{
				// Values are compared by their NameKey, so two spellings with the same key raise
				// no change.
				string key = CssMedium.NameKey(value);
				if (_selectedMedium != key)
				{
					_selectedMedium = key;
					OnPropertyChanged("SelectedMedium");
				}
			}
		}

		public virtual string SelectedProperty
		{
			get => _selectedProperty;
			set
			{
				if (_selectedProperty != value)
				{
					_selectedProperty = value;
					OnPropertyChanged("SelectedProperty");
				}
				// A property outside the multi-selection replaces it. SetSelectedProperties sets
				// SelectedProperty back to the same value, which then is in the list, so the call
				// does not recurse. Null leaves the selection as it is.
				if (value != null && !SelectedProperties.Contains(value))
				{
					SetSelectedProperties(new List<string> { value });
				}
			}
		}

		public StringList SelectedProperties { get; private set; }

		public void SetSelectedProperties(List<string> propertyNames)
		{
			SelectedProperties.Clear();
			SelectedProperties.AddRange(propertyNames);
			// An empty list clears SelectedProperty to null.
			SelectedProperty = propertyNames.FirstOrDefault();
			OnPropertyChanged("SelectedProperties");
		}

		public CssEditorSelectionType SelectionType
		{
			get => _selectionType;
			set { _selectionType = value; OnPropertyChanged("SelectionType"); }
		}

		public string ActivePropertyCategory { get; set; }

		public double ScrollPosition { get; set; }

		public virtual bool GroupProperties
		{
			get => _groupProperties;
			set
			{
				if (_groupProperties != value)
				{
					_groupProperties = value;
					OnPropertyChanged("GroupProperties");
				}
			}
		}

		public virtual CssPropertyFilter PropertyFilter
		{
			get => _propertyFilter;
			set
			{
				if (_propertyFilter != value)
				{
					_propertyFilter = value;
					OnPropertyChanged("PropertyFilter");
				}
			}
		}

		public bool OneClickPropertySetMode { get; set; }

		public bool SaveNeeded { get; set; }

		public string SelectedPropertyDescription
		{
			get => _selectedPropertyDescription;
			set { _selectedPropertyDescription = value; OnPropertyChanged("SelectedPropertyDescription"); }
		}

		public string SelectedPropertyName
		{
			get => _selectedPropertyName;
			set { _selectedPropertyName = value; OnPropertyChanged("SelectedPropertyName"); }
		}

		public string SelectedPropertySyntax
		{
			get => _selectedPropertySyntax;
			set { _selectedPropertySyntax = value; OnPropertyChanged("SelectedPropertySyntax"); }
		}

		/// <summary>Tells the bindings that the selector changed and lets the derived models follow it.</summary>
		public virtual void OnSelectorChanged()
		{
			// The flags are set before the bindings hear of the selector, so they read a filter
			// that already matches it.
			SetActiveProperties();
			OnPropertyChanged("SelectedSelector");
			OnPropertyChanged("SelectedSelectorItem");
		}

		#endregion

		#region Properties shown

		public virtual CssPropertySet MasterPropertySet => _masterPropertySet;

		/// <summary>Every property the grids may show, and whether the filter shows it now.</summary>
		public Dictionary<string, bool> AllProperties { get; private set; }

		/// <summary>The properties that can still be added to the selected rule.</summary>
		public ObservableCollection<string> AvailableProperties { get; private set; }

		public StringList ActiveRelevantProperties { get; set; }

		public StringList ActiveSetProperties { get; set; }

		/// <summary>The properties set on the element itself, by medium.</summary>
		public Dictionary<string, StringList> LocalUsedProperties { get; private set; }

		/// <summary>The master pages of the project, the values of mc-master-page.</summary>
		public StringList MasterPages { get; private set; }

		/// <summary>Puts every property of the schema in AllProperties, shown or not as the filter says.</summary>
		public void LoadProperties()
		{
			foreach (string name in CssSchemaWrapper.Shared.PropertyNames)
			{
				// Missing names start hidden; SetActiveProperties then sets every flag, including
				// those of entries already there.
				if (!AllProperties.ContainsKey(name))
					AllProperties[name] = false;
			}
			SetActiveProperties();
		}

		/// <summary>Fills the master set with a property for each entry of AllProperties.</summary>
		public void LoadCategories()
		{
			if (MasterPropertySet == null)
				return;
			// Only names not yet in the set are added, so repeated calls add no duplicates.
			foreach (string name in AllProperties.Keys.Where(x => !MasterPropertySet.Any(p => p.Name == x)).ToList())
				MasterPropertySet.AddProperty(name);
		}

		/// <summary>The properties the stylesheet's rules for the selector set, in any medium.</summary>
		public StringList GetRelevantProperties(string selectedSelector)
		{
			StringList names = new StringList();
			CssSelectorItem selector = selectedSelector.IsNullOrWhiteSpace() ? null : CssReader.TryParseSelector(selectedSelector);
			if (selector != null && ComputedStylesheet != null)
			{
				// The default medium's rules are read first, then each medium's cascade, all into
				// one list.
				ComputedStylesheet.CollectUsedProperties(names, string.Empty, selector);
				if (Stylesheet != null)
				{
					foreach (CssMedia media in Stylesheet.CollectMedia())
						GetComputedStylesheet(media.MediaString).CollectUsedProperties(names, media.MediaString, selector);
				}
			}
			return names;
		}

		/// <summary>Marks the properties the filter shows in AllProperties: all of them, or those the rules for the selector set.</summary>
		public virtual void SetActiveProperties()
		{
			ActiveRelevantProperties = GetRelevantProperties(SelectedSelector);
			// Names the rules set but the schema lacks are added first, so they can be shown too.
			foreach (string name in ActiveRelevantProperties.Where(x => !AllProperties.ContainsKey(x)))
				AllProperties[name] = false;
			// With NoFilter or All every flag becomes true. With another filter and rules setting
			// color and margin, only those two are true.
			bool all = PropertyFilter == CssPropertyFilter.NoFilter || PropertyFilter == CssPropertyFilter.All;
			foreach (string name in AllProperties.Keys.ToList())
				AllProperties[name] = all || ActiveRelevantProperties.Contains(name);
			CalculateAvailableProperties();
		}

		public virtual bool IsPropertyActive(string propName)
		{
			return AllProperties.TryGetValue(propName, out bool active) && active;
		}

		public virtual void CalculateAvailableProperties()
		{
			AvailableProperties.Clear();
			// Schema properties that are not hidden and not shown now, sorted by name. Custom
			// names outside the schema never appear here.
			foreach (string name in CssSchemaWrapper.Shared.PropertyNames.Where(x => !CssSchemaWrapper.Shared[x].Hidden && !IsPropertyActive(x)).OrderBy(x => x))
				AvailableProperties.Add(name);
		}

		/// <summary>Shows the property from now on (it was added to the selected rule).</summary>
		protected virtual void AddPropertyToStructures(string propertyName, string value, string medium, Editor e)
		{
			// TryAddProperty calls this before SaveValue, so the grid has the row before the value
			// is written.
			AllProperties[propertyName] = true;
			AvailableProperties.Remove(propertyName);
			MasterPropertySet?.AddProperty(propertyName, value, false);
		}

		public virtual void PropertyValueChanged()
		{
		}

		public void UpdateProperties()
		{
			MasterPropertySet?.UpdateProperties();
		}

		public virtual void RefreshMasterPages()
		{
			CollectMasterPages();
		}

		/// <summary>Reads the names of the project's master pages (.flmsp files).</summary>
		public void CollectMasterPages()
		{
			MasterPages.Clear();
			// Without an editor, a project root or an existing folder, the list stays empty.
			string folder = Editor?.ProjectRootUrl?.ToFileSystemPath();
			if (folder != null && Directory.Exists(folder))
				MasterPages.AddRange(Directory.GetFiles(folder, "*.flmsp", SearchOption.AllDirectories).Select(Path.GetFileNameWithoutExtension).OrderBy(x => x));
		}

		#endregion

		#region Images

		public IList<Tuple<string, string>> Images => _images;

		/// <summary>Fills Images with the project's pictures (caption, url relative to the stylesheet).</summary>
		public virtual void BuildImageList()
		{
			// The list is created on first use. Repeated builds add only urls not yet present,
			// because AddImage checks each value.
			if (_images == null)
				_images = new ObservableCollection<Tuple<string, string>>();
			string folder = Editor?.ProjectRootUrl?.ToFileSystemPath();
			if (folder == null || !Directory.Exists(folder))
				return;
			foreach (string path in Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories).Where(x => new Url(x).HasExtensionIn("png;jpg;jpeg;gif;bmp;svg")))
				AddImage(new Url(path));
		}

		public void AddImage(Url url)
		{
			AddImage(url, false);
		}

		/// <summary>Adds the image to Images unless it is there; <paramref name="notify"/> tells the bindings.</summary>
		public void AddImage(IUrl newUrl, bool notify)
		{
			if (_images == null)
				_images = new ObservableCollection<Tuple<string, string>>();
			IUrl baseUrl = Editor?.BaseUrl;
			// The value is relative to the editor's BaseUrl when the editor uses relative links,
			// otherwise the full url, and both are written as a CSS url.
			string value = (baseUrl != null && Editor.UseRelativeUrlLink ? newUrl.ToRelative(baseUrl) : newUrl.ToUrl()).ToCssUrl();
			// Duplicates are found by this value, not by caption. Notify raises the event even
			// when nothing was added.
			if (_images.FirstOrDefault(x => x.Item2 == value) == null)
				_images.Add(new Tuple<string, string>(newUrl.GetFileNameAndExtension(), value));
			if (notify)
				OnPropertyChanged("Images");
		}

		#endregion

		#region Values and writes

		public virtual CssExpressionItem GetValue(string medium, string property, bool prioritizeExactMatch = false)
		{
			CssSelectorItem selector = SelectedSelectorItem;
			CssComputedStylesheet computed = GetComputedStylesheet(medium);
			if (selector == null || computed == null)
				return null;
			// With prioritizeExactMatch, a value on the rule for exactly this selector and medium
			// wins. Otherwise, or when that rule lacks the property, the cascade's declaration
			// gives the value.
			if (prioritizeExactMatch)
			{
				string value = Stylesheet?.FindRule(new List<CssSelectorItem> { selector }, medium)?.LookupNakedString(property);
				if (value != null)
					return new CssExpressionItem(value);
			}
			return computed.LookupDeclaration(selector, property)?.Expression;
		}

		/// <summary>The declaration that gives a grid's property its value: the cascade's for the selected selector.</summary>
		public virtual CssDeclarationItem GetDeclaration(string medium, string property)
		{
			CssSelectorItem selector = SelectedSelectorItem;
			return selector == null ? null : GetComputedStylesheet(medium)?.LookupDeclaration(selector, property);
		}

		public string GetValueString(string medium, string propertyName)
		{
			return GetValue(medium, propertyName)?.Value;
		}

		public virtual bool IsAtLeastOneSelectedPropertySet(bool locally = true)
		{
			CssSelectorItem selector = SelectedSelectorItem;
			// Locally, only the selected rule's own declarations in SelectedMedium count;
			// otherwise any value the cascade gives counts. There is no match without a selector
			// or any selected property.
			return selector != null && SelectedProperties.Any(x => locally
				? Stylesheet?.FindRule(new List<CssSelectorItem> { selector }, SelectedMedium)?.LookupNakedString(x) != null
				: GetValueString(SelectedMedium, x) != null);
		}

		public virtual string MediumToUpdateForSelector(string selector, string value, string medium, Editor e)
		{
			// The base keeps the medium; derived models can send the write to another one.
			return medium;
		}

		public virtual void SetValue(string propertyName, string val, string selector, string medium, Operation op, Editor e = null, XmlNode node = null, CssRulesetItem ruleset = null, CssDeclarationItem declaration = null)
		{
			CssSelectorItem selectorItem = selector.IsNullOrWhiteSpace() ? null : CssReader.TryParseSelector(selector);
			// Nothing is added without a parsable selector or an operation; the change takes
			// effect only when the operation runs.
			if (selectorItem == null || op == null)
				return;
			string newMedium = MediumToUpdateForSelector(selector, val, medium, e);
			// A rule of another medium or stylesheet (where the value was inherited from) is not the one to change.
			if (ruleset != null && (ruleset.Stylesheet != Stylesheet || !CssMedium.KeyEquals(ruleset.SourceMedia?.MediaString, newMedium)))
				ruleset = null;
			op.AddChange(new SetPropertyCssEditorChange(newMedium, selectorItem, propertyName, val, ruleset, declaration));
		}

		public virtual void SaveValue(string propertyName, string val, string selector, string medium, Editor e = null, XmlNode node = null, CssRulesetItem ruleset = null, CssDeclarationItem declaration = null)
		{
			e = e ?? Editor;
			if (e == null)
				return;
			// Each save is its own operation, run at once, then followed by the
			// PropertyValueChanged hook, which is empty here.
			Operation op = e.StartOperation(string.Format(S.Get(46, "Set {0} css property"), propertyName));
			SetValue(propertyName, val, selector, medium, op, e, node, ruleset, declaration);
			op.Run();
			PropertyValueChanged();
		}

		public bool TryAddProperty(string propertyName, string value, string selector, string medium, Editor editor, CssRulesetItem ruleset)
		{
			// Blank names or selectors, and names that are neither schema properties nor valid
			// variable names, are refused before anything changes.
			if (propertyName.IsNullOrWhiteSpace() || selector.IsNullOrWhiteSpace()
				|| !(CssSchemaWrapper.Shared.Contains(propertyName) || CssProperty.IsValidVariableName(propertyName)))
				return false;
			AddPropertyToStructures(propertyName, value, medium, editor);
			SaveValue(propertyName, value, selector, medium, editor, null, ruleset);
			return true;
		}

		/// <summary>Opens the operation a popup's edits join; EndDialogOperation keeps or undoes them.</summary>
		public virtual void StartDialogOperation()
		{
			// Null when there is no editor; EndDialogOperation then has nothing to do.
			_dialogOperation = Editor?.StartOperation(string.Format(S.Get(46, "Set {0} css property"), SelectedProperty));
		}

		public virtual void EndDialogOperation(bool dialogChangesAccepted)
		{
			Operation op = _dialogOperation;
			// Cleared before running or discarding, so a second EndDialogOperation call does
			// nothing.
			_dialogOperation = null;
			if (op == null)
				return;
			// Accepted edits run the operation; rejected ones go to its manager's DiscardOperation
			// instead.
			if (dialogChangesAccepted)
				op.Run();
			else
				op.OperationManager.DiscardOperation();
		}

		#endregion
	}
}
