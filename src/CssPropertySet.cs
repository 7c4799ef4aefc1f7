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
        System.ComponentModel.INotifyPropertyChanged
    {
        #region fields

        private string _medium;
        private CssRulesetItem _ruleset;
        private CssEditorViewModel _viewModel;
        private CssPropertySetPaneManager _paneManager;
        private CssProperty _selectedProperty;
        private ViewModelCollection<CssProperty> _rulesetProperties;
 
        #endregion

        #region properties


        public CssEditorViewModel ViewModel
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
                    this.UpdatePropertyDeclarations(_ruleset);
                    this.OnPropertyChanged("Ruleset");
                }
            }
        }

        public IEnumerable<CssPropertyGroup> PropertiesByCategory
        {
            get
            {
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

        public CssPropertySetPaneManager PaneManager
        {
            get { return _paneManager; }
        }

        public void AssignProperties(string medium, CssRulesetItem ruleSet)
        {
            var normalizedMedium = CssMedium.NameKey(medium);
            this.Medium = normalizedMedium;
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
                return (!_viewModel.SelectedSelector.IsNullOrWhiteSpace() &&
                     _viewModel.PropertyFilter != CssPropertyFilter.AllDeclared);
            }
            
        }
        public CssPropertySet(CssEditorViewModel viewModel, CssPropertySetPaneManager paneManager)
        {
            _viewModel = viewModel;
            _paneManager = paneManager;
            _rulesetProperties = new ViewModelCollection<CssProperty>();
        }

        public void RefreshProperty(string propertyName)
        {
            this.OnPropertyChanged(propertyName);
        }

        public void Refresh()
        {
            foreach (var prop in this)
                prop.Refresh();
        }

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
            var selectedSelector = CssReader.TryParseSelector(_viewModel.SelectedSelector);
            var computedStylesheet = this.ViewModel.GetComputedStylesheet(this.Medium);
            foreach (var property in this) {
                if (selectedSelector != null && _viewModel.AllProperties[property.Name]) {
                    property.Visible = true;
                    property.Declaration = computedStylesheet.LookupDeclaration(selectedSelector, property.Name);
                }
                else {
                    property.Visible = false;
                    property.Declaration = null;
                }

            }
        }

        public void AddProperty(string propertyName, string value = null)
        {
            CssProperty prop = this.FirstOrDefault(x => x.Name == propertyName);
            if (prop != null && value != null) {
                prop.Value = value;
            }
            else {
                prop = CssProperty.Create(propertyName);
                prop.StyleSheet = this.StyleSheet;
                prop.CssPropertySet = this;
                this.Add(prop);
            }
        }

        #endregion

    }
}
