/*
 * Hosts a pane that lists builds from a build controller in a data grid and turns the user's
 * clicks, context menus and routed commands into build actions. OnInitialized creates the
 * BuildViewModel and binds it as DataContext, and Connect later hands the controller's Builds
 * collection to it. Until Connect runs, mController is null, which keeps the controller-dependent
 * commands disabled during update passes. Most command handlers read the selected grid row as a
 * BuildDefinition and enable themselves when cc.InUpdate is set. When run, they load the project
 * and target from disk and then ask the controller to stop, remove, rebuild or run builds. Column
 * order and visibility are snapshotted as factory defaults on load and persisted under the
 * ActiveBuildsWindow registry key.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using System.Windows.Forms;
using System.IO;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CatapultMdiEditorApi;
using System.Linq;
using System.Windows.Markup;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using TELTATRO.AppKit;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Control = System.Windows.Controls.Control;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridCell = System.Windows.Controls.DataGridCell;
using FlowDirection = System.Windows.FlowDirection;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// Interaction logic for BuildWindowEditor.xaml
    /// </summary>
    public partial class BuildWindowEditor : PaneView, IBuildServiceTool, IProjectTool, IPaneSettingsProvider, IDisposable
    {
        /// <summary>
        /// Layout version passed to both DataGridHelper.LoadColumns and DataGridHelper.SaveColumns,
        /// so stored and loaded column settings carry the same version; both calls must keep using
        /// this one constant.
        /// </summary>
        const int smGridColumnVersion = 2;

        /// <summary>
        /// Occurs when an item in the list is double-clicked.
        /// </summary>
        public event EventHandler ItemDoubleClicked;

        /// <summary>
        /// Resolved through RootEditor on every read, so it can only be used once the pane has a
        /// root editor; OnProjectBuildTargetsCommand reads and writes the last chosen project
        /// folder here.
        /// </summary>
        public Registry Registry
        {
            get { return RootEditor.Registry; }
        }

        /// <summary>
        /// Build controller supplied by Connect and cleared by Disconnect. Update passes check it
        /// for null, while the run branches call it directly and rely on the command having been
        /// enabled first.
        /// </summary>
        private IBuildController mController;
        /// <summary>
        /// View model created in OnInitialized and set as DataContext. Its Builds collection feeds
        /// the grid, and its Responder is the command target used when context menus are built.
        /// </summary>
        private BuildViewModel mViewModel;

        // based on the current culture info the user interface string elements, 
        // eg. column headers, etc., are updated with the appropriate current UI culture string
        // the ModelView will automatically update the rest.

        /// <summary>
        /// Creates a new instance of the BuildWindowEditor class.
        /// </summary>
        public BuildWindowEditor()
        {
            // Must run first so that mGrid and the column fields declared in XAML exist before
            // InitializeStrings and the event hookup below touch them.
            this.InitializeComponent();

            // localize the user interface string elements that are undefined by the ModelView itself, ie. hardcoded values
            InitializeStrings();
            // A right-click selects the row under the pointer before any context menu opens, so
            // commands that read mGrid.SelectedItem act on the clicked build rather than on the
            // row that was selected before.
            mGrid.MouseRightButtonDown += mGrid_MouseRightButtonDown;
            HelpSystemCSHID = "Builds_Window_Pane";
        }

        /// <summary>
        /// Walks up the visual tree from the element actually clicked until it reaches a cell or a
        /// column header. Clicks on anything else climb past the root, end with null and are
        /// ignored. Only clicks on a cell change the selection; clicks on a header are left to
        /// Header_ContextMenuOpening.
        /// </summary>
        private void mGrid_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;
            while (originalSource != null &&
                !(originalSource is DataGridCell) &&
                !(originalSource is DataGridColumnHeader))
            {
                originalSource = VisualTreeHelper.GetParent(originalSource);
            }
            // Null here means that neither a cell nor a header was an ancestor of the click
            // target.
            if (originalSource == null)
            {
                return;
            }
            // Process the click only if the source was a cell
            if (originalSource is DataGridCell)
            {
                // find the row the cell belongs to
                while (originalSource != null && !(originalSource is DataGridRow))
                {
                    originalSource = VisualTreeHelper.GetParent(originalSource);
                }
                // A cell sits inside its DataGridRow, so this second walk stops at the row that
                // owns the clicked cell.
                DataGridRow row = originalSource as DataGridRow;
                // select the row
                mGrid.SelectedIndex = FindRowIndex(row);
            }
        }

        /// <summary>
        /// Maps a row container back to its item index through the owning DataGrid's
        /// ItemContainerGenerator, which returns -1 for a container it did not generate. Assigning
        /// -1 to SelectedIndex clears the selection.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            int index = dataGrid.ItemContainerGenerator.IndexFromContainer(row);
            return (index);
        }

        /// <summary>
        /// Detaches the RowItemDoubleClicked handler that OnInitialized attached; the null check
        /// only skips the removal when no handler is subscribed at all.
        /// </summary>
        public void Dispose()
        {
            if (ItemDoubleClicked != null)
            {
                ItemDoubleClicked -= RowItemDoubleClicked;
            }
        }

        /// <summary>
        /// Initializes the string of the grid columns according to the current user culture.
        /// </summary>
        private void InitializeStrings()
        {
            // Each header comes from S.Get with a numeric key and an English fallback text. These
            // Header values are also the labels that CreateHeaderContextMenu shows for its column
            // toggles.
            mStartTimeColumn.Header = S.Get(17, "Start Time");
            mTargetColumn.Header = S.Get(18, "Target");
            mProjectColumn.Header = S.Get(19, "Project");
            mBuildStatusColumn.Header = S.Get(20, "Status");
            mStateColumn.Header = S.Get(21, "State");
            mBuildProgressColumn.Header = S.Get(47, "Build Progress");
            mCompilerProgressColumn.Header = S.Get(23, "Compile Progress");
            mBuildWarningsColumn.Header = S.Get(24, "Warnings");
            mIgnoredWarningsColumn.Header = S.Get(25, "Ignored Warnings");
            mBuildErrorsColumn.Header = S.Get(26, "Errors");
            mPublishProgressColumn.Header = S.Get(48, "Publish Progress");
            mCompilerStatusColumn.Header = S.Get(59, "Compile Status");
        }

        #region Event handlers

        /// <summary>
        /// Called when our ViewModel changes a property. We'll use this to scroll to the top of the list
        /// when an item has been added.
        /// </summary>
        /// <param name="sender">The object reporting the change</param>
        /// <param name="e">The object that describes the change</param>
        protected void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A PropertyChanged for Builds announces a new collection object, so
            // OnCollectionChanged is attached to that collection here; a null collection is
            // skipped.
            if (e.PropertyName == "Builds" && mViewModel.Builds != null)
            {
                mViewModel.Builds.CollectionChanged += OnCollectionChanged;
            }
        }

        /// <summary>
        /// Respond to collection changed events.
        /// </summary>
        /// <param name="sender">The collection that changed</param>
        /// <param name="e"> event arguments</param>
        protected void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // if an item was added, move the view to the top of the info list to show the user
            // that a new item was added
            if (e.Action == NotifyCollectionChangedAction.Add && mGrid.Items.Count > 0)
            {
                // Only Add actions on a non-empty grid scroll, so removals and resets keep the
                // current scroll position. The grid's first visual child is taken to be a
                // Decorator holding the ScrollViewer, which depends on the control template. The
                // as-casts and the catch turn any other template into a silent no-op.
                try
                {
                    Decorator border = VisualTreeHelper.GetChild(mGrid, 0) as Decorator;
                    if (border != null)
                    {
                        ScrollViewer scroll = border.Child as ScrollViewer;
                        if (scroll != null)
                        {
                            scroll.ScrollToTop();
                        }
                    }
                }
                catch
                {
                    // ignore failures here; they have no impact on the overall functionality of the pane.
                }
            }
        }

        /// <summary>
        /// Respond to double-click events on the list.
        /// </summary>
        /// <param name="sender"> Object sending event</param>
        /// <param name="e"> Event args </param>
        protected void Row_DoubleClick(object sender, RoutedEventArgs e)
        {
            // The event is raised only while a row is selected, so subscribers such as
            // RowItemDoubleClicked always find a selection to act on.
            if (mGrid.SelectedItem == null)
            {
                return;
            }

            if (ItemDoubleClicked != null)
            {
                ItemDoubleClicked(sender, e);
            }
        }

        /// <summary>
        /// Chooses the row's menu from the selected build just before it opens. Queued builds get
        /// only the remove command, and every other state gets the full build menu from
        /// CreateMenuStrip.
        /// </summary>
        private void Row_ContextMenuOpening(object sender, ContextMenuEventArgs e) 
        {
            if (mGrid.SelectedItem == null)
            {
                return;
            }
            DataGridRow row = sender as DataGridRow;
            if (row == null)
            {
                return;
            }

            BuildDefinition def = mGrid.SelectedItem as BuildDefinition;
            if (def == null || def.Status != BuildStatus.Queued)
            {
                row.ContextMenu = WpfIntegration.NewContextMenu(CreateMenuStrip(def));
            }
            else {
                row.ContextMenu = WpfIntegration.NewContextMenu(CreateQueuedMenuStrip());
            }
            // WPF opens only the menu the row had when the event was raised: the new one is opened here
            row.ContextMenu.IsOpen = true;
            // Marks the event handled so WPF does not go on to process the original opening, since
            // the menu was already opened explicitly above.
            e.Handled = true;
         }

        /// <summary>
        /// The header menu is rebuilt on every opening, so its column list and check marks follow
        /// the current column order and visibility.
        /// </summary>
        private void Header_ContextMenuOpening(object sender, ContextMenuEventArgs e) 
        {
            DataGridColumnHeader header = sender as DataGridColumnHeader;
            if (header == null)
            {
                return;
            }
            header.ContextMenu = WpfIntegration.NewContextMenu(CreateHeaderContextMenu());
            header.ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Builds one toggle command per named column, labelled with its header and ordered by
        /// current DisplayIndex, so the menu matches the order shown on screen. Columns without a
        /// name are left out, because OnViewToggleShowColumnCommand finds columns by that name. A
        /// header that is an empty string is shown as "Column" plus its display index, for example
        /// "Column 0" for the leftmost column.
        /// </summary>
        private ContextMenuStrip CreateHeaderContextMenu() 
        {
            IResponder responder = mViewModel.Responder;
            ContextMenuStrip cms = Command.NewContextMenuStrip(responder);
            List<Tuple<ViewToggleShowColumnCommand, string, int>> cmds = new List<Tuple<ViewToggleShowColumnCommand, string, int>>(); 
            foreach (DataGridColumn col in mGrid.Columns)
            {
                string name = WpfNameHelper.GetName(col);
                string header = col.Header.ToString();
                if (!string.IsNullOrEmpty(name))
                {
                    if (string.IsNullOrEmpty(header))
                    {
                        header = string.Format("{0} {1}", S.Get(27, "Column"), col.DisplayIndex);
                    }
                    // Each tuple holds the command, the column name that
                    // OnViewToggleShowColumnCommand later receives as its argument, and the
                    // display index, which is used only for sorting.
                    cmds.Add(new Tuple<ViewToggleShowColumnCommand, string, int>(new ViewToggleShowColumnCommand(header), name, col.DisplayIndex));
                }
            }
            if (cmds.Count > 0) 
            {
                foreach (var t in cmds.OrderBy(i => i.Item3))
                {
                    t.Item1.AddTo(responder, cms, t.Item2);
                }
                // The separator is added only when toggles exist, so a grid without named columns
                // shows just the manage-columns entry.
                Command.AddSeparatorTo(cms);
            }
            new ViewManageColumnsCommand().AddTo(responder, cms);
            return cms;
        }

        /// <summary>
        /// Respond to the load event. Coming through as a Routed Event for some reason.
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event arguments</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Factory defaults must be captured before the stored layout is applied; otherwise
            // ResetSettings and the manage-columns dialog would treat the user's saved layout as
            // the defaults. StoreFactoryDefaults skips columns it has already recorded, so
            // repeated Loaded events keep the first snapshot.
            StoreFactoryDefaults();
            LoadSettings();
            LoadSettings();
        }

        /// <summary>
        /// Creates the view model here, before Loaded and before Connect can run, so mViewModel is
        /// set for the rest of the pane's life; Connect dereferences it without a check.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            mViewModel = new BuildViewModel();
            mViewModel.PropertyChanged += ViewModel_PropertyChanged;
            DataContext = mViewModel;
            // Paired with the removal in Dispose. Raising ItemDoubleClicked from Row_DoubleClick
            // therefore ends in RowItemDoubleClicked.
            ItemDoubleClicked += RowItemDoubleClicked;
        }

        #endregion

        /// <summary>
        /// Dispatches synchronous commands by type to the matching handler. Each handler returns
        /// true to claim the command, and anything not matched falls through to the base pane. The
        /// handlers check cc.InUpdate to tell an enabling pass from an actual run.
        /// </summary>
        public override bool OnCommand(CommandContext cc)
        {
            if (cc.Command is ProjectClearFinishedBuildsCommand)
            {
                return OnProjectClearFinishedBuildsCommand(cc);
            }
            else if (cc.Command is ProjectOpenLogFileCommand)
            {
                return OnProjectOpenLogFileCommand(cc);
            }
            else if (cc.Command is ProjectStopBuildCommand)
            {
                return OnProjectStopBuildCommand(cc);
            }
            else if (cc.Command is ProjectOpenTargetOutputFolderCommand)
            {
                return OnProjectOpenTargetOutputFolderCommand(cc);
            }
            else if (cc.Command is ProjectCleanTargetCommand)
            {
                return OnProjectCleanTargetCommand(cc);
            }
            else if (cc.Command is ProjectRemoveBuildCommand)
            {
                return OnProjectRemoveBuildCommand(cc);
            }
            else if (cc.Command is ProjectBuildTargetsCommand)
            {
                return OnProjectBuildTargetsCommand(cc);
            }
            if (cc.Command is ViewToggleShowColumnCommand)
            {
                return OnViewToggleShowColumnCommand(cc);
            }
            else if (cc.Command is ViewManageColumnsCommand)
            {
                return OnViewManageColumnsCommand(cc);
            }
            return base.OnCommand(cc);
        }

        /// <summary>
        /// Handles enabling for the commands whose run is asynchronous and lives in OnCommandAsync.
        /// These handlers only set cc.Enabled and have no run branch.
        /// </summary>
        public override bool OnUpdateCommand(CommandContext cc)
        {
            if (IsProjectViewTargetOutputCommand(cc.Command) || cc.Command is MenuViewTargetOutputCommand)
            {
                return OnUpdateViewTargetOutputCommand(cc);
            }
            else if (cc.Command is ProjectRebuildTargetCommand)
            {
                return OnUpdateProjectRebuildTargetCommand(cc);
            }
            return base.OnUpdateCommand(cc);
        }


        /// <summary>
        /// Runs the asynchronous commands. The type checks mirror OnUpdateCommand, except that the
        /// toolbar menu command and the view-output command go to separate handlers.
        /// </summary>
        public override async Task<bool> OnCommandAsync(CommandContext cc)
        {
            if (IsProjectViewTargetOutputCommand(cc.Command))
            {
                return await OnProjectViewTargetOutputCommandAsync(cc);
            }
            else if (cc.Command is MenuViewTargetOutputCommand)
            {
                return await OnMenuViewTargetOutputCommandAsync(cc);
            }
            else if (cc.Command is ProjectRebuildTargetCommand)
            {
                return await OnProjectRebuildTargetCommandAsync(cc);
            }
            return await base.OnCommandAsync(cc);
        }

        /// <summary>
        /// Returns true only for the browser variant of the view-output command when it is flagged
        /// as coming from the build window; any other command gives false.
        /// </summary>
        private bool IsBuildWindowViewTargetCommand(Command command) 
        {
            ProjectViewTargetOutputWithBrowserCommand cmd = command as ProjectViewTargetOutputWithBrowserCommand;
            if (cmd == null) 
            {
                return false;
            }
            return cmd.IsFromBuildWindow;
        }

        /// <summary>
        /// Accepts the plain view-output command, and accepts the browser variant only when it came
        /// from the build window, so browser commands raised elsewhere fall through to the base
        /// pane. For example, a ProjectViewTargetOutputWithBrowserCommand with IsFromBuildWindow
        /// false gives false here.
        /// </summary>
        private bool IsProjectViewTargetOutputCommand(Command command)
        {
            return (command is ProjectViewTargetOutputCommand && !(command is ProjectViewTargetOutputWithBrowserCommand)) || 
                    command is ProjectViewTargetOutputWithBrowserCommand && IsBuildWindowViewTargetCommand(command);
        }

        /// <summary>
        /// Enabled only when a controller is connected and out-of-process builds are switched on in
        /// the shared compiler settings. When run, it asks the controller to drop its finished
        /// entries.
        /// </summary>
        protected bool OnProjectClearFinishedBuildsCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = mController != null && CompilerSettings.Shared.UseOutOfProcessBuild;
                return true;
            }
            mController.ClearFinishedBuilds();
            return true;
        }

        /// <summary>
        /// The log can be opened only for a finished build (Success or Failed) that is not out of
        /// date and whose log file exists. The path is parsed as a relative Url both here and when
        /// opening, and the open is routed as a file-open command.
        /// </summary>
        protected bool OnProjectOpenLogFileCommand(CommandContext cc)
        {
            BuildDefinition def = mGrid.SelectedItem as BuildDefinition;
            if (cc.InUpdate)
            {
                cc.Enabled = def != null && !string.IsNullOrEmpty(def.LogFile) &&
                    new Url(def.LogFile, UrlParseOptions.Relative).DoesFileExist() &&
                   !def.IsOutOfDate && (def.Status == BuildStatus.Success || def.Status == BuildStatus.Failed);
                return true;
            }

            CommandRouter.TryInvoke(this, this, new FileOpenThisFileCommand(new Url(def.LogFile, UrlParseOptions.Relative)));
            return true;
        }

        /// <summary>
        /// Enabling rule shared by the view-target-output commands and the toolbar menu command. It
        /// requires a current, successful build with a target, a project path and an output path;
        /// the run happens in OnCommandAsync.
        /// </summary>
        protected bool OnUpdateViewTargetOutputCommand(CommandContext cc) 
        {
            BuildDefinition def = mGrid.SelectedItem as BuildDefinition;
            cc.Enabled = def != null && !def.IsOutOfDate &&
                    !string.IsNullOrEmpty(def.Target) && !string.IsNullOrEmpty(def.ProjectPath) &&
                    def.Status == BuildStatus.Success && !string.IsNullOrEmpty(def.OutputPath);
            
            return true;
        }

        /// <summary>
        /// Rebuilds the toolbar button's menu from the selected build's open-with map. With no map
        /// entries the menu stays null and the default view-output command runs directly; otherwise
        /// the menu is shown below the button so the user can pick an entry.
        /// </summary>
        protected async Task<bool> OnMenuViewTargetOutputCommandAsync(CommandContext cc) 
        {
            Button btn = mPanel.FindName("mViewTargetButton") as Button;
            if (btn != null) 
            {
                // Cleared first so that a menu left over from an earlier selection is not mistaken
                // for a fresh one by the null check below.
                btn.ContextMenu = null;
                CreateViewOutputContextMenu(btn);
                if (btn.ContextMenu == null) 
                {
                    await CommandRouter.TryInvokeAsync(this, this, new ProjectViewTargetOutputCommand());
                }
                else {
                    btn.ContextMenu.IsEnabled = true;
                    btn.ContextMenu.PlacementTarget = btn;
                    btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    btn.ContextMenu.IsOpen = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks that the project, target and output paths all exist, and reports only the first
        /// missing one, by name and folder, before stopping. It then loads the project and target,
        /// creates a compiler for that target and asks it to show the final output. A string
        /// command argument is passed on as the url to open with; a non-string argument becomes
        /// null.
        /// </summary>
        protected async Task<bool> OnProjectViewTargetOutputCommandAsync(CommandContext cc)
        {
            BuildDefinition def = mGrid.SelectedItem as BuildDefinition;
            Url projUrl = new Url(def.ProjectPath, UrlParseOptions.Relative);
            if (!projUrl.DoesFileExist())
            {
                UA.ReportException(string.Format(S.Get(28, "Failed to open file {0} - {1}"),
                    projUrl.Name,
                    projUrl.ToFolder().ToFileSystemPath()));
                return true;
            }

            Url targetUrl = new Url(def.Target, UrlParseOptions.Relative);
            if (!targetUrl.DoesFileExist())
            {
                UA.ReportException(string.Format(S.Get(29, "Failed to open file {0} - {1}"),
                targetUrl.Name,
                targetUrl.ToFolder().ToFileSystemPath()));
                return true;
            }

            Url outUrl = new Url(def.OutputPath, UrlParseOptions.Relative);
            if (!outUrl.DoesFileExist())
            {
                UA.ReportException(string.Format(S.Get(30, "Failed to open file {0} - {1}"),
                outUrl.Name,
                outUrl.ToFolder().ToFileSystemPath()));
                return true;
            }

            string url = cc.Argument as string; 

            // Both the project and the compiler are disposed when the view call completes,
            // including when it throws.
            using (var proj = new CatapultProject())
            {
                proj.Load(projUrl);
                CatapultTargetFile targetFile = proj.TryLoadTarget(targetUrl);
                using (var compiler = TargetCompilerLoaderClient.CreateCompiler(targetFile))
                {
                    await compiler.ViewFinalTargetAsync(outUrl, url);
                    return true;
                }
            }
        }

        /// <summary>
        /// Stop is enabled for current builds that are queued, preparing or building. A queued
        /// build is simply removed from the controller. A running build with a ParentTarget belongs
        /// to a batch, so the user must confirm before StopBuild runs, and answering No leaves the
        /// build running.
        /// </summary>
        protected bool OnProjectStopBuildCommand(CommandContext cc)
        {
            BuildDefinition def = mGrid.SelectedItem as BuildDefinition;
            if (cc.InUpdate)
            {
                cc.Enabled = mController != null && def != null &&
                    !def.IsOutOfDate &&
                    (def.Status == BuildStatus.Building || def.Status == BuildStatus.Preparing ||
                     def.Status == BuildStatus.Queued);
                return true;
            }
            if (def.Status == BuildStatus.Queued)
            {
                mController.RemoveBuild(def);
                return true;
            }
            if (!string.IsNullOrEmpty(def.ParentTarget) && !UA.ConfirmYesNo(S.Get(31, "The build you have selected is part of a batch build process. Would you like to stop the batch build?")))
            {
                return true;
            }
            mController.StopBuild(def);
            return true;
        }


        /// <summary>
        /// Besides the auto-sync rule, rebuild needs a controller, out-of-process builds, a project
        /// path and a finished build (Success or Failed). A root editor that is not an
        /// IAutoSyncController counts as no auto-sync.
        /// </summary>
        protected bool OnUpdateProjectRebuildTargetCommand(CommandContext cc)
        {
            BuildDefinition def = mGrid.SelectedItem as BuildDefinition;

            // Rebuild should be disabled if auto-syncing is true
            bool autoSync;
            IAutoSyncController autoSyncCtrl = RootEditor as IAutoSyncController;
            if (autoSyncCtrl != null)
            {
                autoSync = autoSyncCtrl.IsGettingLatestBeforeBuild;
            }
            else 
            {
                autoSync = false;
            }

            cc.Enabled = !autoSync && mController != null && CompilerSettings.Shared.UseOutOfProcessBuild && def != null &&
               !string.IsNullOrEmpty(def.ProjectPath) &&
               (def.Status == BuildStatus.Success || def.Status == BuildStatus.Failed);
            return true;
        }

        /// <summary>
        /// Runs a chain of checks before asking the controller to rebuild, and every failed check
        /// returns true, so the command counts as handled with no build started. The project and
        /// target files must exist, the target must not already be building, and the generated
        /// output must be writable. FrameMaker output must be installed and unlocked, and the
        /// auto-sync provider, if there is one, must succeed in getting latest. Only then does
        /// RebuildTarget run, outside the project's using block.
        /// </summary>
        protected async Task<bool> OnProjectRebuildTargetCommandAsync(CommandContext cc)
        {
            BuildDefinition def = mGrid.SelectedItem as BuildDefinition;
            Url projUrl = new Url(def.ProjectPath, UrlParseOptions.Relative);
            if (!projUrl.DoesFileExist())
            {
                UA.ReportException(string.Format(S.Get(32, "Failed to open file {0} - {1}"),
                    projUrl.Name,
                    projUrl.ToFolder().ToFileSystemPath()));
                return true;
            }

            Url targetUrl = new Url(def.Target, UrlParseOptions.Relative);
            if (!targetUrl.DoesFileExist())
            {
                UA.ReportException(string.Format(S.Get(33, "Failed to open file {0} - {1}"),
                    targetUrl.Name,
                    targetUrl.ToFolder().ToFileSystemPath()));
                return true;
            }
            // Checked before the project is loaded, so an already running target is reported
            // without touching the project files.
            if (mController.IsBuildRunning(def)) 
            {
                UA.ConfirmOK(S.Get(49, "The selected target is already being built. To check the progress of the build, open the Builds window."));
                return true;
            }

            using (var proj = new CatapultProject())
            {
                proj.Load(projUrl);
                CatapultTargetFile targetFile = proj.TryLoadTarget(targetUrl);
                if (targetFile == null) 
                {
                    return true;
                }
                // The generated target recorded in the output file is the file that must be
                // writable. For an XPS target recorded with an mcbook extension, the extension is
                // switched to xps first, so the path probed ends in .xps.
                CatapultTargetOutputFile outputFile = targetFile.LoadOutputFile(null);
                Url genTargetFile = null;
                if (outputFile != null && outputFile.GeneratedTarget != null) 
                {
                    genTargetFile = outputFile.GeneratedTarget.ToUrl();
                    if (targetFile.IsXps && genTargetFile.Extension.EqualsIgnoreCase("mcbook")) 
                    {
                        genTargetFile.Extension = "xps";
                    }
                }
                if (genTargetFile != null && genTargetFile.DoesFileExist())
                {
                    // Opening the file for writing and closing it at once probes whether another
                    // process holds it. An IOException is reported as the file being open. An
                    // UnauthorizedAccessException asks whether to continue and goes on to the
                    // build when the user answers Yes. Any other failure is reported and stops the
                    // command.
                    try
                    {
                        using (FileStream fs = File.OpenWrite(genTargetFile.ToFileSystemPath()))
                        {
                            fs.Close();
                        }
                    }
                    catch (IOException)
                    {
                        UA.Format(S.Get(50, "The output file \n'{0}'\nseems to be open.\n\nClose it and try again."), genTargetFile.ToUIString());
                        UA.ConfirmOK();
                        return true;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        UA.Format(S.Get(51, "Some or all files and folders in the Output folder are read-only. Would you like to make them writable and continue?\n\nWarning: This will remove all files and folders in the Output folder."));
                        if (!UA.ConfirmYesNo())
                        {
                            return true;
                        }
                    }
                    catch
                    {
                        UA.Format(S.Get(52, "The output file \n'{0}'\ncan not be accessed at this time.\n\nAttempt to free up this file and try again."), genTargetFile.ToUIString());
                        UA.ConfirmOK();
                        return true;
                    }
                }
                // For FrameMaker targets the rebuild stops if the root editor reports FrameMaker
                // as missing. It also stops if any previously generated fm or book file has a lock
                // file whose name is the generated file's name and extension with .lck appended.
                if (targetFile.IsFrameMaker)
                {
                    IFramemakerProvider fmp = RootEditor as IFramemakerProvider;
                    if (fmp != null && !fmp.CheckFrameMakerInstalled(true))
                    {
                        return true;
                    }

                    // A null output file or a null file list yields an empty sequence, so nothing
                    // is checked when no output file was loaded.
                    foreach (Url gen_file in outputFile?.Files ?? Enumerable.Empty<Url>())
                    {
                        if (gen_file.Extension == "fm" || gen_file.Extension == "book")
                        {
                            Url lckUrl = new Url(gen_file) { Name = gen_file.GetFileNameAndExtension() + ".lck" };
                            if (lckUrl.DoesFileExist())
                            {
                                UA.Format(S.Get(53, "One or more previously generated files are currently open in Adobe FrameMaker.\n\nClose them and try again."));
                                UA.ConfirmOK();
                                return true;
                            }
                        }
                    }
                }
                // The auto-sync provider gets latest first, and a false result cancels the
                // rebuild. AutoSyncTarget then runs with the same project and target while the
                // project is still loaded.
                IAutoSyncController syncProvider = RootEditor as IAutoSyncController;
                if (syncProvider != null)
                {
                        if (!await syncProvider.GetLatestBeforeBuildAsync(proj, targetFile))
                        {
                            return true;
                        }
                        AutoSyncTarget(syncProvider, proj, targetFile);
                }
            }
            mController.RebuildTarget(def);
            return true;
        }

        /// <summary>
        /// Enabled for any current build with a target that is neither building nor queued. When
        /// run, it reports a missing target file, or else loads the project and target and reports
        /// a missing output folder with its path. When the folder exists, it hands the folder to
        /// the shared file system under the "default" action.
        /// </summary>
        private bool OnProjectOpenTargetOutputFolderCommand(CommandContext cc)
        {
            BuildDefinition def = mGrid.SelectedItem as BuildDefinition;
            if (cc.InUpdate)
            {
                cc.Enabled = mController != null && def != null && !def.IsOutOfDate &&
                    !string.IsNullOrEmpty(def.Target) && def.Status != BuildStatus.Building && def.Status != BuildStatus.Queued;
                return true;
            }

            Url targetUrl = new Url(def.Target, UrlParseOptions.Relative);
            if (!targetUrl.DoesFileExist())
            {
                UA.ReportException(string.Format(S.Get(35, "Failed to open file {0} - {1}"),
                targetUrl.Name,
                targetUrl.ToFolder().ToFileSystemPath()));
                return true;
            }

            using (var proj = new CatapultProject())
            {
                proj.Load(new Url(def.ProjectPath, UrlParseOptions.Relative));
                CatapultTargetFile file = proj.TryLoadTarget(targetUrl);
                if (!file.OutputFolder.DoesDirectoryExist())
                {
                    UA.ReportException(string.Format(S.Get(36, "The output folder does not exist.\n\n\"{0}\""), 
                        file.OutputFolder.ToFileSystemPath()));
                    return true;
                }
                FileSystem.Shared.SendFile("default", file.OutputFolder);
            }

            return true;
        }

        /// <summary>
        /// Cleans a target. An existing output folder is collected for deletion, and the user must
        /// confirm first; Cancel marks the command aborted. The log file is deleted if present,
        /// DeleteFilesController removes the output through the root editor, and the build entry is
        /// marked out of date. That flag in turn disables view, log, open-folder, clean and stop
        /// for the row.
        /// </summary>
        protected bool OnProjectCleanTargetCommand(CommandContext cc)
        {
            BuildDefinition def = mGrid.SelectedItem as BuildDefinition;
            if (cc.InUpdate)
            {
                cc.Enabled = mController != null && def != null && !def.IsOutOfDate &&
                    !string.IsNullOrEmpty(def.Target) && def.Status != BuildStatus.Building && def.Status != BuildStatus.Queued;
                return true;
            }

            Url targetUrl = new Url(def.Target, UrlParseOptions.Relative);
            if (!targetUrl.DoesFileExist())
            {
                UA.ReportException(string.Format(S.Get(37, "Failed to open file {0} - {1}"),
                targetUrl.Name,
                targetUrl.ToFolder().ToFileSystemPath()));
                return true;
            }

            UrlList folders = new UrlList();

            using (var proj = new CatapultProject())
            {
                proj.Load(new Url(def.ProjectPath, UrlParseOptions.Relative));
                CatapultTargetFile file = proj.TryLoadTarget(targetUrl);
                if (file.OutputFolder.DoesDirectoryExist())
                {
                    folders.Add(file.OutputFolder as Url);
                }
            }
            // With no existing output folder, the confirmation is skipped and the log and target
            // are still processed with an empty folder list.
            if (folders.Count > 0 && !UA.ConfirmOKCancel(S.Get(38, "Do you want to delete all generated output files for the selected target?")))
            {
                cc.Aborted = true;
                return true;
            }

            Url logFileUrl = new Url(def.LogFile, UrlParseOptions.Relative);
            if (FileSystem.Shared.DoesFileExist(logFileUrl)) 
            {
                FileSystem.Shared.TryDeleteFile(logFileUrl);
            }

            DeleteFilesController.DeleteFiles(RootEditor, targetUrl, folders);
            def.IsOutOfDate = true;

            return true;
        }

        /// <summary>
        /// Remove applies only to queued builds with a target; the second assignment narrows the
        /// first, so both conditions must hold.
        /// </summary>
        protected bool OnProjectRemoveBuildCommand(CommandContext cc)
        {
            BuildDefinition def = mGrid.SelectedItem as BuildDefinition;
            if (cc.InUpdate)
            {
                cc.Enabled = mController != null && def != null &&
                    !string.IsNullOrEmpty(def.Target);
                cc.Enabled = cc.Enabled && def.Status == BuildStatus.Queued;
                return true;
            }
            mController.RemoveBuild(def);
            return true;
        }


        /// <summary>
        /// Lets the user pick a project and targets in a dialog that opens in the last used project
        /// folder, stored in the registry under SelectProjectTargetFolder. It then starts a build
        /// for each selected target that passes the same checks as a rebuild. A target that fails a
        /// check is skipped with continue and the remaining targets still run; a target already
        /// building for this project is skipped without a message.
        /// </summary>
        protected bool OnProjectBuildTargetsCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = mController != null && CompilerSettings.Shared.UseOutOfProcessBuild;
                return true;
            }

            ProjectTargetBuildSelection selection = null;

            using(SelectProjectTargetsDialog dialog = new SelectProjectTargetsDialog())
            {
                var key = "SelectProjectTargetFolder";
                var path = Registry.GetString(key, null);
                dialog.InitialDirectory = path;
                // Any result other than OK cancels the command without touching the registry.
                if (dialog.Run(RootEditor) != System.Windows.Forms.DialogResult.OK)
                {
                    return true;
                }
                selection = dialog.Selection;

                if (selection != null)
                {
                    // The folder is remembered even if the project file then turns out not to
                    // exist, since that check runs only after the dialog has closed.
                    Registry.Set(key, selection.ProjectPath.ToFolder().ToFileSystemPath());
                }
            }

            if (selection == null || selection.ProjectPath == null || !selection.ProjectPath.DoesFileExist())
            {
                return true;
            }

            using (var proj = new CatapultProject())
            {
                proj.Load(selection.ProjectPath);
                foreach (var target in selection.Selection)
                {

                    // for each target, check to see if output is locked.
                    // this is a requirement - a target cannot be built if it is in use
                    CatapultTargetFile targetFile = proj.TryLoadTarget(target.TargetPath);
                    // Targets that fail to load are skipped without a message.
                    if (targetFile != null)
                    {
                        CatapultTargetOutputFile outputFile = targetFile.LoadOutputFile(null);
                        Url genTargetFile = null;
                        if (outputFile != null && outputFile.GeneratedTarget != null)
                        {
                            genTargetFile = outputFile.GeneratedTarget.ToUrl();
                            if (targetFile.IsXps && genTargetFile.Extension.EqualsIgnoreCase("mcbook"))
                            {
                                genTargetFile.Extension = "xps";
                            }
                        }
                        // Same writability probe as in OnProjectRebuildTargetCommandAsync, except
                        // that a failure moves on to the next target instead of ending the whole
                        // command.
                        if (genTargetFile != null && genTargetFile.DoesFileExist())
                        {
                            try
                            {
                                using (FileStream fs = File.OpenWrite(genTargetFile.ToFileSystemPath()))
                                {
                                    fs.Close();
                                }
                            }
                            catch (IOException)
                            {
                                UA.Format(S.Get(54, "The output file \n'{0}'\nseems to be open.\n\nClose it and try again."), genTargetFile.ToUIString());
                                UA.ConfirmOK();
                                continue;
                            }
                            catch (UnauthorizedAccessException)
                            {
                                UA.Format(S.Get(55, "Some or all files and folders in the Output folder are read-only. Would you like to make them writable and continue?\n\nWarning: This will remove all files and folders in the Output folder."));
                                if (!UA.ConfirmYesNo())
                                {
                                    continue;
                                }
                            }
                            catch
                            {
                                UA.Format(S.Get(56, "The output file \n'{0}'\ncan not be accessed at this time.\n\nAttempt to free up this file and try again."), genTargetFile.ToUIString());
                                UA.ConfirmOK();
                                continue;
                            }
                        }
                        if (targetFile.IsFrameMaker)
                        {
                            IFramemakerProvider fmp = RootEditor as IFramemakerProvider;
                            if (fmp != null && !fmp.CheckFrameMakerInstalled(true))
                            {
                                continue;
                            }

                            // The flag carries the result out of the inner loop, because break
                            // leaves only that loop while the continue below must apply to the
                            // outer loop over targets.
                            bool locked = false;
                            foreach (Url gen_file in outputFile?.Files ?? Enumerable.Empty<Url>())
                            {
                                if (gen_file.Extension == "fm" || gen_file.Extension == "book")
                                {
                                    Url lckUrl = new Url(gen_file) { Name = gen_file.GetFileNameAndExtension() + ".lck" };
                                    if (lckUrl.DoesFileExist())
                                    {
                                        UA.Format(S.Get(57, "One or more previously generated files are currently open in Adobe FrameMaker.\n\nClose them and try again."));
                                        UA.ConfirmOK();
                                        locked = true;
                                        break;
                                    }
                                }
                            }
                            if (locked)
                            {
                                continue;
                            }
                        }
                        if (!mController.IsBuildRunning(selection.ProjectPath, target.TargetPath))
                        {
                            // The cloud host path is resolved from the shared container just
                            // before each build starts, and it is passed to the controller along
                            // with the target's build and publish flags.
                            string cloud = TELTATRO.CoreKit.TorbeTraContainer.Shared.Resolve<TELTATRO.CloudKit.Provider.MadCloudServiceProvider>().MadCloudProvider.HostPath.ToString();
                            mController.RunTargetBuild(selection.ProjectPath, target.TargetPath, target.Build, target.Publish, cloud);
                        }
                    }
                }
            }
            return true;
        }

        #region User Interface

        /// <summary>
        /// Finds the column whose WPF name matches the command argument. In the update pass it
        /// enables the entry only when the column exists and checks it when the column is visible.
        /// When run, it flips visibility between Visible and Hidden and saves the layout at once. A
        /// missing or empty argument is claimed but does nothing.
        /// </summary>
        public bool OnViewToggleShowColumnCommand(CommandContext context)
        {
            string columnName = context.Argument as string;
            if (string.IsNullOrEmpty(columnName)) 
            {
                return true;
            }
            DataGridColumn col = mGrid.Columns.FirstOrDefault(c=> WpfNameHelper.GetName(c) == columnName);
            if (context.InUpdate) 
            {
                context.Enabled = col != null;
                context.Checked = col != null && col.Visibility == Visibility.Visible;
                return true;    
            }

            if (col != null) 
            {
                col.Visibility = col.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
                SaveSettings();
            }

            return true;
        }

        /// <summary>
        /// Always enabled; running it opens the modal column manager.
        /// </summary>
        protected bool OnViewManageColumnsCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }
            ManageSettings();
            return true;
        }
        /// <summary>
        /// Column layout captured at first load and keyed by the column objects themselves.
        /// ResetSettings restores from it, and the manage-columns window receives it as its factory
        /// settings.
        /// </summary>
        Dictionary<DataGridColumn, DataGridColumnSettings> mFactorySettings = new Dictionary<DataGridColumn, DataGridColumnSettings>();

        /// <summary>
        /// Records each column's state only once; columns already present keep their first
        /// snapshot, so later calls cannot overwrite the defaults with a user layout.
        /// </summary>
        private void StoreFactoryDefaults() 
        {
            foreach (DataGridColumn col in mGrid.Columns)
            {
                if (!mFactorySettings.ContainsKey(col)) 
                {
                    var settings = new DataGridColumnSettings();
                    settings.LoadColumn(col);
                    mFactorySettings.Add(col, settings);
                }
            }
        }
        private void SetMinWidth() 
        {
            foreach (DataGridColumn col in mGrid.Columns) 
            {
                string title = col.Header as string;
                if (!string.IsNullOrEmpty(title)) 
                {
                    Size size = MeasureString(title, mGrid);
                    col.MinWidth = size.Width + col.ActualWidth;
                }
            }
        }
        private Size MeasureString(string text, Control control) 
        {
            System.Windows.Media.FormattedText formattedText = new System.Windows.Media.FormattedText( 
                text, 
                System.Globalization.CultureInfo.CurrentCulture, 
                System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight, 
                new System.Windows.Media.Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch), 
                control.FontSize, 
                Brushes.Black); 
            return new Size(formattedText.Width, formattedText.Height); 
        } 

        /// <summary>
        /// Builds the row menu for a build that is not queued. A successful build whose open-with
        /// map has entries gets a view-output submenu listing them; otherwise a plain view-output
        /// entry is added. Enabling of every entry is left to the update handlers. With no
        /// Responder the method returns null, and that null is what reaches
        /// WpfIntegration.NewContextMenu.
        /// </summary>
        private ContextMenuStrip CreateMenuStrip(BuildDefinition def)
        {
            if (mViewModel.Responder == null)
            {
                return null;
            }
            IResponder responder = mViewModel.Responder;
            ContextMenuStrip cms = Command.NewContextMenuStrip(responder);
            new ProjectClearFinishedBuildsCommand().AddTo(responder, cms);
            Command.AddSeparatorTo(cms);

            bool added = false;

            if (def.Status == BuildStatus.Success )
            {
                Url projUrl = new Url(def.ProjectPath, UrlParseOptions.Relative);
                Url targetUrl = new Url(def.Target, UrlParseOptions.Relative);

                // The project is wrapped in a Lazy so it is only loaded if GetOpenWithMap actually
                // needs it.
                Dictionary<string, string> map = TargetViewWithController.Instance.GetOpenWithMap(def.TargetType, 
                    new Lazy<CatapultProject>(() => CatapultProject.TryLoadProject(projUrl)), 
                    targetUrl, null);

                if (map != null && map.Count > 0)
                {
                    var subOpenItem = new ProjectViewTargetOutputCommand().AddMenuTo(responder, cms);
                    if (mViewModel.Responder != null)
                    {
                        TargetViewWithController.Instance.CreateBrowserMapToolStripMenu(mViewModel.Responder, map, subOpenItem, true);
                        added = true;
                    }
                }
            }

            // Ensures a single view-output entry: either the submenu above or this plain command.
            if (!added)
            {
                new ProjectViewTargetOutputCommand().AddTo(responder, cms);
            }
            new ProjectOpenLogFileCommand().AddTo(responder, cms);
            Command.AddSeparatorTo(cms);
            new ProjectStopBuildCommand().AddTo(responder, cms);

            new ProjectRebuildTargetCommand().AddTo(responder, cms);
            Command.AddSeparatorTo(cms);
            new ProjectOpenTargetOutputFolderCommand().AddTo(responder, cms);
            new ProjectCleanTargetCommand().AddTo(responder, cms);

            return cms;
        }

        /// <summary>
        /// Queued builds only offer removal; with no Responder this returns null as well.
        /// </summary>
        private ContextMenuStrip CreateQueuedMenuStrip()
        {
            if (mViewModel.Responder == null)
            {
                return null;
            }
            IResponder responder = mViewModel.Responder;
            ContextMenuStrip cms = Command.NewContextMenuStrip(responder);
            new ProjectRemoveBuildCommand().AddTo(responder, cms);
            return cms;
        }

        /// <summary>
        /// Default double-click action. A successful build with an output path opens its output,
        /// and any other selected build opens its log. Both actions are routed as commands rather
        /// than calling the handlers directly.
        /// </summary>
        private async void RowItemDoubleClicked(object sender, EventArgs e)
        {
            BuildDefinition def = mGrid.SelectedItem as BuildDefinition;
            if (def == null)
            {
                return;
            }

            if (def.Status == BuildStatus.Success && !string.IsNullOrEmpty(def.OutputPath))
            {
                await CommandRouter.TryInvokeAsync(this, this, new ProjectViewTargetOutputCommand());
            }
            else 
            {
                CommandRouter.TryInvoke(this, this, new ProjectOpenLogFileCommand());
            }
        }

        /// <summary>
        /// Leaves btn.ContextMenu unchanged, which is null as prepared by the caller, when nothing
        /// is selected, the selection is not a build, the open-with map is empty or there is no
        /// Responder. OnMenuViewTargetOutputCommandAsync treats that null as the cue to run the
        /// default view instead.
        /// </summary>
        private void CreateViewOutputContextMenu(Button btn)
        {
            if (btn == null || mGrid.SelectedItem == null)
            {
                return;
            }

            BuildDefinition def = mGrid.SelectedItem as BuildDefinition;
            if (def == null) 
            {
                return;
            }

            Url projUrl = new Url(def.ProjectPath, UrlParseOptions.Relative);
            Url targetUrl = new Url(def.Target, UrlParseOptions.Relative);

            Dictionary<string, string> map = TargetViewWithController.Instance.GetOpenWithMap(def.TargetType, 
                new Lazy<CatapultProject>(() => CatapultProject.TryLoadProject(projUrl)), 
                targetUrl, null);

            if (map == null || map.Count == 0)
            {
                return;
            }
            if (mViewModel.Responder == null)
            {
                return;
            }
            ContextMenuStrip cms = Command.NewContextMenuStrip(this);
            TargetViewWithController.Instance.CreateBrowserMapContextMenu(mViewModel.Responder, map, cms, true);
            btn.ContextMenu = WpfIntegration.NewContextMenu(cms);
        }

        private void AutoSyncTarget(IAutoSyncController controller, CatapultProject project, CatapultTargetFile targetFile)
        {
            controller.AutoSyncTarget(project, targetFile);
        }

        private bool IsAutoSyncRequired(CatapultProject project, CatapultTargetFile targetFile)
        {
            return false;
        }

        /// <summary>
        /// Applies the stored column layout from the ActiveBuildsWindow registry key under the
        /// GridView name. SaveSettings writes to the same key and name, and each Registry is
        /// disposed right after use.
        /// </summary>
        public void LoadSettings()
        {
            using (Registry reg = new Registry(Registry.Shared, "ActiveBuildsWindow"))
            {
                DataGridHelper.LoadColumns(mGrid, reg, "GridView", smGridColumnVersion);
            }
        }

        /// <summary>
        /// Asks before resetting, then restores each column's display index and visibility from the
        /// factory snapshot and saves. Columns without a snapshot keep their current state, and
        /// widths are not touched.
        /// </summary>
        public void ResetSettings()
        {
            // Returns early before OnInitialized has created the view model.
            if (mViewModel == null)
            {
                return;
            }
            if (!UA.ConfirmYesNo(S.Get(41, "Do you want to reset column settings to the factory defaults?")))
            {
                return;
            }
            foreach (DataGridColumn col in mGrid.Columns) 
            {
                DataGridColumnSettings settings;
                if (mFactorySettings.TryGetValue(col, out settings)) 
                {
                    col.DisplayIndex = settings.Index;
                    col.Visibility = settings.Visibility;
                }
            }
            SaveSettings();
        }

        public void SaveSettings()
        {
            using (Registry reg = new Registry(Registry.Shared, "ActiveBuildsWindow"))
            {
                DataGridHelper.SaveColumns(mGrid, reg, "GridView", smGridColumnVersion);
            }
        }

        /// <summary>
        /// Copies each column's current settings into a list sorted by index, which is the list the
        /// dialog edits; the icon column is labelled "Icon" there. Only when the dialog returns
        /// true are the edited settings written back to the columns and saved, so cancelling leaves
        /// the grid as it was.
        /// </summary>
        public void ManageSettings()
        {
            var settings = new List<DataGridColumnSettings>();
            foreach (DataGridColumn col in mGrid.Columns)
            {
                DataGridColumnSettings s = new DataGridColumnSettings();
                s.LoadColumn(col);
                if (col == mIconColumn)
                {
                    s.Header = S.Get(42, "Icon");
                }
                settings.Add(s);
            }
            var columns = new ObservableCollection<DataGridColumnSettings>(settings.OrderBy(i => i.Index));
            
            ManageColumnsWindow win = new ManageColumnsWindow();
            win.Columns = columns;
            win.FactorySettings = mFactorySettings;
            // Owned by the main window so the modal dialog stays in front of it.
            win.Owner = Application.Current.MainWindow;
            var result = win.ShowDialog();
            if (result.GetValueOrDefault(false))
            {
                foreach (var s in columns) 
                {
                    // Entries whose Column is null are skipped, and an Index of -1 leaves that
                    // column's display position unchanged.
                    if (s.Column != null) 
                    {
                        s.Column.Visibility = s.Visibility;
                        if (s.Index != -1) 
                        {
                            s.Column.DisplayIndex = s.Index;
                        }
                    }
                }
                SaveSettings();
            }
        }

        #endregion

        #region IBuildServiceTool implementation

        /// <summary>
        /// Keeps the controller for the command handlers and passes its Builds collection and this
        /// pane to the view model.
        /// </summary>
        public void Connect(IBuildController controller)
        {
            mController = controller;
            mViewModel.Connect(mController.Builds, this);
        }

        /// <summary>
        /// Does nothing unless both a controller and a view model are present. Afterwards the
        /// controller-dependent commands disable themselves, because mController is null.
        /// </summary>
        public void Disconnect()
        {
            if (mController == null || mViewModel == null)
            {
                return;
            }
            mController = null;
            mViewModel.Disconnect();
        }

        /// <summary>
        /// Connection is judged by the view model still holding a Builds collection, not by
        /// mController.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (mViewModel == null)
                {
                    return false;
                }
                return mViewModel.Builds != null;
            }
        }

        #endregion

        #region ICatapultTool Implementation

        /// <summary>
        /// Opening and closing a project need no work in this pane; its rows come from the build
        /// controller.
        /// </summary>
        public void OpenTool(IProject project)
        {
        }

        public void CloseTool()
        {
        }

        /// <summary>
        /// Focuses the grid so that keyboard navigation acts on the build rows.
        /// </summary>
        public override void SelectPrimary()
        {
            mGrid.Focus();
        }

        #endregion
    }

}
