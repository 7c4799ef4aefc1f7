/*
 * Drives a WPF style editor view whose preview runs in an embedded browser page that is driven
 * entirely by script calls. On first load the view model loads the styles, then the browser
 * navigates to a preview page and receives CSS rulesets and skin settings as JavaScript calls.
 * Value changes raised through ViewModel_PropertyChanged push the affected ruleset to the browser
 * and record an editor operation, and a medium change resends every style. Selection travels both
 * ways: from the tree through page loads and highlighting, and from the browser through the
 * scripting object's SelectedStyleChanged event. Full resends share one semaphore, and every panel
 * size or dock change is written back to the editor registry by its dependency property callback.
 */
namespace TELTATRO.CatapultWpfKit
{
	using TELTATRO.AppKit;
	using TELTATRO.AppKit.WebBrowser;
	using TELTATRO.AppKit.WebBrowser.Events;
	using TELTATRO.AppKit.WebBrowser.Models;
	using TELTATRO.CatapultProjectKit;
	using TELTATRO.CatapultSkinEditorKit;
	using TELTATRO.CoreKit;
	using TELTATRO.CssKit;
	using TELTATRO.WpfKit;
	using TELTATRO.WpfKit.Extensions;
	using TELTATRO.WpfKit.Utilities;
	using TELTATRO.XmlStylesEditorKit;
	using TELTATRO.XmlStylesKit;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Controls;

	public partial class SkinEditor : EditorView, IEditorView, IDisposable
    {
        #region Constructors and Destructor

        /// <summary>
        /// All loading is deferred to the Loaded event, since the view model and editor are only
        /// set later through their properties.
        /// </summary>
        public SkinEditor()
        {
            this.InitializeComponent();

            // Sorting is applied to the items view by reflection on each item's Title property, so
            // property nodes appear alphabetically whatever order the view model supplies.
            this.propertiesTree.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Title", System.ComponentModel.ListSortDirection.Ascending));
            this.Loaded += this.SkinEditor_Loaded;
        }

        #endregion // Constructors and Destructor

        #region Fields

        /// <summary>
        /// Fallback tree width in horizontal mode when the registry holds no stored value.
        /// </summary>
        private const double windowStyleDefaultWidth = 315;
        /// <summary>
        /// The vertical-mode default is the horizontal width times this factor, e.g. 315 * 1.5 =
        /// 472.5.
        /// </summary>
        private const double defaultVerticalModeWidthMultiplicator = 1.5;
        /// <summary>
        /// The default styles window height is the tree panel's ActualHeight times this ratio, e.g.
        /// 600 * 0.75 = 450.
        /// </summary>
        private const double windowWidthToHeightRatio = 0.75;
        /// <summary>
        /// Every stored size is rounded to this many decimals, e.g. 472.4567 becomes 472.46.
        /// </summary>
        private const int decimalsInEditorSizes = 2;

        /// <summary>
        /// Set by Dispose and checked after the awaited style load, so the browser is not set up
        /// for a view that was disposed meanwhile.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Becomes true once the preview script reports Initialized and is never reset here.
        /// Single-node updates, highlighting and browser-driven selection all wait for it.
        /// </summary>
        private bool documentLoaded;
        /// <summary>
        /// Captured from the browser on the first Initialized call only, so the
        /// SelectedStyleChanged handler is attached once.
        /// </summary>
        private StylesWebBrowserScript scriptingObject;
        private StylesViewModel viewModel;

        /// <summary>
        /// Count of one, so full resends from Loaded, DocumentCompleted and medium switching cannot
        /// interleave their script calls.
        /// </summary>
        private readonly SemaphoreSlim stylesUpdateLock = new(1, 1);
        /// <summary>
        /// Assigned as a side effect of GetTemplateFile. Only live preview pages receive the
        /// data-MC style attributes.
        /// </summary>
        private bool isLivePreview;
        /// <summary>
        /// Template names containing any of these substrings load from the LiveSkinPreview folder
        /// instead of SkinPreview.
        /// </summary>
        private readonly string[] liveSkinNames = { "Fluid", "MicroContent", "SearchResults" };

        /// <summary>
        /// Each of these properties registers a change callback that writes the rounded new value
        /// to the editor registry, so every assignment is persisted, including the ones
        /// LoadSettings makes from stored values.
        /// </summary>
        public static readonly DependencyProperty TreeWindowHorizontalModeWidthProperty = DependencyProperty.Register(
            nameof(TreeWindowHorizontalModeWidth), typeof(double), typeof(SkinEditor), new PropertyMetadata(TreeWindowHorizontalModeWidthChangedHandler));

        public static readonly DependencyProperty TreeWindowVerticalModeWidthProperty = DependencyProperty.Register(
            nameof(TreeWindowVerticalModeWidth), typeof(double), typeof(SkinEditor), new PropertyMetadata(TreeWindowVerticalModeWidthChangedHandler));

        public static readonly DependencyProperty StylesWindowHeightProperty = DependencyProperty.Register(
            nameof(StylesWindowHeight), typeof(double), typeof(SkinEditor), new PropertyMetadata(StylesWindowHeightChangedHandler));

        public static readonly DependencyProperty StylesWindowWidthProperty = DependencyProperty.Register(
            nameof(StylesWindowWidth), typeof(double), typeof(SkinEditor), new PropertyMetadata(StylesWindowWidthChangedHandler));

        /// <summary>
        /// The metadata gives no default, so the initial value is default(Dock), which is
        /// Dock.Left; assigning Left therefore raises no callback and stores nothing.
        /// </summary>
        public static readonly DependencyProperty TreeDockOrientationProperty = DependencyProperty.Register(
            nameof(TreeDockOrientation), typeof(Dock), typeof(SkinEditor), new PropertyMetadata(TreeDockOrientationChangedHandler));

        #endregion // Fields

        #region Properties

        // Implements IEditorView [property: ViewModel]
        public System.ComponentModel.INotifyPropertyChanged ViewModel
        {
            get
            {
                return this.viewModel;
            }
            // Detaches from the previous model first so it stops driving this view. A value that
            // is not a StylesViewModel becomes null and also clears the DataContext.
            set
            {
                if (this.viewModel != null)
                {
                    this.viewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
                }

                this.viewModel = value as StylesViewModel;

                if (this.viewModel != null)
                {
                    this.viewModel.PropertyChanged += this.ViewModel_PropertyChanged;
                }

                this.DataContext = this.viewModel;
            }
        }

        // Implements IEditorView [property: Editor]
        public Editor Editor { get; set; }

        /// <summary>
        /// Null whenever Editor is some other editor type; SkinFile and TempFolder then fall
        /// through to null as well.
        /// </summary>
        public CatapultSkinEditor CatapultSkinEditor
        {
            get { return this.Editor as CatapultSkinEditor; }
        }

        public CatapultSkinFile SkinFile
        {
            get { return this.CatapultSkinEditor?.SkinFile; }
        }

        /// <summary>
        /// Null until a view model is assigned; several senders return early or pass it through as
        /// null.
        /// </summary>
        private XmlComputedStylesDocument ComputedDocument
        {
            get { return this.viewModel?.ComputedStylesDoc; }
        }

        public bool ShouldHighlightElement { get; set; }

        public IUrl TempFolder
        {
            get { return this.CatapultSkinEditor?.TempResources; }
        }

        /// <summary>
        /// May be null, which is why EvaluateScriptAsync and ExecuteScriptAsync check it before
        /// calling into the browser.
        /// </summary>
        public IWebBrowser WebBrowser
        {
            get
            {
                return this.BrowserPanel?.WebBrowser;
            }
        }

        public double TreeWindowHorizontalModeWidth
        {
            get
            {
                return (double)this.GetValue(TreeWindowHorizontalModeWidthProperty);
            }
            set
            {
                this.SetValue(TreeWindowHorizontalModeWidthProperty, value);
            }
        }

        public double TreeWindowVerticalModeWidth
        {
            get
            {
                return (double)this.GetValue(TreeWindowVerticalModeWidthProperty);
            }
            set
            {
                this.SetValue(TreeWindowVerticalModeWidthProperty, value);
            }
        }

        public double StylesWindowHeight
        {
            get
            {
                return (double)this.GetValue(StylesWindowHeightProperty);
            }
            set
            {
                this.SetValue(StylesWindowHeightProperty, value);
            }
        }

        public double StylesWindowWidth
        {
            get
            {
                return (double)this.GetValue(StylesWindowWidthProperty);
            }
            set
            {
                this.SetValue(StylesWindowWidthProperty, value);
            }
        }

        public Dock TreeDockOrientation
        {
            get
            {
                return (Dock)this.GetValue(TreeDockOrientationProperty);
            }
            set
            {
                this.SetValue(TreeDockOrientationProperty, value);
            }
        }

        #endregion // Properties

        #region Methods

        // Implements IEditorView.GetNextResponder
        public override IResponder GetNextResponder()
        {
            // Commands this view does not handle continue to the responder found from the parent
            // element.
            return CommandRouter.FindResponder(this.Parent);
        }

        // Implements IEditorView.OnCommand()
        public override bool OnCommand(CommandContext cc)
        {
            // Each handler answers both the update pass (cc.InUpdate, which only sets Enabled) and
            // the run pass. VerticalWindowPositionCommand docks the tree Left and
            // HorizontalWindowPositionCommand docks it Top. Anything else goes to the Editor first
            // and then to the base view.
            if (cc.Command is TreeCollapseAllCommand)
            {
                return this.OnTreeCollapseAllCommand(cc);
            }
            else if (cc.Command is TreeExpandAllCommand)
            {
                return this.OnTreeExpandAllCommand(cc);
            }
            else if (cc.Command is VerticalWindowPositionCommand)
            {
                return this.ChangeToHorizontalWindowPosition(cc);
            }
            else if (cc.Command is HorizontalWindowPositionCommand)
            {
                return this.ChangeToVerticalWindowPosition(cc);
            }
            else if (this.Editor.OnCommand(cc))
            {
                return true;
            }

            return base.OnCommand(cc);
        }

        /// <summary>
        /// The sender and property name select one of three cases: a single property node changed,
        /// highlighting was toggled, or the medium changed. Being an async void event handler, its
        /// browser updates are not awaited by whoever raised the event.
        /// </summary>
        protected async void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Updates a single node
            if (sender is XmlStylePropertyNode xmlStyleNode)
            {
                // Skips changes made before the preview script is ready, changes made while the
                // view model is still loading, and any property other than Value, so bulk loading
                // does not send node by node.
                if (!this.documentLoaded || this.viewModel.IsLoading || e.PropertyName != "Value")
                {
                    return;
                }

                // An operation is recorded only when none is running as the value changes (read
                // before the send), so a value change that happens inside a running operation
                // does not start a nested one.
                bool isInOperation = this.Editor.OperationManager.RunningOperation is not null;

                // Only this node's ruleset generator is sent, children included, rather than the
                // whole stylesheet.
                await this.SendStyleToBrowserAsync(xmlStyleNode.RulesetGenerator);

                if (!isInOperation)
                {
                    AddOperationChange(xmlStyleNode);
                }
            }

            // View model of the editor's view model
            else if (sender is StylesViewModel stylesVM && this.documentLoaded &&
                 e.PropertyName == nameof(stylesVM.ShouldHighlightElement))
            {
                this.ShouldHighlightElement = stylesVM.ShouldHighlightElement;
                // bool.ToString() yields "True" or "False"; lowering it gives the JavaScript
                // literal true or false.
                string strJS = $"TorbeTra.StylesMap.SetHighlight({this.ShouldHighlightElement.ToString().ToLower()})";
                await EvaluateScriptAsync(strJS);
                // Reapplies highlighting to the current selection. When highlighting was just
                // switched off, HighlightElement returns without doing anything.
                this.HighlightElement(this.viewModel.SelectedStyle);
            }

            // Updates all nodes
            else if (sender is StylesViewModel vm && vm.SelectedMedium != Medium.None && e.PropertyName == "SelectedMedium")
            {
                // The browser is resized for every real medium change, but styles are resent only
                // after the view model has finished loading.
                this.SetBrowserSize(vm.SelectedMedium);
                if (this.viewModel.IsLoaded)
                {
                    // Holds the shared lock so this resend cannot overlap one started by Loaded or
                    // DocumentCompleted.
                    await this.stylesUpdateLock.WaitAsync();
                    try
                    {
                        await this.SendStylesToBrowserAsync();
                        await this.SendDataMCStyleToBrowserAsync();
                    }
                    finally
                    {
                        this.stylesUpdateLock.Release();
                    }
                }
            }
        }

        /// <summary>
        /// Loaded can fire again whenever the view re-enters the visual tree. The first pass loads
        /// settings and styles and starts the browser; later passes refresh the styles if needed
        /// and resend everything to the already loaded page.
        /// </summary>
        private async void SkinEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // Returns while an earlier pass is still awaiting LoadStylesAsync, so a second Loaded
            // during that await does not start another load.
            if (this.viewModel.IsLoading)
            {
                return;
            }

            if (!this.viewModel.IsLoaded)
            {
                // Runs before the style load, and its height default reads the tree panel's
                // ActualHeight.
                this.LoadSettings();
                var skinEditorSettings = this.SkinFile.GetSkinEditorSettings();
                // The provider is assigned before loading so the load uses the current editor's
                // CssComputedStyle.
                this.viewModel.CssVariableProvider = this.CatapultSkinEditor?.CssComputedStyle;
                await this.viewModel.LoadStylesAsync(skinEditorSettings);
                // The awaited load can outlast the view. If Dispose ran in the meantime, no
                // browser is created or sized.
                if (!this.isDisposed)
                {
                    this.InitializeBrowser();
                    this.SetBrowserSize(this.viewModel.SelectedMedium);
                }
            }
            else
            {
                // A refresh also takes the provider again, because the editor's CssComputedStyle
                // may have been replaced since the first load.
                if (this.viewModel.NeedsRefresh)
                {
                    this.viewModel.CssVariableProvider = this.CatapultSkinEditor?.CssComputedStyle;
                    this.viewModel.RefreshStyles();
                }

                // The order is skin settings first, then all styles, then data-MC attributes, all
                // under the same lock as the other full resends.
                await this.stylesUpdateLock.WaitAsync();
                try
                {
                    await this.SendSkinPropertiesToBrowserAsync();
                    await this.SendStylesToBrowserAsync();
                    await this.SendDataMCStyleToBrowserAsync();
                    this.viewModel.RefreshStylesFilter(); // Needs to be called again, because in this case only the CSS on the browser gets changed and not the actual UI (IsVisible property)
                }
                finally
                {
                    this.stylesUpdateLock.Release();
                }
            }
        }

        /// <summary>
        /// Marks the page as scriptable on every Initialized call. The null check keeps a repeated
        /// call from attaching the selection handler a second time. Browser events are marshaled
        /// through the Dispatcher before they touch the tree.
        /// </summary>
        private async void Script_Initialized(object sender, System.EventArgs ea)
        {
            this.documentLoaded = true;

            if (this.scriptingObject == null)
            {
                this.scriptingObject = (StylesWebBrowserScript)this.WebBrowser.ObjectForScripting;

                this.scriptingObject.SelectedStyleChanged += (s, e) => this.Dispatcher.InvokeWithAccess(() =>
                {
                    this.OnScriptingObjectSelectedStyleChanged(s, e);
                });
            }
        }

        /// <summary>
        /// Every assignment passes through a dependency property whose callback writes the rounded
        /// value straight back to the registry. The defaults chain from the loaded values: for
        /// example horizontal 315 gives vertical 472.5, which gives styles width 236.25, and a tree
        /// panel 600 high gives a styles height of 450.
        /// </summary>
        private void LoadSettings()
        {
            // Window position and size
            this.TreeDockOrientation = this.Editor.Registry.GetEnumValue<Dock>("TreeDockOrientation", Dock.Top);

            // The vertical default is computed from the loaded horizontal width, not the constant,
            // so a stored horizontal width also moves the vertical default.
            this.TreeWindowHorizontalModeWidth = this.Editor.Registry.GetDouble("TreeWindowHorizontalModeWidth", windowStyleDefaultWidth);
            double calculatedDefaultWindowWidth = this.TreeWindowHorizontalModeWidth * defaultVerticalModeWidthMultiplicator;
            this.TreeWindowVerticalModeWidth = this.Editor.Registry.GetDouble("TreeWindowVerticalModeWidth", calculatedDefaultWindowWidth);
            double calculatedDefaultWindowHeight = Math.Round(this.treePanel.ActualHeight * windowWidthToHeightRatio, decimalsInEditorSizes);
            this.StylesWindowHeight = this.Editor.Registry.GetDouble("StylesWindowHeight", calculatedDefaultWindowHeight);
            this.StylesWindowWidth = this.Editor.Registry.GetDouble("StylesWindowWidth", this.TreeWindowVerticalModeWidth / 2);
        }

        #region Callbacks
        // Horizontal Mode
        private static void TreeWindowHorizontalModeWidthChangedHandler(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The static callback recovers the instance from the sender and stores the value
            // rounded to two decimals; other DependencyObject types are ignored. The sibling
            // callbacks below follow the same pattern with their own keys.
            SkinEditor instance = dependencyObject as SkinEditor;
            if (instance != null)
            {
                instance.Editor.Registry.Set("TreeWindowHorizontalModeWidth", Math.Round((double)e.NewValue, decimalsInEditorSizes));
            }
        }

        // Vertical Mode
        private static void TreeWindowVerticalModeWidthChangedHandler(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            SkinEditor instance = dependencyObject as SkinEditor;
            if (instance != null)
            {
                instance.Editor.Registry.Set("TreeWindowVerticalModeWidth", Math.Round((double)e.NewValue, decimalsInEditorSizes));
            }
        }

        private static void StylesWindowHeightChangedHandler(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            SkinEditor instance = dependencyObject as SkinEditor;
            if (instance != null)
            {
                instance.Editor.Registry.Set("StylesWindowHeight", Math.Round((double)e.NewValue, decimalsInEditorSizes));
            }
        }

        private static void StylesWindowWidthChangedHandler(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            SkinEditor instance = dependencyObject as SkinEditor;
            if (instance != null)
            {
                instance.Editor.Registry.Set("StylesWindowWidth", Math.Round((double)e.NewValue, decimalsInEditorSizes));
            }
        }

        private static void TreeDockOrientationChangedHandler(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            SkinEditor instance = dependencyObject as SkinEditor;
            if (instance != null)
            {
                // The orientation is stored as text through GetLiteral and read back with
                // GetEnumValue<Dock> in LoadSettings.
                instance.Editor.Registry.Set("TreeDockOrientation", ((Dock)e.NewValue).GetLiteral());
            }
        }

        /// <summary>
        /// Ignores the event until the page is ready. It also ignores it when the browser's
        /// selection already matches the LookupTag of the current SelectedStyle, so a matching
        /// selection is not applied again.
        /// </summary>
        private void OnScriptingObjectSelectedStyleChanged(object sender, StyleChangedEventArgs e)
        {
            if (!this.documentLoaded || this.viewModel.SelectedStyle?.LookupTag == this.scriptingObject.SelectedStyle)
            {
                return;
            }

            // The node may be null when no node matches the tag; SelectNodeInTree then does
            // nothing.
            var selectedNode = this.viewModel.FindSelectedNode(this.scriptingObject.SelectedStyle);
            this.SelectNodeInTree(selectedNode);
        }

        private void SelectNodeInTree(XmlStyleContainerNode selectedNode)
        {
            // Do nothing if the node is null or it is not visible in the current medium
            if (selectedNode == null || !selectedNode.IsVisibleInMedium(this.viewModel.SelectedMedium))
            {
                return;
            }

            // FindTreeViewItem expands every ancestor on the way to the node's row. A style with no
            // row (under a group the styles filter hides) is not selected; else the view model's
            // node state is updated.
            var treeViewItem = this.FindTreeViewItem(selectedNode);
            if (treeViewItem == null)
            {
                return;
            }

            this.viewModel.ChangeSelectedNodeState(selectedNode);

            // SelectedNodeOnVisibleChanged will Select view model selected node first time if it is visible, otherwise it will find one of its first visible ancestors
            treeViewItem.IsVisibleChanged += this.SelectNodeOnVisibleChanged;

            // Remove SelectedItemChanged event handle temporarly, because we would request a projection from the browser and IsVisible property of XmlStyleNodes gets changed after that, which would Invoke IsVisibleChanged event and select each node that we are trying to select visible
            this.stylesTree.SelectedItemChanged -= this.OnStylesTreeSelectedItemChanged;

            treeViewItem.IsSelected = true;
            treeViewItem.BringIntoView();

            // Without UpdateLayout() the selectedNode may contain a wrong preview path to the needesd preview page, because we calculate that path under the hood in PagePath property, based on the visible selected node
            this.UpdateLayout();

            // The handler is reattached right after layout, so later user clicks in the tree
            // navigate and highlight again.
            this.stylesTree.SelectedItemChanged += this.OnStylesTreeSelectedItemChanged;

            // CSS Properties and Editor recently selected node
            this.viewModel.SelectedStyle = selectedNode;
        }

        /// <summary>
        /// The XAML attaches this handler to both trees, but only XmlStyleContainerNode selections
        /// act. Each one watches its item's visibility, becomes the SelectedStyle, loads its
        /// preview page and is highlighted in the browser.
        /// </summary>
        private void OnStylesTreeSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is XmlStyleContainerNode xmlStyleContainerNode && this.FindTreeViewItem(xmlStyleContainerNode) is TreeViewItem treeViewItem)
            {
                // If filtering later hides this item, SelectNodeOnVisibleChanged moves the
                // selection to a visible relative. That handler removes itself after it runs once.
                treeViewItem.IsVisibleChanged += this.SelectNodeOnVisibleChanged;

                this.viewModel.SelectedStyle = xmlStyleContainerNode;
                LoadPageByPath(xmlStyleContainerNode.PagePath);
                this.SendSelectedNodeToBrowser(xmlStyleContainerNode);
            }

            void LoadPageByPath(string pagePath)
            {
                if (pagePath == null)
                {
                    return;
                }

                // The iframe src is replaced only when its decoded URL does not already contain
                // the path, so selecting another node on the same page does not reload it.
                string script = $"if(!decodeURIComponent(document.getElementById('iframeid').src).includes('{System.Web.HttpUtility.JavaScriptStringEncode(pagePath)}')) document.getElementById('iframeid').src= '{System.Web.HttpUtility.JavaScriptStringEncode(pagePath)}'";
                this.WebBrowser.ExecuteScriptAsync(script);
            }
        }

        /// <summary>
        /// Acts only when the item becomes hidden while the styles tree itself is visible. It
        /// detaches itself first and then prefers a sibling class node with the same Tag for the
        /// current medium. Failing that, it climbs to the nearest visible TreeViewItem ancestor,
        /// and with none left it deselects the item.
        /// </summary>
        private void SelectNodeOnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.stylesTree.IsVisible || (bool)e.NewValue || sender is not TreeViewItem selectedTreeViewItem)
            {
                return;
            }

            selectedTreeViewItem.IsVisibleChanged -= this.SelectNodeOnVisibleChanged;

            TreeViewItem visibleTreeViewItem = null;
            if (selectedTreeViewItem.DataContext is XmlStyleClassNode xmlStyleClassNode)
            {
                // The candidate must be a different node that is visible and also visible in the
                // selected medium, otherwise the ancestor walk below decides.
                var xmlStyleClassNodeWithSelectedTag = xmlStyleClassNode.Parent?.GetChild<XmlStyleClassNode>(xmlStyleClassNode.Tag, this.viewModel.SelectedMedium);
                if (xmlStyleClassNodeWithSelectedTag is not null && xmlStyleClassNode != xmlStyleClassNodeWithSelectedTag && xmlStyleClassNodeWithSelectedTag.IsVisible && xmlStyleClassNodeWithSelectedTag.IsVisibleInMedium(this.viewModel.SelectedMedium))
                {
                    visibleTreeViewItem = this.FindTreeViewItem(xmlStyleClassNodeWithSelectedTag);
                }
            }

            if (visibleTreeViewItem == null)
            {
                visibleTreeViewItem = selectedTreeViewItem;
                // Each step moves to the next TreeViewItem up the visual tree, and the walk stops
                // with null past the root.
                while (visibleTreeViewItem != null && !visibleTreeViewItem.IsVisible)
                {
                    visibleTreeViewItem = visibleTreeViewItem.GetVisualAncestor<TreeViewItem>();
                }
            }

            if (visibleTreeViewItem == null)
            {
                selectedTreeViewItem.IsSelected = false;
            }
            else
            {
                visibleTreeViewItem.IsSelected = true;
            }
        }

        private void AddOperationChange(XmlStylePropertyNode node)
		{
			// The operation is named with the property being set. The change carries the computed
			// document, the parent selector, the property and the node itself.
			Operation operation = this.Editor.StartOperation(S.Get(58, "Set ") + node.Property);
			SetPropertyXmlStylesEditorChange change =
				new(
					this.ComputedDocument,
					node.ParentStyleSelector,
					node.Property,
					node);

			operation.AddChange(change);
			operation.Run();

			// Refreshes the editor's command states once the operation has run.
			this.Editor.UpdateUI();
		}

		private void SetBrowserSize(Medium medium)
		{
			// A responsive skin uses Desktop 1024 and Mobile 760. Every other case, including
			// non-responsive skins and other media in a responsive skin, keeps 1281.
			double width = 1281.0;  // 1281px used in general SkinEditor 1281 because of the width of the fluid template of a rulesets of e.g. Mobile First Device Ruleset (they are specified with min-width)

			if (this.viewModel.IsResponsive)
			{
				if (medium == Medium.Desktop)
				{
					width = 1024.0;
				}
				else if (medium == Medium.Mobile)
				{
					width = 760.0;
				}
			}

			// The cast cannot alter any of the three widths, since all are whole numbers.
			this.BrowserPanel.Width = (int)width;
			this.BrowserPanel.VerticalAlignment = VerticalAlignment.Stretch;

			// Only Medium.Print hands a medium name to the browser.
			this.BrowserPanel.WebBrowser.SetMedium(medium == Medium.Print ? "print" : string.Empty);
		}
        #endregion // Callbacks
        #region Skin Preview Logic
        /// <summary>
        /// Sends all changed skin styles to the browser.
        /// </summary>
        private async Task SendChangedStylesToBrowserAsync()
        {
            // Default generators are skipped. Every other generator is sent with includeChildren
            // false, so each call carries only its own rulesets and costs one AddStyle plus one
            // layout update.
            foreach (var rulesetGenerator in this.viewModel.RulesetGenerators)
            {
                if (rulesetGenerator.IsDefault)
                {
                    continue;
                }

                await this.SendStyleToBrowserAsync(rulesetGenerator, false);
            }
        }

        /// <summary>
        /// Sends changed properties of given skin nodes to the browser.
        /// </summary>
        /// <param name="nodes">All nodes with properties with changes.</param>
        private async Task SendStylesToBrowserAsync(IEnumerable<XmlStylePropertyNode> nodes)
        {
            // Sends once per node, so nodes that share a generator send that generator more than
            // once.
            foreach (var node in nodes)
            {
                await this.SendStyleToBrowserAsync(node.RulesetGenerator, false);
            }
        }

        private async Task SendStyleToBrowserAsync(ICssRulesetGenerator rsg, bool includeChildren = true)
        {
            // Nothing is sent without a generator or a temp folder. The rulesets are built against
            // the temp folder and the computed document, and the generator's Medium chooses the
            // selector prefix.
            var tempFolder = this.TempFolder;

            if (rsg == null || tempFolder == null)
            {
                return;
            }

            var rules = new CssRulesetItemList();
            rules.AddRange(rsg.ToCssRulesetItems(this.TempFolder, includeChildren, this.ComputedDocument));
            await this.SendRulesToBrowserAsync(rules, rsg.Medium);
        }

        private async Task SendRulesToBrowserAsync(CssRulesetItemList rules, Medium medium)
        {
            // Build selector prefix
            string selectorPrefix = string.Empty;
            // The prefix scopes the rules: Default gets none, Mobile gets "html.skin-preview " and
            // any other medium gets "html ". For example, selector "p" with Print becomes "html
            // p".
            if (medium != Medium.Default)
            {
                selectorPrefix += "html";
                if(medium == Medium.Mobile)
                {
                    selectorPrefix += ".skin-preview";
                }

                selectorPrefix += " ";
            }

            // Build js array string
            StringBuilder jsArray = new StringBuilder("[");
            foreach (var rule in rules)
            {
                // Selector
                string strSelector = selectorPrefix + rule.ToSelectorString();

                // Rule/body
                string strBody = rule.ToBodyString();
                // Rules with an empty body are dropped, so a generator with no set values adds
                // nothing to the array.
                if (!string.IsNullOrEmpty(strBody))
                {
                    // Each entry is a two-element array holding the selector and the body. The
                    // comma left after the last entry is valid in a JavaScript array literal.
                    jsArray.Append("['" + System.Web.HttpUtility.JavaScriptStringEncode(strSelector) + "','" + System.Web.HttpUtility.JavaScriptStringEncode(strBody) + "'],");
                }
            }

            jsArray.Append("]");

            // The stylesheet id is the enum name, e.g. "Mobile", so each medium's rules are
            // addressed under their own id.
            string id = $"{medium}";

            // Format script
            string script = string.Format("TorbeTra.StylesMap.AddStyle('{0}',{1});",
                id,
                jsArray);

            // Sending styles to the browser
            await EvaluateScriptAsync(script);

            // Updating the preview layout
            string strJS = "TorbeTra.Default.UpdatePreviewLayout()";
            // The preview layout is recomputed after every AddStyle call, not once per batch.
            await EvaluateScriptAsync(strJS);
        }

        /// <summary>
        /// Sends all skin settings of the <see cref="CatapultProjectKit.CatapultSkinFile">file</see> that is
        /// currently in the editor.
        /// </summary>
        private async Task SendSkinPropertiesToBrowserAsync()
        {
            // Full skin settings go out only for WebHelp2 skins. Component settings for the file's
            // ComponentType are sent in every case, and each pair is a separate script call.
            if (this.SkinFile is CatapultSkinFile skinFile)
            {
                if (skinFile.SkinType == SkinType.WebHelp2)
                {
                    // All skin settings
                    foreach (var nameValuePair in skinFile.GetSkinEditorSettings())
                    {
                        await this.SendSkinPropertyToBrowserAsync(nameValuePair.Key, nameValuePair.Value);
                    }
                }

                // One component skin settings
                foreach (var nameValuePair in skinFile.GetComponentSkinEditorSettings(skinFile.ComponentType))
                {
                    await this.SendComponentSkinPropertyToBrowserAsync(nameValuePair.Key, nameValuePair.Value);
                }
            }
        }

        private async Task SendSkinPropertyToBrowserAsync(string property, string value)
        {
            // Builds a JavaScript object literal: property Width with value 10px gives { Version:
            // 2, SkinType: "WebHelp2", WebHelpOptions: { Width: "10px" } }.
            var skinSetting =
            "{ " +
                "Version: 2, " +
                "SkinType: \"WebHelp2\", " +
                "WebHelpOptions: " +
                "{ " +
                    $"{ property }" + ": " + "\"" + System.Web.HttpUtility.JavaScriptStringEncode(value) + "\" " +
                "} " +
            "}";
            string script = $"TorbeTra.SkinHelper.ApplySkin({skinSetting})";

            await EvaluateScriptAsync(script);
        }

        private async Task SendComponentSkinPropertyToBrowserAsync(string property, string value)
        {
            // Same shape without the version wrapper: Width and 10px give { SkinOptions: { Width:
            // "10px" } }.
            var componentSkinSetting =
            "{ " +
                "SkinOptions: " +
                "{ " +
                    $"{ property }" + ": " + "\"" + System.Web.HttpUtility.JavaScriptStringEncode(value) + "\" " +
                "} " +
            "}";

            string script = $"TorbeTra.SkinHelper.ApplyComponentSkin({componentSkinSetting})";
            await EvaluateScriptAsync(script);
        }

        private async Task SendDataMCStyleToBrowserAsync()
        {
            // Only live preview pages take these attributes; GetTemplateFile decides that flag
            // when the browser is initialized.
            if (!this.isLivePreview)
            {
                return;
            }

            var attributeValues = this.viewModel.CollectTargetElementAttributes();
            // The collected attributes are placed into the call through their string form, exactly
            // as the view model returns them.
            string script = $"TorbeTra.StylesMap.SetDataMCStyleAttributes({attributeValues})";

            await EvaluateScriptAsync(script);
        }

        /// <summary>
        /// Applies the file's current skin settings to the computed document and sends only the
        /// nodes that changed. Nothing is sent while the view model is loading.
        /// </summary>
        private async Task UpdateSkinSettingStylesAsync()
        {
            var file = this.SkinFile;
            var styles = this.ComputedDocument;

            if (file == null || styles == null)
            {
                return;
            }

            var settings = file.GetSkinEditorSettings();
            var updatedNodes = styles.UpdateSkinSettingStyles(settings);

            if (!this.viewModel.IsLoading)
            {
                await this.SendStylesToBrowserAsync(updatedNodes);
            }
        }
        #endregion
        #region SkinPreview Methods
        private async Task SendStylesToBrowserAsync()
        {
            // Sets the browser flag before any styles arrive, then sends the setting-driven nodes
            // and all non-default generators, and finally asks each medium to remove its unused
            // styles.
            await EvaluateScriptAsync("TorbeTra.StylesMap.ShouldRemoveStylesheets = true;");

            await this.UpdateSkinSettingStylesAsync();
            await this.SendChangedStylesToBrowserAsync();

            // Request each type of medium to remove unused styles
            string script = "TorbeTra.StylesMap.RemoveUnusedStyles();";
            await EvaluateScriptAsync(script);
        }

        /// <summary>
        /// Tries to get a container based on the node provided. If a container has not already been
        /// generated for the given node, it will find ancestor containers that were already
        /// generated. Once the deepest ancestor container is found, the container and all ancestor
        /// containers will be expanded to find the container to be returned.
        /// </summary>
        /// <param name="node">Node to find a Container for</param>
        private TreeViewItem FindTreeViewItem(XmlStyleNode node)
        {
            // Parents are added first, then children. Order: L1, L2, Self.
            var parents = new Stack<XmlStyleNode>();
            // The node is pushed first, then each ancestor, so the stack pops the outermost
            // ancestor first.
            parents.Push(node);

            // The walk stops at the root or at the first ancestor whose LookupTag is null, and
            // that ancestor is not pushed. For example, C under B under A, where A has a null tag,
            // pops B and then C.
            for (var parent = node.Parent; parent != null && parent.LookupTag != null; parent = parent.Parent)
            {
                parents.Push(parent);
            }

            TreeViewItem treeViewItem = null;
            var treeItemContainerGenerator = this.stylesTree.ItemContainerGenerator;

            while (parents.Count > 0)
            {
                var parent = parents.Pop();
                // Layout is forced before each lookup so the containers created by the previous
                // IsExpanded exist; without it ContainerFromItem finds no child container yet.
                this.stylesTree.UpdateLayout();

                var container = (TreeViewItem)treeItemContainerGenerator?.ContainerFromItem(parent);

                if (parents.Count > 0)
                {
                    // Every ancestor on the path is expanded, and only the last popped container,
                    // the node itself, is returned.
                    container?.IsExpanded = true;
                }
                else
                {
                    treeViewItem = container;
                }

                // The next level is searched inside the container just found; a missing container
                // passes null on.
                treeItemContainerGenerator = container?.ItemContainerGenerator;
            }

            return treeViewItem;
        }

        private void InitializeBrowser()
        {
            if (this.WebBrowser == null)
            {
                return;
            }

            // A new scripting object is created on each call, and its Initialized event is
            // marshaled onto the Dispatcher before Script_Initialized runs.
            StylesWebBrowserScript stylesScriptingObject = new StylesWebBrowserScript();
            stylesScriptingObject.Initialized += (s, e) => Dispatcher.InvokeWithAccess(() => Script_Initialized(s, e));

            // This will only used when switch between skin editor and e.g. main, footer, or CSS editor in the CatapultSkinEditor
            this.WebBrowser.DocumentCompleted += async (s, e) =>
            {
                await this.stylesUpdateLock.WaitAsync();
                try
                {
                    await this.SendSkinPropertiesToBrowserAsync();
                    await this.SendStylesToBrowserAsync();
                    await this.SendDataMCStyleToBrowserAsync();
                    // The existing comment holds here too: only the browser's CSS changed, so the
                    // tree filter must be reapplied to update IsVisible.
                    this.viewModel.RefreshStylesFilter(); // Needs to be called again, because in this case only the CSS on the browser gets changed and not the actual UI (IsVisible property)
                }
                finally
                {
                    this.stylesUpdateLock.Release();
                }
            };

            this.WebBrowser.ObjectForScripting = stylesScriptingObject;
            // Navigation starts last; the page chosen by GetTemplateFile also sets isLivePreview.
            this.WebBrowser.Navigate(this.GetTemplateFile().ToSystemUri().ToString());
        }

        /// <summary>
        /// Awaited, so callers continue only after the browser has evaluated the script; a missing
        /// browser makes it finish without doing anything.
        /// </summary>
        private async Task EvaluateScriptAsync(string script)
        {
            if (this.WebBrowser != null)
            {
                await this.WebBrowser.EvaluateScriptAsync(script);
            }
        }

        /// <summary>
        /// Fire-and-forget: callers do not wait for this script to run.
        /// </summary>
        private void ExecuteScriptAsync(string script)
        {
            this.WebBrowser?.ExecuteScriptAsync(script);
        }

        private Url GetTemplateFile()
        {
            // A Template component uses its TemplateName, any other component except None uses its
            // ComponentType name, and None keeps "Default".
            var templateName = "Default";
            if (this.SkinFile.ComponentType == ComponentType.Template)
            {
                templateName = this.SkinFile.TemplateName;
            }
            else if (this.SkinFile.ComponentType != ComponentType.None)
            {
                templateName = this.SkinFile.ComponentType.ToString();
            }

            // A case-sensitive substring test, so "MyFluidTemplate" counts as live. For example,
            // "Fluid" gives "resources:/LiveSkinPreview/Fluid.htm" and "Default" gives
            // "resources:/SkinPreview/Default.htm".
            this.isLivePreview = this.liveSkinNames.Any(x => templateName.Contains(x));
            string relativeFilePath =
                this.isLivePreview ?
                (@"/LiveSkinPreview/" + templateName + ".htm")
                :
                @"/SkinPreview/" + templateName + ".htm";
            // A name no page ships for is previewed in the shipped Default page (Fluid.htm for a live one).
            if (!System.IO.File.Exists(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources" + relativeFilePath)))
            {
                relativeFilePath = this.isLivePreview ? @"/LiveSkinPreview/Fluid.htm" : @"/SkinPreview/Default.htm";
            }

            return new Url("resources:" + relativeFilePath);
        }

        // Selects the node on the skin preview
        private void SendSelectedNodeToBrowser(XmlStyleNode node)
        {
            // Highlighting is the only browser-side effect of a tree selection.
            this.HighlightElement(node);
        }

        private void HighlightElement(XmlStyleNode node)
        {
            // Requires a node, a loaded page and highlighting switched on; the node's
            // TargetElement is passed encoded and quoted as the script argument.
            if (node is null || !this.documentLoaded || !this.ShouldHighlightElement)
            {
                return;
            }

            string jsMethodParameter = System.Web.HttpUtility.JavaScriptStringEncode(node.TargetElement);
            string strScript = $"TorbeTra.StylesMap.HighlightSelectedElement('{jsMethodParameter}')";

            this.ExecuteScriptAsync(strScript);
        }
        #endregion

        #region IDisposable

        public void Dispose()
        {
            // isDisposed is set last; a Loaded pass still awaiting its style load reads it and
            // skips browser setup.
            this.WebBrowser?.Dispose();
            this.Editor = null;
            this.isDisposed = true;
        }

        #endregion

        #region Filters
        private Task StylesFilter_Search(string searchText)
        {
            // The task runs on the captured UI synchronization context, so the body may touch the
            // tree and its containers directly.
            return Task.Factory.StartNew(() =>
            {
                // Remove SelectedItemChanged event handle temporarly, because IsVisible property of XmlStyleNodes gets changed and IsVisibleChanged event would be Invoked and select each node that should be deselected instead of the previous selected visible node or its first visible ancestor.
                this.stylesTree.SelectedItemChanged -= this.OnStylesTreeSelectedItemChanged;

                this.viewModel.FilterStyles(searchText);

                // A selected style that the filter has now hidden loses its selection in both the
                // tree item and the view model.
                if (this.stylesTree.SelectedItem != null)
                {
                    // If the selected node is not visible, deselect it
                    if (this.stylesTree.ItemContainerGenerator.ContainerFromItem(this.stylesTree.SelectedItem) is TreeViewItem selectedTreeViewItem && this.viewModel.SelectedStyle != null && !this.viewModel.SelectedStyle.IsVisible)
                    {
                        selectedTreeViewItem.IsSelected = false;
                        this.viewModel.SelectedStyle = null;
                    }
                }

                this.stylesTree.SelectedItemChanged += this.OnStylesTreeSelectedItemChanged;

                this.Editor.UpdateUI(); // Needed to update command states

            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }
        private Task PropertiesFilter_Search(string searchText)
        {
            // Runs on the UI context like the styles filter; property filtering never touches tree
            // selection, so no handler needs detaching.
            return Task.Factory.StartNew(() =>
            {
                this.viewModel.FilterProperties(searchText);
                this.Editor.UpdateUI(); // Needed to update command states
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }
        #endregion // Filters
        #region Commands

        private bool OnTreeExpandAllCommand(CommandContext cc)
        {
            // Enabled only while a view model exists that has finished loading. The run pass
            // expands every style, and the command always counts as handled.
            if (cc.InUpdate)
            {
                cc.Enabled = this.viewModel != null && this.viewModel.IsLoaded && !this.viewModel.IsLoading;
            }
            else
            {
                this.viewModel.ExpandAllStyles();
            }

            return true; // Handled
        }

        private bool OnTreeCollapseAllCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                // Uses the same enable rule as expand-all; the run pass collapses every style.
                cc.Enabled = this.viewModel != null && this.viewModel.IsLoaded && !this.viewModel.IsLoading;
            }
            else
            {
                this.viewModel.CollapseAllStyles();
            }

            return true; // Handled
        }

        private bool ChangeToVerticalWindowPosition(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                // Sets Dock.Top; the change callback stores the new side in the registry.
                cc.Enabled = this.viewModel != null && this.viewModel.IsLoaded && !this.viewModel.IsLoading;
            }
            else
            {
                this.TreeDockOrientation = Dock.Top;
            }

            return true; // Handled
        }

        private bool ChangeToHorizontalWindowPosition(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                // Sets Dock.Left. Because Left is the property's initial value, switching to it
                // before any other side has been set writes nothing to the registry.
                cc.Enabled = this.viewModel != null && this.viewModel.IsLoaded && !this.viewModel.IsLoading;
            }
            else
            {
                this.TreeDockOrientation = Dock.Left;
            }

            return true; // Handled
        }

        #endregion // Commands

        #endregion // Methods
    }
}
