/*
 * Keeps the style editor's CssProperty view models and points each one at the declaration it
 * should show for the current selector and medium. AssignProperties or the Ruleset setter runs
 * UpdatePropertyDeclarations, which asks the shared StyleEditorViewModel whether each property is
 * shown and which declaration it has. AddProperty adds properties by name and links them back to
 * this set and its stylesheet. The category groups are cached in PropertyGroups and dropped on any
 * collection change, while selection, panel width and other grid state reach the views as
 * property-change notifications.
 */
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using TELTATRO.CssEditorKit;

#endregion

namespace TELTATRO.CatapultWpfKit
{
    public class CssPropertySet:ViewModelCollection<CssProperty>,
        System.ComponentModel.INotifyPropertyChanged, IStylePropertySet
    {
        #region fields

        /// <summary>
        /// Normalized medium key, set by AssignProperties and passed to GetDeclaration in
        /// UpdatePropertyDeclarations.
        /// </summary>
        private string _medium;
        private CssRulesetItem _ruleset;
        private StyleEditorViewModel _viewModel;
        private CssProperty _selectedProperty;
        /// <summary>
        /// Created empty in the constructor and exposed as RulesetProperties.
        /// </summary>
        private ViewModelCollection<CssProperty> _rulesetProperties;
 
        #endregion

        #region properties


        public StyleEditorViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public string Selector
        {
            get { return _viewModel.SelectedSelector; }
        }

        public string Medium
        {
            get { return _medium; }
            set
            {
                if (_medium != value) {
                    _medium = value;
                    this.OnPropertyChanged("Medium");
                }
            }
        }

        public CssRulesetItem Ruleset
        {
            get { return _ruleset; }
            set
            {
                if (_ruleset != value) {
                    _ruleset = value;
                    // The declarations are refreshed before the Ruleset notification, so listeners
                    // see the updated properties.
                    this.UpdatePropertyDeclarations(_ruleset);
                    this.OnPropertyChanged("Ruleset");
                }
            }
        }

        public IEnumerable<CssPropertyGroup> PropertiesByCategory
        {
            get
            {
                // The groups are rebuilt on each enumeration and ordered by category name;
                // PropertyGroups keeps one built list.
                var groups = this.GroupBy(category => category.Category);
                foreach (var group in groups.OrderBy(x => x.Key))
                    yield return new CssPropertyGroup(group.Key, group);
            }

        }

        public ViewModelCollection<CssProperty> RulesetProperties
        {
            get { return _rulesetProperties; }
        }

        public ObservableCollection<string> AvailableProperties
        {
            get
            {
                if (_viewModel == null)
                    return null;
                return _viewModel.AvailableProperties;
            }
        }

        public void AssignProperties(string medium, CssRulesetItem ruleSet)
        {
            var normalizedMedium = CssMedium.NameKey(medium);
            // Medium is set before the ruleset, so the declaration lookup that follows uses the
            // new medium.
            this.Medium = normalizedMedium;
            // If the same ruleset is assigned again, its setter would do nothing, so the
            // declarations are read again directly to pick up the new medium.
            if (this.Ruleset != ruleSet) {
                this.Ruleset = ruleSet;
            }
            else {
                UpdatePropertyDeclarations(ruleSet);
            }
        }

        public CssStylesheet StyleSheet
        {
            get
            {
                return _viewModel == null ? null : _viewModel.Stylesheet;
            }
        }

        public CssProperty SelectedProperty
        {
            get { return _selectedProperty; }
            set
            {
                // A new selection copies its description, name and syntax into the view model, and
                // null clears all three, before the notification.
                if (value != _selectedProperty) {
                    _selectedProperty = value;
                    if (_selectedProperty != null) {
                        _viewModel.SelectedPropertyDescription = _selectedProperty.Description;
                        _viewModel.SelectedPropertyName = _selectedProperty.Name;
                        _viewModel.SelectedPropertySyntax = _selectedProperty.Syntax;
                    }
                    else {
                        _viewModel.SelectedPropertyDescription = null;
                        _viewModel.SelectedPropertyName = null;
                        _viewModel.SelectedPropertySyntax = null;
                    }
                    this.OnPropertyChanged("SelectedProperty");
                }
            }
        }

        /// <summary>
        /// Builds a property linked to this set and its stylesheet without adding it to the
        /// collection; AddProperty also adds it.
        /// </summary>
        public CssProperty CreateNewProperty(string propertyName)
        {
            var prop = CssProperty.Create(propertyName);
            prop.CssPropertySet = this;
            prop.StyleSheet = this.StyleSheet;
            return prop;
        }

        public bool CanAddNewProperty
        {
            get
            {
                // True only when a non-blank selector is chosen and the filter is not AllDeclared;
                // for example, an empty selector gives false whatever the filter is.
                return (!_viewModel.SelectedSelector.IsNullOrWhiteSpace() &&
                     _viewModel.PropertyFilter != CssPropertyFilter.AllDeclared);
            }
            
        }
        public CssPropertySet(StyleEditorViewModel viewModel)
        {
            _viewModel = viewModel;
            _rulesetProperties = new ViewModelCollection<CssProperty>();
        }

        /// <summary>
        /// Raises a notification for whatever name is given, so views bind that member again.
        /// </summary>
        public void RefreshProperty(string propertyName)
        {
            this.OnPropertyChanged(propertyName);
        }

        public void Refresh()
        {
            // Each property refreshes itself; this set raises no notification of its own.
            foreach (var prop in this)
                prop.Refresh();
        }

        /// <summary>
        /// Matches each added or removed declaration to the first property with the same name: an
        /// added one becomes its Declaration and a removed one clears it. Unmatched names are
        /// ignored, and any other action, such as Replace, Move or Reset, throws
        /// NotSupportedException.
        /// </summary>
        void RulesetItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add) {
                foreach (var declaration in e.NewItems.OfType<CssDeclarationItem>()) {
                    CssProperty prop = this.FirstOrDefault(x => x.Name == declaration.Name);
                    if (prop != null) {
                        prop.Declaration = declaration;
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove) {
                foreach (var declaration in e.OldItems.OfType<CssDeclarationItem>()) {
                    CssProperty prop = this.FirstOrDefault(x => x.Name == declaration.Name);
                    if (prop != null) {
                        prop.Declaration = null;
                    }
                }
            }
            else
                throw new NotSupportedException();
        }

        void UpdatePropertyDeclarations(CssRulesetItem ruleset)
        {
            // Parsed once per pass; when the result is null, every property is hidden and its
            // declaration cleared.
            var selectedSelector = CssReader.TryParseSelector(_viewModel.SelectedSelector);
            foreach (var property in this) {
                // A property is shown only when there is a selector and the view model reports it
                // active; its declaration is then looked up by Medium and name.
                if (selectedSelector != null && _viewModel.IsPropertyActive(property.Name)) {
                    property.Visible = true;
                    property.Declaration = _viewModel.GetDeclaration(this.Medium, property.Name);
                }
                else {
                    property.Visible = false;
                    property.Declaration = null;
                }

            }
        }

        public void AddProperty(string propertyName, string value = null)
        {
            // Passes setValue as true, so a non-null value is written.
            AddProperty(propertyName, value, true);
        }

        /// <summary>Adds the property unless the set has it; <paramref name="setValue"/> writes a given value to the stylesheet.</summary>
        public void AddProperty(string propertyName, string value, bool setValue)
        {
            // Lookup by exact name, so a property is never added twice and only its value changes;
            // when the value is null or setValue is false, it is left untouched.
            CssProperty prop = this.FirstOrDefault(x => x.Name == propertyName);
            if (prop != null) {
                if (value != null && setValue)
                    prop.Value = value;
            }
            else {
                prop = CssProperty.Create(propertyName);
                prop.StyleSheet = this.StyleSheet;
                prop.CssPropertySet = this;
                // Adding raises OnCollectionChanged, which drops the cached groups; the value is
                // assigned only after the property is linked and added.
                this.Add(prop);
                if (value != null && setValue)
                    prop.Value = value;
            }
        }

        #region IStylePropertySet

        IStyleEditorViewModel IStylePropertySet.ViewModel
        {
            get { return _viewModel; }
        }

        public bool IsEditable
        {
            // False when there is no view model or the view model is read-only.
            get { return _viewModel != null && !(_viewModel.IsReadOnly); }
        }

        /// <summary>
        /// Also null when there is no stylesheet.
        /// </summary>
        public IUrl SourceUrl
        {
            // The formatting pane's set writes to the element, through the topic editor (AcquireEditor(null)).
            get { return StyleSheet == null || _viewModel is LocalFormattingViewModel ? null : StyleSheet.SourceUrl; }
        }

        public System.Xml.XmlNode Node
        {
            // This set has no XML node, so it returns null.
            get { return null; }
        }

        public CssRulesetItem CssRuleset
        {
            get { return Ruleset; }
        }

        private string _activeProperty;

        public string ActiveProperty
        {
            get { return _activeProperty; }
            set
            {
                // Notifies even when the value is unchanged.
                _activeProperty = value;
                this.OnPropertyChanged("ActiveProperty");
            }
        }

        public CssProperty GetProperty(string propertyName, string group)
        {
            // A null group matches any category; otherwise both name and category must match, and
            // the first match wins.
            return this.FirstOrDefault(x => x.Name == propertyName && (group == null || x.Category == group));
        }

        #endregion

        #region grids

        private List<CssPropertyGroup> _propertyGroups;
        /// <summary>
        /// The width stays at 300 until it is set.
        /// </summary>
        private double _panelWidth = 300;

        /// <summary>The properties as one list (the ungrouped grid).</summary>
        public IEnumerable<CssProperty> Properties
        {
            get { return this; }
        }

        /// <summary>The properties by category (the grouped grid); the groups keep their expanded state until the set changes.</summary>
        public List<CssPropertyGroup> PropertyGroups
        {
            get
            {
                // Built on first read and kept, so later reads return the same group objects until
                // OnCollectionChanged resets the cache.
                if (_propertyGroups == null)
                    _propertyGroups = PropertiesByCategory.ToList();
                return _propertyGroups;
            }
        }

        public List<CssPropertyGroup> Groups
        {
            get { return PropertyGroups; }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Dropping the cache before notifying means the next PropertyGroups read includes
            // added or removed properties.
            _propertyGroups = null;
            base.OnCollectionChanged(e);
        }

        /// <summary>While set, the values are not read again (the view changes the selection twice in a row).</summary>
        public bool ValuesFrozen { get; set; }

        public double PanelWidth
        {
            get { return _panelWidth; }
            set
            {
                if (_panelWidth != value) {
                    _panelWidth = value;
                    this.OnPropertyChanged("PanelWidth");
                }
            }
        }

        /// <summary>Sets the panel's width unless it is too narrow to use (under 100 pixels).</summary>
        public bool TrySetPanelWidth(double width)
        {
            // For example, 80 returns false and leaves PanelWidth as it was, while 250 sets it and
            // returns true; exactly 100 is accepted.
            if (width < 100)
                return false;
            PanelWidth = width;
            return true;
        }

        /// <summary>Tells the grids to lay out their columns again for PanelWidth.</summary>
        public void SetPanelColumnWidths()
        {
            // The notification is raised without a new value because the setter notifies only when
            // the width differs.
            this.OnPropertyChanged("PanelWidth");
        }

        /// <summary>Reads the values of the properties again and tells the grids.</summary>
        public void UpdateProperties()
        {
            // Declarations are read again only when a view model exists, but both notifications
            // are raised either way. The group cache is not cleared here, so the same groups are
            // announced.
            if (_viewModel != null)
                UpdatePropertyDeclarations(_ruleset);
            this.OnPropertyChanged("Properties");
            this.OnPropertyChanged("PropertyGroups");
        }

        public void InvokePropertyChangedOnProperties(string propertyName)
        {
            // Forwards the name to every property in the set.
            foreach (var prop in this)
                prop.InvokePropertyChanged(propertyName);
        }

        #endregion

        #endregion

    }
}
