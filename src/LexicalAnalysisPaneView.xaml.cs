/*
 * Hosts a WPF pane where the user picks one set of content files to analyze and, optionally, a
 * second set to compare, then passes both URL lists to a TextAnalysisController. Each combo box
 * choice becomes a FindScope, either from the selected item's name or, for a picked path, from
 * whether that path is a folder. GetFiles then turns each scope into a UrlList through the
 * editor's file-search provider or the file system. The run command computes its enabled state
 * during UI updates; when executed it either cancels a running analysis or gathers the files,
 * removes overlap between the two lists and starts the analysis. Every layout pass resizes the
 * result columns, saves the options and re-checks the file type, and _loadingFolder keeps
 * code-driven text writes from resetting the path display.
 */
using TELTATRO.AppKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.TextAnalysisKit;
using TELTATRO.TextAnalysisKit.Controllers;
using TELTATRO.WpfKit;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Application = TELTATRO.AppKit.Application;
using WForms = System.Windows.Forms;

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// Lexical Analysis.
	/// </summary>
	public partial class LexicalAnalysisPaneView : PaneView, IProjectClosedEventSink, INotifyPropertyChanged
	{
		#region Fields

		/// <summary>
		/// Serves as the DataContext and gets RefreshUI as a callback, so the controller can ask
		/// for command states to be recomputed.
		/// </summary>
		private TextAnalysisController _controller;
		/// <summary>
		/// True while code writes a path into a combo box or restores saved settings;
		/// cbSelect_SelectionChanged checks it so those writes do not switch the box back to
		/// non-editable.
		/// </summary>
		private bool _loadingFolder;
		private FindInFileEditorFileType _fileType;
		/// <summary>
		/// Four content extensions are joined with ";" and turned into a pattern list. That list
		/// serves as the file dialog filter and as the search pattern, and it is turned back into
		/// extensions when editors are checked.
		/// </summary>
		private readonly string _fileSearchPatterns = Url.ExtensionListToPatternList(string.Join(";", new string[] { FileExtensions.HtmlFile, FileExtensions.Snippet, FileExtensions.MasterPage, FileExtensions.MicroContent }));
		/// <summary>
		/// Null when the primary MDI editor is not an IFileSearchProvider; the folder collectors
		/// then fall back to FileSystem, and the project and package collectors return an empty
		/// list.
		/// </summary>
		private IFileSearchProvider _serviceProvider = Application.Shared.PrimaryMdiEditor as IFileSearchProvider;
		/// <summary>
		/// Subscribers are held in a WeakEvent instead of a plain delegate field, and the
		/// PropertyChanged accessors add and remove through it.
		/// </summary>
		private WeakEvent<PropertyChangedEventHandler> _propertyChanged = new WeakEvent<PropertyChangedEventHandler>();

		#endregion Fields

		public LexicalAnalysisPaneView() {
			// The controller is created and set as DataContext before InitializeComponent, so the
			// XAML bindings resolve against it as soon as they are built.
			_controller = new TextAnalysisController(Application.Shared.PrimaryMdiEditor as IStylesheetProvider, this.RefreshUI);
			DataContext = _controller;

			InitializeComponent();
			// Must follow InitializeComponent, because the named elements it writes to exist only
			// after that call.
			InitializeStrings();

			this.qhbComparison.HelpSystemCSHID = "Text_Analysis_Comparison";
			this.HelpSystemCSHID = "Text_Analysis_Window_Pane";

			// LayoutUpdated fires after every layout pass, so the handler's sizing, saving and
			// file-type checks run often and must stay cheap and repeatable.
			this.grdResults.LayoutUpdated += GrdResults_LayoutUpdated;

			// Runs last because it writes into controls created by InitializeComponent and can
			// raise SelectionChanged on them.
			LoadFromRegistry();
		}		

		#region Properties

		// Events
		public event PropertyChangedEventHandler PropertyChanged
		{
			add	{ _propertyChanged.Add(value); }
			remove { _propertyChanged.Remove(value); }
		}

		/// <summary>
		/// Raises the event with this pane as sender.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			_propertyChanged.Raise(sender, e);
		}

		// OTHER
		public FindScope Scope { get; set; }	
		public FindScope CompareScope { get; set; }
		
		/// <summary>
		/// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
		/// </summary>
		public FindInFileEditorFileType FileType {
			get { return _fileType; }
			set { _fileType = value; OnPropertyChanged("FileType"); }
		}		

		#endregion Properties

		#region Utils

		/// <summary>
		/// Calls CommandRouter.UpdateUI(this).
		/// </summary>
		public void RefreshUI()
		{
			// Handed to the controller in the constructor so that controller state changes refresh
			// the command UI.
			CommandRouter.UpdateUI(this);
		}

		/// <summary>
		/// Resizes Grid elements to fit after the UI is updated.
		/// </summary>
		/// <param name="sender"> default </param>
		/// <param name="e"> default </param>
		private void GrdResults_LayoutUpdated(object sender, EventArgs e)
		{
			// Below 20 pixels, the subtraction below would give a zero or negative width, so
			// sizing is skipped.
			if(this.grdMain.ActualWidth < 20)
				return;

			// Leaves a 20-pixel margin. For example, grdMain at 620 gives grdResults 600, which
			// becomes two 300 columns with a comparison, or 600 and 0 without one.
			this.grdResults.Width = this.grdMain.ActualWidth - 20;

			if(_controller.TextAnalysis.HasComparison) {
				this.clmResult1.Width = new GridLength(this.grdResults.Width * 0.5);
				this.clmResult2.Width = new GridLength(this.grdResults.Width * 0.5);
			} else {
				this.clmResult1.Width = new GridLength(this.grdResults.Width);
				this.clmResult2.Width = new GridLength(0);
			}

			// Saving settings and refreshing the file type here makes both follow the current
			// selections and the active editor without separate change handlers.
			UpdateRegistry();
			SetFileType();
		}

		private void LoadFromRegistry()
		{
			// Set so that the SelectionChanged raised by the index assignments below does not
			// clear IsEditable.
			_loadingFolder = true;

			// A saved index of -1 marks a picked path: UpdateRegistry stores SelectedIndex, and
			// that index is -1 while a path is shown instead of an item.
			this.cbAnalyzeIn.SelectedIndex = Registry.SharedTorbeTra.GetInt("LexicalAnalysis/AnalyzeIn", 0);
			this.cbCompareIn.SelectedIndex = Registry.SharedTorbeTra.GetInt("LexicalAnalysis/CompareIn", 0);
			this.cbLexemes.IsChecked = Registry.SharedTorbeTra.GetBool("LexicalAnalysis/Lexemes", false);
			this.cbPunctuation.IsChecked = Registry.SharedTorbeTra.GetBool("LexicalAnalysis/Punctuation", false);
			// Readability defaults to checked, matching the GetValueOrDefault(true) used when
			// saving it.
			this.cbReadingStats.IsChecked = Registry.SharedTorbeTra.GetBool("LexicalAnalysis/Reading", true);
			this.cbSentenceLength.IsChecked = Registry.SharedTorbeTra.GetBool("LexicalAnalysis/SentenceLength", false);

			// Only a saved folder path is restored, as read-only editable text. Any other saved
			// path, including a picked file, falls back to index 0.
			if(cbCompareIn.SelectedIndex == -1) {
				string comparePath = Registry.SharedTorbeTra.GetString("LexicalAnalysis/CompareInPath", "");
				Url compareUrl = new Url(comparePath);

				if(!compareUrl.IsFolderPath) {
					this.cbCompareIn.SelectedIndex = 0;
				} else {
					// IsEditable together with IsReadOnly shows the path as text but blocks typing
					// into it.
					this.cbCompareIn.IsEditable = true;
					this.cbCompareIn.IsReadOnly = true;
					this.cbCompareIn.Text = comparePath;
				}
			}

			if(cbAnalyzeIn.SelectedIndex == -1) {
				string analyzePath = Registry.SharedTorbeTra.GetString("LexicalAnalysis/AnalyzeInPath", "");
				Url analyzeUrl = new Url(analyzePath);

				if(!analyzeUrl.IsFolderPath) {
					this.cbAnalyzeIn.SelectedIndex = 0;
				} else {
					this.cbAnalyzeIn.IsEditable = true;
					this.cbAnalyzeIn.IsReadOnly = true;
					this.cbAnalyzeIn.Text = analyzePath;
				}
			}

			_loadingFolder = false;
		}

		private void UpdateRegistry()
		{
			// Both the index and the text are stored; the text holds the picked path that
			// LoadFromRegistry restores when the index is -1.
			Registry.SharedTorbeTra.Set("LexicalAnalysis/AnalyzeIn", this.cbAnalyzeIn.SelectedIndex);
			Registry.SharedTorbeTra.Set("LexicalAnalysis/CompareIn", this.cbCompareIn.SelectedIndex);
			Registry.SharedTorbeTra.Set("LexicalAnalysis/AnalyzeInPath", this.cbAnalyzeIn.Text);
			Registry.SharedTorbeTra.Set("LexicalAnalysis/CompareInPath", this.cbCompareIn.Text);
			// IsChecked is nullable; an indeterminate state is stored as false.
			Registry.SharedTorbeTra.Set("LexicalAnalysis/Lexemes", this.cbLexemes.IsChecked.GetValueOrDefault());
			Registry.SharedTorbeTra.Set("LexicalAnalysis/Punctuation", this.cbPunctuation.IsChecked.GetValueOrDefault());
			Registry.SharedTorbeTra.Set("LexicalAnalysis/Reading", this.cbReadingStats.IsChecked.GetValueOrDefault(true));
			Registry.SharedTorbeTra.Set("LexicalAnalysis/SentenceLength", this.cbSentenceLength.IsChecked.GetValueOrDefault());
		}

		/// <summary>
		/// Each S.Get pairs a numeric string ID with the fallback text shown for it.
		/// </summary>
		private void InitializeStrings()
		{
			// Left Side			
			this.tbSelect.Text = S.Get(99, "Analysis Options");
			this.tbAnalysis.Text = S.Get(100, "Analysis:");
			this.exCompare.Header = S.Get(101, "Compare Options");	
			this.gbResults.Header = S.Get(102, "Results");

			this.cbPunctuation.Content = S.Get(103, "Punctuation density per sentence");
			this.cbReadingStats.Content = S.Get(104, "Readability scores");
			this.cbLexemes.Content = S.Get(105, "Number of unique words");
			this.cbSentenceLength.Content = S.Get(106, "Average sentence length");

			this.lblAnalyzeIn.Content = S.Get(107, "Analyze text in:");
			this.lblCurrDoc.Content = S.Get(108, "(current document)");
			this.lblSameFolder.Content = S.Get(109, "(documents in the same folder)");
			this.lblOpenDocs.Content = S.Get(110, "(all open documents)");
			this.lblHyperlinkHostFile.Content = S.Get(111, "(pick a file)");
			this.lblHyperlinkHost.Content = S.Get(112, "(pick a folder)");
			this.lblWholeProject.Content = S.Get(113, "(whole project)");
			this.lblWholePackage.Content = S.Get(114, "(review package)");

			// Right Side
			this.lblCurrDoc2.Content = S.Get(115, "(current document)");
			// The compare box repeats the analyze box's options under names ending in 2;
			// GetSelectedFindScope matches both through StartsWith.
			this.lblSameFolder2.Content = S.Get(116, "(documents in the same folder)");
			this.lblOpenDocs2.Content = S.Get(117, "(all open documents)");
			this.lblHyperlinkHostFile2.Content = S.Get(118, "(pick a file)");
			this.lblHyperlinkHost2.Content = S.Get(119, "(pick a folder)");
			this.lblWholeProject2.Content = S.Get(120, "(whole project)");
			this.lblWholePackage2.Content = S.Get(121, "(review package)");
			this.lblCompareIn.Content = S.Get(122, "Compare text in:");

			// footer			
			this.tbSignificant.Text = S.Get(123, "* Denotes statistical significance");
			this.tbNonEnglish.Text = S.Get(124, "Analysis included non-English text. Reading scores may not be reliable for non-English languages.");
			this.tbNonEnglishNote.Text = S.Get(125, "Note:");
			this.tbInsignificant.Text = S.Get(126, "Results are not statistically significant");
			this.lblNone.Content = S.Get(127, "(none)");
			this.tbCompare.Text = S.Get(128, "Comparison:");
			this.qhbComparison.HelpText = S.Get(138, "When the selected analysis option is part of the group being compared (e.g., whole project, documents in same folder), results are not included for those files. Results are included only for the other documents being compared. Click the Help icon for more information.");
		}

		#endregion Utils

		#region COMBOBOX methods

		/// <summary>
		/// Shared by both combo boxes. Choosing a pick-folder or pick-file entry opens a dialog
		/// here, because SelectionChanged ignores those entries.
		/// </summary>
		private void cbSelect_DropDownClosed(object sender, EventArgs e)
		{
			ComboBox selectedBox = sender as ComboBox;

			// A chosen folder replaces the box's display with its path. Cancelling the dialog
			// returns the box to index 0.
			if(selectedBox.SelectedItem == this.lblHyperlinkHost2 || selectedBox.SelectedItem == this.lblHyperlinkHost) {
				// Get New Selection
				IUrl selectedUrl = Dialog.SelectFolder(Application.Shared.PrimaryEditor, S.Get(129, "Select Folder"));

				// Output selected				
				if(selectedUrl != null) {
					selectedBox.IsEditable = true;
					selectedBox.IsReadOnly = true;

					// The flag brackets the Text write so that the SelectionChanged it may raise
					// does not turn editing back off.
					_loadingFolder = true;
					selectedBox.Text = selectedUrl.ToFileSystemPath();
					_loadingFolder = false;
				} else {
					selectedBox.SelectedIndex = 0;
				}
			} else if(selectedBox.SelectedItem == this.lblHyperlinkHostFile || selectedBox.SelectedItem == this.lblHyperlinkHostFile2) {

				// Uses the Windows Forms file dialog, and the using block disposes it.
				using(var dlg = new WForms.OpenFileDialog()) {
					// The format fills both the description and the filter part with the same
					// pattern list, giving "description|patterns".
					dlg.Filter = string.Format(S.Get(135, "Content files ({0})|{1}"), this._fileSearchPatterns, this._fileSearchPatterns);

					if(dlg.ShowDialog() == WForms.DialogResult.OK) {
						selectedBox.IsEditable = true;
						selectedBox.IsReadOnly = true;

						_loadingFolder = true;
						selectedBox.Text = dlg.FileName;
						_loadingFolder = false;
					} else {
						selectedBox.SelectedIndex = 0;
					}
				}
			}
		}

		/// <summary>
		/// Pick-folder and pick-file selections are marked handled and skipped, because the dialog
		/// in DropDownClosed decides what the box shows.
		/// </summary>
		private void cbSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox selectedBox = sender as ComboBox;

			if(selectedBox.SelectedItem == this.lblHyperlinkHost2 || selectedBox.SelectedItem == this.lblHyperlinkHost || selectedBox.SelectedItem == this.lblHyperlinkHostFile || selectedBox.SelectedItem == this.lblHyperlinkHostFile2) {
				e.Handled = true;
				return;
			}

			// Any other user choice turns off editable mode, so the selected item's content
			// displays again in place of an earlier picked path.
			if(!_loadingFolder) { // Resets from folder choice if they change the drop down
				selectedBox.IsEditable = false; // Allows readonly view because the InitializeComponent isn't reinstantiated
			}
		}

		/// <summary>
		/// Delegates straight to GetSelectedFindScope.
		/// </summary>
		private FindScope SetFindScope(ComboBox box)
		{
			return GetSelectedFindScope(box);
		}

		/// <summary>
		/// Maps a combo box state to a FindScope. A null selection means a picked path is shown, so
		/// the path decides between a folder and a file. Otherwise the item name prefix decides,
		/// and unknown names fall back to SelectedFolder.
		/// </summary>
		private FindScope GetSelectedFindScope(ComboBox box)
		{
			FindScope scope;
			ComboBoxItem selection = (box.SelectedItem as ComboBoxItem);

			if(selection == null) {
				Url testUrl = new Url(box.Text);

				if(testUrl.IsFolderPath) {
					scope = FindScope.SelectedFolder;
				} else {
					scope = FindScope.SelectedFile;
				}
			} else if(selection.Name.StartsWith("lblCurrDoc")) {
				scope = FindScope.CurrentDocument;
			} else if(selection.Name.StartsWith("lblSameFolder")) {
				scope = FindScope.AllResultsSameFolder;
			} else if(selection.Name.StartsWith("lblHyperlinkHostFile")) {
				scope = FindScope.SelectedFile;
			} else if(selection.Name.StartsWith("lblHyperlinkHost")) {
				scope = FindScope.SelectedFolder;
			} else if(selection.Name.StartsWith("lblWholeProject")) {
				scope = FindScope.WholeProject;
			} else if(selection.Name.StartsWith("lblWholePackage")) {
				scope = FindScope.ReviewPackage;
			} else if(selection.Name.StartsWith("lblOpenDocs")) {
				scope = FindScope.AllOpenDocuments;
			} else if(selection.Name.StartsWith("lblNone")) {
				scope = FindScope.None;
			} else {
				scope = FindScope.SelectedFolder;
			}

			return scope;			
		}

		#endregion COMBOBOX methods

		#region ACTIONS

		/// <summary>
		/// Implements IResponderController.OnCommand.
		/// </summary>
		/// <param name="cc"> The command to implement </param>
		/// <returns> True if the command is implemented, false otherwise </returns>
		public override bool OnCommand(CommandContext cc)
		{
			// Command: RunAnalysisCommand
			if(cc.Command is RunAnalysisCommand)
				return OnRunAnalysisCommand(cc);

			// Pass to parent
			return GetNextResponder().OnCommand(cc);
		}

		/// <summary>
		/// Serves two purposes. During a UI update it only sets Enabled and the caption; otherwise
		/// it runs or cancels the analysis.
		/// </summary>
		private bool OnRunAnalysisCommand(CommandContext cc)
		{
			if(cc.InUpdate) {
				FindScope analyzeScope = GetSelectedFindScope(this.cbAnalyzeIn);
				FindScope compareScope = GetSelectedFindScope(this.cbCompareIn);

				// a root Editor may not be the active editor. Use this structure for now.
				Editor HTMLEditor = Application.Shared.PrimaryEditor.FindActiveEditor();

				// When the active editor is the MDI container, its first contained non-MDI editor
				// is checked instead.
				if(HTMLEditor != null && HTMLEditor.IsMdiEditor) {
					HTMLEditor = Application.Shared.PrimaryEditor.ContainedEditors.FirstOrDefault(tempEd => !tempEd.IsMdiEditor);
				}

				// Enabled needs at least one analysis option. Scopes tied to the active editor
				// need that editor to have a content extension, and project or package scopes need
				// a project root or an archive; both rules apply to each box. The two scopes must
				// also differ, unless both are picked paths with different text: two
				// SelectedFolder scopes with the same path leave the command disabled.
				cc.Enabled =
					(_controller.RunLexemeAnalysis || _controller.RunPunctuationAnalysis || _controller.RunReadingAnalysis || _controller.RunSentenceLengthAnalysis) &&
					(!((analyzeScope == FindScope.CurrentDocument || analyzeScope == FindScope.AllOpenDocuments || analyzeScope == FindScope.AllResultsSameFolder)
						&& !(HTMLEditor != null && HTMLEditor.HasExtensionIn(Url.PatternListToExtensionList(this._fileSearchPatterns)))) &&
					(!(analyzeScope == FindScope.WholeProject || analyzeScope == FindScope.ReviewPackage) || (Application.Shared.PrimaryEditor.ProjectRootUrl != null || Application.Shared.PrimaryEditor.FileArchive != null)) &&
					!((compareScope == FindScope.CurrentDocument || compareScope == FindScope.AllOpenDocuments || compareScope == FindScope.AllResultsSameFolder)
						&& !(HTMLEditor != null && HTMLEditor.HasExtensionIn(Url.PatternListToExtensionList(this._fileSearchPatterns)))) &&
					(!(compareScope == FindScope.WholeProject || compareScope == FindScope.ReviewPackage) || (Application.Shared.PrimaryEditor.ProjectRootUrl != null || Application.Shared.PrimaryEditor.FileArchive != null)) &&
					(analyzeScope != compareScope || ((analyzeScope == FindScope.SelectedFolder || analyzeScope == FindScope.SelectedFile) && (cbAnalyzeIn.Text != cbCompareIn.Text))));

				// While an analysis runs, the caption switches to Cancel and executing the same
				// command cancels it.
				cc.MenuCaption = (_controller.IsRunning ? S.Get(130, "Cancel") : cc.Command.RibbonTitle);

				return true;
			}

			if(_controller.IsRunning) {
				_controller.Cancel();
			} else {
				Scope = SetFindScope(this.cbAnalyzeIn);
				// Index 0 of the compare box means no comparison: CompareScope is left unchanged
				// and compare stays null.
				if(this.cbCompareIn.SelectedIndex != 0)
					CompareScope = SetFindScope(this.cbCompareIn);

				// Get the files
				UrlList analyze = GetFiles(Scope, new Url(cbAnalyzeIn.Text));
				UrlList compare = null;

				if(this.cbCompareIn.SelectedIndex != 0) {
					compare = GetFiles(CompareScope, new Url(cbCompareIn.Text));

					// Overlapping files are removed from the larger list. For example, with 10
					// folder files analyzed against a 50-file project that contains them, compare
					// drops to 40. With equal counts, analyze loses the overlap instead.
					if(compare.Count > analyze.Count) {
						compare = new UrlList(compare.Except(analyze));
					} else {
						analyze = new UrlList(analyze.Except(compare));
					}
				} // else If comparison isn't checked, must be mirror because it's a required hyperlink

				// If removing the overlap emptied analyze (for example, the same 5 files on both
				// sides gives analyze 0 and compare 5), the compare set is analyzed alone. When
				// compare is null, compare?.Count > 0 is false.
				if(analyze.Count == 0 && compare?.Count > 0) {
					analyze = compare;		// There are no files in the analyze text, use the compare text instead, 
					compare = null;		// run the analysis that way, skip the comparison for now
				}

				// compare may be null, which means a single analysis with no comparison.
				_controller.Analyze(analyze, compare);
			}

			return true;
		}

		#endregion ACTIONS

		#region Set File Type for the Searches

		/// <summary>
		/// Changes the combo boxes based on the identified file type. Also saves the file type for the searches.
		/// </summary>
		public void SetFileType()
		{
			// Chooses a FindInFileEditorFileType from the branding, the primary editor's archive
			// and the active editor, and applies it to both boxes. The first match returns;
			// anything unmatched falls through to InHtml.
			bool content;

			if(Branding.Name == Brand.FeaturePresetsGentics || Branding.Name == Brand.None) {
				// An archive open on the primary editor takes priority over any check of the
				// active editor.
				content = Application.Shared.PrimaryEditor.FileArchive != null;
				if(content) {
					UpdateFileType(FindInFileEditorFileType.InReviewPackage, cbAnalyzeIn);
					UpdateFileType(FindInFileEditorFileType.InReviewPackage, cbCompareIn);
					return;
				}

				Editor ed = Application.Shared.PrimaryEditor.FindActiveEditor();
				if(ed != null) {
					if(ed.FileArchive != null) {
						if(ed.FileArchive.SourceUrl.HasExtensionIn(FileExtensions.ReviewPackage)) {
							UpdateFileType(FindInFileEditorFileType.InReviewPackage, cbAnalyzeIn);
							UpdateFileType(FindInFileEditorFileType.InReviewPackage, cbCompareIn);
							return;
						} else if(ed.FileArchive.SourceUrl.HasExtensionIn(FileExtensions.Union(FileExtensions.Contribution, FileExtensions.XEditDocument))) {
							UpdateFileType(FindInFileEditorFileType.InContrib, cbAnalyzeIn);
							UpdateFileType(FindInFileEditorFileType.InContrib, cbCompareIn);
							return;
						}
					} else {
						// Reached only when the active editor has no archive. The file counts as
						// content when its URL has a contribution or XEdit extension.
						content = ed.CurrentUrl != null && (ed.CurrentUrl.HasExtensionIn(FileExtensions.Contribution) || ed.CurrentUrl.HasExtensionIn(FileExtensions.XEditDocument));
					}
				}

				if(content) {
					UpdateFileType(FindInFileEditorFileType.InContrib, cbAnalyzeIn);
					UpdateFileType(FindInFileEditorFileType.InContrib, cbCompareIn);
					return;
				}
			} else if(Branding.Name == Brand.ProofGentics || Branding.Name == Brand.SparkGentics) {
				// Check for Lingo
				Editor ed = Application.Shared.PrimaryEditor.FindActiveEditor();
				if(ed != null && ed.CurrentUrl != null) {
					// A "db" extension or a "lingo:" URL selects InLingo; the boxes are updated
					// only when FileType is not already InLingo.
					if(ed.CurrentUrl.HasExtensionIn("db") || ed.CurrentUrl.ToString().StartsWith("lingo:")) {
						if(this.FileType != FindInFileEditorFileType.InLingo) {
							UpdateFileType(FindInFileEditorFileType.InLingo, cbAnalyzeIn);
							UpdateFileType(FindInFileEditorFileType.InLingo, cbCompareIn);
						}
						// Returns even when FileType was already InLingo, so the HTML fallback
						// below does not overwrite it.
						return;
					}
				}
			}

			//Everything else
			UpdateFileType(FindInFileEditorFileType.InHtml, cbAnalyzeIn);
			UpdateFileType(FindInFileEditorFileType.InHtml, cbCompareIn);
		}

		/// <summary>
		/// Sets the visibility of valid content
		/// </summary>
		/// <param name="fileType"></param>
		protected void UpdateFileType(FindInFileEditorFileType fileType, ComboBox scope)
		{
			// Assigning FileType raises PropertyChanged each time, so every SetFileType call
			// raises it twice.
			this.FileType = fileType;

			// A null selection, which marks a picked path, is left alone. A selection that is not
			// Visible moves to the first Visible item, or to index 0 when none is visible; every
			// item is cast to ComboBoxItem.
			if(scope.SelectedItem != null && (scope.SelectedItem as ComboBoxItem).Visibility != Visibility.Visible) {
				ComboBoxItem viewable = null;

				foreach(ComboBoxItem optn in scope.Items)
					if(optn.Visibility == Visibility.Visible) {
						viewable = optn;
						break;
					}

				if(viewable != null)
					scope.SelectedItem = viewable;
				else
					scope.SelectedIndex = 0;
			}
		}

		#endregion Set File Type for the Searches

		#region IProjectClosedEventSink members

		/// <summary>
		/// Resets the tables to zero so that an empty analysis information is displayed.
		/// </summary>
		public override bool PerformClose()
		{
			// Clears both result sets and resets AnalysisComplete before the base close runs.
			_controller.TextAnalysis.Clear();
			_controller.CompareTextAnalysis.Clear();
			_controller.AnalysisComplete = false;

			return base.PerformClose();
		}

		/// <summary>
		/// Resets the tables to zero so that an empty analysis information is displayed when a project is closed.
		/// </summary>
		/// <param name="e">project closed event</param>
		public void OnProjectClosed(Editor e)
		{
			// Applies the same reset as PerformClose without closing the pane.
			_controller.TextAnalysis.Clear();
			_controller.CompareTextAnalysis.Clear();
			_controller.AnalysisComplete = false;
		}

		#endregion

		#region Analysis Scope Searches

		/// <summary>
		/// Determines the files to get the text from
		/// </summary>
		/// <param name="scope"></param>
		/// <param name="custom">A custom file or folder for use with the Hyperlinks</param>
		/// <returns></returns>
		private UrlList GetFiles(FindScope scope, Url custom)
		{
			// Maps a scope to its file list. custom is read only by the SelectedFile and
			// SelectedFolder cases.
			UrlList files = new UrlList();

			switch(scope) {
				case FindScope.CurrentDocument:
					files = new UrlList();

					IUrl currentUrl = null;
					{
						Editor activeEd = Application.Shared.PrimaryEditor.FindActiveEditor();

						// Uses the same MDI-container substitution as the enablement check, so the
						// command and the file list look at the same editor.
						if(activeEd != null && activeEd.IsMdiEditor) {
							activeEd = Application.Shared.PrimaryEditor.ContainedEditors.FirstOrDefault(tempEd => !tempEd.IsMdiEditor);
						}

						if(activeEd != null) {
							currentUrl = activeEd.CurrentUrl;
						}
					}

					if(currentUrl != null) {
						// For this branding, the current URL is matched against files in its
						// folder: a file whose URL without extension equals it, or whose Tag holds
						// it. With no match, the list stays empty.
						if(Branding.Name == Brand.ProofGentics) {
							Url cshFile = _serviceProvider.CollectSearchFiles("*", currentUrl.ToFolder(), FileTreeOperation.FolderOnly, HiddenAttributeOperation.None)
								.Where(file => (file.Tag == null && file.RemoveExtension().Equals(currentUrl)) || (file.Tag != null && ((Url)file.Tag).Equals(currentUrl)))
								.FirstOrDefault();

							if(cshFile != null) {
								files.Add(cshFile.ToUrl());
							}
						} else {
							files.Add(currentUrl.ToUrl());
						}
					}
					break;
				case FindScope.SelectedFile:
					// A picked file becomes a one-item list.
					files = custom.ToUrlList();
					break;
				case FindScope.AllOpenDocuments:
					files = CollectFilesOpenDocuments();
					break;
				case FindScope.AllResultsSameFolder:
					files = CollectFilesSameFolder();
					break;
				case FindScope.SelectedFolder:
					files = CollectFilesCustomFolder(custom);
					break;
				case FindScope.ReviewPackage:
					files = CollectFilesPackage();
					break;
				// WholeProject and every remaining scope, None included, collect the whole
				// project.
				default:
					files = CollectFilesProject(true);
					break;
			}

			return files;
		}

		/// <summary>
		/// Collects files from a custom folder
		/// </summary>
		/// <param name="customFolder"></param>
		/// <returns></returns>
		private UrlList CollectFilesCustomFolder(Url customFolder)
		{
			UrlList files;

			if(_serviceProvider != null) {
				// FileTreeOperation.Everything is used here, whereas the same-folder search uses
				// FolderOnly.
				files = _serviceProvider.CollectSearchFiles(_fileSearchPatterns, new Url(customFolder), FileTreeOperation.Everything, HiddenAttributeOperation.None);
			} else {
				files = FileSystem.Shared.CollectFiles(new Url(customFolder), _fileSearchPatterns, FileTreeOperation.Everything, HiddenAttributeOperation.None);
			}
			
			return files;
		}

		/// <summary>
		/// Collects files from all the open documents as selected
		/// </summary>
		/// <returns></returns>
		protected UrlList CollectFilesOpenDocuments()
		{
			Editor rootEditor = Application.Shared.PrimaryEditor;
			bool allFiles = string.IsNullOrEmpty(_fileSearchPatterns);

			UrlList result = new UrlList();

			foreach(Editor docEditor in rootEditor.ContainedEditors) {
				if(docEditor.CurrentUrl != null) {
					if(allFiles || docEditor.CurrentUrl.HasExtensionIn(Url.PatternListToExtensionList(_fileSearchPatterns))) {
						// Applies the same file matching as the CurrentDocument case, but under
						// two brandings here.
						if(Branding.Name == Brand.ProofGentics || Branding.Name == Brand.SparkGentics) {
							Url cshFile = _serviceProvider.CollectSearchFiles("*", docEditor.CurrentUrl.ToFolder(), FileTreeOperation.FolderOnly, HiddenAttributeOperation.None)
								.Where(file => (file.Tag == null && file.RemoveExtension().Equals(docEditor.CurrentUrl)) || (file.Tag != null && ((Url)file.Tag).Equals(docEditor.CurrentUrl)))
								.FirstOrDefault();

							if(cshFile != null) {
								result.Add(cshFile.ToUrl());
							}
						} else {
							result.Add(docEditor.CurrentUrl.ToUrl());
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Collects files from the project.
		/// </summary>
		/// <param name="content">Content project (true) or style project (false)</param>
		/// <returns></returns>
		protected UrlList CollectFilesProject(bool content)
		{
			UrlList result = null;

			if(_serviceProvider != null) {
				// content true passes a null root, and false passes the project root URL; GetFiles
				// passes true.
				result = _serviceProvider.CollectSearchFiles(_fileSearchPatterns, (content ? null : Application.Shared.PrimaryEditor.ProjectRootUrl), FileTreeOperation.Everything, HiddenAttributeOperation.None);
			}

			// A missing provider leaves the result null, which is turned into an empty list so
			// that callers can read Count safely.
			if(result == null) {
				return new UrlList();
			}

			return result;
		}

		/// <summary>
		/// Collects files from the package.
		/// </summary>
		/// <returns></returns>
		protected UrlList CollectFilesPackage()
		{
			UrlList result = null;

			if(_serviceProvider != null) {
				// The package root is the primary editor's archive source URL, or null when no
				// archive is open.
				Url packageUrl = Application.Shared.PrimaryEditor.FileArchive != null ? Application.Shared.PrimaryEditor.FileArchive.SourceUrl.ToUrl() : null;
				result = _serviceProvider.CollectSearchFiles(_fileSearchPatterns, packageUrl, FileTreeOperation.Everything, HiddenAttributeOperation.None);
			}

			if(result == null) {
				return new UrlList();
			}

			return result;
		}

		/// <summary>
		/// Collects files from the same folder as the active Editor.
		/// </summary>
		/// <returns></returns>
		protected UrlList CollectFilesSameFolder()
		{
			IUrl activeUrl = null;
			{
				// a root Editor may not be the active editor. Use this structure for now.
				Editor activeEd = Application.Shared.PrimaryEditor.FindActiveEditor();

				if(activeEd != null) {
					// in THIS case, we want whatever editor was considered active,
					// even if it's a secondary editor.
					activeUrl = activeEd.CurrentUrl;
				}
			}

			UrlList files = new UrlList();

			if(activeUrl != null) {
				IUrl sameFolder = activeUrl.ToFolder();

				if(_serviceProvider != null) {
					// For a zip URL, the zip itself is searched instead of its containing folder.
					if(activeUrl.IsZipFile) {
						files = _serviceProvider.CollectSearchFiles(_fileSearchPatterns, activeUrl, FileTreeOperation.FolderOnly, HiddenAttributeOperation.None);
					} else {
						files = _serviceProvider.CollectSearchFiles(_fileSearchPatterns, sameFolder, FileTreeOperation.FolderOnly, HiddenAttributeOperation.None);
					}
				} else {
					files = FileSystem.Shared.CollectFiles(sameFolder, _fileSearchPatterns, FileTreeOperation.FolderOnly, HiddenAttributeOperation.None);
				}
			}

			return files;
		}

		#endregion Analysis Scope Searches
	}
}
