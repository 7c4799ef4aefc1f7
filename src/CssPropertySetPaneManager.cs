/*
 * Coordinates the per-medium property panes of a CSS editor view. It keeps one pane per medium key
 * and lays the visible panes side by side across three grids taken from the view: media headers,
 * property editors and previews. It also keeps the view model's property flags and the expansion
 * states in step across the selected media. A pane is created on first lookup, then loaded and
 * added to the grids on its first Show; after that, showing or hiding it only adds or removes a
 * grid column. Property updates flow from SetActiveProperties, which flags the active names,
 * through AssignPropertiesAndUpdatePreviews, which pushes each selected medium's ruleset into its
 * pane and refreshes its preview.
 */
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace TELTATRO.CatapultWpfKit
{
    public class CssPropertySetPaneManager
    {
        #region Variables

        /// <summary>
        /// Keyed by CssMedium.NameKey of the medium value; the dictionary itself is created on
        /// first access through PropertySetPanes.
        /// </summary>
        Dictionary<string, CssPropertySetPane> _propertySetPanes;
        CssEditorView _editorView;
        CssEditorViewModel _viewModel;

        Grid _headerGrid;
        Grid _propertyGrid;
        Grid _previewGrid;
        #endregion

        /// <summary>
        /// Set false at the start of the constructor and true once the grids are captured.
        /// </summary>
        public bool IsLoaded { get; set; }

        public Dictionary<string, CssPropertySetPane> PropertySetPanes
        {
            get
            {
                if (_propertySetPanes == null)
                {
                    _propertySetPanes = new Dictionary<string, CssPropertySetPane>();
                }
                return _propertySetPanes;
            }
        }

        public CssEditorView EditorView
        {
            get
            {
                return _editorView;
            }
        }

        public CssPropertySetPaneManager(CssEditorView editorView, CssEditorViewModel viewModel)
        {
            this.IsLoaded = false;
            _viewModel = viewModel;

            _editorView = editorView;
            // The three grids are named elements of the view and are read once here; every pane's
            // controls become children of them.
            _propertyGrid = editorView.propertiesArea;
            _headerGrid = editorView.mediaHeadersArea;
            _previewGrid = editorView.previewArea;

            this.IsLoaded = true;
        }

        #region SetUp methods

        /// <summary>
        /// Set up a Pane for the first time.
        /// 
        /// This was added so panes can be loaded lazily instead of instantly when
        /// a file is selected. The pane should already be created, but not loaded
        /// or added to the parent grids
        /// </summary>
        /// <param name="pane"></param>
        public void SetUpPane(CssPropertySetPane pane)
        {
            // The pane must be loaded first, since Header, PreviewPanel and PropertyEditor stay
            // null until Load creates them.
            _headerGrid.Children.Add(pane.Header);
            // Closing a medium is handled by the editor view, not by the pane or this manager.
            pane.Header.mediaCloseButton.Click += _editorView.MediaCloseButton_Click;


            _previewGrid.Children.Add(pane.PreviewPanel);

            _propertyGrid.Children.Add(pane.PropertyEditor);
            // Forcing layout now generates the tree view item containers that
            // SetCategoryExpandedState and SetAllExpandedStatesForMedium look up through
            // ContainerFromItem; before layout those lookups return null.
            pane.PropertyEditor.PropertiesTreeView.UpdateLayout();
            pane.PropertyEditor.CategoriesTreeView.UpdateLayout();

            pane.HasBeenShown = true;
        }
        #endregion

        #region Show methods

        public bool Show(SelectableMenuItem medium)
        {
            var needsLayout = false;
            var pane = this.GetPropertySetPane(medium);

            // A pane that is already visible is left alone, so showing a medium twice adds no
            // extra column and returns false.
            if (pane != null && !pane.Visible)
            {
                if (!pane.Loaded)
                {
                    pane.Load();
                }

                // HasBeenShown stays true after Hide, so a pane shown again keeps its grid
                // children and only gets a new column.
                if (!pane.HasBeenShown)
                {
                    this.SetUpPane(pane);

                    // The caller is told a layout pass is needed only on first set-up.
                    needsLayout = true;
                }

                // AddColumn returns the new column count, so subtracting one gives the zero-based
                // index of the column just added. With two panes visible it returns 3, and the
                // pane goes into column 2.
                var index = AddColumn(_headerGrid) - 1;
                pane.Header.SetValue(Grid.ColumnProperty, index);
                pane.Header.Visibility = Visibility.Visible;

                // Grouping is copied from the view model on every show, so a re-shown pane picks
                // up a grouping change made while it was hidden.
                pane.PropertyEditor.GroupProperties = _viewModel.GroupProperties;
                
                index = AddColumn(_propertyGrid) - 1;
                pane.PropertyEditor.SetValue(Grid.ColumnProperty, index);
                pane.PropertyEditor.Visibility = Visibility.Visible;

                index = AddColumn(_previewGrid) - 1;
                pane.PreviewPanel.SetValue(Grid.ColumnProperty, index);
                pane.PreviewPanel.Visibility = Visibility.Visible;

                pane.Visible = true;

                // Runs after the pane is marked visible and its trees are laid out, so expansion
                // can be copied from another selected medium.
                this.SetAllExpandedStatesForMedium(medium);
            }

            return needsLayout;
        }
        #endregion

        #region Hide methods

        public void Hide(string medium)
        {
            // Uses Find rather than Get, so hiding an unknown medium name does not create a pane.
            var pane = this.FindPropertySetPane(medium);
            if (pane != null)
            {
                this.Hide(pane);
            }
            
        }

        public void Hide(SelectableMenuItem medium)
        {
            // GetPropertySetPane creates a pane for an unseen medium, but that pane is not
            // visible, so the Hide below does nothing with it.
            this.Hide(this.GetPropertySetPane(medium));
        }
        public void Hide(CssPropertySetPane pane)
        {
            if (pane != null && pane.Visible)
            {
                // The controls are hidden rather than removed, so they stay in the grids for a
                // later Show; ReassignColumns skips them because they are no longer Visible.
                pane.Header.Visibility = Visibility.Hidden;
                pane.PropertyEditor.Visibility = Visibility.Hidden;
                pane.PreviewPanel.Visibility = Visibility.Hidden;

                // The header's column is used for all three grids because Show put header, editor
                // and preview at the same index. With panes in columns 0, 1 and 2, hiding the
                // middle one removes one column from each grid, and ReassignColumns moves the last
                // pane from column 2 to 1.
                int index = (int)pane.Header.GetValue(Grid.ColumnProperty);
                _headerGrid.ColumnDefinitions.RemoveAt(index);
                _propertyGrid.ColumnDefinitions.RemoveAt(index);
                _previewGrid.ColumnDefinitions.RemoveAt(index);

                // Renumbering runs after the visibility change, so the hidden pane's controls are
                // left out.
                this.ReassignColumns(_headerGrid);
                this.ReassignColumns(_propertyGrid);
                this.ReassignColumns(_previewGrid);

                pane.Visible = false;
            }
        }
        #endregion

        #region Other methods

        public WinForms.WebBrowser GetPreviewBrowserForMedium(SelectableMenuItem medium)
        {
            var pane = this.GetPropertySetPane(medium);
            // PreviewPanel is null until the pane is loaded, so an unloaded or newly created pane
            // yields no browser.
            if (pane != null && pane.PreviewPanel != null)
            {
                return pane.PreviewPanel.Browser;
            }

            return null;
        }

        public int AddColumn(Grid grid)
        {
            ColumnDefinition defn = new ColumnDefinition();

            grid.ColumnDefinitions.Add(defn);
            return grid.ColumnDefinitions.Count;
        }

        public void ReassignColumns(Grid grid)
        {
            int index = 0;

            // Columns follow the order of the grid's children, not their previous column values;
            // children that are not Visible are skipped and keep their old column setting.
            foreach (UIElement control in grid.Children)
            {
                if (control.Visibility == Visibility.Visible)
                {
                    control.SetValue(Grid.ColumnProperty, index);
                    ++index;
                }
            }
        }


        public CssPropertySet GetPropertySet(SelectableMenuItem medium)
        {
            // Returns null for a pane that has not been loaded, since PropertySet is only created
            // by Load.
            return this.GetPropertySetPane(medium).PropertySet;
        }

        public CssPropertySetPane GetPropertySetPane(SelectableMenuItem medium)
        {
            // Lookups go through NameKey of the item's Value, so two menu items whose values give
            // the same key share one pane.
            string name = CssMedium.NameKey(medium.Value);

            if (this.PropertySetPanes.ContainsKey(name))
            {
                return this.PropertySetPanes[name];
            }

            // Add a new CssPropertySetPane, but don't set it up; that should happen in .Show()
            var pane = new CssPropertySetPane(_viewModel, this, medium);
            this.PropertySetPanes.Add(name, pane);
            return pane;
        }

        public CssPropertySetPane FindPropertySetPane(string medium)
        {
            string name = CssMedium.NameKey(medium);
            if (this.PropertySetPanes.ContainsKey(name))
            {
                return this.PropertySetPanes[name];
            }

            return null;
        }

        private bool HideProperty(string propertyName)
        {
            // Schema entries decide first: a known property is hidden exactly when its schema
            // marks it Hidden, even if it starts with "mc-". Unknown names are hidden only when
            // they have the "mc-" prefix.
            if (CssSchemaWrapper.Shared.Contains(propertyName))
            {
                return CssSchemaWrapper.Shared[propertyName].Hidden;
            }

            if (propertyName.StartsWith("mc-"))
            {
                return true;
            }

            return false;
        }


        public void SetActiveProperties()
        {
            // A selector that fails to parse hides every property and returns before
            // CalculateAvailableProperties runs.
            var parsedSelectorItem = CssReader.TryParseSelector(_viewModel.SelectedSelector);
            if (parsedSelectorItem == null)
            {
                // Hide all props
                var keys = _viewModel.AllProperties.Keys.ToList();
                foreach (var key in keys)
                {
                    _viewModel.AllProperties[key] = false;
                }
                return;
            }
            else if (_viewModel.PropertyFilter == CssPropertyFilter.NoFilter)
            {
                // Show all props
                var keys = _viewModel.AllProperties.Keys.ToList();
                foreach (var key in keys)
                {
                    _viewModel.AllProperties[key] = true;
                }
            }
            else
            {
                // Hide all props, then show as we find them
                var keys = _viewModel.AllProperties.Keys.ToList();
                foreach (var key in keys)
                {
                    _viewModel.AllProperties[key] = false;
                }

                StringList ruleNames;
                // With a filter, a name ends up true if any selected medium uses it. If medium A
                // uses color and medium B uses margin, both color and margin are shown.
                foreach (var item in _viewModel.SelectedMediaItems)
                {
                    ruleNames = new StringList();
                    if (_viewModel.PropertyFilter == CssPropertyFilter.UseFilter)
                    {
                        // Names come from the stylesheet under UseFilter or from the computed
                        // stylesheet under UseComputedProperties, for this medium and the parsed
                        // selector.
                        _viewModel.Stylesheet.CollectUsedProperties(ruleNames, item.Value, parsedSelectorItem);
                    }
                    if (_viewModel.PropertyFilter == CssPropertyFilter.UseComputedProperties)
                    {
                        _viewModel.ComputedStylesheet.CollectUsedProperties(ruleNames, item.Value, parsedSelectorItem);
                    }

                    foreach (var name in ruleNames)
                    {
                        // Names the stylesheet uses that AllProperties does not contain are
                        // ignored, not added.
                        if (_viewModel.AllProperties.ContainsKey(name))
                        {
                            _viewModel.AllProperties[name] = true;
                        }
                    }
                }
            }

            // Update the available properties list
            _viewModel.CalculateAvailableProperties();
        }

        public void RecomputeProperties(string medium)
        {
            // The flag is set before Recompute is called; a null medium leaves the current
            // SelectedMedium unchanged.
            _viewModel.NeedsRecompute = true;
            if(medium != null)
                _viewModel.SelectedMedium = medium;

            _viewModel.Recompute();

            // Active properties are reset by default, since a recomputed stylesheet can change
            // which names are used.
            this.AssignPropertiesAndUpdatePreviews();
        }

        public void AssignPropertiesAndUpdatePreviews(bool resetActiveProperties = true)
        {
            // Assign/Re-assign properties to the viewObject
            if (resetActiveProperties)
            {
                // Callers pass false when they have just set a flag themselves. TryAddProperty
                // does this so that a filtered SetActiveProperties, which clears every flag and
                // re-enables only names found in the stylesheet, does not hide the property just
                // added.
                this.SetActiveProperties();
            }

            CssPropertySet properties;
            foreach (var item in _viewModel.SelectedMediaItems)
            {
                properties = this.GetPropertySet(item);
                // Panes that are not yet loaded have no property set and are skipped, including
                // their preview update.
                if (properties != null)
                {
                    // Update the value of each CssProperty in the properties collection
                    properties.AssignProperties(item.Value, _viewModel.GetRuleset(item.Value));

                    // Also update the dynamically calculated properties (mostly CanAddNewProperty)
                    properties.RefreshProperty("CanAddNewProperty");

                    this.EditorView.UpdatePreview(item);
                }
            }
        }

        #endregion

        public void SetAllExpandedStatesForMedium(SelectableMenuItem targetMedium)
        {
            // With one or no selected medium there is no other pane to copy from, so nothing
            // changes.
            if (_viewModel.SelectedMediaItems.Count > 1)
            {
                // Set expansion state for all categories
                // When selecting a new medium, another selected medium is the "source of truth" for the shared expansion state
                // Set that medium's state for categories and props as the state of the medium being selected.

                var targetPane = this.GetPropertySetPane(targetMedium);

                if (targetPane != null)
                {
                    // The first selected medium is the source unless it is the target itself, in
                    // which case the last selected medium is used.
                    var matchPane = this.GetPropertySetPane(_viewModel.SelectedMediaItems.First());
                    if (matchPane == targetPane)
                    {
                        matchPane = this.GetPropertySetPane(_viewModel.SelectedMediaItems.Last());
                    }

                    CssPropertyGroup group;
                    TreeViewItem container;
                    foreach (var item in matchPane.PropertyEditor.CategoriesTreeView.Items)
                    {
                        group = item as CssPropertyGroup;
                        if (group != null)
                        {
                            container = matchPane.PropertyEditor.CategoriesTreeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                            // No container yet (the rows not made): the category keeps its state.
                            if (container != null)
                            {
                                targetPane.SetCategoryExpandedState(group.Name, container.IsExpanded);
                            }
                        }
                    }

                    CssProperty prop;
                    foreach (var child in matchPane.PropertySet)
                    {
                        // Properties are matched by name; a source property the target lacks is
                        // skipped.
                        prop = targetPane.PropertySet.FirstOrDefault(x => x.Name == child.Name);
                        if (prop != null)
                        {
                            prop.IsExpanded = child.IsExpanded;
                        }
                    }
                }
            }
        }

        public void SetExpandedStatesForProperty(string initiatingMedium, string propertyName, bool isExpanded)
        {
            foreach (var medium in _viewModel.SelectedMediaItems)
            {
                // The initiating medium already has the new state, so it is skipped. The
                // comparison uses the raw Value string, not the NameKey used for pane lookup.
                if (medium.Value != initiatingMedium)
                {
                    this.GetPropertySetPane(medium).SetExpandedStateForProperty(propertyName, isExpanded);
                }
            }
        }

        private string GetTreeViewItemName(TreeViewItem item)
        {
            // Returns the Name of a CssProperty or CssPropertyGroup header, and null for a missing
            // header or any other kind.
            if (item.Header == null)
            {
                return null;
            }

            if (item.Header is CssProperty)
            {
                return ((CssProperty)item.Header).Name;
            }
            else if (item.Header is CssPropertyGroup)
            {
                return ((CssPropertyGroup)item.Header).Name;
            }

            return null;
        }

        public void LoadPropertySet(CssPropertySet propertySet)
        {
            // Inject available properties to the CssPropertySet
            foreach (string name in _viewModel.AllProperties.Keys)
            {
                // The same null-valued injection as CssPropertySetPane.Load, applied to a
                // caller-supplied set.
                propertySet.AddProperty(name, null);
            }
        }

        public bool TryAddProperty(string propName, string value = null)
        {
            // Three outcomes: a known but inactive name is switched on and returns true; a known
            // active name returns false with nothing changed; an unknown name is registered as
            // active, added to every pane with the given value, and returns true.
            if (_viewModel.AllProperties.ContainsKey(propName))
            {
                if (!_viewModel.AllProperties[propName])
                {
                    _viewModel.AllProperties[propName] = true;
                }
                else
                {
                    // Property already exists
                    return false;
                }
            }
            else
            {
                _viewModel.AllProperties.Add(propName, true);
                // Only new names reach the panes' property sets here; known names are already
                // there from Load.
                this.AddProperty(propName, value);
            }

            // Passing false keeps the flag just set; see AssignPropertiesAndUpdatePreviews.
            this.AssignPropertiesAndUpdatePreviews(false);
            return true;
        }

        public void AddProperty(string propName, string value = null)
        {
            foreach (var pane in this.PropertySetPanes.Values)
            {
                // Unloaded panes are loaded here so that every pane, shown or not, has a property
                // set to receive the new property.
                if (pane.PropertySet == null)
                {
                    pane.Load();
                }
                pane.PropertySet.AddProperty(propName, value);
            }
        }
    }
}
