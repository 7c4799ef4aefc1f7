/*
 * Implements the WPF editor view for a micro content file: a tree of root phrases with their
 * alternative phrases, next to one hosted response editor that shows the response of the selected
 * root. Commands reach OnCommand, which in update mode only sets enabled, checked and tooltip
 * state, and otherwise hands the work to the view model, which records changes through the
 * editor's operation manager. Renaming a phrase happens in an inline text box, driven by the
 * IsEditing flag, deferred dispatcher callbacks and focus and key handlers. Find walks roots and
 * alternatives in tree order through NextMatchNode and keeps a FindState that is dropped whenever
 * an operation, undo, outside file change or user selection makes it stale. Replace All records
 * its changes on a private operation manager and then wraps them in one undoable operation on the
 * main one.
 */
using TELTATRO.AppKit;
using TELTATRO.AppKit.FindAndReplace;
using TELTATRO.AppKit.FindReplaceElements;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CloudKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.ControlsKit;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit;
using TELTATRO.XmlConditionsUserInterfaceKit;
using TELTATRO.XmlFormatUserInterfaceKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace TELTATRO.CatapultWpfKit
{
	public partial class MicroContentEditorView : EditorView, IFileSystemEventListener, IFindAndReplaceable, IUIUpdateConsumer, IDropTarget
	{
		/// <summary>
		/// Width threshold for the layout switch in _dockPanel_SizeChanged. A new width of 449
		/// turns VerticalMode on; 450 or more turns it off.
		/// </summary>
		private const int MinWidthForVerticalMode = 450;
#region Members

		/// <summary>
		/// Marks which parts of a node a find step still has to search. Find clears the Phrase and
		/// Response bits one at a time as each part runs out of matches, and None means the search
		/// moves on to the next matching node.
		/// </summary>
		[Flags]
		private enum FindIn
		{
			None = 0,
			Phrase = 1,
			Response = 2,
			All = Phrase | Response
		}

		/// <summary>
		/// Holds the nodes, the selection and the filter, and issues every model change. It can
		/// only be replaced through the ViewModel setter, which accepts nothing but a
		/// MicroContentEditorViewModel.
		/// </summary>
		private MicroContentEditorViewModel _viewModel = null;
		/// <summary>
		/// One response editor shared by all roots; EditMicroContentResponse switches which root it
		/// shows, and ShowEmptyEditor blanks it.
		/// </summary>
		private MicroContentResponseEditorWrapper _microContentResponseEditorWrapper;
		/// <summary>
		/// A pending delayed start of phrase editing, created by a slow second click on a label. A
		/// double click cancels it, and the continuation clears it once editing has started.
		/// </summary>
		CancellationTokenSource _cancelStartEditing;
		/// <summary>
		/// Cleared on every KeyDown in the phrase box. When it is true at KeyUp, that key release
		/// is swallowed once and does not finish or cancel the edit.
		/// </summary>
		bool _ignoreEnter;
		/// <summary>
		/// Placeholder name generated for a freshly added phrase. Cancelling, or committing a
		/// phrase that is not unique, puts this name on the node; every finish or cancel clears it.
		/// </summary>
		string _newPhrase;
		/// <summary>
		/// Null until a find runs. It holds the search position between Find calls and is discarded
		/// by ResetFindState.
		/// </summary>
		FindState _findState;
		/// <summary>
		/// Time of the last selection change or label click. MinValue means no click has happened
		/// yet, and lblPhrase_MouseLeftButtonUp compares against it to tell a slow second click
		/// apart.
		/// </summary>
		DateTime _lastClickTime = DateTime.MinValue;

		/// <summary>
		/// The change callback writes the new value to the editor registry, and LoadSettings reads
		/// it back when the view is built.
		/// </summary>
		public static readonly DependencyProperty EvaluateVariablesProperty =
			DependencyProperty.Register(
			"EvaluateVariables",
			typeof(bool),
			typeof(MicroContentEditorView),
			new PropertyMetadata(new PropertyChangedCallback(EvaluateVariablesChangedHandler))
		);

		/// <summary>
		/// Set by _dockPanel_SizeChanged; the change callback rearranges the main grid between
		/// side-by-side and stacked layouts.
		/// </summary>
		public static readonly DependencyProperty VerticalModeProperty =
			DependencyProperty.Register(
			"VerticalMode",
			typeof(bool),
			typeof(MicroContentEditorView),
			new PropertyMetadata(new PropertyChangedCallback(VerticalModeChangedHandler)));

		/// <summary>
		/// Persisted in the editor registry in the same way as EvaluateVariables; LoadSettings
		/// defaults it to true.
		/// </summary>
		public static readonly DependencyProperty ShowConditionsProperty =
			DependencyProperty.Register("ShowConditions", typeof(bool), typeof(MicroContentEditorView),
			new PropertyMetadata(new PropertyChangedCallback(ShowConditionsChangedHandler)));

		/// <summary>
		/// True while the selected item's inline text box is in edit mode. GetPhraseTextBox returns
		/// null when it is false, so FinishEditing and CancelEditing do nothing outside an edit.
		/// </summary>
		public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register("IsEditing", typeof(bool), typeof(MicroContentEditorView));
		/// <summary>
		/// Last search text applied to the tree. While it is empty, RefreshNoResultsFound leaves
		/// NoResultsFound unchanged.
		/// </summary>
		public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(MicroContentEditorView));
		public static readonly DependencyProperty NoResultsFoundProperty = DependencyProperty.Register("NoResultsFound", typeof(bool), typeof(MicroContentEditorView));

#endregion


		/// <summary>
		/// The order of steps matters. InitializeComponent creates the named elements before the
		/// wrapper is put into its host. Editor is set before the view model takes its operation
		/// manager. LoadSettings runs last because it reads Editor.Registry, and setting the
		/// properties fires callbacks that write back to it.
		/// </summary>
		public MicroContentEditorView(MicroContentEditor microContentEditor)
		{
			HelpSystemCSHID = "Micro_Content_Editor";

			InitializeComponent();

			_microContentResponseEditorWrapper = new(microContentEditor);
			_microContentResponseEditorHost.Child = _microContentResponseEditorWrapper;

			MicroContentEditor = microContentEditor;
			_viewModel = new();
			_viewModel.OperationManager = MicroContentEditor.OperationManager;
			// Every operation done on the editor now passes through OperationManager_AfterDo,
			// which adds a tree selection change to edits that come from the response box view.
			MicroContentEditor.OperationManager.AfterDo += OperationManager_AfterDo;
			// The XAML binds to this view's own properties and to MicroContentEditorViewModel, not
			// directly to the view model.
			DataContext = this;

			InitializeStrings();

			LoadSettings();
		}

		public string Filter
		{
			get { return (string)GetValue(FilterProperty); }
			set { SetValue(FilterProperty, value); }
		}

		public bool NoResultsFound
		{
			get { return (bool)GetValue(NoResultsFoundProperty); }
			set { SetValue(NoResultsFoundProperty, value); }
		}

		/// <summary>
		/// Localized base name for new phrases, set in InitializeStrings; GetUniqueName builds
		/// placeholder names from it.
		/// </summary>
		public string MicroContentNewPhrase { get; private set; }

		public bool IsEditing
		{
			get { return (bool)GetValue(IsEditingProperty); }
			set { SetValue(IsEditingProperty, value); }
		}

		public bool VerticalMode
		{
			get { return (bool)GetValue(VerticalModeProperty); }
			set { SetValue(VerticalModeProperty, value); }
		}

		public bool EvaluateVariables
		{
			get
			{
				return (bool)GetValue(EvaluateVariablesProperty);
			}
			set
			{
				SetValue(EvaluateVariablesProperty, value);
			}
		}

		public bool ShowConditions
		{
			get { return (bool)GetValue(ShowConditionsProperty); }
			set { SetValue(ShowConditionsProperty, value); }
		}

		/// <summary>
		/// Looked up from the root editor on every read, never cached.
		/// </summary>
		public CatapultProject Project
		{
			get
			{
				return RootEditor.GetCurrentProject();
			}
		}

		/// <summary>
		/// Typed view of the base Editor; the getter returns null if Editor holds another type.
		/// </summary>
		public MicroContentEditor MicroContentEditor
		{
			get
			{
				return Editor as MicroContentEditor;
			}
			set
			{
				Editor = value;
			}
		}

		public override INotifyPropertyChanged ViewModel
		{
			get
			{
				return _viewModel;
			}
			set
			{
				// A null value also fails this test, so assigning null throws as well.
				if (!(value is MicroContentEditorViewModel))
					throw new InvalidCastException();

				_viewModel = value as MicroContentEditorViewModel;
			}
		}

		public MicroContentEditorViewModel MicroContentEditorViewModel
		{
			get { return _viewModel; }
		}

		protected override IInputElement DefaultElement => _microContentTree;

		/// <summary>
		/// Loads the file through the current project and fills the view model. The first root is
		/// then selected and opened in the response editor. A file with no roots leaves the
		/// selection and the response editor as they were.
		/// </summary>
		public void Load(IUrl url)
		{
			var file = RootEditor.GetCurrentProject().LoadFile(url, false, true);
			_viewModel.Load(file.Document, url);

			if (_viewModel.Nodes.Count > 0)
			{
				var node = _viewModel.Nodes[0];
				node.IsSelected = true;
				_microContentResponseEditorWrapper.EditMicroContentResponse(node);
			}
		}


		/// <summary>
		/// Serialization is left entirely to the view model; the caller owns the returned stream.
		/// </summary>
		public System.IO.MemoryStream Save()
		{
			return _viewModel.SaveToMemoryStream();
		}

		/// <summary>
		/// Called both to refresh command state (cc.InUpdate, where only Enabled, Caption and
		/// similar fields are set) and to run a command. Undo and Redo are served by a focused
		/// TextBox first, so during an inline phrase edit they act on the typed text and not on the
		/// operation manager. The first matching command type wins, and anything unmatched goes to
		/// the base class.
		/// </summary>
		public override bool OnCommand(CommandContext cc)
		{
			var txtbox = Keyboard.FocusedElement as TextBox;
			if (txtbox != null)
			{
				if (cc.Command is EditUndoCommand)
				{
					if (cc.InUpdate)
					{
						cc.Enabled = txtbox.CanUndo;
						cc.Caption = cc.Command.MenuTitle;
						return true;
					}

					txtbox.Undo();
					return true;
				}

				if (cc.Command is EditRedoCommand)
				{
					if (cc.InUpdate)
					{
						cc.Enabled = txtbox.CanRedo;
						cc.Caption = cc.Command.MenuTitle;
						return true;
					}

					txtbox.Redo();
					return true;
				}
			}

			if (cc.Command is MicroContentNewPhraseCommand)
				return OnMicroContentNewPhraseCommand(cc);

			if (cc.Command is MicroContentAddPhraseCommand)
				return OnMicroContentAddPhraseCommand(cc);

			// The generic Rename command starts an inline phrase edit, and the generic Delete
			// command removes the phrase.
			if (cc.Command is MicroContentEditPhraseCommand || cc.Command is EditRenameCommand)
				return OnMicroContentEditPhraseCommand(cc);

			if (cc.Command is MicroContentRemovePhraseCommand || cc.Command is EditDeleteCommand)
				return OnMicroContentRemovePhraseCommand(cc);

			if (cc.Command is EditPropertiesCommand)
				return OnEditPropertiesCommand(cc);

			if (cc.Command is MicroContentUnlinkCommand)
				return OnMicroContentUnlinkCommand(cc);

			if (cc.Command is MicroContentLinkCommand)
				return OnMicroContentLinkCommand(cc);

			if (cc.Command is MicroContentRemoveLinkedCommand)
				return OnMicroContentRemoveLinkedCommand(cc);

			if (cc.Command is MicroContentSelectNewLinkCommand)
				return OnMicroContentSelectNewLinkCommand(cc);

			if (cc.Command is MicroContentOpenLinkCommand)
				return OnMicroContentOpenLinkCommand(cc);

			if (cc.Command is InsertVariableCommand)
				return OnInsertVariableCommand(cc);

			if (cc.Command is ShowVariablesCommand)
				return OnShowVariablesCommand(cc);

			if (cc.Command is TreeCollapseAllCommand)
				return OnTreeCollapseAllCommand(cc);

			if (cc.Command is TreeExpandAllCommand)
				return OnTreeExpandAllCommand(cc);

			if (cc.Command is ViewToggleShowConditionsCommand)
				return OnViewToggleShowConditionsCommand(cc);

			if (cc.Command is EditMoveUpCommand)
				return OnEditMoveUpCommand(cc);

			if (cc.Command is EditMoveDownCommand)
				return OnEditMoveDownCommand(cc);

			if (cc.Command is MicroContentToggleSortPhraseCommand)
				return OnViewToggleSortPhraseCommand(cc);
			
			if (cc.Command is MicroContentMakeRootCommand)
				return OnMakeRootCommand(cc);

			return base.OnCommand(cc);
		}

		/// <summary>
		/// When the focused element in this view's focus scope is the response editor's host,
		/// commands are routed to the response editor's responder, which is null if the wrapper is
		/// null. Otherwise the base lookup applies.
		/// </summary>
		public override IResponder GetFirstResponder()
		{
			if (System.Windows.Input.FocusManager.GetFocusedElement(this) == _microContentResponseEditorHost.Host)
			{
				return _microContentResponseEditorWrapper?.GetFirstResponder();
			}
			else
			{
				return base.GetFirstResponder();
			}
		}

		public override bool ContainsFocus
		{
			get
			{
				// IsFocused covers only this element itself, so focus inside the response editor
				// is checked separately.
				if (_microContentResponseEditorWrapper != null && _microContentResponseEditorWrapper.ContainsFocus)
				{
					return true;
				}
				return IsFocused;
			}
		}

		/// <summary>
		/// Only nodes whose response editor has been created receive the notification.
		/// </summary>
		public void OnFileSystemEventsReenabled()
		{
			if (_viewModel != null)
			{
				foreach (var node in _viewModel.Nodes)
				{
					if (node.AssociatedResponseEditor != null)
						node.AssociatedResponseEditor.OnFileSystemEventsReenabled();
				}
			}
		}

		/// <summary>
		/// For a linked node, the editor's CurrentUrl is pointed at the link target, resolved
		/// against the current URL, only while the event is handled. The original URL is put back
		/// right after, so the file set event is evaluated against the linked file.
		/// </summary>
		public void OnMainThreadFileSetEvent(FileSetEventArgs e)
		{
			if (_viewModel != null)
			{
				foreach (var node in _viewModel.Nodes)
				{
					if (node.AssociatedResponseEditor != null)
					{
						var currentUrl = node.AssociatedResponseEditor.CurrentUrl;

						if (!string.IsNullOrEmpty(node.LinkTo))
						{
							node.AssociatedResponseEditor.CurrentUrl = new Url(node.LinkTo).ToAbsolute(currentUrl);
						}


						node.AssociatedResponseEditor.OnMainThreadFileSetEvent(e);
						node.AssociatedResponseEditor.CurrentUrl = currentUrl;
					}
				}
			}
		}

		/// <summary>
		/// Resets find state first because outside changes can alter the content being searched. A
		/// node whose linked file matches the changed path, compared without fragment, is reloaded
		/// from disk (TryToLoadFromEditor false) with the node's own conditions, variable overrides
		/// and stylesheets. Every other node with an editor gets the event forwarded unchanged.
		/// </summary>
		public void OnFileSystemChangedOutside(FileSystemEventArgs e)
		{
			ResetFindState();
			if (_viewModel == null || _viewModel.Nodes.Count == 0)
				return;

			var changedUrl = new Url(e.FullPath);

			foreach (var node in _viewModel.Nodes)
			{
				if (node.AssociatedResponseEditor != null)
				{
					Url linkUrl = null;

					// The link is made absolute against the editor's BaseUrl; nodes with no link
					// never take the reload branch.
					if (node.LinkTo != null)
					{
						linkUrl = new Url(node.LinkTo);
						linkUrl.MakeAbsolute(Editor.BaseUrl);
					}

					if (linkUrl != null && changedUrl.Equals(linkUrl.ToPathOnly()))
					{
						var xmlDoc = MicroContentHelper.LoadLink(
							Editor.BaseUrl,
							node.LinkTo,
							new MicroContentHelper.LoadLinkOptions
							{
								TryToLoadFromEditor = false,
								ConditionTagExpression = node.ConditionTagExpression,
								VariablesOverride = node.VariablesOverride,
								Stylesheets = node.Stylesheets,
								OnlyLocalStylesheets = node.OnlyLocalStylesheets
							},
							new ChangeTracker(null),
							EditorHelper.XmlDocumentLoader).Document;

						node.AssociatedResponseEditor.Reload(xmlDoc, linkUrl);
					}
					else
						node.AssociatedResponseEditor.OnFileSystemChangedOutside(e);

					// After either branch, the box view is given the node's current title and
					// phrase.
					node.AssociatedResponseEditor.TextControl.BoxView.MicroContentTitle = node.Title;
					node.AssociatedResponseEditor.TextControl.BoxView.MicroContentPhrase = node.Phrase;
				}
			}

			// A change to a condition tag set file raises a Conditions change on every root node
			// so the displayed conditions are refreshed; alternatives are not notified here.
			if (changedUrl.HasExtensionIn(FileExtensions.ConditionTagSet))
			{
				foreach (var node in _viewModel.Nodes)
				{
					node.ExecutePropertyChanged("Conditions");
				}
			}
		}

		public void OnFileRenamedOutside(RenamedEventArgs e)
		{
			if (_viewModel != null)
			{
				foreach (var node in _viewModel.Nodes)
				{
					if (node.AssociatedResponseEditor != null)
						node.AssociatedResponseEditor.OnFileRenamedOutside(e);
				}
			}
		}

		public void OnAfterDoOperation(Operation op)
		{
			_viewModel.OnAfterDoOperation(op);
		}

		public void OnAfterUndoOperation(Operation op)
		{
			_viewModel.OnAfterUndoOperation(op);
		}

		public void OnBeforeDoOperation(Operation op)
		{
			// Any operation can move or remove the nodes and text positions that a running find
			// has stored, so the find state is discarded before it runs.
			ResetFindState();
			_viewModel.OnBeforeDoOperation(op);
		}

		public void OnBeforeUndoOperation(Operation op)
		{
			ResetFindState();
			_viewModel.OnBeforeUndoOperation(op);
		}

		/// <summary>
		/// Tries several ways of resolving a location in turn. First a FindSelection tag carrying
		/// micro content info, then the URL fragment as a node id, then an element index, then a
		/// node range, and finally a "find:" text tag. The file is loaded as a topic so element
		/// indexes and ranges can be mapped against its XML root. Returns false when none of these
		/// resolves.
		/// </summary>
		public bool SelectFromUrl(IUrl url)
		{
			if (_viewModel == null || _viewModel.Nodes == null)
				return false;

			if (!(RootEditor.GetCurrentProject() is CatapultProject project))
				return false;

			if (!(project.LoadFile(url, loadAsTopic: true, deferProcess: true) is CatapultMicroContentFile topic))
				return false;

			var findSelection = url.Tag as FindSelection;
			// File-level meta tag hits need no tree selection at all. Phrase hits select the node
			// and highlight the text, meta tag hits only select the node, and anything else is a
			// response hit.
			if (findSelection != null && findSelection.Tag is FindSelectionMicroContentInfo phraseInfo)
			{
				if (phraseInfo.FileMetaTags)
					return true;

				var mcn = _viewModel.GetNodeByPhrase(phraseInfo.Phrase);
				if (mcn == null)
					return false;

				if (phraseInfo.PartOfPhrase)
				{
					if (!mcn.IsSelected)
						mcn.IsSelected = true;

					HighlightInPhrase(findSelection);

					return true;
				}

				if (phraseInfo.PartOfMetaTags)
				{
					if (!mcn.IsSelected)
						mcn.IsSelected = true;

					return true;
				}

				// Response hits live in the root's response, so the root is opened even when the
				// hit was reported on an alternative.
				var rootMcn = _viewModel.GetRootMicroContentNode(mcn);

				if (rootMcn != _viewModel.ActiveContentNode)
				{
					rootMcn.IsSelected = true;
					_microContentResponseEditorWrapper.EditMicroContentResponse(rootMcn);
				}

				return rootMcn.AssociatedResponseEditor.Select(url.ToUrl());
			}

			// A fragment that names no node falls through to the element and range checks.
			if (!string.IsNullOrEmpty(url.PlainFragment))
			{
				var mcn = _viewModel.GetNodeById(url.PlainFragment);
				if (mcn != null)
				{
					mcn.IsSelected = true;
					return true;
				}
			}

			var selectionUrl = url.Clone();
			var tag = url.Tag as string;

			// FindSelection.Element uses -1 for "no element". An "element:" tag overrides it:
			// "element:12" gives 12, while a tag with no valid number parses to -1 and is ignored.
			int? element = null;
			if (findSelection != null && findSelection.Element != -1)
				element = findSelection.Element;

			if (tag != null && tag.StartsWith("element:"))
			{
				int elementIndex = Value.GetIntValue(tag.Substring("element:".Length), -1);
				if (elementIndex >= 0)
					element = elementIndex;
			}

			if (element.HasValue)
			{
				// If the element lies inside a response body, selection happens in the response
				// editor, using the element index within that response. The root is found by the
				// same-name sibling index of the response's parent.
				if (MicroContentHelper.TryConvertFlmcoResponseElement(topic.XmlRoot, element.Value, true, out var elementWithinResponse))
				{
					selectionUrl.Tag = new FindSelection() { Element = elementWithinResponse.Element };

					OpenEditorAndSelectUrl(XmlNodeWrapper.GetSameSiblingsIndex(elementWithinResponse.ResponseNode.ParentNode), selectionUrl);
					return true;
				}

				// Otherwise the element is part of the phrase structure. The enclosing
				// MicroContent element's index among same-name siblings equals the root's index in
				// the file.
				var elementNode = XmlDocumentWrapper.GetElementAt(topic.XmlRoot.OwnerDocument, element.Value, true);
				var microContentElement = elementNode;
				while (microContentElement != null && microContentElement.Name != "MicroContent")
					microContentElement = microContentElement.ParentNode;

				if (microContentElement == null)
					return false;

				var rootNode = _viewModel.GetNodeByIndexInFile(XmlNodeWrapper.GetSameSiblingsIndex(microContentElement));
				if (rootNode == null)
					return false;

				IMicroContentNode node = rootNode;
				// Phrase index 0 is the root's own phrase, and index k above 0 is alternative k-1.
				// The third MicroContentPhrase, index 2, therefore maps to Alternatives index 1.
				if (elementNode.Name == "MicroContentPhrase")
				{
					int phraseIndex = XmlNodeWrapper.GetSameSiblingsIndex(elementNode);
					if (phraseIndex != 0)
						node = rootNode.Alternatives.GetNodeByIndexInFile(phraseIndex - 1);
				}

				if (node == null)
					return false;

				// The root's response is opened before the node is selected, and only when the
				// target differs from the current selection.
				if (node != _viewModel.SelectedNode)
				{
					_microContentResponseEditorWrapper.EditMicroContentResponse(rootNode);
					node.IsSelected = true;
				}
				return true;
			}

			XmlNodeRange range = null;
			if (findSelection != null && findSelection.NodeRange != null)
				range = findSelection.NodeRange;

			if (tag != null && tag.StartsWith("range:"))
			{
				var rangeText = tag.Substring("range:".Length);
				// A range text starting with a percent sign is URL-escaped and is unescaped before
				// parsing.
				if (rangeText[0] == '%')
					rangeText = Uri.UnescapeDataString(rangeText);

				range = new XmlNodeRange(rangeText);
			}

			if (range != null)
			{
				// A converted range either points into a root's response, which is selected in the
				// response editor, or at a phrase element, which uses the same index rule as
				// element lookup.
				var converted = MicroContentHelper.ConvertFlmcoRange(topic.XmlRoot, range);
				if (converted != null)
				{
					if (converted.IsResponseRange)
					{
						selectionUrl.Tag = converted.ResponseRange;
						OpenEditorAndSelectUrl(converted.MicroContentNodeIndex, selectionUrl);
						return true;
					}

					var rootNode = _viewModel.GetNodeByIndexInFile(converted.MicroContentNodeIndex);
					if (rootNode != null)
					{
						IMicroContentNode node;
						if (converted.PhraseIndex != 0)
							node = rootNode.Alternatives.GetNodeByIndexInFile(converted.PhraseIndex - 1);
						else
							node = rootNode;

						if (node != null && node != _viewModel.SelectedNode)
						{
							_microContentResponseEditorWrapper.EditMicroContentResponse(rootNode);
							node.IsSelected = true;
						}
						return true;
					}
				}
				return false;
			}

			// A "find:" tag selects the first root whose stored Response text matches.
			// Alternatives are not checked, and the editor is given the tag to select the hit.
			string findText = null;
			if (tag != null && tag.StartsWith("find:"))
				findText = tag.Substring("find:".Length);

			if (findText != null)
			{
				var searchContext = new FindAndReplaceContext(findText, false);
				for (int i = 0; i < _viewModel.Nodes.Count; i++)
				{
					var node = _viewModel.Nodes[i];
					if (searchContext.Regex.IsMatch(node.Response ?? string.Empty))
					{
						selectionUrl.Tag = tag;
						if (node != _viewModel.ActiveContentNode)
						{
							node.IsSelected = true;
							_microContentResponseEditorWrapper.EditMicroContentResponse(node);
						}

						node.AssociatedResponseEditor.Select(selectionUrl);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Commits a pending inline phrase edit; does nothing when no edit is active.
		/// </summary>
		public void FinishEditing()
		{
			var txtBox = GetPhraseTextBox();
			if (txtBox != null)
				FinishEditing(txtBox);
		}

		#region IUIUpdateConsumer Members

		void IUIUpdateConsumer.InitiateUpdate()
		{
			// The update is forwarded only while focus is outside the response editor host.
			if (System.Windows.Input.FocusManager.GetFocusedElement(this) != _microContentResponseEditorHost.Host)
			{
				_microContentResponseEditorWrapper.InitiateUpdate();
			}
		}

		#endregion

		#region IDropTarget Members

		/// <summary>
		/// A move is offered only when the list is unsorted, the dragged item is a root node and it
		/// stays in the same collection. Otherwise no effect is set and no drop is shown.
		/// </summary>
		void IDropTarget.DragOver(IDropInfo dropInfo)
		{
			if (!_viewModel.IsNodesSorted
				&& dropInfo.Data is MicroContentNode
				&& dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
			{
				dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
				dropInfo.Effects = DragDropEffects.Move;
			}
		}

		void IDropTarget.Drop(IDropInfo dropInfo)
		{
			if (_viewModel.IsNodesSorted)
				return;

			if (dropInfo.Data is MicroContentNode node && dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
			{
				// InsertIndex counts slots before the dragged node is removed. Moving down
				// therefore needs one less: a node at 1 dropped at slot 4 becomes Move(1, 3),
				// while a node at 3 dropped at slot 0 stays Move(3, 0).
				int oldIndex = _viewModel.Nodes.IndexOf(node);
				int newIndex = dropInfo.InsertIndex;
				if (oldIndex < newIndex)
					newIndex--;

				_viewModel.Move(oldIndex, newIndex);
			}
		}

		#endregion

		#region MicroContent File Commands
		/// <summary>
		/// cc.Value chooses the mode. Null creates a new root with a temporary name and starts
		/// inline editing. A Tuple&lt;string, IUrl&gt; adds a root with the given phrase linked to
		/// that URL, stored relative to the saved file, and no edit is started.
		/// </summary>
		protected bool OnMicroContentNewPhraseCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = true;
				return true;
			}

			// A pending edit is committed before the new node changes the selection.
			FinishEditing();
			if (cc.Value == null) //new phrase should be created
			{
				// When sorted, no node is passed, so the temporary name falls back to the
				// placeholder from GetTempNameForNewItem.
				var parent = _viewModel.IsNodesSorted ? null : _viewModel.SelectedNode;
				var newName = GetTempNameForNewItem(parent, false);

				_viewModel.AddMicroContent(cc, newName, null, true);
				// The new node is visible, so the "no results" message is cleared even under an
				// active filter.
				NoResultsFound = false;
				Keyboard.Focus(_microContentTree);
				StartPhraseEditing();
			}
			else //new link should be added
			{
				var toAdd = cc.Value as Tuple<string, IUrl>;
				var phrase = toAdd.Item1;
				var link = toAdd.Item2.ToUrl().ToRelativeFile(Editor.SavedUrl).ToString();

				_microContentTree.Focus();
				_viewModel.AddMicroContent(cc, phrase, link, false);
			}
			return true;
		}

		/// <summary>
		/// Adds an alternative under the node taken from the command context. Its temporary text is
		/// built from the last alternative's phrase, or from the selected alternative.
		/// </summary>
		protected bool OnMicroContentAddPhraseCommand(CommandContext cc)
		{
			var node = _viewModel?.GetMicroContentNode(cc);
			if (cc.InUpdate)
			{
				cc.Enabled = node != null;
				return true;
			}

			FinishEditing();
			var parent = node;
			var newName = GetTempNameForNewItem(parent, true);


			_viewModel.AddPhrase(cc, newName, true);
			NoResultsFound = false;
			StartPhraseEditing();
			return true;
		}

		protected bool OnMicroContentEditPhraseCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = _viewModel?.GetMicroContentNode(cc) != null;
				return true;
			}

			// Enabled only when the context yields a node; the edit itself is deferred until the
			// tree has rendered.
			StartPhraseEditing();
			return true;
		}

		protected bool OnMicroContentRemovePhraseCommand(CommandContext cc)
		{
			var node = _viewModel?.GetMicroContentNode(cc);
			if (cc.InUpdate)
			{
				cc.Enabled = node != null;
				return true;
			}

			// Focus goes back to the tree so keyboard navigation continues after the removal.
			_viewModel.RemovePhrase(cc);
			_microContentTree.Focus();
			return true;
		}

		/// <summary>
		/// The current response is pushed into the data model before the dialog is built, so the
		/// pages read current content. The meta tags page works on a deep clone of the node's XML
		/// element, not on the element held by the set. The condition and variable pages forward
		/// their changes to the meta tags page through events. Tab captions depend on whether the
		/// node is linked.
		/// </summary>
		protected bool OnEditPropertiesCommand(CommandContext cc)
		{
			var node = _viewModel?.GetRootMicroContentNode(cc);
			if (cc.InUpdate)
			{
				cc.Enabled = node != null;
				return true;
			}

			node.TrySendResponseToDataModel();

			var project = RootEditor.GetCurrentProject();

			var dialog = new PropertiesDialog();
			dialog.PropertyBag = new LazyPropertyBag(_viewModel.ActiveContentNode);
			dialog.PropertyBag.Tag = "microcontentproperties";
			dialog.TabSheet.AutoAdjustTabWidth = true;

			MetaPropertiesDialogPage metaTagsPage = null;
			var page = new MicroContentPropertiesDialogPage(_viewModel.MicroContentSet);
			page.Project = project;
			dialog.AddPage(page);
			dialog.HelpSystemCSHID = "Properties_Dialog_MicroContent";

			var element = _viewModel.MicroContentSet.AcquireXmlElement(node.MicroContent).CloneNode(true) as XmlElement;
			metaTagsPage = new MetaPropertiesDialogPage(project, _viewModel.SourceUrl, element);
			dialog.AddPage(metaTagsPage);

			var conditionTagPage = new ConditionTagsDialogPage();
			conditionTagPage.Project = project;
			conditionTagPage.HelpSystemCSHID = "Properties_Dialog_MicroContent_Conditional_Text_Tab";
			dialog.AddPage(conditionTagPage);

			var snippetCondPage = new SnippetConditionOverrideDialogPage();
			snippetCondPage.ConfigureForTarget(target: false, isSkinCondition: false);
			snippetCondPage.Provider = project;
			snippetCondPage.HelpSystemCSHID = "Properties_Dialog_MicroContent_Conditional_Tag_Expression_Tab";
			dialog.AddPage(snippetCondPage, "ConditionalExpression",
				string.IsNullOrWhiteSpace(node.LinkTo) ? S.Get(200, "Snippet Conditions") : S.Get(201, "Micro Content Conditions"));
			snippetCondPage.ExpressionChanged += (sender, e) => {
				// metaTagsPage is assigned before the dialog runs, so this guard only matters if
				// the events fire earlier.
				if (metaTagsPage == null)
					return;

				metaTagsPage.SetSnippetConditionalExpression((sender as SnippetConditionOverrideDialogPage)?.Expression);
			};

			var snippetVarPage = new VariableOverrideDialog();
			snippetVarPage.ShowOKCancel = false;
			snippetVarPage.ShowEditSet = true;
			snippetVarPage.VariableSource = project;

			// The node's variable override string is parsed. If it defines any variables, the page
			// reads from those overrides layered over the project; otherwise it reads from the
			// project alone.
			var vars = new VariableSet();
			vars.LoadFromString(node.VariablesOverride);
			if (vars.Count > 0)
			{
				snippetVarPage.VariableSource = new VariableOverrideSource()
				{
					OverrideSet = vars,
					ParentSource = project
				};
			}

			snippetVarPage.HelpSystemCSHID = "Properties_Dialog_MicroContent_Variables_Tab";
			dialog.AddPage(snippetVarPage, "SnippetVariables",
				string.IsNullOrWhiteSpace(node.LinkTo) ? S.Get(202, "Snippet Variables") : S.Get(203, "Micro Content Variables"));
			snippetVarPage.VariablesChanged += (sender, e) => {
				if (metaTagsPage == null)
					return;

				metaTagsPage.SetOverriddenVariables((sender as VariableOverrideDialog)?.CurrentVariables);
			};

			using (dialog)
				dialog.Run(MicroContentEditor);

			return true;
		}

		protected bool OnMicroContentRemoveLinkedCommand(CommandContext cc)
		{
			// The link to act on is either the URL in cc.Value, made relative to the saved file,
			// or the active root's own link.
			var selProject = cc.Value == null ? _viewModel.ActiveContentNode?.LinkTo : (cc.Value as IUrl)?.ToUrl().ToRelativeFile(Editor.SavedUrl).ToString();

			if (cc.InUpdate)
			{
				cc.Enabled = _viewModel.CanUnlinkMicroContents(selProject);
				return true;
			}

			_viewModel.RemoveLinkedMicroContents(cc, selProject);
			return true;
		}

		/// <summary>
		/// With no value, the selected root is unlinked and its new body comes from the response
		/// editor's unlinked XML. With a Tuple value, either the given node or every root linked to
		/// the given file is unlinked.
		/// </summary>
		protected bool OnMicroContentUnlinkCommand(CommandContext cc)
		{
			if (cc.Value == null) //unlink selected micro content
			{
				var mc = _viewModel?.GetRootMicroContentNode(cc);

				if (cc.InUpdate)
				{
					cc.Enabled = _viewModel.CanUnlinkMicroContent(mc);
					cc.Visible = cc.Enabled;
					return true;
				}

				var newResponseBody = _microContentResponseEditorWrapper.GetUnlinkedXml(mc);
				_viewModel.UnlinkMicroContent(cc, mc, newResponseBody);
			}
			else //unlink micro contents linked to the given selProject or a certain micro content
			{
				string selProject = null;
				MicroContentNode mc;
				var toUnlink = cc.Value as Tuple<IUrl, string, MicroContentNode>;

				if (toUnlink != null && toUnlink.Item1 != null)
					selProject = toUnlink.Item1.ToUrl().ToRelativeFile(Editor.SavedUrl).ToString();

				mc = toUnlink?.Item3;

				if (cc.InUpdate)
				{
					if (mc != null)
					{
						cc.Enabled = _viewModel.CanUnlinkMicroContent(mc);
					}
					else
					{
						cc.Enabled = _viewModel.CanUnlinkMicroContents(selProject);
					}
					return true;
				}

				var xmlBody = toUnlink?.Item2;

				var list = new Dictionary<MicroContentNode, string>();
				// A specific node in the tuple takes precedence over the file path.
				foreach (var mcnode in (mc != null) ? new MicroContentNode[] { mc } : _viewModel.GetLinkedNodes(selProject))
				{
					// Each linked content is loaded with the optional XML data from the tuple,
					// with relative links updated, and with that node's conditions, variables and
					// stylesheets. All results are then applied in a single UnlinkMicroContents
					// call.
					var doc = MicroContentHelper.LoadLink(
						Editor.BaseUrl,
						mcnode.LinkTo,
						new MicroContentHelper.LoadLinkOptions
						{
							Data = xmlBody,
							UpdateRelativeLinks = true,
							ConditionTagExpression = mcnode.ConditionTagExpression,
							VariablesOverride = mcnode.VariablesOverride,
							Stylesheets = mcnode.Stylesheets,
							OnlyLocalStylesheets = mcnode.OnlyLocalStylesheets
						},
						new ChangeTracker(null),
						EditorHelper.XmlDocumentLoader).Document;
					list.Add(mcnode, doc.OuterXml);
				}
				_viewModel.UnlinkMicroContents(cc, list);
			}
			return true;
		}

		/// <summary>
		/// Three modes. With no value, the selected root is linked to a path picked in a dialog. A
		/// Tuple&lt;string, IUrl&gt; links every root with that phrase to the file. A
		/// Tuple&lt;MicroContentNode, string&gt; links that node to the given link.
		/// </summary>
		protected bool OnMicroContentLinkCommand(CommandContext cc)
		{
			if (cc.Value == null)
			{
				//link selected micro content to a given link
				var mc = _viewModel?.GetRootMicroContentNode(cc);
				if (cc.InUpdate)
				{
					cc.Enabled = _viewModel.CanLinkMicroContent(mc);
					cc.Visible = cc.Enabled;
					return true;
				}

				var link = SelectLink(mc);
				if (link != null)
				{
					_viewModel.LinkMicroContent(cc, mc, link);
				}
			}
			else
			{
				//link all micro contents to a file
				var toLink = cc.Value as Tuple<string, IUrl>;
				if (toLink != null)
				{
					var phrase = toLink.Item1;
					var file = toLink.Item2;

					_microContentTree.Focus();
					if (cc.InUpdate)
					{
						cc.Enabled = _viewModel.CanLinkMicroContent(phrase);
						cc.Visible = cc.Enabled;
						return true;
					}

					// Links are always stored relative to the saved file.
					_viewModel.LinkMicroContent(cc, phrase, file.ToUrl().ToRelativeFile(Editor.SavedUrl).ToString());
				}
				else
				{
					var values = cc.Value as Tuple<MicroContentNode, string>;
					var mc = values?.Item1;
					var link = values?.Item2;

					if (cc.InUpdate)
					{
						cc.Enabled = _viewModel.CanLinkMicroContent(mc);
						cc.Visible = cc.Enabled;
						return true;
					}

					if (mc != null)
					{
						_viewModel.LinkMicroContent(cc, mc, link);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Opens the active root's link target, made absolute against the saved file, in the
		/// primary editor.
		/// </summary>
		protected bool OnMicroContentOpenLinkCommand(CommandContext cc)
		{
			var node = _viewModel.ActiveContentNode;
			if (cc.InUpdate)
			{
				cc.Enabled = _viewModel.CanOpenLinkMicroContent(node);
				return true;
			}

			TELTATRO.AppKit.Application.Shared.PrimaryEditor.OpenEditorForUrl(GetFullUrl(node.LinkTo));

			return true;
		}

		/// <summary>
		/// Same modes as linking a single node: with no value the new target is picked in a dialog,
		/// otherwise it comes from the tuple.
		/// </summary>
		protected bool OnMicroContentSelectNewLinkCommand(CommandContext cc)
		{
			if (cc.Value == null)
			{
				var mc = _viewModel?.GetRootMicroContentNode(cc);

				if (cc.InUpdate)
				{
					cc.Enabled = _viewModel.CanSelectNewLinkMicroContent(mc);
					cc.Visible = cc.Enabled;
					return true;
				}

				var newSelection = SelectLink(mc);
				if (newSelection != null)
				{
					_viewModel.LinkMicroContent(cc, mc, newSelection);
				}
			}
			else
			{
				var values = cc.Value as Tuple<MicroContentNode, string>;
				var mc = values?.Item1;
				var link = values?.Item2;

				if (cc.InUpdate)
				{
					cc.Enabled = _viewModel.CanSelectNewLinkMicroContent(mc);
					return true;
				}

				if (mc != null)
				{
					_viewModel.LinkMicroContent(cc, mc, link);
				}
			}
			return true;
		}
#endregion
		/// <summary>
		/// Enabled only during an inline edit with a selected item. The formatted variable replaces
		/// the text box selection and the caret is placed after it. With "Hello World", "World"
		/// selected (start 6, length 5) and an 8-character value, removal gives "Hello ", insertion
		/// happens at 6, and the caret ends at 14.
		/// </summary>
		private bool OnInsertVariableCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = IsEditing && _microContentTree?.SelectedItem != null;
				cc.ToolTipText = S.Get(170, "Select and add a variable to the phrase");
				return true;
			}

			using (var varSel = new SelectVariableDialog())
			{
				varSel.ShowPrintRelatedVariables = false;
				varSel.Project = RootEditor.GetCurrentProject();
				TextBox txt = FindChild<TextBox>(ContainerFromItemRecursive(_microContentTree.ItemContainerGenerator, _microContentTree.SelectedItem), "txtPhrase");

				if (varSel.Run(Editor) == System.Windows.Forms.DialogResult.OK)
				{
					var value = VariableFormatter.FormatTextVariable(varSel.Selected);
					int selectionStart = txt.SelectionStart;
					int selectionLength = txt.SelectionLength;

					if (selectionLength > 0)
						txt.Text = txt.Text.Remove(selectionStart, selectionLength);

					txt.Text = txt.Text.Insert(selectionStart, value);
					txt.SelectionStart = selectionStart + value.Length;

					VariableManager.Instance.AddToRecent(varSel.Selected);
				}

				// Focus returns to the phrase box whether or not a variable was chosen, so the
				// edit stays open.
				txt.Focus();
			}

			return true;
		}

		private bool OnShowVariablesCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = true;
				cc.Checked = EvaluateVariables;
				cc.ToolTipText = S.Get(171, "Show or hide variable definitions in phrases");
				return true;
			}

			// The change callback stores the new value in the registry.
			EvaluateVariables = !EvaluateVariables;
			return true;
		}

		private bool OnTreeExpandAllCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.ToolTipText = S.Get(172, "Expand all phrases");
				cc.Enabled = true;
				return true;
			}

			_viewModel.ExpandAll();
			return true;
		}

		private bool OnTreeCollapseAllCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.ToolTipText = S.Get(173, "Collapse all phrases");
				cc.Enabled = true;
				return true;
			}

			_viewModel.CollapseAll();
			return true;
		}

		private bool OnViewToggleSortPhraseCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = true;
				cc.Checked = _viewModel.IsNodesSorted;
				cc.ToolTipText = _viewModel.IsNodesSorted ? cc.Command.CheckedToolTipText : cc.Command.ToolTipText;
				return true;
			}

			// Sorting also disables moving, dragging and the selected-parent naming for new roots.
			_viewModel.IsNodesSorted = !_viewModel.IsNodesSorted;
			return true;
		}

		private bool OnViewToggleShowConditionsCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = true;
				cc.Checked = ShowConditions;
				cc.ToolTipText = ShowConditions ? cc.Command.CheckedToolTipText : cc.Command.ToolTipText;
				return true;
			}

			ShowConditions = !ShowConditions;
			return true;
		}

		private bool OnEditMoveUpCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				// The cast yields null for alternatives, so moving is only enabled for roots. It
				// also needs a visible root before this one; FindVisibleNodeIndex returns -1 when
				// there is none, for example when the filter hides the rest.
				var node = _viewModel?.GetMicroContentNode(cc) as MicroContentNode;
				cc.Enabled = (_viewModel.IsNodesSorted == false) &&
					(node != null) &&
					(_viewModel.FindVisibleNodeIndex(_viewModel.Nodes.IndexOf(node), _viewModel.Nodes, MicroContentEditorViewModel.SearchDirection.Previous) != -1);
				return true;
			}
			_viewModel.MoveUp(cc);
			return true;
		}

		private bool OnEditMoveDownCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				var node = _viewModel?.GetMicroContentNode(cc) as MicroContentNode;
				cc.Enabled = (_viewModel.IsNodesSorted == false)
					&& (node != null)
					&& (_viewModel.FindVisibleNodeIndex(_viewModel.Nodes.IndexOf(node), _viewModel.Nodes, MicroContentEditorViewModel.SearchDirection.Next) != -1);
				return true;
			}

			_viewModel.MoveDown(cc);
			return true;
		}

		private bool OnMakeRootCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				// Only a node with a parent, that is an alternative, can be promoted.
				cc.Enabled = _viewModel?.SelectedNode?.IParentNode != null;
				return true;
			}

			_viewModel.MakeRoot(cc);
			return true;
		}

		/// <summary>
		/// Deferred so the container of a newly added node exists before editing starts; the whole
		/// text is selected.
		/// </summary>
		void StartPhraseEditing()
		{
			OnRenderCompleted(() =>
			{
				StartPhraseEditing(TextSelection.SelectAll());
			});
		}

		/// <summary>
		/// Setting IsEditing switches the item to its text box at once. A further Loaded-priority
		/// dispatch then finds the box, focuses it and applies the selection, where a negative
		/// length selects everything.
		/// </summary>
		void StartPhraseEditing(TextSelection textSelection)
		{
			IsEditing = true;

			OnRenderCompleted(delegate ()
			{
				var txt = GetPhraseTextBox();

				if (txt != null && textSelection != null)
				{
					txt.Focus();
					if (textSelection.Length < 0)
					{
						txt.SelectAll();
					}
					else
					{
						txt.SelectionStart = textSelection.Start;
						txt.SelectionLength = textSelection.Length;
					}
				}
			});
		}

		/// <summary>
		/// Returns null when not editing, or when the selected item's container or its "txtPhrase"
		/// box has not been generated.
		/// </summary>
		TextBox GetPhraseTextBox()
		{
			if (!IsEditing)
				return null;

			return FindChild<TextBox>(ContainerFromItemRecursive(_microContentTree.ItemContainerGenerator, _microContentTree.SelectedItem), "txtPhrase");
		}

		static void EvaluateVariablesChangedHandler(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			var host = dependencyObject as MicroContentEditorView;
			if (host != null)
				host.Editor.Registry.Set("EvaluateVariables", (bool)e.NewValue);
		}

		private static void ShowConditionsChangedHandler(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			var host = dependencyObject as MicroContentEditorView;
			if (host != null)
				host.Editor.Registry.Set("ShowConditions", (bool)e.NewValue);
		}

		/// <summary>
		/// Switches the main grid between side-by-side and stacked layouts. The size being given up
		/// is saved in the Tag of each column or row definition so it can be restored when
		/// switching back. Entering vertical saves both column widths, sets the left column to
		/// star, restores the saved row heights and sets the right column to Auto. Leaving saves
		/// the row heights, restores the column widths and sets the bottom row to Auto.
		/// </summary>
		private static void VerticalModeChangedHandler(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			var host = dependencyObject as MicroContentEditorView;
			if (host != null)
			{
				bool isVertical = (bool)e.NewValue;

				var g = host.mainArea;
				var colLeft = g.ColumnDefinitions[0];
				var rowTop = g.RowDefinitions[0];
				var colRight = g.ColumnDefinitions[2];
				var rowBottom = g.RowDefinitions[2];

				if (isVertical)
				{
					colLeft.Tag = colLeft.Width;
					colRight.Tag = colRight.Width;
					colLeft.Width = new GridLength(1, GridUnitType.Star);
					// On the first switch nothing is stored yet, and the current heights are kept.
					var height = rowTop.Tag as GridLength?;
					if (height != null)
					{
						rowTop.Height = (GridLength)height;
					}
					height = rowBottom.Tag as GridLength?;
					if (height != null)
					{
						rowBottom.Height = (GridLength)height;
					}
					colRight.Width = GridLength.Auto;
				}
				else
				{
					rowTop.Tag = rowTop.Height;
					rowBottom.Tag = rowBottom.Height;

					var lg = colLeft.Tag as GridLength?;
					if (lg != null)
					{
						colLeft.Width = (GridLength)lg;
					}
					var rg = colRight.Tag as GridLength?;
					if (rg != null)
					{
						colRight.Width = (GridLength)rg;
					}
					rowBottom.Height = GridLength.Auto;
				}
			}
		}

		private void LoadSettings()
		{
			// EvaluateVariables defaults to its current property value, while ShowConditions
			// defaults to true. Each assignment fires its change callback, which writes the value
			// back to the registry.
			EvaluateVariables = Editor.Registry.GetBool("EvaluateVariables", EvaluateVariables);
			ShowConditions = Editor.Registry.GetBool("ShowConditions", true);
		}

		/// <summary>
		/// Returns the edited phrase, or null when the dialog is cancelled.
		/// </summary>
		private string ShowMicroContentPhraseDialog(MicroContentPhraseDialog.DialogMode mode, string phrase)
		{
			var dialog = new MicroContentPhraseDialog(mode, RootEditor.GetCurrentProject());
			dialog.Owner = System.Windows.Application.Current.MainWindow;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dialog.MicroContentPhrase = phrase;
			dialog.ParentWindow = Editor;
			if (dialog.ShowDialog() != true)
				return null;

			return dialog.MicroContentPhrase;
		}

		private void InitializeStrings()
		{
			// Resource keys are overwritten only if the XAML already defines them.
			if (_dockPanel.Resources.Contains("unlinkedMessage"))
				_dockPanel.Resources["unlinkedMessage"] = S.Get(174, "Add Link");
			if (_dockPanel.Resources.Contains("expandTooltip"))
				_dockPanel.Resources["expandTooltip"] = S.Get(175, "Expand the phrase");
			if (_dockPanel.Resources.Contains("collapseTooltip"))
				_dockPanel.Resources["collapseTooltip"] = S.Get(176, "Collapse the phrase");
			_noResultsFound.Text = S.Get(177, "No results found");
			_filter.ToolTip = S.Get(178, "Filter micro content phrases");
			_filter.CancelToolTip = S.Get(179, "Clear Search Filter");
			MicroContentNewPhrase = S.Get(180, "New Phrase");
		}

		/// <summary>
		/// index is the root's position among MicroContent elements in the file; an index with no
		/// root is ignored.
		/// </summary>
		private void OpenEditorAndSelectUrl(int index, Url selectionUrl)
		{
			MicroContentNode node = _viewModel.GetNodeByIndexInFile(index);
			if (node == null)
				return;

			if (node != _viewModel.ActiveContentNode)
			{
				node.IsSelected = true;
				_microContentResponseEditorWrapper.EditMicroContentResponse(node);
			}

			node.AssociatedResponseEditor.Select(selectionUrl);
		}

		/// <summary>
		/// Always stores a fresh placeholder in _newPhrase. It returns the source phrase plus a
		/// trailing space, so typing continues after it, or the placeholder when there is no source
		/// phrase. With "reset password" selected it returns "reset password ". For a root without
		/// alternatives in alternative mode the source is null, so the placeholder is returned.
		/// </summary>
		private string GetTempNameForNewItem(IMicroContentNode node, bool forAltPhrase)
		{
			string phrase = null;
			if (!forAltPhrase)
			{
				phrase = node?.Phrase;
			}
			else if (node is MicroContentNode mcNode)
			{
				phrase = mcNode.Alternatives.Count > 0 ? mcNode.Alternatives[mcNode.Alternatives.Count - 1].Phrase : null;
			}
			else if (node is MicroContentPhraseNode phraseNode)
			{
				phrase = phraseNode.Phrase;
			}

			_newPhrase = GetUniqueName();

			if (string.IsNullOrEmpty(phrase))
				phrase = _newPhrase;
			else
				phrase += " ";

			return phrase;
		}

		/// <summary>
		/// Uses the localized base name when no phrase has it; otherwise the view model generates a
		/// unique name from the pattern "&lt;base&gt; {0}".
		/// </summary>
		private string GetUniqueName()
		{
			var newPhraseBase = MicroContentNewPhrase;
			var newPhrase = newPhraseBase;

			if (_viewModel.GetModelPhraseIndex(newPhrase) != -1)
			{
				newPhrase = _viewModel.GenerateUniqueName(MicroContentNewPhrase + " {0}");
			}

			return newPhrase;
		}

		/// <summary>
		/// The menu is rebuilt each time it opens. Make Root appears only for alternatives, and
		/// Link versus Unlink, Select New Link and Open Link depend on whether the active root has
		/// a link. It is attached to the control and opened straight away.
		/// </summary>
		private void BuildContextMenu(FrameworkElement control)
		{
			var cm = Command.NewContextMenuStrip(this);

			new MicroContentNewPhraseCommand().AddTo(this, cm);
			new MicroContentAddPhraseCommand().AddTo(this, cm);
			Command.AddSeparatorTo(cm);

			new MicroContentEditPhraseCommand().AddTo(this, cm);
			new MicroContentRemovePhraseCommand().AddTo(this, cm);

			if (_viewModel?.SelectedNode?.IParentNode != null)
			{
				Command.AddSeparatorTo(cm);
				new MicroContentMakeRootCommand().AddTo(this, cm);
			}

			if (SelectedRootNode != null)
			{
				Command.AddSeparatorTo(cm);
				if (string.IsNullOrEmpty(SelectedRootNode.LinkTo))
				{
					new MicroContentLinkCommand().AddTo(this, cm);
				}
				else
				{
					new MicroContentUnlinkCommand().AddTo(this, cm);
					new MicroContentSelectNewLinkCommand().AddTo(this, cm);
					new MicroContentOpenLinkCommand().AddTo(this, cm);
				}
			}

			Command.AddSeparatorTo(cm);
			new EditPropertiesCommand().AddTo(this, cm);

			var result = WpfIntegration.NewContextMenu(cm);

			control.ContextMenu = result;
			result.PlacementTarget = control;
			result.IsOpen = true;
		}

		void OnRenderCompleted(Action action)
		{
			// Loaded priority is below Render, so the action runs after pending layout and
			// rendering, when new item containers exist.
			Dispatcher.InvokeAsync(action, DispatcherPriority.Loaded);
		}

		/// <summary>
		/// The view model learns the new selection first. The response editor then shows the root
		/// for a root, the parent root for an alternative, or nothing otherwise.
		/// </summary>
		private void _microContentTree_SelectedItemChanged(
			object sender,
			RoutedPropertyChangedEventArgs<object> e)
		{
			_viewModel.SelectedNodeChanged((IMicroContentNode)e.NewValue);
			var selected = _viewModel.SelectedNode;
			if (selected is MicroContentNode microContentNode)
			{
				_microContentResponseEditorWrapper.EditMicroContentResponse(microContentNode);
			}
			else if (selected is MicroContentPhraseNode phraseNode)
			{
				if (phraseNode.ParentModel is MicroContentNode mcNode)
				{
					_microContentResponseEditorWrapper.EditMicroContentResponse(mcNode);
				}
				else
				{
					_microContentResponseEditorWrapper.ShowEmptyEditor();
				}
			}
			else
			{
				_microContentResponseEditorWrapper.ShowEmptyEditor();
			}

			// The selection time gives the label click handler its start point, so the click that
			// selected a node does not also start editing.
			_lastClickTime = DateTime.Now;
			RefreshNoResultsFound();

			if (selected != null)
			{
				// Selecting a node other than the one find last activated drops the find state, so
				// the next find starts from the user's choice.
				if (_findState?.LastActiveNode != selected)
				{
					ResetFindState();
				}
			}
		}

		private void _dockPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.WidthChanged)
			{
				VerticalMode = e.NewSize.Width < MinWidthForVerticalMode;
			}
		}

		MicroContentNode SelectedRootNode
		{
			get
			{
				return _viewModel.ActiveContentNode;
			}
		}

		/// <summary>
		/// Returns null for an empty link; otherwise the link is made absolute against the saved
		/// file.
		/// </summary>
		Url GetFullUrl(string link)
		{
			if (string.IsNullOrEmpty(link))
				return null;

			return new Url(link).ToAbsoluteFile(Editor.SavedUrl);
		}

		/// <summary>
		/// The dialog is prefilled with the current link as an absolute URL. The chosen link is
		/// returned relative to the saved file, or null on cancel.
		/// </summary>
		string SelectLink(MicroContentNode node)
		{
			using (MicroContentLinkDialog dialog = new())
			{
				dialog.Project = RootEditor.GetCurrentProject();
				dialog.Owner = System.Windows.Application.Current.MainWindow;
				dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				dialog.HyperlinkProvider = Editor.ServiceProvider as IHyperlinkProvider;
				dialog.MicroContentLink = GetFullUrl(node.LinkTo)?.ToString();

				if (dialog.ShowDialog() != true)
					return null;

				return new Url(dialog.MicroContentLink).ToRelativeFile(Editor.SavedUrl).ToString();
			}
		}

		private void OperationManager_AfterDo(object sender, OperationEventArgs e)
		{
			// Edits made in the response box view get a RestoreTreeSelectionChange carrying the
			// tree path selected at the time.
			if (e.Operation?.Originator is BoxView)
			{
				e.Operation.AddChange(new RestoreTreeSelectionChange(_viewModel, _viewModel.SelectedPath));
			}
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			TELTATRO.AppKit.Application.Shared.PrimaryEditor.OpenEditorForUrl(GetFullUrl(e.Uri.ToString()));
		}

		private void txtPhrase_KeyDown(
			object sender,
			System.Windows.Input.KeyEventArgs e)
		{
			_ignoreEnter = false;
		}

		/// <summary>
		/// Acts on key release, not press. Return commits the edit and Escape cancels it, unless
		/// _ignoreEnter was set.
		/// </summary>
		private void txtPhrase_KeyUp(
			object sender,
			System.Windows.Input.KeyEventArgs e)
		{
			if (_ignoreEnter)
			{
				_ignoreEnter = false;
				return;
			}

			if (e.Key == Key.Escape || e.Key == Key.Return)
			{
				if (e.Key == Key.Return)
					FinishEditing(sender);
				else
					CancelEditing(sender);
			}
		}

		private void txtPhrase_LostKeyboardFocus(
			object sender,
			KeyboardFocusChangedEventArgs e)
		{
			// Focus leaving WPF for another window (NewFocus null) keeps the edit; the ElementHost's Leave ends it through LostFocus
			if (e.NewFocus == _insertVariableButton || e.NewFocus == null)
				return;

			// Focus moving to a find-in-files next, previous or replace button is sent back to the
			// phrase box, so the edit survives that command. Any other target commits the edit.
			var button = e.NewFocus as Button;
			if (button != null)
			{
				var cc = button.Command as WpfCommandContext;
				if (cc != null)
				{
					if (cc.Command is ToolsFindNextInFilesCommand ||
						cc.Command is ToolsFindPreviousInFilesCommand ||
						cc.Command is ToolsReplaceNextInFilesCommand)
					{
						(sender as TextBox).Focus();
						return;
					}
				}
			}

			FinishEditing(sender);
		}

		private void txtPhrase_LostFocus(object sender, RoutedEventArgs e)
		{
			// If LostKeyboardFocus already finished the edit, IsEditing is false and this second
			// call returns at once.
			FinishEditing(sender);
		}

		/// <summary>
		/// IsEditing is cleared before anything else, so focus-loss handlers that fire during the
		/// cancel return early. A newly added phrase gets its placeholder name. In every case
		/// UpdateTarget then reloads the bound source value, discarding the typed text.
		/// </summary>
		void CancelEditing(object sender)
		{
			if (!IsEditing)
				return;

			var binding = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
			IsEditing = false;

			if (!string.IsNullOrEmpty(_newPhrase))
			{
				var mcNode = binding.DataItem as IMicroContentNode;
				if (mcNode != null)
				{
					_viewModel.EditPhrase(mcNode, _newPhrase);
				}
			}

			binding.UpdateTarget();

			_newPhrase = null;
		}

		/// <summary>
		/// Blank or whitespace text is treated as a cancel and an error is reported. A non-blank
		/// value goes through validation only if the binding holds unsaved text.
		/// </summary>
		void FinishEditing(object sender)
		{
			if (!IsEditing)
				return;

			var txtbox = sender as TextBox;
			if (string.IsNullOrWhiteSpace(txtbox.Text))
			{
				this.CancelEditing(txtbox);
				ShowError(S.Get(181, "Phrases cannot be empty."), warning: false);
				return;
			}

			var binding = txtbox.GetBindingExpression(TextBox.TextProperty);
			IsEditing = false;
			if (binding.IsDirty)
			{
				SetPhraseWithValidation(txtbox, binding);
			}

			_newPhrase = null;
		}

		/// <summary>
		/// The trimmed text is accepted if it equals the current phrase ignoring case, which allows
		/// case-only renames, or if no other phrase uses it. For a new phrase built from "reset
		/// password" with text "reset password ", trimming gives "reset password", which differs
		/// from "reset password " and already exists. The new node therefore takes the placeholder
		/// and an error is shown. An existing node reverts instead.
		/// </summary>
		void SetPhraseWithValidation(TextBox txt, BindingExpression binding)
		{
			if (binding.DataItem is IMicroContentNode mcNode)
			{
				var phrase = txt.Text.Trim();

				var isUnique = string.Compare(phrase, mcNode.Phrase, StringComparison.InvariantCultureIgnoreCase) == 0
					|| _viewModel.GetModelPhraseIndex(phrase) == -1;

				if (!isUnique)
				{
					if (!string.IsNullOrEmpty(_newPhrase))
					{
						_viewModel.EditPhrase(mcNode, _newPhrase);
					}
					else
					{
						binding.UpdateTarget();
					}
				}
				else
				{
					_viewModel.EditPhrase(mcNode, phrase);
				}

				if (!isUnique)
					ShowError(string.Format(S.Get(182, "The phrase \"{0}\" is not unique."), phrase), warning: false);
			}
		}

		/// <summary>
		/// With a filter active, the message is cleared once something is selected. It is set when
		/// the tree still has items but nothing selected.
		/// </summary>
		void RefreshNoResultsFound()
		{
			if (string.IsNullOrEmpty(Filter))
				return;

			if (NoResultsFound && _microContentTree.SelectedValue != null)
			{
				NoResultsFound = false;
				return;
			}

			if (!NoResultsFound && _microContentTree.Items.Count > 0
				&& _microContentTree.SelectedValue == null)
			{
				NoResultsFound = true;
			}
		}

		void ShowError(string msg, bool warning)
		{
			// The report is delayed 50 ms and posted to the UI context, so it is raised after the
			// current focus or key handler has returned.
			Task.Delay(50).ContinueWith((_) =>
			{
				if (warning)
					UA.ReportWarning(msg);
				else
					UA.ReportException(msg);
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private void txtPhrase_GotFocus(object sender, RoutedEventArgs e)
		{
			var txt = sender as TextBox;
			// While a placeholder is pending, focusing the box replaces the bound text with that
			// placeholder.
			if (!string.IsNullOrEmpty(_newPhrase))
				txt.Text = _newPhrase;
		}

		private void lblPhrase_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// A double click cancels the delayed edit scheduled by the previous click's release.
			if (e.ClickCount == 2 && _cancelStartEditing != null)
			{
				_cancelStartEditing.Cancel();
				_cancelStartEditing.Dispose();
				_cancelStartEditing = null;
			}
		}

		/// <summary>
		/// Edit on slow second click. Selecting at t=0 and releasing over the label at t=800 ms
		/// exceeds 500 ms, so editing is scheduled for t=1300 unless a double click cancels it. A
		/// release at t=300 schedules nothing. Every release restarts the timer.
		/// </summary>
		private void lblPhrase_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_lastClickTime != DateTime.MinValue)
			{
				var result = DateTime.Now.Subtract(_lastClickTime);

				if (result.TotalMilliseconds > 500)
				{
					_cancelStartEditing = new CancellationTokenSource();
					var token = _cancelStartEditing.Token;
					Task.Delay(500, token).ContinueWith((_) =>
					{
						if (!token.IsCancellationRequested)
						{
							StartPhraseEditing();

							_cancelStartEditing.Dispose();
							_cancelStartEditing = null;
						}
					},
					token,
					TaskContinuationOptions.None,
					TaskScheduler.FromCurrentSynchronizationContext());
				}
			}
			_lastClickTime = DateTime.Now;
		}

		static T FindParent<T>(DependencyObject child) where T : DependencyObject
		{
			// Walks up the visual tree and returns the nearest ancestor of type T, or null at the
			// root.
			var parent = VisualTreeHelper.GetParent(child);
			if (parent == null)
				return null;

			if (!(parent is T))
				return FindParent<T>(parent);

			return parent as T;
		}

		/// <summary>
		/// Tree view items have their own nested generators, so the search descends level by level.
		/// Only realized containers are found; items under unrealized or virtualized parents yield
		/// null.
		/// </summary>
		static TreeViewItem ContainerFromItemRecursive(ItemContainerGenerator root, object item)
		{
			if (root == null)
				return null;

			var treeViewItem = root.ContainerFromItem(item) as TreeViewItem;
			if (treeViewItem != null)
				return treeViewItem;
			foreach (var subItem in root.Items)
			{
				treeViewItem = root.ContainerFromItem(subItem) as TreeViewItem;
				var search = ContainerFromItemRecursive(treeViewItem?.ItemContainerGenerator, item);
				if (search != null)
					return search;
			}
			return null;
		}

		/// <summary>
		/// Depth-first search by element name. An element of type T whose name does not match is
		/// skipped without searching its children. A null parent or an empty name returns null.
		/// </summary>
		static T FindChild<T>(DependencyObject parent, string name) where T : DependencyObject
		{
			if (parent == null || string.IsNullOrEmpty(name))
				return null;

			T foundChild = null;

			int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < childrenCount; i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i);

				if (child is T potentialChild)
				{
					if (!(child is FrameworkElement childElement && childElement.Name == name))
						continue;

					foundChild = potentialChild;
					break;
				}
				else
				{
					foundChild = FindChild<T>(child, name);

					if (foundChild != null)
						break;
				}
			}

			return foundChild;
		}


		private void _microContentTree_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Shift+Tab moves focus to the previous element itself and marks the key handled.
			if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift) && e.Key == Key.Tab)
			{
				var focusedUiElement = Keyboard.FocusedElement;
				switch (focusedUiElement)
				{
					case UIElement uiElement:
						uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
						e.Handled = true;
						break;
					case ContentElement contentElement:
						contentElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
						e.Handled = true;
						break;
				}
			}
		}

		private void _microContentTree_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			var modifiers = e.KeyboardDevice.Modifiers;
			if (!e.Handled && _viewModel.SelectedNode != null)
			{
				var microContentNode = _viewModel.SelectedNode as MicroContentNode;
				if (microContentNode != null)
				{
					// Without Ctrl, Right expands a collapsed root and Left collapses an expanded
					// one. Otherwise, and for alternatives, the key is left to the tree's default
					// handling.
					if (e.Key == Key.Right && !modifiers.HasFlag(ModifierKeys.Control))
					{
						if (!microContentNode.IsExpanded)
						{
							_viewModel.SelectedNode.IsExpanded = true;
							e.Handled = true;
						}
					}
					if (e.Key == Key.Left && !modifiers.HasFlag(ModifierKeys.Control))
					{
						if (microContentNode.IsExpanded)
						{
							_viewModel.SelectedNode.IsExpanded = false;
							e.Handled = true;
						}
					}
				}
			}
		}

		private Task SearchTextBox_Search(string searchText)
		{
			// Scheduled on the UI synchronization context, so the property writes and UpdateUI run
			// on the UI thread. The message shows only when a non-empty search text matched
			// nothing.
			return Task.Factory.StartNew(() =>
			{
				var filteredCount = _viewModel.Filter(searchText);
				NoResultsFound = filteredCount == 0 && !string.IsNullOrEmpty(searchText);
				Filter = searchText;
				Editor.UpdateUI();
			}, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private void TextBlock_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var element = sender as FrameworkElement;

			if (element != null)
			{
				BuildContextMenu(element);
				e.Handled = true;
			}
		}

		private void _microContentTree_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			_microContentTree.Focus();
		}

		#region Find And Replace
		public IUrl FindUrl { get { return _viewModel.SourceUrl; } }
		public bool SupportsReplace => true;

		/// <summary>
		/// Depends on the part searched last, with All by default, which takes the phrase branch.
		/// Phrase gives the text box selection, or start 0 and length 0 when not editing. Response
		/// gives the response editor's selection, and only for an unlinked root; a linked root
		/// yields null.
		/// </summary>
		public FindSelection GetCurrentFindSelection()
		{
			if (_viewModel?.SelectedNode == null)
				return null;

			var findIn = _findState?.LastFindIn ?? FindIn.All;
			if (findIn.HasFlag(FindIn.Phrase))
			{
				return BuildPhraseSelection();
			}
			else if (findIn.HasFlag(FindIn.Response))
			{
				var node = SelectedRootNode;
				if (string.IsNullOrWhiteSpace(node?.LinkTo))
				{
					return node?.AssociatedResponseEditor?.GetFindAndReplaceable().GetCurrentFindSelection();
				}
			}

			return null;
		}

		public FindSelection Find(FindAndReplaceContext fc)
		{
			if (_viewModel == null || _viewModel.Nodes.Count == 0)
				return null;

			return Find(fc, false);
		}

		public FindSelection FindPrevious(FindAndReplaceContext fc)
		{
			if (_viewModel == null || _viewModel.Nodes.Count == 0)
				return null;

			return Find(fc, true);
		}

		/// <summary>
		/// Full text search is not handled. The find position is restored or rebuilt, and then the
		/// current match is replaced in the phrase through the sequential finder or in the root's
		/// response editor. A phrase replacement writes the finder's new text back to the node.
		/// </summary>
		public void Replace(FindAndReplaceContext fc)
		{
			if (_viewModel == null || _viewModel.Nodes.Count == 0)
			{
				return;
			}

			if (fc.FullTextSearch)
			{
				return;
			}

			var match = InitializeFind(fc, _findState?.Previous ?? false, out var findIn);
			if (findIn == FindIn.None)
			{
				return;
			}

			UpdateFindState(match, findIn);
			if (findIn.HasFlag(FindIn.Phrase))
			{
				_findState.PhraseFinder = _findState.PhraseFinder ?? new SequentialTextFinder();
				if (_findState.PhraseFinder.Replace(_findState.Context, match.Phrase, BuildPhraseSelection()) != null)
				{
					match.Phrase = _findState.PhraseFinder.Text;
				}
			}
			else if (findIn.HasFlag(FindIn.Response))
			{
				_viewModel.GetRootMicroContentNode(match).AssociatedResponseEditor.GetFindAndReplaceable().Replace(_findState.Context);
			}
		}

		/// <summary>
		/// Counts file-level meta tag hits, then each root's phrases, meta tags and response.
		/// </summary>
		public int FindAll(FindAndReplaceContext fc)
		{
			if (_viewModel == null || _viewModel.Nodes.Count == 0)
				return 0;

			if (fc.FullTextSearch)
				return 0;

			int occurrences = 0;

			if (!string.IsNullOrEmpty(_viewModel.MicroContentSet.MetaTagsProps))
				if (MicroContentHelper.TryMetaTagsToDocument(_viewModel.MicroContentSet.MetaTagsProps, out var doc))
				{
					var builder = new MicroContentFileMetaTagsEntryBuilder(FindUrl);
					occurrences += FindReplaceXmlDocument.FindAll(doc, fc, builder);
				}

			foreach (MicroContentNode root in _viewModel.Nodes)
			{
				occurrences += FindAll(fc, root);
			}

			return occurrences;
		}

		/// <summary>
		/// Occurrences are bucketed by phrase into phrase, meta tag and response groups, with
		/// file-level meta tags under the empty key. The auditor approves phrase renames against
		/// the phrases left unchanged. Phrase and meta tag replacements are recorded on a private
		/// operation manager, responses after it, and any recorded changes are wrapped in one
		/// "Replace All" operation.
		/// </summary>
		public int ReplaceAll(FindAndReplaceContext fc, IReadOnlyList<FindSelection> occurrences)
		{
			if (_viewModel == null || _viewModel.Nodes.Count == 0)
				return 0;

			if (fc.FullTextSearch)
				return 0;

			var phraseSelections = new Dictionary<string, List<FindSelection>>();
			var metaTagOccurrences = new Dictionary<string, List<FindSelection>>();
			var responseOccurrences = new Dictionary<string, List<FindSelection>>();

			foreach (var selection in occurrences)
			{
				if (selection.Tag is FindSelectionMicroContentInfo info)
				{
					if (info.PartOfPhrase)
					{
						if (!phraseSelections.TryGetValue(info.Phrase, out var selectionList))
						{
							selectionList = new List<FindSelection>();
							phraseSelections[info.Phrase] = selectionList;
						}

						selectionList.Add(selection);
					}
					else if (info.PartOfMetaTags || info.FileMetaTags)
					{
						var phrase = info.FileMetaTags ? string.Empty : info.Phrase;
						if (!metaTagOccurrences.TryGetValue(phrase, out var selectionList))
						{
							selectionList = new List<FindSelection>();
							metaTagOccurrences[phrase] = selectionList;
						}

						selectionList.Add(selection);
					}
					else
					{
						if (!responseOccurrences.TryGetValue(info.Phrase, out var selectionList))
						{
							selectionList = new List<FindSelection>();
							responseOccurrences[info.Phrase] = selectionList;
						}

						selectionList.Add(selection);
					}
				}
			}

			// Every node in All is registered, either as a phrase to transform or as a fixed
			// phrase the transformations have to respect.
			var auditor = new ReplacePhrasesAuditor();
			var phrasesToReplace = new Dictionary<string, IMicroContentNode>();
			foreach (var node in _viewModel.All)
			{
				if (phraseSelections.TryGetValue(node.Phrase, out var selections))
				{
					auditor.AddTransformation(fc, node.Phrase, selections);
					phrasesToReplace[node.Phrase] = node;
				}
				else
				{
					auditor.AddImmutablePhrase(node.Phrase);
				}
			}

			var metaTagsToReplace = new Dictionary<string, MicroContentNode>();
			foreach (var node in _viewModel.Nodes)
			{
				if (metaTagOccurrences.ContainsKey(node.Phrase))
				{
					metaTagsToReplace[node.Phrase] = node;
				}
			}

			var responsesToReplace = new Dictionary<string, MicroContentNode>();
			foreach (var node in _viewModel.Nodes)
			{
				if (responseOccurrences.ContainsKey(node.Phrase))
				{
					responsesToReplace[node.Phrase] = node;
				}
			}

			var topOps = MicroContentEditor.OperationManager;
			// Changes made below are collected here rather than on the editor's manager. The
			// finally block restores the original manager even if a replacement throws.
			var opManager = new OperationManager(MicroContentEditor);

			var totalOccurrences = 0;
			try
			{
				_viewModel.OperationManager = opManager;

				foreach (var phrase in auditor.GetApprovedTransformations())
				{
					var replacer = new SelectionSensitiveTextReplacer(phrase);
					var replaced = replacer.ReplaceAll(fc, phraseSelections[phrase], null);
					totalOccurrences += replaced;
					if (replaced > 0)
					{
						phrasesToReplace[phrase].Phrase = replacer.Text;
						// After a rename, the stored phrase in every related selection is updated
						// so later steps and the caller see the new phrase. The dictionaries keep
						// their old keys, which still match each other.
						foreach (var sel in phraseSelections[phrase])
						{
							if (sel.Tag is FindSelectionMicroContentInfo info)
							{
								info.Phrase = replacer.Text;
							}
						}

						if (metaTagOccurrences.TryGetValue(phrase, out var metaTagsSelections))
						{
							foreach (var sel in metaTagsSelections)
							{
								if (sel.Tag is FindSelectionMicroContentInfo info)
								{
									info.Phrase = replacer.Text;
								}
							}
						}

						if (responseOccurrences.TryGetValue(phrase, out var responseSelections))
						{
							foreach (var sel in responseSelections)
							{
								if (sel.Tag is FindSelectionMicroContentInfo info)
								{
									info.Phrase = replacer.Text;
								}
							}
						}
					}
				}

				// Meta tag replacement runs only for the regular expression find type.
				if (fc.Type == FindAndReplaceType.RegularExpression)
				{
					if (metaTagOccurrences.TryGetValue(string.Empty, out var fileMetaTagsSelections))
					{
						MicroContentHelper.TryMetaTagsToDocument(_viewModel.MetaTagsProps, out var metaTagsDocumentToModify);

						if (metaTagsDocumentToModify != null)
						{
							var replaced = FindReplaceXmlDocument.ReplaceAll(metaTagsDocumentToModify, fc, fileMetaTagsSelections, out var updatedMetaTagsDocument).Count(x => x.HasChanges);
							if (replaced > 0)
							{
								_viewModel.MetaTagsProps = updatedMetaTagsDocument.DocumentElement.InnerXml;
								totalOccurrences += replaced;
							}
						}
					}

					foreach (var pair in metaTagOccurrences.Where(x => x.Key != string.Empty))
					{
						var metaTagsSelections = pair.Value;
						var node = metaTagsToReplace[pair.Key];
						var doc = GetMetaTagsDocument(node);

						if (doc == null)
							continue;

						var list = FindReplaceXmlDocument.ReplaceAll(doc, fc, metaTagsSelections, out var updatedDocument);
						if (updatedDocument == null)
							continue;

						var replaced = list.Count(x => x.HasChanges);
						if (replaced == 0)
							continue;

						node.UpdateMetaTags(updatedDocument.DocumentElement);
						totalOccurrences += replaced;
					}
				}
			}
			finally
			{
				_viewModel.OperationManager = topOps;
			}

			// Responses are replaced after the phrase step, and linked roots are skipped. An open
			// response editor does its own replace with its operation manager swapped to the
			// private one. Without an editor, the stored XML is parsed, replaced and written back
			// with UpdateTopic.
			foreach (var pair in responseOccurrences)
			{
				var responseSelections = pair.Value;
				var node = responsesToReplace[pair.Key];
				if (string.IsNullOrWhiteSpace(node.LinkTo))
				{
					if (node.AssociatedResponseEditor != null)
					{
						var findAndReplaceable = node.AssociatedResponseEditor.GetFindAndReplaceable();

						if (findAndReplaceable != null)
						{
							try
							{
								node.AssociatedResponseEditor.OperationManager = opManager;
								totalOccurrences += findAndReplaceable.ReplaceAll(fc, responseSelections);
							}
							finally
							{
								node.AssociatedResponseEditor.OperationManager = topOps;
							}
						}
					}
					else
					{
						var doc = GetResponseDocument(node);

						if (doc != null)
						{
							if (fc.Type == FindAndReplaceType.RegularExpression)
							{
								var list = FindReplaceXmlDocument.ReplaceAll(doc, fc, responseSelections, out var updatedDocument);
								if (updatedDocument != null)
								{
									var replaced = list.Count(x => x.HasChanges);
									if (replaced != 0)
									{
										node.UpdateTopic(updatedDocument);
										totalOccurrences += replaced;
									}
								}
							}
							else
							{
								var replaced = FindReplaceAllText.ReplaceAllInXml(fc, doc, responseSelections, null);
								if (replaced != 0)
								{
									node.UpdateTopic(doc);
									totalOccurrences += replaced;
								}
							}
						}
					}
				}
			}

			// Nothing is added to undo history when no change was recorded.
			if (opManager.UndoableOperations.Count > 0)
			{
				var operation = topOps.StartOperation(S.Get(212, "Replace All"));
				operation.AddChange(new DelegateChange(opManager));
				operation.Run();
			}

			return totalOccurrences;
		}

		public bool Matches(FindAndReplaceContext fc, FindSelection sel)
		{
			if (fc.FullTextSearch)
			{
				return false;
			}

			var node = _viewModel?.SelectedNode;
			if (node == null)
				return false;

			var findIn = _findState?.LastFindIn ?? FindIn.All;
			if (findIn.HasFlag(FindIn.Phrase))
			{
				// Checks the same part that GetCurrentFindSelection reports: the selected node's
				// phrase, or the unlinked root's response editor.
				return SequentialTextFinder.Matches(fc, node.Phrase, sel);
			}
			else if (findIn.HasFlag(FindIn.Response))
			{
				var rootNode = SelectedRootNode;
				if (string.IsNullOrWhiteSpace(rootNode?.LinkTo))
				{
					var findAndReplaceable = rootNode.AssociatedResponseEditor?.GetFindAndReplaceable();
					if (findAndReplaceable != null)
					{
						return findAndReplaceable.Matches(fc, sel);
					}
				}
			}

			return false;
		}

		public bool OpenForFullTextSearch(FindAndReplaceContext fc)
		{
			return false;
		}

		public void SetStartFindSelection()
		{
		}

		/// <summary>
		/// If the start node has no part left to search, the search jumps to the next matching
		/// node. When the walk comes back to where it began without a hit, the state is reset so
		/// the next call starts over.
		/// </summary>
		FindSelection Find(FindAndReplaceContext fc, bool previous)
		{
			var match = InitializeFind(fc, previous, out var findIn);
			if (match == null)
				return null;

			if (findIn == FindIn.None)
				match = NextMatchNode(match, out findIn);

			var result = Find(match, findIn);
			if (result != null)
				return result;

			ResetFindState();

			return null;
		}

		/// <summary>
		/// Searches the phrase, then the response, then moves to the next matching node, recursing
		/// after each step. NextMatchNode yields null after a full wrap, and that call then returns
		/// null.
		/// </summary>
		FindSelection Find(IMicroContentNode node, FindIn findIn)
		{
			FindSelection result = null;
			UpdateFindState(node, findIn);

			if (node == null)
				return result;

			if (findIn.HasFlag(FindIn.Phrase))
			{
				// The node is recorded as activated by find before it is selected, so the
				// selection change handler keeps the find state.
				if (!node.IsSelected)
				{
					_findState.LastActiveNode = node;
					node.IsSelected = true;
				}

				_findState.PhraseFinder = _findState.PhraseFinder ?? new SequentialTextFinder();
				result = _findState.PhraseFinder.Find(_findState.Context, node.Phrase, BuildPhraseSelection(), _findState.Previous);

				HighlightInPhrase(result);

				if (result != null)
					return result;

				// Clearing the Phrase bit makes the recursive call move on to the response, or to
				// the next node.
				findIn = findIn & ~FindIn.Phrase;
				return Find(node, findIn);
			}
			else if (findIn.HasFlag(FindIn.Response))
			{
				var rootNode = _viewModel.GetRootMicroContentNode(node);
				if (rootNode != SelectedRootNode)
				{
					_findState.LastActiveNode = rootNode;
					rootNode.IsSelected = true;
					_microContentResponseEditorWrapper.EditMicroContentResponse(rootNode);
				}

				var findableEditor = rootNode.AssociatedResponseEditor.GetFindAndReplaceable();
				result = _findState.Previous ? findableEditor?.FindPrevious(_findState.Context) : findableEditor?.Find(_findState.Context);

				// A response hit commits any open phrase edit, since the hit is shown in the
				// response editor.
				if (result != null)
				{
					FinishEditing();
					return result;
				}

				findIn = findIn & ~FindIn.Response;
				return Find(node, findIn);
			}

			node = NextMatchNode(node, out findIn);
			return Find(node, findIn);
		}

		void HighlightInPhrase(FindSelection res)
		{
			if (res == null)
				return;

			// Deferred until after rendering so the node's text box exists before the hit is
			// selected in it.
			OnRenderCompleted(() =>
			{
				StartPhraseEditing(new TextSelection(res.Start, res.Length));
			});
		}

		/// <summary>
		/// Captures the inline box's selection as the finder's starting point; with no edit it is
		/// start 0, length 0.
		/// </summary>
		FindSelection BuildPhraseSelection()
		{
			var sel = new FindSelection();
			var txtbox = GetPhraseTextBox();

			if (txtbox != null)
			{
				sel.Start = txtbox.SelectionStart;
				sel.Length = txtbox.SelectionLength;
			}

			return sel;
		}

		/// <summary>
		/// Requested text box selection; a length of -1 means select all.
		/// </summary>
		private class TextSelection
		{
			public TextSelection(int start, int length)
			{
				Start = start;
				Length = length;
			}
			public int Start { get; }
			public int Length { get; }

			public static TextSelection SelectAll()
			{
				return new TextSelection(0, -1);
			}
		}
		/// <summary>
		/// One search session. InitializeFindState keeps it only while the context object, its
		/// version, the direction and the active node are all unchanged.
		/// </summary>
		private class FindState
		{
			public FindState(FindAndReplaceContext fc, bool previous, IMicroContentNode initialNode)
			{
				Context = fc;
				SavedVersion = fc.Version;
				Previous = previous;
				InitialNode = initialNode;
				LastActiveNode = initialNode;
			}

			public FindAndReplaceContext Context { get; }
			public uint SavedVersion { get; }
			public bool Previous { get; }
			public IMicroContentNode InitialNode { get; }
			public IMicroContentNode LastActiveNode { get; set; }
			public IMicroContentNode LastFindNode { get; set; }
			public FindIn LastFindIn { get; set; }
			public SequentialTextFinder PhraseFinder { get; set; }
		}

		// returns the next available match depending on the search direction and the results
		// from the last evocation of the method (pure implementation of GetCurrent/GetNext pattern)
		IMicroContentNode NextMatchNode(IMicroContentNode start, out FindIn findIn)
		{
			// A node path is (root index, alternative index), where -1 stands for the root's own
			// phrase. With roots A (alternatives a0, a1) and B (none), going forward from a1
			// reaches B, and from B it wraps to A. Going backward from A reaches B, and from B it
			// reaches a1. Alternative 0 steps back to its root.
			findIn = FindIn.None;
			var path = _viewModel.GetNodePath(start);
			int mainNodeId = path.Item1;
			int altNodeId = path.Item2;

			if (!_findState.Previous)
			{
				if (altNodeId == -1)
				{
					if ((start as MicroContentNode).Alternatives.Count > 0)
					{
						altNodeId = 0;
					}
					else
					{
						mainNodeId++;
					}
				}
				else
				{
					var parent = start.IParentNode as MicroContentNode;
					altNodeId++;
					if (altNodeId >= parent.Alternatives.Count)
					{
						mainNodeId++;
						altNodeId = -1;
					}
				}

				if (mainNodeId >= _viewModel.Nodes.Count)
				{
					mainNodeId = 0;
				}
			}
			else
			{
				if (altNodeId == -1)
				{
					mainNodeId--;
					altNodeId = int.MaxValue;
				}
				else
				{
					altNodeId--;
					if (altNodeId < -1)
					{
						mainNodeId--;
						altNodeId = int.MaxValue;
					}
				}

				if (mainNodeId < 0)
				{
					mainNodeId = _viewModel.Nodes.Count - 1;
				}

				if (altNodeId == int.MaxValue)
				{
					int altCount = _viewModel.Nodes[mainNodeId].Alternatives.Count;
					altNodeId = altCount > 0 ? altCount - 1 : -1;
				}
			}

			path = new Tuple<int, int>(mainNodeId, altNodeId);
			// Reaching the initial node's path means a full cycle, so the walk stops with null.
			if (path.Equals(_viewModel.GetNodePath(_findState.InitialNode)))
			{
				return null;
			}

			var newNode = _viewModel.GetNodeFromPath(path);
			findIn = IsMatchNode(newNode);

			if (findIn != FindIn.None)
				return newNode;

			// Nodes with no matching part are skipped by recursing from them.
			return NextMatchNode(newNode, out findIn);
		}

		// returns a combination of flags indicating whether the node is a matching one and how it matches
		FindIn IsMatchNode(IMicroContentNode node)
		{
			// Phrases are matched with the context regex only when the find type is not the
			// regular expression type. A response is checked once per root, and only for an
			// unlinked root. That check happens at the last node of the group in search order: the
			// last alternative going forward, or the root itself going backward.
			var findIn = FindIn.None;
			var fc = _findState.Context;

			if (fc.FullTextSearch)
			{
				return findIn;
			}

			if (fc.Type != FindAndReplaceType.RegularExpression && node.Phrase != null && fc.Regex.IsMatch(node.Phrase))
				findIn |= FindIn.Phrase;

			if (!CanFindInResponse(node, _findState.Previous))
				return findIn;

			MicroContentNode rootNode = _viewModel.GetRootMicroContentNode(node);
			var responseDoc = GetResponseDocument(rootNode);
			if (fc.Type == FindAndReplaceType.RegularExpression)
			{
				// For the regular expression type, the XML document search is used, with -1
				// meaning no hit. Otherwise the regex runs over the document's inner text.
				if (FindReplaceXmlDocument.FindFirst(responseDoc, fc) != -1)
					findIn |= FindIn.Response;
			}
			else if (responseDoc != null && fc.Regex.IsMatch(responseDoc.InnerText))
			{
				findIn |= FindIn.Response;
			}

			return findIn;
		}

		/// <summary>
		/// Phrase hits are counted only for non-regular-expression types, and meta tag hits only
		/// for the regular expression type. Linked roots contribute no response hits. An open
		/// response editor counts its own hits; otherwise the stored XML is searched.
		/// </summary>
		private int FindAll(FindAndReplaceContext fc, MicroContentNode root)
		{
			int occurrences = 0;
			if (fc.Type != FindAndReplaceType.RegularExpression)
			{
				var mcBuilder = new MicroContentPhraseEntryBuilder(FindUrl, fc, root.Phrase);
				occurrences = FindReplaceAllText.FindAll(fc, root.Phrase, mcBuilder).Count;
				foreach (var n in root.Alternatives)
				{
					mcBuilder = new MicroContentPhraseEntryBuilder(FindUrl, fc, n.Phrase);
					occurrences += FindReplaceAllText.FindAll(fc, n.Phrase, mcBuilder).Count;
				}

			}

			if (fc.Type == FindAndReplaceType.RegularExpression)
			{
				var doc = GetMetaTagsDocument(root);
				if (doc != null)
				{
					var builder = new MicroContentMetaTagsEntryBuilder(FindUrl, root.Title, root.Phrase);
					occurrences += FindReplaceXmlDocument.FindAll(doc, fc, builder);
				}
			}

			if (!string.IsNullOrWhiteSpace(root.LinkTo))
			{
				return occurrences;
			}

			if (root.AssociatedResponseEditor != null)
			{
				var findAndReplaceable = root.AssociatedResponseEditor.GetFindAndReplaceable();
				if (findAndReplaceable != null)
				{
					occurrences += findAndReplaceable.FindAll(fc);
				}
			}
			else
			{
				var doc = GetResponseDocument(root);
				if (doc != null)
				{
					if (fc.Type == FindAndReplaceType.RegularExpression)
					{
						var builder = new MicroContentXmlNodeEntryBuilder(FindUrl, root.Title, root.Phrase);
						occurrences += FindReplaceXmlDocument.FindAll(doc, fc, builder);
					}
					else
					{
						var builder = new MicroContentXmlTextEntryBuilder(FindUrl, fc, root.Title, root.Phrase);
						occurrences += FindReplaceAllText.FindAllInXml(fc, doc, builder);
					}
				}
			}

			return occurrences;
		}

		/// <summary>
		/// Resumes from the stored node and part when the state was kept. Otherwise the search
		/// starts at the initial node with whatever parts of it match.
		/// </summary>
		IMicroContentNode InitializeFind(FindAndReplaceContext fc, bool previous, out FindIn findIn)
		{
			findIn = FindIn.None;
			if (_viewModel?.Nodes == null || _viewModel.Nodes.Count == 0)
				return null;

			InitializeFindState(fc, previous);

			findIn = _findState.LastFindIn;
			var match = _findState.LastFindNode;
			if (match == null)
			{
				match = _findState.InitialNode;
				findIn = IsMatchNode(match);
			}
			return match;
		}

		/// <summary>
		/// Keeps the existing state only when nothing it depends on changed. In addition, either
		/// the last hit was in a response with no phrase hit stored, or the text box selection
		/// still equals the last phrase hit. Returns true when a new state was created.
		/// </summary>
		bool InitializeFindState(FindAndReplaceContext fc, bool previous)
		{
			var initialNode = GetInitialFindNode(fc, previous);
			var sel = GetCurrentFindSelection();
			if (_findState != null
				&& _findState.Context == fc
				&& _findState.SavedVersion == fc.Version
				&& _findState.Previous == previous
				&& _findState.LastActiveNode == initialNode)
			{
				if ((
					(_findState.PhraseFinder?.LastFoundSelection == null
					&& _findState.LastFindIn == FindIn.Response)
					|| (_findState.PhraseFinder?.LastFoundSelection != null 
						&& _findState.PhraseFinder.LastFoundSelection.Start == sel.Start
						&& _findState.PhraseFinder.LastFoundSelection.Length == sel.Length)))
				{
					return false;
				}
			}

			_findState = new FindState(fc, previous, initialNode);
			return true;
		}

		void UpdateFindState(IMicroContentNode lastFindNode, FindIn lastFindIn)
		{
			// The phrase finder's position belongs to the old node's phrase, so it is dropped when
			// the node changes.
			if (_findState.LastFindNode != lastFindNode)
				_findState.PhraseFinder = null;
			_findState.LastFindNode = lastFindNode;
			_findState.LastFindIn = lastFindIn;
		}

		void ResetFindState()
		{
			// The context is told to change its editors version before the state is discarded.
			if (_findState != null)
			{
				_findState.Context.ChangeEditorsVersion();
			}
			_findState = null;
		}

		/// <summary>
		/// Starts at the selection. Without one, it starts at the first root going forward, or
		/// going backward at the last node in tree order, which is the last root's last alternative
		/// if it has any.
		/// </summary>
		IMicroContentNode GetInitialFindNode(FindAndReplaceContext fc, bool previous)
		{
			IMicroContentNode initialNode;
			if (_viewModel.SelectedNode != null)
			{
				initialNode = _viewModel.SelectedNode;
			}
			else if (!previous)
			{
				initialNode = _viewModel.Nodes[0];
			}
			else
			{
				initialNode = _viewModel.Nodes[_viewModel.Nodes.Count - 1];
				var lastNode = initialNode as MicroContentNode;
				if (lastNode.Alternatives.Count > 0)
				{
					initialNode = lastNode.Alternatives[lastNode.Alternatives.Count - 1];
				}
			}

			return initialNode;
		}

		bool CanFindInResponse(IMicroContentNode node, bool previous)
		{
			MicroContentNode rootNode = _viewModel.GetRootMicroContentNode(node);

			if (!string.IsNullOrWhiteSpace(rootNode.LinkTo))
				return false;

			// With no alternatives, the root is the whole group and its response can always be
			// searched.
			if (rootNode.Alternatives.Count == 0)
				return true;

			if (!previous)
			{
				return (node == rootNode.Alternatives.Last());
			}
			else
			{
				return (node == rootNode);
			}
		}

		XmlDocument GetResponseDocument(MicroContentNode node)
		{
			// An open editor's live document takes precedence over the stored XML. Empty stored
			// XML gives null; otherwise the result is whatever TryResponseToDocument produces.
			if (node.AssociatedResponseEditor != null)
			{
				return node.AssociatedResponseEditor.TextControl.BoxView.CurrentXmlDocument;
			}

			var xml = node.Response;
			if (string.IsNullOrEmpty(xml))
				return null;

			MicroContentHelper.TryResponseToDocument(xml, out var doc);
			return doc;
		}

		XmlDocument GetMetaTagsDocument(MicroContentNode node)
		{
			// Returns null when the node has no meta tags XML; otherwise the result of parsing it.
			var xml = node.MicroContent.MetaTagsProps;
			if (string.IsNullOrEmpty(xml))
				return null;

			MicroContentHelper.TryMetaTagsToDocument(xml, out var doc);
			return doc;
		}
#endregion
	}
}
