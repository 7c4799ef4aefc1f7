/*
 * The view model of the stylesheet editor's views: the tag tree, the media list, the selected
 * media with one CssPropertySet each (the property grids of the advanced view) and the view
 * settings. The document is the CssEditor's ExpandedStylesheet.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TELTATRO.AppKit;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.CssEditorKit
{
	public class CssEditorViewModel : StyleEditorViewModel, IDisposable
	{
		public const string NewMediumValue = "NEW_MEDIUM";

		private readonly CssEditor _editor;
		private bool _showAdvanced;
		private string _highlightedMedium;
		private CssEditorNode _selectedTagTreeNode;
		private CssTagGroup _styleFilter;
		private bool _hideInheritedProperties;
		private bool _hideExtraProperties;
		private StringList _selectedMediums = new StringList(string.Empty);

		public CssEditorViewModel(CssEditor editor, bool showAdvanced)
		{
			_editor = editor;
			_showAdvanced = showAdvanced;
			ComputedStylesheet = editor.Document.ComputedStylesheet;
			TopTagTreeNode = new CssEditorNode(string.Empty, null);
			MediaItems = new ObservableCollection<SelectableMenuItem>();
			PropertySets = new ObservableCollection<CssPropertySet>();
			NeedsMediaReload = true;
			LoadProperties();
		}

		public override Editor Editor => _editor;

		public CssEditor CssEditor => _editor;

		public OperationManager OperationManager { get; set; }

		public override CssStylesheet Stylesheet => _editor.Document.Stylesheet;

		public bool ShowAdvanced
		{
			get => _showAdvanced;
			set { _showAdvanced = value; OnPropertyChanged("ShowAdvanced"); }
		}

		#region Selector and tag tree

		public CssEditorNode TopTagTreeNode { get; private set; }

		public CssEditorNode SelectedTagTreeNode
		{
			get => _selectedTagTreeNode;
			set
			{
				if (_selectedTagTreeNode != value)
				{
					_selectedTagTreeNode = value;
					OnPropertyChanged("SelectedTagTreeNode");
					if (value?.Tag is string selector)
						SelectedSelector = selector;
				}
			}
		}

		/// <summary>The selector to select again once the view is loaded.</summary>
		public string SelectedSelectorBackup { get; set; }

		/// <summary>The element of the selected selector ("p" for "p.note"); null when the selector is an element alone or names none.</summary>
		public string SelectedSelectorParent
		{
			get
			{
				string name = SelectedSelectorItem?.PrimarySelector?.Name;
				return name == null || name == SelectedSelector ? null : name;
			}
		}

		public override void OnSelectorChanged()
		{
			base.OnSelectorChanged();
			RefreshPropertySets();
		}

		public CssTagGroup StyleFilter
		{
			get => _styleFilter;
			set { _styleFilter = value; OnPropertyChanged("StyleFilter"); }
		}

		public bool HideInheritedProperties
		{
			get => _hideInheritedProperties;
			set { _hideInheritedProperties = value; OnPropertyChanged("HideInheritedProperties"); }
		}

		public bool HideExtraProperties
		{
			get => _hideExtraProperties;
			set { _hideExtraProperties = value; OnPropertyChanged("HideExtraProperties"); }
		}

		public override CssPropertyFilter PropertyFilter
		{
			get => base.PropertyFilter;
			set
			{
				base.PropertyFilter = value;
				SetActiveProperties();
				RefreshPropertySets();
			}
		}

		public override bool GroupProperties
		{
			get => base.GroupProperties;
			set
			{
				base.GroupProperties = value;
				InvokePropertyChangedOnPropertySets("GroupProperties");
			}
		}

		#endregion

		#region Media

		/// <summary>The media list: the default medium ("") first, the stylesheet's media, then the item that adds one.</summary>
		public ObservableCollection<SelectableMenuItem> MediaItems { get; private set; }

		public bool NeedsMediaReload { get; private set; }

		public void LoadMedia(bool keepSelection)
		{
			string selected = SelectedMedium;
			MediaItems.Clear();
			MediaItems.Add(new SelectableMenuItem(S.Get(44, "Default Medium"), string.Empty));
			foreach (CssMedia media in Stylesheet.CollectMedia())
			{
				if (!MediaItems.Any(x => CssMedium.KeyEquals(x.Value, media.MediaString)))
					MediaItems.Add(new SelectableMenuItem(media.MediaString, CssMedium.NameKey(media.MediaString)));
			}
			MediaItems.Add(new SelectableMenuItem("New Medium...", NewMediumValue));
			NeedsMediaReload = false;
			if (!keepSelection || !TrySetSelectedMediaItem(selected))
				TrySetSelectedMediaItem(string.Empty);
			OnPropertyChanged("MediaItems");
		}

		/// <summary>Selects the medium's item and makes it the selected medium; false if the list has no such medium.</summary>
		public bool TrySetSelectedMediaItem(string medium)
		{
			SelectableMenuItem item = MediaItems.FirstOrDefault(x => x.Value != NewMediumValue && CssMedium.KeyEquals(x.Value, medium));
			if (item == null)
				return false;
			foreach (SelectableMenuItem other in MediaItems)
				other.IsSelected = other == item;
			SelectedMedium = item.Value;
			return true;
		}

		public override string SelectedMedium
		{
			get => base.SelectedMedium;
			set
			{
				string key = CssMedium.NameKey(value);
				if (key == NewMediumValue.ToLowerInvariant())
					return;
				base.SelectedMedium = key;
				foreach (SelectableMenuItem item in MediaItems)
					item.IsSelected = item.Value != NewMediumValue && CssMedium.KeyEquals(item.Value, key);
				if (!_selectedMediums.Any(x => CssMedium.KeyEquals(x, key)))
					SelectedMediums = new StringList(key);
			}
		}

		/// <summary>The media whose property grids are shown, one CssPropertySet each.</summary>
		public StringList SelectedMediums
		{
			get => _selectedMediums.Clone();
			set
			{
				_selectedMediums = value ?? new StringList(string.Empty);
				RefreshPropertySets();
			}
		}

		/// <summary>The medium a context menu of the media list is open on.</summary>
		public string HighlightedMedium
		{
			get => _highlightedMedium;
			set { _highlightedMedium = value; OnPropertyChanged("HighlightedMedium"); }
		}

		/// <summary>Closes the grid of the medium; the last one stays.</summary>
		public bool TryRemoveActiveMedium(string medium)
		{
			string key = _selectedMediums.FirstOrDefault(x => CssMedium.KeyEquals(x, medium));
			if (key == null || _selectedMediums.Count < 2)
				return false;
			_selectedMediums.Remove(key);
			RefreshPropertySets();
			if (CssMedium.KeyEquals(SelectedMedium, medium))
				SelectedMedium = _selectedMediums[0];
			return true;
		}

		#endregion

		#region Property sets

		public ObservableCollection<CssPropertySet> PropertySets { get; private set; }

		public double PropertyEditorWidth { get; set; }

		public double PropertyEditorHeight { get; set; }

		public bool NeedsRecompute { get; set; }

		/// <summary>The rule of the selected selector in the medium; null if the medium has none.</summary>
		public CssRulesetItem GetRuleset(string medium)
		{
			CssSelectorItem selector = SelectedSelectorItem;
			return selector == null ? null : Stylesheet.FindRule(new List<CssSelectorItem> { selector }, medium);
		}

		/// <summary>Makes a set for each selected medium (dropping the others) and gives each the values of its medium.</summary>
		public void RefreshPropertySets()
		{
			foreach (CssPropertySet set in PropertySets.Where(x => !_selectedMediums.Any(m => CssMedium.KeyEquals(m, x.Medium))).ToList())
				PropertySets.Remove(set);
			foreach (string medium in _selectedMediums)
			{
				CssPropertySet set = PropertySets.FirstOrDefault(x => CssMedium.KeyEquals(x.Medium, medium));
				if (set == null)
				{
					set = new CssPropertySet(this) { Medium = CssMedium.NameKey(medium) };
					PropertySets.Add(set);
				}
				foreach (string name in AllProperties.Keys.Where(x => !set.Any(p => p.Name == x)).ToList())
					set.AddProperty(name);
				if (!set.ValuesFrozen)
					set.AssignProperties(medium, GetRuleset(medium));
			}
		}

		public void InvokePropertyChangedOnPropertySets(string propertyName)
		{
			foreach (CssPropertySet set in PropertySets)
				set.OnPropertyChanged(propertyName);
		}

		/// <summary>Reads the document's cascade again and shows it: media, filter and values.</summary>
		public void RecomputeAll()
		{
			_editor.Document.Recompute();
			ClearComputedStylesheets();
			NeedsRecompute = false;
			LoadMedia(true);
			SetActiveProperties();
			RefreshPropertySets();
		}

		/// <summary>Adds the properties the stylesheet sets that the schema does not know (custom properties).</summary>
		public void CheckForAdditionalProperties()
		{
			foreach (CssDeclarationItem declaration in Stylesheet.AllRules.SelectMany(x => x.Declarations))
			{
				if (!AllProperties.ContainsKey(declaration.Name))
					AllProperties[declaration.Name] = false;
			}
			SetActiveProperties();
			RefreshPropertySets();
		}

		public void ExpandAllPropertyNodes()
		{
			SetGroupsExpanded(true);
		}

		public void CollapseAllPropertyNodes()
		{
			SetGroupsExpanded(false);
		}

		private void SetGroupsExpanded(bool expanded)
		{
			foreach (CssPropertyGroup group in PropertySets.SelectMany(x => x.PropertyGroups))
				group.IsExpanded = expanded;
		}

		#endregion

		public void Dispose()
		{
			PropertySets.Clear();
			MediaItems.Clear();
		}
	}
}
