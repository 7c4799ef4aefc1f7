/*
 * Shows a set of micro contents as a two-level tree for an editor: each root node has a phrase and
 * a list of alternative phrases, and every edit becomes an undoable operation. A node is addressed
 * by a pair (root index, alternative index). A root uses -1 in the second slot, and (-1, -1) means
 * no node. Each edit starts an Operation, adds Change objects such as InsertMicroContentChange,
 * records the selection to show after do and undo, and runs it. The OnBefore and OnAfter Do and
 * Undo handlers then restore that selection. Load swaps in a new model and rebinds the same node
 * collection. SaveToMemoryStream writes pending responses and the display order back into the
 * model before serializing. An edit typed right after adding a phrase is merged into the add
 * operation instead of being recorded separately.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit;
using TELTATRO.XmlKit;

#endregion

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// The selection field changes only through SelectedNodeChanged. Setting SelectedPath or a
	/// node's IsSelected here never writes _selectedNode directly.
	/// </summary>
	public class MicroContentEditorViewModel : ViewModelBase
	{
		#region Enum declarations

		/// <summary>
		/// Tells FindVisibleNodeIndex which way to scan for a neighbour that is not hidden by the
		/// filter.
		/// </summary>
		public enum SearchDirection
		{
			Previous,
			Next
		}

		#endregion

		#region Private Fields

		private MicroContentSetModel _microContentSet;
		private MicroContentNodeCollection _nodes;
		private IMicroContentNode _selectedNode;
		/// <summary>
		/// These names are compared with FirstUndo.Name in the private edit methods to detect an
		/// add operation that a following edit should be merged into.
		/// </summary>
		private readonly string AddPhraseOperationName = new MicroContentNewPhraseCommand().OperationName;
		private readonly string AddAlternativeOperationName = new MicroContentAddPhraseCommand().OperationName;
		private readonly string EditOperationName = new MicroContentEditPhraseCommand().OperationName;
		/// <summary>
		/// SortNodes and UnsortNodes share this name, so both directions show under one undo name.
		/// </summary>
		private readonly string SortOperationName = new MicroContentToggleSortPhraseCommand().OperationName;
		private readonly string MoveOperationName = S.Get(289, "Move phrase");


		#endregion

		#region Constructors

		/// <summary>
		/// _nodes is the writable collection that changes mutate, and Nodes is a read-only view
		/// over that same instance. Because Load rebinds _nodes instead of replacing it, Nodes
		/// stays the same object for the lifetime of the view model.
		/// </summary>
		public MicroContentEditorViewModel() : base()
		{
			_microContentSet = new MicroContentSetModel();
			_nodes = new MicroContentNodeCollection(_microContentSet, this);
			Nodes = new ReadOnlyObservableCollection<MicroContentNode>(_nodes);
		}

		#endregion

		#region Public Properties

		public ReadOnlyObservableCollection<MicroContentNode> Nodes { get; }

		/// <summary>
		/// Setting the value it already has does nothing. Setting true on an unsorted list runs
		/// SortNodes, and setting false on a sorted list runs UnsortNodes, so every real change
		/// goes through an undoable operation.
		/// </summary>
		public bool IsNodesSorted
		{
			get
			{
				return _nodes.IsSorted;
			}
			set
			{
				if (!_nodes.IsSorted)
				{
					if (value)
					{
						SortNodes();
					}
				}
				else if (_nodes.IsSorted && !value)
				{
					UnsortNodes();
				}
			}
		}

		public IMicroContentNode SelectedNode
		{
			get
			{
				return _selectedNode;
			}
		}

		/// <summary>
		/// Gives the selected root, or the parent root when an alternative is selected, or null
		/// when nothing is selected.
		/// </summary>
		public MicroContentNode ActiveContentNode
		{
			get
			{
				return GetRootMicroContentNode(SelectedNode);
			}
		}

		/// <summary>
		/// Gets/sets the selection path of the Content Node View.
		/// </summary>
		/// <value>A vertical path in the TreeView, uniquely identifying/pointing 
		/// to a (MicroContent) item, and optionally alternative.</value>
		public Tuple<Int32, Int32> SelectedPath
		{
			get
			{
				return GetNodePath(SelectedNode);
			}
			// A path whose first item is -1 resolves to null and is ignored. This setter can
			// therefore select a node but never clears the selection.
			set
			{
				var node = GetNodeFromPath(value);
				if (node != null)
				{
					node.IsSelected = true;
				}
			}
		}

		/// <summary>
		/// Returns the microContent Model of this view.
		/// </summary>
		/// <value>A MicroContent Model.</value>
		public MicroContentSetModel MicroContentSet
		{
			get
			{
				return _microContentSet;
			}
		}

		public string MetaTagsProps
		{
			get { return MicroContentSet.MetaTagsProps; }
			set
			{
				// No backing field is used. The current value comes from the model, and the
				// callback writes the new value straight into the model.
				SetProperty("MetaTagsProps", MetaTagsProps, value,
					val =>
						{
							MicroContentSet.MetaTagsProps = val;
						});
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Roots map to (index, -1), and alternatives map to (index of their root, index among its
		/// alternatives). Anything else, including null, maps to (-1, -1). For example, the third
		/// alternative under the second root gives (1, 2). An IndexOf miss puts -1 in that slot.
		/// </summary>
		public Tuple<Int32, Int32> GetNodePath(IMicroContentNode node)
		{
			var microContentNode = node as MicroContentNode;
			if (microContentNode != null)
			{
				return new Tuple<int, int>(Nodes.IndexOf(microContentNode), -1);
			}
			var microContentPhraseNode = node as MicroContentPhraseNode;
			if (microContentPhraseNode != null)
			{
				var rootNode = GetRootMicroContentNode(microContentPhraseNode);
				return new Tuple<int, int>(Nodes.IndexOf(rootNode), rootNode.Alternatives.IndexOf(microContentPhraseNode));
			}
			return new Tuple<int, int>(-1, -1);
		}

		/// <summary>
		/// Inverse of GetNodePath; path must not be null. Only a first item of -1 yields null;
		/// other indexes are not range-checked here and go straight to the indexers.
		/// </summary>
		public IMicroContentNode GetNodeFromPath(Tuple<int, int> path)
		{
			if (path.Item1 == -1)
			{
				return null;
			}
			IMicroContentNode internalNode = Nodes[path.Item1];
			if (path.Item2 != -1)
			{
				internalNode = Nodes[path.Item1].Alternatives[path.Item2];
			}
			return internalNode;
		}

		/// <summary>
		/// For an alternative this returns its parent. For a root, IParentNode is null, so the node
		/// itself is returned. The cast assumes the result is a MicroContentNode.
		/// </summary>
		public MicroContentNode GetRootMicroContentNode(IMicroContentNode node)
		{
			return (MicroContentNode)(node?.IParentNode ?? node);
		}


		/// <summary>
		/// CutCopy/Paste Operations need to get a node.
		/// </summary>
		/// <param name="cc">Command Context.</param>
		/// <remarks>
		/// There are three scenario's:
		///  1. In the Navigation Panel of the Content Node View
		///  2. In the main menu --> uses argument
		///  3. In the editor Control
		/// </remarks>
		public IMicroContentNode GetMicroContentNode(CommandContext cc)
		{
			// A node passed as the command argument wins. Otherwise the current selection is used,
			// which may be null.
			IMicroContentNode node = cc.Argument as IMicroContentNode;
			if (node == null)
			{
				return SelectedNode;
			}
			else
			{
				return node;
			}
		}

		public MicroContentNode GetRootMicroContentNode(CommandContext cc)
		{
			return GetRootMicroContentNode(GetMicroContentNode(cc));
		}

		internal void SelectedNodeChanged(IMicroContentNode node)
		{
			_selectedNode = node;
		}

		#region Load / Save

		/// <summary>
		/// Gets the URL of the source of this data model.
		/// </summary>
		/// <value>An absolute URL.</value>
		public IUrl SourceUrl
		{
			get;
			private set;
		}

		/// <summary>
		/// The existing _nodes is rebound rather than recreated, so UI bindings to Nodes keep
		/// working. When the file says it was sorted by phrase, the list is sorted directly,
		/// outside any operation, so this sort cannot be undone.
		/// </summary>
		public void Load(XmlDocument file, IUrl url)
		{
			SourceUrl = url;
			_microContentSet = new MicroContentSetModel();
			_microContentSet.Load(file);
			_nodes.BindToDataCollection(_microContentSet, this);
			if (_microContentSet.IsSortedByPhrase)
			{
				_nodes.Sort();
			}
		}

		public MemoryStream SaveToMemoryStream()
		{
			// Responses still held by nodes are flushed first, so the model saves the latest
			// edits.
			SendResponsesToDataModel();
			MemoryStream stream = new MemoryStream();
			var document = _microContentSet.Document;
			// When unsorted, the model is reordered to match the display so manual moves are
			// saved. When sorted, the model keeps its earlier order and only the sorted flag is
			// stored. Without a document the returned stream stays empty.
			if (!IsNodesSorted)
			{
				_microContentSet.Order(Nodes.Select(x => x.Id).ToArray());
			}
			if (document != null)
			{
				this._microContentSet.IsSortedByPhrase = IsNodesSorted;
				_microContentSet.Save(document);
				XmlDocumentWrapper.SaveAsXhtml(document, stream);
			}
			return stream;
		}

		#endregion

		#region Filtering

		/// <summary>
		/// Evaluates to true if the given node should be shown at the end of the filtering.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="searchText"></param>
		/// <returns></returns>
		public bool MatchFilter(IMicroContentNode node, string searchText)
		{
			// Case-insensitive substring test using the invariant culture. An empty searchText
			// matches every phrase, because IndexOf then returns 0.
			return node.Phrase.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) != -1;
		}

		/// <summary>
		/// Filter the root nodes.
		/// </summary>
		/// <param name="searchText"></param>
		public int Filter(string searchText)
		{
			// Returns how many roots and alternatives are visible in total. A root is visible only
			// on its own match. A matching alternative expands its root but does not make the root
			// visible. For example, root "hello" with alternatives "hi" and "hey", filtered by
			// "he", leaves the root and "hey" visible, expands the root, and returns 2. Expansion
			// is never reset for roots with no match.
			int result = 0;
			foreach (MicroContentNode rootNode in Nodes)
			{
				rootNode.IsVisible = MatchFilter(rootNode, searchText);
				if (rootNode.IsVisible)
				{
					result++;
				}
				foreach (MicroContentPhraseNode alternativeNode in rootNode.Alternatives)
				{
					alternativeNode.IsVisible = MatchFilter(alternativeNode, searchText);
					if (alternativeNode.IsVisible)
					{
						rootNode.IsExpanded = true;
						result++;
					}
				}
			}
			return result;
		}

		#region Navigation

		/// <summary>
		/// Exact, case-sensitive match in display order. The first hit wins, and each root is
		/// checked before its own alternatives. Hidden nodes are searched too.
		/// </summary>
		public IMicroContentNode GetNodeByPhrase(string phrase)
		{
			foreach (MicroContentNode rootNode in Nodes)
			{
				if (string.Equals(rootNode.Phrase, phrase))
				{
					return rootNode;
				}
				foreach (MicroContentPhraseNode alternativeNode in rootNode.Alternatives)
				{
					if (string.Equals(alternativeNode.Phrase, phrase))
					{
						return alternativeNode;
					}
				}
			}
			return null;
		}
		#endregion
		#endregion

		#region Tree
		/// <summary>
		/// Expands all root nodes.
		/// </summary>
		public void ExpandAll()
		{
			for (int i = 0; i < Nodes.Count; i++)
			{
				Nodes[i].IsExpanded = true;
			}
		}

		/// <summary>
		/// Collapses all root nodes.
		/// </summary>
		public void CollapseAll()
		{
			//If a phrase node is selected, select its parent
			if (SelectedNode is MicroContentPhraseNode)
			{
				// The parent is captured before deselecting, because SelectedNode may change once
				// IsSelected is cleared.
				ITreeNode parent = SelectedNode.IParentNode;
				SelectedNode.IsSelected = false;
				parent.IsSelected = true;
			}
			//Collapse all root nodes
			for (int i = 0; i < Nodes.Count; i++)
			{
				Nodes[i].IsExpanded = false;
			}
		}
		#endregion
		#region Move
		public void MoveUp(CommandContext cc)
		{
			// Only roots move. An alternative as argument or selection fails the cast and the call
			// does nothing. The target is the nearest visible root above, so roots hidden by the
			// filter are jumped over. With none above, -1 is returned and Move ignores it.
			MicroContentNode node = GetMicroContentNode(cc) as MicroContentNode;
			if (node == null || Nodes.Count < 2)
			{
				return;
			}
			var currentIndex = Nodes.IndexOf(node);
			var newIndex = FindVisibleNodeIndex(currentIndex, Nodes, SearchDirection.Previous);

			Move(currentIndex, newIndex);
		}

		public void MoveDown(CommandContext cc)
		{
			MicroContentNode node = GetMicroContentNode(cc) as MicroContentNode;
			if (node == null || Nodes.Count < 2)
			{
				return;
			}
			var currentIndex = Nodes.IndexOf(node);
			// Nearest visible root below. With none, -1 is returned and Move ignores it.
			var newIndex = FindVisibleNodeIndex(currentIndex, Nodes, SearchDirection.Next);

			Move(currentIndex, newIndex);
		}

		public void Move(Int32 currentIndex, Int32 newIndex)
		{
			// A sorted list and a list with fewer than two items are never reordered.
			if (IsNodesSorted || Nodes.Count < 2)//Cannot move items if they are sorted/If there is only one item
			{
				return;
			}
			// Out-of-range targets, including the -1 from the visible search, and no-op moves
			// create no operation. For example, with four roots where index 2 is hidden, MoveDown
			// on index 1 passes newIndex 3, skipping two places.
			if (currentIndex != newIndex && newIndex >= 0 && newIndex < Nodes.Count)//Must be in range
			{
				var operation = StartOperation(MoveOperationName);
				operation.AddChange(new MoveMicroContentNodeChange(_nodes, currentIndex, newIndex));
				operation.Run();
			}
		}
		#endregion
		#region Sort
		public void SortNodes()
		{
			// Before sorting an unsorted list, the model is reordered to the current display. This
			// way the ids handed to the change carry the order in force before the sort.
			if (!IsNodesSorted)
			{
				_microContentSet.Order(Nodes.Select(x => x.Id).ToArray());
			}
			var node = SelectedNode;
			var operation = StartOperation(SortOperationName);
			// The originator is the manager's owner, which is what the edit methods compare
			// FirstUndo.Originator against. The selected node is kept for both do and undo, so it
			// stays selected whichever way the list is reordered.
			operation.Originator = this.OperationManager.Owner as IOperationOriginator;
			operation.AddChange(new SortMicroContentNodeChange(_nodes, _microContentSet.GetIds().ToArray(), isSorting: true));
			operation.SelectionAfterDo = node;
			operation.SelectionAfterUndo = node;
			operation.Run();
		}

		public void UnsortNodes()
		{
			var node = SelectedNode;
			var operation = StartOperation(SortOperationName);
			operation.Originator = this.OperationManager.Owner as IOperationOriginator;
			// The ids come from the model order. The shown code calls Order only while the list is
			// unsorted, so this is the order last recorded before sorting, or the file order after
			// Load.
			operation.AddChange(new SortMicroContentNodeChange(_nodes, _microContentSet.GetIds().ToArray(), isSorting: false));
			operation.SelectionAfterDo = node;
			operation.SelectionAfterUndo = node;
			operation.Run();
		}
		#endregion

		#region MakeRoot
		public void MakeRoot(CommandContext cc)
		{
			// Only acts when an alternative is selected; the argument of cc supplies just the
			// operation name. The root and the alternative swap phrases in three changes.
			// RunEachChange makes each change run as it is added, so each one sees the previous
			// one's result. For example, root "hello" with alternative "hi": the alternative
			// becomes a new GUID string, the root becomes "hi" with a fresh unique id, then the
			// alternative becomes "hello". The two phrases stay distinct at every step.
			if (SelectedNode is MicroContentPhraseNode alternativeNode)
			{
				var op = StartOperation(cc.OperationName);
				op.Originator = this.OperationManager.Owner as IOperationOriginator;
				op.RunEachChange = true;
				var currentRoot = GetRootMicroContentNode(SelectedNode);
				var rootPhrase = currentRoot.Phrase;
				var alternativePhrase = alternativeNode.Phrase;
				op.AddChange(new EditMicroContentAlternativePhraseChange(currentRoot.Alternatives, alternativeNode,
					Guid.NewGuid().ToString()));
				var newId = _microContentSet.GetUniqueId(alternativePhrase, null);
				var changed = new EditMicroContentPhraseChange(this._nodes, currentRoot, alternativePhrase, newId);
				op.AddChange(changed);
				op.AddChange(new EditMicroContentAlternativePhraseChange(currentRoot.Alternatives, alternativeNode,
					rootPhrase));
				// Selection after do uses the index reported by the root's edit change, since
				// renaming may move the root. Undo reselects the alternative node itself.
				op.SelectionAfterDo = new Tuple<int, int>(changed.NewIndex, -1);
				op.SelectionAfterUndo = alternativeNode;
				op.Run();
			}
		}
		#endregion

		#region Operation Selection
		public void OnAfterDoOperation(Operation op)
		{
			// A stored node, rather than a path, is turned into a path only now, so it resolves to
			// the node's current position.
			if (op.SelectionAfterDo is Tuple<int, int>)
			{
				SelectedPath = (Tuple<int, int>)op.SelectionAfterDo;
			}
			else if (op.SelectionAfterDo is IMicroContentNode nodeAfterDo)
			{
				SelectedPath = GetNodePath(nodeAfterDo);
			}
			// A true Tag marks an operation that touched the active root's response. Reselecting
			// reloads it in the editor.
			if (op.Tag != null && op.Tag is bool && (bool)op.Tag)
			{
				ReloadSelectedResponse();
			}
		}

		public void OnAfterUndoOperation(Operation op)
		{
			// Mirrors OnAfterDoOperation, using the undo selection.
			if (op.SelectionAfterUndo is Tuple<int, int>)
			{
				SelectedPath = (Tuple<int, int>)op.SelectionAfterUndo;
			}
			else if (op.SelectionAfterUndo is IMicroContentNode nodeAfterUndo)
			{
				SelectedPath = GetNodePath(nodeAfterUndo);
			}
			if (op.Tag != null && op.Tag is bool && (bool)op.Tag)
			{
				ReloadSelectedResponse();
			}
		}

		public void OnBeforeDoOperation(Operation op)
		{
			// On a fresh do, not a redo, an operation with no selection set gets the current path
			// for both do and undo, so either direction returns to it. On a redo, the operation's
			// own selection is restored first, if it has one. Sync then writes the active root's
			// response into the model before any change runs.
			if (op.OperationManager.RunningRedoOperation == null)
			{
				if (op.SelectionAfterUndo == null && op.SelectionAfterDo == null)
				{
					var currentSelection = SelectedPath;
					op.SelectionAfterDo = currentSelection;
					op.SelectionAfterUndo = currentSelection;
				}
			}
			else if (op.OperationSelection != null)
			{
				SelectedPath = op.OperationSelection;
			}
			this.Sync();
		}

		public void OnBeforeUndoOperation(Operation op)
		{
			// Restores the selection recorded on the operation before undoing, then flushes the
			// active response into the model, as for do.
			if (op.OperationSelection != null)
			{
				SelectedPath = op.OperationSelection;
			}
			this.Sync();
		}
		#endregion

		public void RemovePhrase(CommandContext cc)
		{
			// Works on roots and alternatives alike. The first change clears the tree selection
			// before the removal change runs.
			IMicroContentNode node = GetMicroContentNode(cc);
			if (node == null)
			{
				return;
			}
			var nodePath = GetNodePath(node);
			Operation op = StartOperation(cc.Command.OperationName);
			op.Originator = this.OperationManager.Owner as IOperationOriginator;
			op.AddChange(new RemoveTreeSelectionChange(this, true, false));
			if (nodePath.Item2 == -1)
			{
				op.AddChange(new RemoveMicroContentNodeChange(_nodes, nodePath.Item1));
			}
			else
			{
				op.AddChange(new RemoveMicroContentPhraseChange(GetRootMicroContentNode(node).Alternatives, nodePath.Item2));
			}

			// The selection after do is computed from the list before removal. The next visible
			// index minus one is where that neighbour will sit once the item is gone. If there is
			// none after, the previous visible index is used, and removal leaves that index
			// unchanged. For example, removing root 2 of 0..4 with root 3 visible selects index 2,
			// which is the old root 3. Removing root 4 selects 3. If nothing is visible either
			// way, -1 leaves nothing selected. Undo returns to the removed item's path.
			if (nodePath.Item2 == -1)
			{
				//Find next visible item or previous visible item if is last
				int next = FindVisibleNodeIndex(nodePath.Item1, Nodes, SearchDirection.Next);
				int newSelectedItemIndexInRootList = next - 1 > -1 ? next - 1 : FindVisibleNodeIndex(nodePath.Item1, Nodes, SearchDirection.Previous);
				op.SelectionAfterDo = new Tuple<int, int>(newSelectedItemIndexInRootList, -1);
			}
			else
			{
				int next = FindVisibleNodeIndex(nodePath.Item2, GetRootMicroContentNode(node).Alternatives, SearchDirection.Next);
				int newSelectedItemIndex = next - 1 > -1 ? next - 1 : FindVisibleNodeIndex(nodePath.Item2, GetRootMicroContentNode(node).Alternatives, SearchDirection.Previous);
				op.SelectionAfterDo = new Tuple<int, int>(nodePath.Item1, newSelectedItemIndex);
			}
			op.SelectionAfterUndo = nodePath;
			op.Run();
		}

		public int FindVisibleNodeIndex(int initialIndex, IList nodes, SearchDirection direction)
		{
			// initialIndex must lie inside nodes, or IndexOutOfRangeException is thrown. Callers
			// get -1 when no visible neighbour exists in that direction.
			if (initialIndex < 0 || initialIndex > nodes.Count - 1)
			{
				throw new IndexOutOfRangeException();
			}
			switch (direction)
			{
				case SearchDirection.Next:
					return NextVisibleNodeIndex(initialIndex, nodes);
				case SearchDirection.Previous:
					return PreviousVisibleNodeIndex(initialIndex, nodes);
				default:
					throw new ArgumentOutOfRangeException(nameof(direction), direction.ToString());
			}
		}

		public void EditPhrase(IMicroContentNode node, String phrase)
		{
			// Null input is ignored. Nothing happens either unless OperationManager is the
			// concrete OperationManager type. An alternative whose parent is not a
			// MicroContentNode is also ignored.
			if (node == null || phrase == null)
			{
				return;
			}
			if (!(OperationManager is OperationManager))
			{
				return;
			}
			if (node is MicroContentNode microContentNode)
			{
				EditPhrase(microContentNode, phrase);
				return;
			}
			if (node is MicroContentPhraseNode alternativeNode
				&& node.IParentNode is MicroContentNode parentNode)
			{
				EditAlternativePhrase(parentNode, alternativeNode, phrase);
			}
		}

		public void AddPhrase(CommandContext cc, String phrase, Boolean duringEdit)
		{
			// The new alternative always goes to the root of the target, even when the target is
			// itself an alternative. A null target or phrase aborts the command.
			IMicroContentNode nodeToAddOn = GetMicroContentNode(cc);
			if (nodeToAddOn == null || phrase == null)
			{
				cc.Aborted = true;
				return;
			}
			Tuple<int, int> nodePath = GetNodePath(nodeToAddOn);
			Operation op = StartOperation(cc.Command.OperationName);
			op.Originator = OperationManager.Owner as IOperationOriginator;
			// With duringEdit the phrase is kept untrimmed and the operation is tagged true.
			// EditAlternativePhrase uses this tag to merge the next edit into this operation, and
			// OnAfterDoOperation uses it to reload the response.
			if (duringEdit)
			{
				//Tell me if previous operation was edited if last operation was made by me
				op.Tag = true;
			}
			else
			{
				phrase = phrase.Trim();
			}
			var rootNode = GetRootMicroContentNode(nodeToAddOn);
			var newAlternative = new MicroContentPhraseNode(new MicroContentPhraseBaseModel(rootNode.MicroContent, phrase), rootNode);
			var insertAlternativeChange = new InsertMicroContentPhraseChange(rootNode.Alternatives, newAlternative);
			op.AddChange(insertAlternativeChange);
			op.AddChange(new RemoveTreeSelectionChange(this, false, true));
			// Selection goes to the new alternative, at the index the insert change reports.
			op.SelectionAfterDo = new Tuple<int, int>(nodePath.Item1, insertAlternativeChange.Index);
			op.SelectionAfterUndo = nodePath;
			op.Run();
		}

		public void AddMicroContent(CommandContext cc, String phrase, String linkTo, Boolean duringEdit)
		{
			if (phrase == null)
			{
				cc.Aborted = true;
				return;
			}

			// The new root is placed just after the selected root, or after the root of a selected
			// alternative, since the path's first item is the root index. With no selection, or
			// when the list is sorted, it goes at the end. A sorted list then has the insert
			// change move it to its sorted slot. Before the model entry is created, the id is made
			// unique from the phrase.
			var nodePath = IsNodesSorted ? new Tuple<int, int>(-1, -1) : SelectedPath;
			Operation op = StartOperation(cc.Command.OperationName);
			op.Originator = OperationManager.Owner as IOperationOriginator;
			if (duringEdit)
			{
				//Tell me if previous operation was edited if last operation was made by me
				op.Tag = true;
			}
			else
			{
				phrase = phrase.Trim();
			}
			string newMicroContentId = _microContentSet.GetUniqueId(phrase, null);
			MicroContentModel newMicroContentModel = _microContentSet.CreateMicroContent(newMicroContentId, phrase);
			newMicroContentModel.LinkTo = linkTo;
			//Insert after selection, if no selection, insert at the end
			int indexToInsertAt = nodePath.Item1 != -1 ? nodePath.Item1 + 1 : this._nodes.Count;
			var insertMicroContentChange = new InsertMicroContentChange(_nodes, new MicroContentNode(newMicroContentModel,
				this), indexToInsertAt);
			op.AddChange(insertMicroContentChange);
			op.AddChange(new RemoveTreeSelectionChange(this, false, true));
			op.SelectionAfterDo = new Tuple<int, int>(insertMicroContentChange.Index, -1);
			op.SelectionAfterUndo = nodePath;
			op.Run();
		}

		public bool CanUnlinkMicroContents(String linkTo)
		{
			// Null or empty linkTo never qualifies. Otherwise this is true when at least one root
			// links to it, compared case-insensitively.
			if (String.IsNullOrEmpty(linkTo))
			{
				return false;
			}
			return GetLinkedNodes(linkTo).Length > 0;
		}

		/// <summary>
		/// True when the node has a link that is not blank.
		/// </summary>
		public bool CanUnlinkMicroContent(MicroContentNode microContent)
		{
			if (microContent == null)
			{
				return false;
			}
			return !string.IsNullOrWhiteSpace(microContent.LinkTo);
		}

		public void UnlinkMicroContents(CommandContext cc, Dictionary<MicroContentNode, String> pairs)
		{
			// All pairs go into a single change, so one undo restores them all. pairs must not be
			// null. When the active root is among them, the Tag makes its response reload after do
			// and undo.
			Operation op = StartOperation(cc.Command.OperationName);
			op.Originator = OperationManager.Owner as IOperationOriginator;
			op.AddChange(new UnlinkMicroContentsChange(pairs));
			if (ActiveContentNode != null && pairs.ContainsKey(ActiveContentNode))
			{
				op.Tag = true;
			}
			op.Run();
		}

		public void UnlinkMicroContent(CommandContext cc, MicroContentNode microContent, String response)
		{
			// Does nothing unless the node currently has a link.
			if (!CanUnlinkMicroContent(microContent))
			{
				return;
			}
			Operation op = StartOperation(cc.Command.OperationName);
			op.Originator = OperationManager.Owner as IOperationOriginator;
			op.AddChange(new UnlinkMicroContentsChange(microContent, response));
			if (ActiveContentNode == microContent)
			{
				op.Tag = true; //Should refresh response
			}
			op.Run();
		}

		public void RemoveLinkedMicroContents(CommandContext cc, String linkedTo)
		{
			if (!CanUnlinkMicroContents(linkedTo))
			{
				return;
			}
			// Removes every root linked to linkedTo. The indexes are in display order and are
			// walked from highest to lowest, so each removal leaves the lower indexes still valid.
			// index starts at the -2 sentinel. It takes the selected root's index when that root
			// is removed, and then drops by one for each removed root below it.
			const int delete = -2;
			int index = delete;
			var nodePath = SelectedPath;
			MicroContentNode[] nodes = GetLinkedNodes(linkedTo);
			int[] indicesOfNodes = nodes.Select(n => _nodes.IndexOf(n)).ToArray();
			Operation op = StartOperation(cc.Command.OperationName);
			op.Originator = OperationManager.Owner as IOperationOriginator;
			for (int i = indicesOfNodes.Length - 1; i >= 0; i--)
			{
				var nodeIndex = indicesOfNodes[i];
				op.AddChange(new RemoveMicroContentNodeChange(_nodes, nodeIndex));
				if (nodePath.Item1 == nodeIndex)
				{

					index = nodeIndex;
				}
				else if (index > nodeIndex)
				{
					index--;
				}
			}
			if (index != delete)
			{
				// _nodes.Count is still the count before removal, so Count - removed - 1 is the
				// last index left afterwards. For example, with roots 0..5, linked 1, 3 and 4, and
				// root 3 selected, index becomes 2, which is the old root 5. When the selected
				// root survives, no selection after do is set.
				op.SelectionAfterDo = new Tuple<int, int>(Math.Min(Math.Max(index, 0), _nodes.Count - nodes.Length - 1), -1);
			}
			op.SelectionAfterUndo = nodePath;
			op.Run();
		}

		/// <summary>
		/// These two are true exactly when the node already has a link that is not blank, the
		/// opposite of CanLinkMicroContent.
		/// </summary>
		public bool CanOpenLinkMicroContent(MicroContentNode microContent) { return microContent != null && !CanLinkMicroContent(microContent); }
		public bool CanSelectNewLinkMicroContent(MicroContentNode microContent) { return microContent != null && !CanLinkMicroContent(microContent); }
		public bool CanLinkMicroContent(MicroContentNode microContent)
		{
			if (microContent == null)
			{
				return false;
			}
			return String.IsNullOrWhiteSpace(microContent.LinkTo);
		}
		/// <summary>
		/// Only a null phrase is rejected.
		/// </summary>
		public bool CanLinkMicroContent(String phrase)
		{
			return phrase != null;
		}

		/// <summary>
		/// Links <paramref name="microContent"/> to <paramref name="linkTo"/>
		/// </summary>
		/// <param name="cc"></param>
		/// <param name="microContent">A microcontent that holds a response.</param>
		/// <param name="linkTo"></param>
		public void LinkMicroContent(CommandContext cc, MicroContentNode microContent, String linkTo)
		{
			// No CanLinkMicroContent check is made here. The Tag reloads the response when the
			// linked root is the active one.
			Operation op = StartOperation(cc.Command.OperationName);
			op.Originator = OperationManager.Owner as IOperationOriginator;
			op.AddChange(new LinkMicroContentChange(microContent, linkTo));
			if (ActiveContentNode == microContent)
			{
				op.Tag = true; //Should refresh response
			}
			op.Run();
		}

		/// <summary>
		/// Links all microcontents identified by <paramref name="phrase"/> to <paramref name="linkTo"/>.
		/// </summary>
		/// <param name="cc"></param>
		/// <param name="phrase">The name of microcontents to be linked.</param>
		/// <param name="linkTo"></param>
		public void LinkMicroContent(CommandContext cc, String phrase, String linkTo)
		{
			if (!CanLinkMicroContent(phrase))
			{
				return;
			}
			// Links every root whose own phrase, or any of whose alternatives, matches phrase
			// case-insensitively in the invariant culture. Each such root gets one change. The
			// operation runs even when nothing matched.
			Operation op = StartOperation(cc.Command.OperationName);
			op.Originator = OperationManager.Owner as IOperationOriginator;
			foreach (MicroContentNode node in Nodes)
			{
				bool isNodeForLink = false;
				if (String.Compare(node.Phrase, phrase, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					isNodeForLink = true;
				}
				if (!isNodeForLink)
				{
					foreach (MicroContentPhraseNode alternativeNode in node.Alternatives)
					{
						if (String.Compare(alternativeNode.Phrase, phrase, StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							isNodeForLink = true;
							break;
						}
					}
				}
				if (isNodeForLink)
				{
					op.AddChange(new LinkMicroContentChange(node, linkTo));
					if (ActiveContentNode == node)
					{
						op.Tag = true; //Should refresh response
					}
				}
			}
			op.Run();
		}

		private void SendResponsesToDataModel()
		{
			// Each root is asked to try writing its response into the model. Save uses this so
			// edits still held in the nodes are not lost.
			foreach (MicroContentNode node in _nodes)
			{
				node.TrySendResponseToDataModel();
			}
		}

		/// <summary>
		/// Reloads the response in the control.
		/// </summary>
		public void ReloadSelectedResponse()
		{
			// Clearing and then setting IsSelected on the same node raises the selection change
			// again, which reloads the response. Nothing happens when nothing is selected.
			IMicroContentNode currentSelection = SelectedNode;
			if (currentSelection != null)
			{
				currentSelection.IsSelected = false;
				currentSelection.IsSelected = true;
			}
		}

		/// <summary>
		/// Gets the index of the phrase in the underlying data model.
		/// </summary>
		/// <param name="phrase">The phrase to find.</param>
		/// <returns>-1 if the phrase hasn't been found (not loaded), 
		/// an index >= 0 of the phrase in the loaded set otherwise.</returns>
		public int GetModelPhraseIndex(String phrase)
		{
			// Counts over the model in file order, not the filtered or sorted view: each root,
			// then its alternatives. For example, roots A (with alternatives A1, A2) and B give
			// A=0, A1=1, A2=2, B=3. Matching is case-insensitive in the invariant culture.
			int index = -1;
			foreach (MicroContentModel microContent in _microContentSet)
			{
				index++;
				if (String.Compare(microContent.Phrase.Value, phrase, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					return index;
				}
				foreach (MicroContentPhraseBaseModel alternativeModel in microContent.Phrase.Alternatives)
				{
					index++;
					if (String.Compare(alternativeModel.Value, phrase, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						return index;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Yields lazily in display order, each root followed by its alternatives, hidden nodes
		/// included.
		/// </summary>
		public IEnumerable<IMicroContentNode> All
		{
			get
			{
				foreach (MicroContentNode node in Nodes)
				{
					yield return node;
					foreach (MicroContentPhraseNode alternativeNode in node.Alternatives)
					{
						yield return alternativeNode;
					}
				}
			}
		}

		/// <summary>
		/// template must be a format string with a {0} slot. id is raised before the first try, so
		/// numbering starts at 2. Each try scans every root and alternative case-insensitively. For
		/// example, "Phrase {0}" with "Phrase 2" taken returns "Phrase 3".
		/// </summary>
		public string GenerateUniqueName(string template)
		{
			int id = 1;
			int index;

			do
			{
				id++;
				index = GetModelPhraseIndex(string.Format(template, id));
			} while (index != -1);

			return string.Format(template, id);
		}

		public MicroContentNode GetNodeByIndexInFile(int index)
		{
			return _nodes.GetNodeByIndexInFile(index);
		}

		public MicroContentNode GetNodeById(string id)
		{
			return _nodes.GetNodeById(id);
		}

		/// <summary>
		/// Matches by reference identity on the models. Returns (root, alternative) when both are
		/// found. It returns (root, -1) when the root is found but alternative is not among its
		/// alternatives, null included. It returns (-1, -1) when no root holds microContent.
		/// </summary>
		public Tuple<int, int> IndexOf(MicroContentModel microContent, MicroContentPhraseBaseModel alternative)
		{
			for (int i = 0; i < Nodes.Count; i++)
			{
				MicroContentNode node = Nodes[i];
				if (ReferenceEquals(node.MicroContent, microContent))
				{
					var alternatives = node.Alternatives;
					for (int j = 0; j < alternatives.Count; j++)
					{
						MicroContentPhraseNode phrase = alternatives[j];
						if (ReferenceEquals(phrase.MicroContentPhrase, alternative))
						{
							return Tuple.Create(i, j);
						}
					}
					return Tuple.Create(i, -1);
				}
			}
			return Tuple.Create(-1, -1);
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Flushes the response of the root that owns the selection into the model; for an
		/// alternative the owner comes from ParentModel. Does nothing when nothing is selected.
		/// </summary>
		private void Sync()
		{
			var current = SelectedNode;
			MicroContentNode node = current as MicroContentNode;
			if (node == null && current is MicroContentPhraseNode)
			{
				node = ((MicroContentPhraseNode)current).ParentModel as MicroContentNode;
			}
			node?.TrySendResponseToDataModel();
		}

		public MicroContentNode[] GetLinkedNodes(String linkTo)
		{
			// Roots only, in display order, compared case-insensitively in the invariant culture.
			return Nodes.Where(node => String.Equals(linkTo, node.LinkTo, StringComparison.InvariantCultureIgnoreCase)).ToArray();
		}

		/// <summary>
		/// Returns the next visible collection index or -1 if there is no next.
		/// </summary>
		/// <param name="initialIndex"></param>
		/// <param name="nodes"></param>
		/// <returns></returns>
		private int NextVisibleNodeIndex(int initialIndex, IList nodes)
		{
			// Scans forward from the item after initialIndex. An entry that is not an
			// IMicroContentNode stops the scan as if it were visible. Running past the end gives
			// -1.
			int i = initialIndex + 1;
			while (i < nodes.Count)
			{
				IMicroContentNode node = nodes[i] as IMicroContentNode;
				if (node == null || node.IsVisible)
				{
					break;
				}
				i++;
			}
			if (i >= nodes.Count)
			{
				return -1;
			}
			return i;
		}

		/// <summary>
		/// Returns the previous visible collection index or -1 if there is no previous.
		/// </summary>
		/// <param name="initialIndex"></param>
		/// <param name="nodes"></param>
		/// <returns></returns>
		private int PreviousVisibleNodeIndex(int initialIndex, IList nodes)
		{
			// Scans backward. The loop ends at -1 when nothing visible is found, so no separate
			// check is needed.
			int i = initialIndex - 1;
			while (i >= 0)
			{
				IMicroContentNode node = nodes[i] as IMicroContentNode;
				if (node == null || node.IsVisible)
				{
					break;
				}
				i--;
			}
			return i;
		}

		private void EditPhrase(MicroContentNode node, String phrase)
		{
			var operationManager = this.OperationManager;
			if (operationManager == null)
			{
				return;
			}
			Boolean firstUndoPhaseByMe = false;
			Operation operation;
			// Merges when the latest undoable operation was started by this owner under the add
			// name and is tagged true, meaning a root added during editing. The rename then joins
			// that operation, so one undo removes both the addition and the typing.
			if (operationManager.CanUndo && operationManager.FirstUndo.Originator == operationManager.Owner
				 && operationManager.FirstUndo.Name == AddPhraseOperationName
				 && operationManager.FirstUndo.Tag is Boolean && (Boolean)operationManager.FirstUndo.Tag)
			{
				firstUndoPhaseByMe = true;
			}
			if (firstUndoPhaseByMe)
			{
				//if I inserted the node, adjust its id
				operation = operationManager.FirstUndo;
			}
			else
			{
				operation = StartOperation(EditOperationName);
				operation.Originator = OperationManager.Owner as IOperationOriginator;
			}
			// Only in the merge case does the root get a fresh id derived from the new phrase. Its
			// current id is passed to GetUniqueId. Otherwise null is passed.
			var changedId = firstUndoPhaseByMe ? _microContentSet.GetUniqueId(phrase, node.Id) : null;
			EditMicroContentPhraseChange change = new EditMicroContentPhraseChange(_nodes, node, phrase, changedId);
			operation.SelectionAfterDo = new Tuple<int, int>(_nodes.IndexOf(node), -1);
			if (firstUndoPhaseByMe)
			{
				// RunEachChange is switched on just while adding, so the change runs at once
				// inside the already-run operation. The original setting is then restored.
				operation.Tag = null; //If this command was executed to edit my own change, don't try to edit my change.
				//Edit operation with last change if I have created this operation
				var currentRunEachChange = operation.RunEachChange;
				operation.RunEachChange = true;
				operation.AddChange(change);
				operation.RunEachChange = currentRunEachChange;
			}
			else
			{
				operation.AddChange(change);
				operation.Run();
			}
		}

		private void EditAlternativePhrase(MicroContentNode parent, MicroContentPhraseNode node, String phrase)
		{
			var operationManager = this.OperationManager;
			if (operationManager == null)
			{
				return;
			}
			Boolean firstUndoPhaseByMe = false;
			Operation operation;
			// Same merge rule as the root edit, but against the add-alternative name, and the id
			// is left unchanged.
			if (operationManager.CanUndo && operationManager.FirstUndo.Originator == operationManager.Owner
				&& operationManager.FirstUndo.Name == AddAlternativeOperationName
				&& operationManager.FirstUndo.Tag is Boolean && (Boolean)operationManager.FirstUndo.Tag)
			{
				firstUndoPhaseByMe = true;
			}
			if (firstUndoPhaseByMe)
			{
				//if I inserted the node, adjust its id
				operation = operationManager.FirstUndo;
			}
			else
			{
				operation = StartOperation(EditOperationName);
				operation.Originator = OperationManager.Owner as IOperationOriginator;
			}
			var change = new EditMicroContentAlternativePhraseChange(parent.Alternatives, node, phrase);
			var rootIndex = _nodes.IndexOf(parent);
			operation.SelectionAfterDo = new Tuple<int, int>(rootIndex, change.NewIndex);
			// Only a new operation gets an undo selection. A merged one keeps the add's selection,
			// because undoing it removes the alternative altogether.
			if (!firstUndoPhaseByMe)
			{
				operation.SelectionAfterUndo = new Tuple<int, int>(rootIndex, change.OldIndex);
			}
			if (firstUndoPhaseByMe)
			{
				operation.Tag = null; //If this command was executed to edit my own change, don't try to edit my change.
				var currentRunEachChange = operation.RunEachChange;
				operation.RunEachChange = true;
				operation.AddChange(change);
				operation.RunEachChange = currentRunEachChange;
			}
			else
			{
				operation.AddChange(change);
				operation.Run();
			}
		}

		#endregion
	}

	/// <summary>
	/// The insert position is fixed once, in the constructor, so Do and Undo act on the same slot.
	/// Undo assumes the collection is as Do left it.
	/// </summary>
	public class InsertMicroContentChange : Change
	{
		readonly MicroContentNodeCollection _collection;
		readonly MicroContentNode _newcomer;

		public Int32 Index { get; }

		public InsertMicroContentChange(MicroContentNodeCollection collection, MicroContentNode newcomer, Int32 insertIndex)
		{
			this._collection = collection;
			this._newcomer = newcomer;
			this.Index = insertIndex;

			// In a sorted collection the requested index is ignored. The newcomer goes after every
			// entry whose phrase compares less or equal in the current culture, ignoring case. For
			// example, inserting "Kiwi" into "apple", "kiwi", "pear" gives index 2.
			if (this._collection.IsSorted)
			{
				StringComparison comp = StringComparison.CurrentCultureIgnoreCase;
				Int32 count = this._collection.Count;
				Int32 i = 0;

				for (; i < count && string.Compare(newcomer.Phrase, this._collection[i].Phrase, comp) >= 0; i++)
				{
					// intentionally empty
				}

				this.Index = i;
			}
		}

		public override void Do()
		{
			this._collection.Insert(this.Index, this._newcomer);
		}

		public override void Undo()
		{
			this._collection.RemoveAt(this.Index);
		}
	}
}
