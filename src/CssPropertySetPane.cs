/*
 * Holds the controls and the property set for one medium's column in the CSS editor, and builds
 * them lazily. The constructor only stores the view model, the manager and the medium. Load
 * creates the header, property editor, preview panel and a CssPropertySet filled with every
 * property name the view model knows, so those accessors return null until Load runs. The manager
 * places the controls in its grids and sets Visible and HasBeenShown. Expansion changes in this
 * pane's category tree go back to the manager, which applies them to the other selected media
 * through SetExpandedStateForProperty and SetCategoryExpandedState.
 */
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TELTATRO.CatapultWpfKit
{
    public class CssPropertySetPane
    {
        #region Variables

        CssEditorViewModel _viewModel;
        CssPropertySetPaneManager _paneManager;
        CssPropertySet _propertySet;

        CssMediaControlHeader _header;
        CssPropertyEditorControl _propertyEditor;
        CssMediaPreviewPanel _previewPanel;

        SelectableMenuItem _medium;
        /// <summary>
        /// _loaded makes Load run only once; _hasBeenShown and _visible are set by the manager and
        /// record whether the controls were added to its grids and whether they currently occupy a
        /// column.
        /// </summary>
        bool _loaded = false;
        bool _hasBeenShown = false;
        bool _visible = false;
        #endregion

        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _visible = value;
            }
        }

        public bool Loaded
        {
            get
            {
                return _loaded;
            }
        }

        public bool HasBeenShown
        {
            get
            {
                return _hasBeenShown;
            }
            set
            {
                _hasBeenShown = value;
            }
        }

        public CssPropertySet PropertySet
        {
            get
            {
                return _propertySet;
            }
        }

        public CssMediaControlHeader Header
        {
            get
            {
                return _header;
            }
        }

        public CssPropertyEditorControl PropertyEditor
        {
            get
            {
                return _propertyEditor;
            }
        }

        public CssMediaPreviewPanel PreviewPanel
        {
            get
            {
                return _previewPanel;
            }
        }

        public CssPropertySetPane(CssEditorViewModel viewModel, CssPropertySetPaneManager paneManager, SelectableMenuItem medium)
        {
            _viewModel = viewModel;
            _paneManager = paneManager;
            _medium = medium;
        }

        public void Load()
        {
            if (!_loaded)
            {
                _header = new CssMediaControlHeader(_medium);
                _propertyEditor = new CssPropertyEditorControl(this);
                _previewPanel = new CssMediaPreviewPanel();
                
                // Initialize the CssPropertySet for this medium
                _propertySet = new CssPropertySet(_viewModel, _paneManager);
                _propertyEditor.DataContext = _propertySet;
                
                // Inject available properties to the CssPropertySet
                foreach (string name in _viewModel.AllProperties.Keys)
                {
                    // Names go in with null values; the manager's
                    // AssignPropertiesAndUpdatePreviews later fills them from the medium's
                    // ruleset.
                    _propertySet.AddProperty(name, null);
                }
                
                _loaded = true;
            }
        }

        public void SetExpandedStateForProperty(string propertyName, bool isExpanded)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                return;
            }

            // A name starting with a lowercase letter is treated as a property name, and anything
            // else (uppercase, digit, symbol) as a category name. So "color" expands a property
            // row, while "Text" would be looked up as a category.
            if (char.IsLower(propertyName[0]))
            {
                // Only the first property with that name is updated; if nothing matches, nothing
                // changes.
                var prop = _propertySet.FirstOrDefault(x => x.Name == propertyName);
                if (prop != null && prop.IsExpanded != isExpanded)
                {
                    prop.IsExpanded = isExpanded;
                }
            }
            else
            {
                SetCategoryExpandedState(propertyName, isExpanded);
            }
        }

        public void SetCategoryExpandedState(string categoryName, bool isExpanded)
        {
            CssPropertyGroup group;
            TreeViewItem container;
            // Only categories whose TreeViewItem has already been generated can be changed; items
            // without a container are skipped and keep their state.
            foreach (var item in _propertyEditor.CategoriesTreeView.Items)
            {
                container = _propertyEditor.CategoriesTreeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (container != null)
                {
                    group = container.Header as CssPropertyGroup;
                    if (group != null && group.Name == categoryName && container.IsExpanded != isExpanded)
                    {
                        container.IsExpanded = isExpanded;
                    }
                }
            }
        }


        #region Event handlers

        public void CategoriesTreeView_ExpandedChanged(object sender, RoutedEventArgs e)
        {
            var tvItem = sender as TreeViewItem;
            if (tvItem != null && tvItem.Header != null && tvItem.Header is CssProperty == false)
            {
                var group = tvItem.Header as CssPropertyGroup;
                // Reports the change under this pane's medium, so the manager can skip this pane
                // and apply the same state to the other selected media.
                _paneManager.SetExpandedStatesForProperty(_medium.Value, group.Name, tvItem.IsExpanded);
            }

            // Marking the event handled stops it from reaching further handlers along its route.
            e.Handled = true;
        }

        #endregion
    }
}
