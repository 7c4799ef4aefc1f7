/*
 * Code-behind for a stylesheet editor pane that connects a CssEditorViewModel to a tag tree
 * (_TagTree), a media drop-down and a property editor column. The controls are built lazily, on
 * the first Loaded event while ShowAdvanced is on or through Load. After that, view-model property
 * changes trigger tag tree reloads and selection syncing. Tree, drop-down and mouse handlers push
 * the user's choices back into the view model and build context menus from medium and node
 * commands. The _loadingTagTree flag and the temporary detaching of TagTree_SelectedItemChanged
 * stop the tree's own churn from being written back during a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorApi;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.WpfKit;

namespace TELTATRO.CatapultWpfKit
{
	public partial class CssEditorView : PaneView, ICssEditorView
	{
		CssEditorViewModel _viewModel;
		/// <summary>
		/// Recreated on each InitializeControls call.
		/// </summary>
		Dictionary<string, CssPropertyEditorPanel> _mediaDictionary;
		/// <summary>
		/// Load-phase counter. The constructor raises it and the first full initialization in
		/// CssEditor_Loaded lowers it; ReloadTagTree and Load raise and lower it around their work.
		/// </summary>
		int _loading;
		/// <summary>
		/// True only while LoadTagTree runs. TagTree_SelectedItemChanged ignores events in that
		/// window, so transient selections are not stored as SelectedTagTreeNode.
		/// </summary>
		bool _loadingTagTree;
		/// <summary>
		/// Set on the first advanced Loaded event so later Loaded events skip InitializeControls
		/// and its InitializeComponent call.
		/// </summary>
		bool _isLoaded;

		public Editor Editor { get; set; }

		public System.ComponentModel.INotifyPropertyChanged ViewModel
		{
			get => _viewModel;

			// The old view model is unsubscribed before the new one is attached, so a replaced
			// model no longer drives this view. A value that is not a CssEditorViewModel becomes
			// null and clears DataContext.
			set
			{
				if (_viewModel != null)
					_viewModel.PropertyChanged -= ViewModel_PropertyChanged;

				_viewModel = value as CssEditorViewModel;

				if (_viewModel != null)
					_viewModel.PropertyChanged += ViewModel_PropertyChanged;

				DataContext = _viewModel;
			}
		}

		public OperationManager OperationManager => Editor.OperationManager;
		public bool NeedsRefresh { get; set; }

		public CssEditorView()
		{
			HelpSystemCSHID = "Stylesheet_Editor";
			_loading++;
			Loaded += CssEditor_Loaded;
		}

		/// <summary>
		/// Does nothing unless ShowAdvanced is set. ViewModel must be assigned before the control
		/// loads, because _viewModel is dereferenced immediately.
		/// </summary>
		void CssEditor_Loaded(object sender, RoutedEventArgs e)
		{
			if (_viewModel.ShowAdvanced)
			{
				// Prefers SelectedSelectorBackup when present, so the selector re-selected after a
				// reload is the backed-up one rather than the current one.
				var sel = _viewModel.SelectedSelectorBackup != null ? _viewModel.SelectedSelectorBackup : _viewModel.SelectedSelector;

				if (!_isLoaded)
				{
					_isLoaded = true;
					InitializeControls();
					_loading--;
				}

				if (_viewModel.NeedsRecompute)
					_viewModel.RecomputeAll();

				// && binds tighter than ||, so this reads NeedsRefresh || (backup != null &&
				// backup != SelectedSelector). An equal backup with no refresh flag falls through
				// to a plain tree resync.
				if (NeedsRefresh ||
					_viewModel.SelectedSelectorBackup != null &&
					_viewModel.SelectedSelectorBackup != _viewModel.SelectedSelector)
				{
					ReloadTagTree();
					TryToSelect(sel);
					// Clearing the backup and the flag makes the next Loaded event only resync the
					// tree selection.
					_viewModel.SelectedSelectorBackup = null;
					NeedsRefresh = false;
				}
				else if (_TagTree != null &&
						_viewModel.SelectedTagTreeNode != null &&
						_viewModel.SelectedTagTreeNode.Tag != null)
				{
					_TagTree.SetSelectedItem(_viewModel.SelectedTagTreeNode);
				}

			}
		}

		public void HideView()
		{
			_viewModel.InvokePropertyChangedOnPropertySets("IsVisible");
		}

		/// <summary>
		/// Reselects the drop-down entry matching SelectedMedium, compared with
		/// CssMedium.KeyEquals, when it is missing or unselected. It then refreshes the property
		/// sets and notifies them of IsActive and IsVisible.
		/// </summary>
		public void ShowView()
		{
			var mediumMenuItem = _viewModel.MediaItems.FirstOrDefault(x => CssMedium.KeyEquals(x.Value, _viewModel.SelectedMedium));
			if (mediumMenuItem == null || !mediumMenuItem.IsSelected)
				_viewModel.TrySetSelectedMediaItem(_viewModel.SelectedMedium);

			_viewModel.RefreshPropertySets();
			_viewModel.InvokePropertyChangedOnPropertySets("IsActive");
			_viewModel.InvokePropertyChangedOnPropertySets("IsVisible");
		}

		void InitializeStrings()
		{
			_hideInheritedCheckBox.Content = S.Get(137, "Hide Inherited");
		}

		/// <summary>
		/// The order matters here: the tree is loaded, media and selector are set up with the
		/// drop-down binding removed, and then the binding is restored.
		/// </summary>
		protected void InitializeControls()
		{
			InitializeComponent();

			_mediaDictionary = new Dictionary<string, CssPropertyEditorPanel>();
			_mediaDropDown.SelectionChanged += MediaDropDown_SelectionChanged;

			LoadTagTree();

			// With the SelectedValue binding cleared, media reloading and selector changes cannot
			// write drop-down selections back into SelectedMedium. The binding is reattached at
			// the Binding block below.
			BindingOperations.ClearBinding(_mediaDropDown, Selector.SelectedValueProperty);
			if (_viewModel.NeedsMediaReload)
				_viewModel.LoadMedia(false);

			_viewModel.CheckForAdditionalProperties();

			ShowView();

			// A null medium is normalized to an empty string. Otherwise the property is re-raised
			// so bound controls pick up the existing value.
			if (_viewModel.SelectedMedium == null)
				_viewModel.SelectedMedium = string.Empty;
			else
				_viewModel.InvokePropertyChanged("SelectedMedium");

			_viewModel.PropertyEditorWidth = rightColumnArea.ActualWidth;

			// The stored "Selector" registry value falls back to the current selector when absent.
			var sel = Editor.Registry.GetString("Selector", _viewModel.SelectedSelector);
			_isLoaded = true;
			// Captures the medium before the selector changes, so it can be restored after
			// rebinding if it changed in between.
			var s = _viewModel.SelectedMedium;

			// There are three cases. If both selectors are blank, "p" is chosen. If they are
			// equal, assigning would raise no change, so OnSelectorChanged is called directly.
			// Otherwise the stored selector is assigned.
			if (_viewModel.SelectedSelector.IsNullOrWhiteSpace() && sel.IsNullOrWhiteSpace())
				_viewModel.SelectedSelector = "p";

			else if (_viewModel.SelectedSelector == sel)
				_viewModel.OnSelectorChanged();

			else
				_viewModel.SelectedSelector = sel;

			Binding b = new Binding();
			b.Source = _viewModel;
			b.Path = new PropertyPath("SelectedMedium");
			_mediaDropDown.SetBinding(Selector.SelectedValueProperty, b);

			if (_viewModel.SelectedMedium != s)
				_viewModel.SelectedMedium = s;

			InitializeStrings();
		}

		/// <summary>
		/// A HideInheritedProperties change reloads the tree with the selection handler still
		/// attached, relying on _loadingTagTree to suppress it. A StyleFilter change uses
		/// ReloadTagTree, which also detaches the handler.
		/// </summary>
		protected void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (_viewModel.ShowAdvanced && IsLoaded)
			{
				if (e.PropertyName == "HideInheritedProperties")
				{
					LoadTagTree();
				}
				else if (e.PropertyName == "StyleFilter")
					ReloadTagTree();
			}

			if (_viewModel.ShowAdvanced && e.PropertyName == "SelectedTagTreeNode" && _TagTree != null)
			{
				// Only differing nodes are pushed to the tree, which keeps this handler and
				// TagTree_SelectedItemChanged from feeding each other.
				if (_TagTree.SelectedItem != _viewModel.SelectedTagTreeNode)
					_TagTree.SetSelectedItem(_viewModel.SelectedTagTreeNode);
			}
		}

		public void RefreshMedia()
		{
			_viewModel.InvokePropertyChanged("MediaItems");
			_viewModel.InvokePropertyChanged("SelectedMedium");
		}

		/// <summary>
		/// A "?createRule" suffix requests rule creation. For example, "h1?createRule" sets
		/// makeRule and strips the suffix to "h1". The method returns true on every path; the
		/// return is not governed by the nested ifs above it.
		/// </summary>
		public bool TryToSelect(string sel, bool checkStyleFilter = false)
		{
			SelectPrimary();
			
			var makeRule = sel != null && sel.EndsWith("?createRule");
			sel = sel?.Replace("?createRule", "");
			
			// Force PropertyChanged
			if (sel != null && _viewModel.SelectedSelector == sel.ToString())
			{
				foreach (var item in _viewModel.PropertySets)
					item.ValuesFrozen = true;

				_viewModel.SelectedSelector = null;

				foreach (var item in _viewModel.PropertySets)
					item.ValuesFrozen = false;
			}

			_viewModel.SelectedSelector = sel;

			// If the view model did not keep the assigned selector, StyleFilter is reset to 0 and
			// the assignment is retried.
			if (_viewModel.SelectedSelector == null || !_viewModel.SelectedSelector.Equals(sel))
				if (sel != null)
				{
					_viewModel.StyleFilter = 0;
					_viewModel.SelectedSelector = sel;
				}

			// A rule is created only when the selector still was not accepted after the retry.
			// Even then, EditNewSelectorCommand runs only if the stylesheet has no rule matching
			// the parsed selector.
			if (makeRule)
				if (_viewModel.SelectedSelector == null || !_viewModel.SelectedSelector.Equals(sel))
					if (sel != null)
					{
						var selector = CssReader.TryParseSelector(sel);
						
						if (_viewModel.Stylesheet.FindRule(selector, false) == null)
							CommandRouter.TryInvoke(this, this, new EditNewSelectorCommand { DefaultArgument = sel });
					}


				return true;
		}

		public void AddPropertyBagChanges(Operation op, PropertyBag bag) { }
		public void ClearCache() { }
		public override void SelectPrimary()
		{
			_TagTree?.Focus();
			base.SelectPrimary();
		}

		/// <summary>
		/// DataContext is detached during the rebuild so bindings do not react to a half-built
		/// tree. Editor must be a CssEditor.
		/// </summary>
		void LoadTagTree()
		{
			_loadingTagTree = true;
			_TagTree.DataContext = null;

			(Editor as CssEditor).LoadTagTree(_viewModel.TopTagTreeNode);

			_TagTree.DataContext = _viewModel;
			_loadingTagTree = false;
		}

		public void ReloadTagTree()
		{
			_loading++;
			_TagTree.SelectedItemChanged -= TagTree_SelectedItemChanged;

			LoadTagTree();

			_TagTree.SelectedItemChanged += TagTree_SelectedItemChanged;
			_loading--;
		}

		public void EndEditing() { }
		public void Load(IUrl url) { }

		public void Load(ExpandedStylesheet doc)
		{
			_loading++;
			InitializeControls();
			_viewModel.InvokePropertyChanged("HideInheritedProperties");
			_loading--;
		}

		public void OnFileSystemChangedOutside(System.IO.FileSystemEventArgs e) { }
		public void Reload(Selection sel) { }
		public void Refresh()
		{
			_viewModel.RecomputeAll();
			_viewModel.OnSelectorChanged();
		}

		public void LoadSettings(Registry reg) { }
		public void SaveSettings(Registry reg) { }

		#region Event Handlers
		/// <summary>
		/// Only user-driven changes reach the view model; changes made while LoadTagTree runs are
		/// skipped.
		/// </summary>
		void TagTree_SelectedItemChanged(object sender, EventArgs e)
		{
			if (_viewModel.ShowAdvanced)
				if (!_loadingTagTree)
				{
					_viewModel.SelectedTagTreeNode = _TagTree.SelectedItem as CssEditorNode;
				}
		}

		void SetSelection(CssEditorNode node)
		{
		}

		/// <summary>
		/// It acts only while the list is open, so selection changes made by the binding or
		/// programmatically are ignored.
		/// </summary>
		void MediaDropDown_SelectionChanged(object sender, EventArgs ev)
		{
			if (_mediaDropDown.IsDropDownOpen)
			{
				if (_mediaDropDown.SelectedItem is SelectableMenuItem item)
				{
					// "NEW_MEDIUM" is a command entry, not a medium. The previous item, or none,
					// is restored with this handler detached so the restore does not re-enter, and
					// then the new-medium command runs.
					if (item.Value == "NEW_MEDIUM")
					{
						if (ev is SelectionChangedEventArgs e)
						{
							e.Handled = true;
							_mediaDropDown.SelectionChanged -= MediaDropDown_SelectionChanged;

							if (e.RemovedItems != null && e.RemovedItems.Count > 0)
							{
								if (e.RemovedItems[0] is SelectableMenuItem m)
									_mediaDropDown.SelectedItem = m;
							}
							else _mediaDropDown.SelectedItem = null;

							_mediaDropDown.SelectionChanged += MediaDropDown_SelectionChanged;
						}

						CommandRouter.TryInvoke(this, this, new EditNewMediumCommand());
					}
					else _viewModel.SelectedMedium = item.Value;
				}

			}
		}

		/// <summary>
		/// A right-click selects the item under the pointer before any context menu opens. An empty
		/// ContextMenu is assigned if missing so that ContextMenuOpening fires and can build the
		/// real menu.
		/// </summary>
		void TagTree_PreviewMouseDown(object sender, MouseEventArgs e)
		{
			if (!_TagTree.IsKeyboardFocusWithin)
				_TagTree.Focus();

			if (e.RightButton == MouseButtonState.Pressed)
			{
				var item = VisualUpwardSearch(e.OriginalSource as DependencyObject);

				if (item != null)
				{
					item.IsSelected  = true;
					item.Focus();
					_viewModel.SelectedTagTreeNode = item.Header as CssEditorNode;
					e.Handled = true;
				}

				if(_TagTree.ContextMenu == null)
					_TagTree.ContextMenu = new ContextMenu();
			}
		}

		/// <summary>
		/// Walks visual parents from the clicked element up to the nearest TreeViewItem, returning
		/// null if none is found.
		/// </summary>
		private static TreeViewItem VisualUpwardSearch(DependencyObject source)
		{
			while (source != null && !(source is TreeViewItem))
				source = VisualTreeHelper.GetParent(source);

			return source as TreeViewItem;
		}

		/// <summary>
		/// The menu comes from the selected node's ContextMenuStrip. Nodes that cannot open a menu
		/// cancel the opening.
		/// </summary>
		void _TagTree_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			if ((e.Source as TreeView).SelectedItem is CssEditorNode treeViewItem && treeViewItem.CanOpenContextMenu)
			{
				treeViewItem.InitContextMenu();
				ContextMenu menu = WpfIntegration.NewContextMenu(treeViewItem.ContextMenuStrip);
				_TagTree.ContextMenu = menu;
			}
			else
				e.Handled = true;
		}

		/// <summary>
		/// A placeholder menu guarantees that MediaMenu_ContextMenuOpening fires on right-click.
		/// </summary>
		void MediaMenu_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (sender is TextBlock control)
				if (e.RightButton == MouseButtonState.Pressed)
					if (control.ContextMenu == null)
						control.ContextMenu = new ContextMenu();
		}

		void MediaMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			if (sender is TextBlock control)
				if (control.DataContext != null)
					if (control.DataContext is SelectableMenuItem item)
					{
						_viewModel.HighlightedMedium = item.Value;
						if (!BuildMediumContextMenu(control, item.Value))
							control.ContextMenu = null;
					}
		}

		/// <summary>
		/// Returns false for the "NEW_MEDIUM" entry or a null control, and the caller then removes
		/// the menu. Clear-settings is always offered; delete and rename are offered only for a
		/// non-blank medium.
		/// </summary>
		bool BuildMediumContextMenu(TextBlock control, string medium)
		{
			if (control != null)
			{
				if (medium == "NEW_MEDIUM")
				{
					return false;
				}

				var cc = Command.NewContextMenuStrip(this);

				var clearSettingsCommand = new EditClearSettingsCommand();
				clearSettingsCommand.AddTo(this, cc);
				clearSettingsCommand.DefaultArgument = medium;
				
				if (!medium.IsNullOrWhiteSpace())
				{
					var deleteMediumCommand = new EditDeleteMediumCommand();
					deleteMediumCommand.AddTo(this, cc);
					deleteMediumCommand.DefaultArgument = medium;

					var renameMediumCommand = new EditRenameMediumCommand();
					renameMediumCommand.AddTo(this, cc);
					renameMediumCommand.DefaultArgument = medium;
				}

				var menu = WpfIntegration.NewContextMenu(cc);
				control.ContextMenu = menu;
				
				return true;
			}

			return false;
		}

		void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseEventArgs e)
		{
			if (sender is TreeViewItem item)
			{
				// The tree handler is detached so that choosing the hovered item is not also
				// routed through TagTree_SelectedItemChanged.
				_TagTree.SelectedItemChanged -= TagTree_SelectedItemChanged;

				var selectedItem = FindSelectedChildItem(item);

				if (selectedItem != null)
				{
					selectedItem.IsSelected = true;
					selectedItem.Focus();

					_viewModel.SelectedTagTreeNode = selectedItem.Header as CssEditorNode;
				}

				else
				{
					item.IsSelected = true;
					item.Focus();

					_viewModel.SelectedTagTreeNode = item.Header as CssEditorNode;
				}

				e.Handled = true;

				_TagTree.SelectedItemChanged += TagTree_SelectedItemChanged;
			}
		}

		/// <summary>
		/// Descends recursively through the children under the mouse. It returns the deepest
		/// hovered item, or the parent itself when no generated child container is hovered.
		/// </summary>
		TreeViewItem FindSelectedChildItem(TreeViewItem parent)
		{
			if (parent.Items.Count > 0)
			{
				foreach (object o in parent.Items)
				{
					if (parent.ItemContainerGenerator.ContainerFromItem(o) is TreeViewItem item)
						if (item.IsMouseOver)
						{
							if (item.Items.Count > 0)
								return FindSelectedChildItem(item);
							else
								return item;
						}
				}
			}
			return parent;
		}

		/// <summary>
		/// Scrolls a fixed 48 units per event in the wheel's direction, whatever the size of Delta.
		/// </summary>
		void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (sender is ScrollViewer scroller)
			{
				if (e.Delta > 0)
					scroller.ScrollToVerticalOffset(scroller.VerticalOffset - 48);
				else
					scroller.ScrollToVerticalOffset(scroller.VerticalOffset + 48);

				e.Handled = true;
			}
		}

		void TagTree_GotFocus(object sender, RoutedEventArgs e)
		{
			_viewModel.SelectionType = CssEditorSelectionType.TagList;
		}

		void TagTree_LostFocus(object sender, RoutedEventArgs e)
		{
			if (_viewModel.SelectionType == CssEditorSelectionType.TagList)
				_viewModel.SelectionType = CssEditorSelectionType.None;
		}

		public override bool OnCommand(CommandContext cc)
		{
			if (cc.Command is TreeExpandAllCommand)
				return OnTreeExpandAllCommand(cc);

			if (cc.Command is TreeCollapseAllCommand)
				return OnTreeCollapseAllCommand(cc);

			if (cc.Command is TreeToggleExpandDeepCommand)
				return OnTreeToggleExpandDeepCommand(cc);

			return base.OnCommand(cc);
		}
		
		/// <summary>
		/// During the InUpdate pass the command only reports whether it is enabled, which depends
		/// on GroupProperties; otherwise it runs.
		/// </summary>
		bool OnTreeExpandAllCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = _viewModel.GroupProperties;
				return true;
			}

			_viewModel.ExpandAllPropertyNodes();
			return true;
		}

		bool OnTreeCollapseAllCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = _viewModel.GroupProperties;
				return true;
			}

			_viewModel.CollapseAllPropertyNodes();
			return true;
		}

		protected bool OnTreeToggleExpandDeepCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				// Deep expansion needs a selected tree node that reports CanDeepExpand.
				cc.Enabled = _viewModel != null && _viewModel.SelectedTagTreeNode != null && _viewModel.SelectedTagTreeNode.CanDeepExpand;
				return true;
			}

			_viewModel.SelectedTagTreeNode.ExpandAll();
			return true;
		}

		void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
		}

		void rightColumnArea_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.WidthChanged)
			{
				var w = e.NewSize.Width;
				_viewModel.PropertyEditorWidth = w;

			}
		}

		void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
		{
			if (sender is TreeViewItem item)
			{
				item.BringIntoView();
				e.Handled = true;
			}
		}
		void MediaDropDown_DropDownOpened(object sender, EventArgs e)
		{
			_viewModel.SelectionType = CssEditorSelectionType.MediaList;
		}

		/// <summary>
		/// Closing the list clears the highlighted medium that MediaMenu_ContextMenuOpening set.
		/// </summary>
		void MediaDropDown_DropDownClosed(object sender, EventArgs e)
		{
			_viewModel.HighlightedMedium = null;
			_viewModel.SelectionType = CssEditorSelectionType.None;
		}
		#endregion
	}
}
