/*
 * Undoable change records for the micro content editor. Each class captures the state it needs
 * when it is constructed, reapplies the change in Do and reverses it in Undo. The constructors
 * read current values such as the node's index, phrase, id, link or response, so a change must be
 * built before the collection or node is altered. Do and Undo only undo each other when they run
 * in turn, starting with Do. DelegateChange forwards undo and redo to a second OperationManager,
 * and RemoveTreeSelectionChange only clears the tree selection.
 */
using System;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CoreKit;
using Change = TELTATRO.CoreKit.Change;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// Undo passes the two indices in swapped order, so a move from 2 to 5 is reversed by moving
    /// the item now at 5 back to 2.
    /// </summary>
    public class MoveMicroContentNodeChange : Change
    {
        private MicroContentNodeCollection _collection;
        private int _oldIndex;
        private int _newIndex;

        public MoveMicroContentNodeChange(MicroContentNodeCollection collection, int currentIndex, int newIndex) {
            _collection = collection;
            _oldIndex = currentIndex;
            _newIndex = newIndex;
        }

        public override void Do() {
            _collection.Move(_oldIndex, _newIndex);
        }

        public override void Undo() {
            _collection.Move(_newIndex, _oldIndex);
        }
    }

    /// <summary>
    /// The flag picks the direction. When it is true, Do sorts and Undo restores the saved order.
    /// When it is false, Do restores the saved order and Undo sorts.
    /// </summary>
    public class SortMicroContentNodeChange : Change
    {
        private MicroContentNodeCollection _collection;

        private string[] _unsortedOrder;

        private bool _isSorting;

        public SortMicroContentNodeChange(MicroContentNodeCollection mutableCollection, string[] unsortedOrder, bool isSorting) {
            _collection = mutableCollection;
            _unsortedOrder = unsortedOrder;
            _isSorting = isSorting;
        }

        public override void Do() {
            if (_isSorting) {
                _collection.Sort();
            } else {
                _collection.Unsort(_unsortedOrder);
            }
        }

        public override void Undo() {
            if (_isSorting) {
                _collection.Unsort(_unsortedOrder);
            } else {
                _collection.Sort();
            }
        }
    }

    /// <summary>
    /// Undo and Redo on the other manager are given the full length of its lists, so one step here
    /// covers every operation recorded there.
    /// </summary>
    public class DelegateChange : Change
    {
        private readonly OperationManager _virtualManager;
        private bool _isRedo;

        public DelegateChange(OperationManager virtualManager) {
            _virtualManager = virtualManager;
        }

        public override void Do() {
            // The first Do only sets the flag, so nothing is applied when the change is first run.
            // Every later Do redoes all operations in the other manager's redo list.
            if (_isRedo) {
                _virtualManager.Redo(_virtualManager.RedoableOperations.Count);
            } else {
                _isRedo = true;
            }
        }

        public override void Undo() {
            _virtualManager.Undo(_virtualManager.UndoableOperations.Count);
        }
    }

    public class EditMicroContentAlternativePhraseChange : Change
    {
        private MicroContentPhraseNodeCollection _collection;

        private readonly MicroContentPhraseNode _node;
        private readonly string _oldPhrase;
        private readonly string _newPhrase;

        public int OldIndex { get; }
        public int NewIndex { get; }

        public EditMicroContentAlternativePhraseChange(MicroContentPhraseNodeCollection collection, MicroContentPhraseNode node, string newPhrase) {
            _collection = collection;

            _node = node;
            _oldPhrase = node.Phrase;
            _newPhrase = newPhrase;

            OldIndex = collection.IndexOf(node);

            // The scan finds the first position whose phrase sorts after the new phrase, using
            // current culture and ignoring case. Equal phrases do not stop it, so the edited node
            // lands after them.
            var comparisonType = StringComparison.CurrentCultureIgnoreCase;
            var count = _collection.Count;
            var newIndex = 0;
            while (newIndex < count && string.Compare(newPhrase, _collection[newIndex].Phrase, comparisonType) >= 0) {
                newIndex++;
            }

            // The scan also counts the node itself, which still holds its old phrase. Past
            // OldIndex one is subtracted because removing the node shifts the later items down.
            // Example: [a, c, e, g], editing c at index 1 to f makes the scan stop at 3, so
            // NewIndex is 2 and the result is [a, e, f, g].
            if (newIndex > OldIndex) {
                NewIndex = newIndex - 1;
            } else {
                NewIndex = newIndex;
            }
        }

        public override void Do() {
            _collection.Move(OldIndex, NewIndex);
            _node.SetPhraseNoOperation(_newPhrase);
        }

        public override void Undo() {
            _collection.Move(NewIndex, OldIndex);
            _node.SetPhraseNoOperation(_oldPhrase);
        }
    }

    public class EditMicroContentPhraseChange : Change
    {
        private MicroContentNodeCollection _collection;

        private readonly MicroContentNode _node;
        private readonly string _oldPhrase;
        private readonly string _newPhrase;

        private readonly string _oldId;
        private readonly string _newId;

        public int OldIndex { get; }
        public int NewIndex { get; }

        public EditMicroContentPhraseChange(MicroContentNodeCollection collection, MicroContentNode node, string newPhrase, string newId) {
            _collection = collection;

            _node = node;
            _oldPhrase = node.Phrase;
            _newPhrase = newPhrase;

            _newId = newId;
            // The old id is captured only when a new id is given. Otherwise both stay null, and Do
            // and Undo pass null for the id.
            if (_newId != null) {
                _oldId = node.Id;
            }

            OldIndex = NewIndex = collection.IndexOf(node);

            // In an unsorted collection NewIndex stays equal to OldIndex, so the Move in Do and
            // Undo keeps the node where it is.
            if (_collection.IsSorted) {
                var comparisonType = StringComparison.CurrentCultureIgnoreCase;
                var count = _collection.Count;
                var newIndex = 0;
                while (newIndex < count && string.Compare(newPhrase, _collection[newIndex].Phrase, comparisonType) >= 0) {
                    newIndex++;
                }

                if (newIndex > OldIndex) {
                    NewIndex = newIndex - 1;
                }
                else {
                    NewIndex = newIndex;
                }
            }
        }

        public override void Do() {
            _collection.Move(OldIndex, NewIndex);
            _node.SetPhraseNoOperation(_newPhrase, _newId);
        }

        public override void Undo() {
            _collection.Move(NewIndex, OldIndex);
            _node.SetPhraseNoOperation(_oldPhrase, _oldId);
        }
    }

    /// <summary>
    /// Swaps the node's link target and the response editor shown for it. The editor captured
    /// before linking is kept so that Undo can put the same editor instance back.
    /// </summary>
    public class LinkMicroContentChange : Change
    {
        private MicroContentNode _microContent;

        private string _linkTo;
        private string _oldLinkTo;

        private MicroContentResponseEditor _editor;
        private string _response;
        private MicroContentResponseEditor _viewer;

        public LinkMicroContentChange(MicroContentNode microContent, string linkTo) {
            _microContent = microContent;

            _linkTo = linkTo;
            _oldLinkTo = microContent.LinkTo;

            _editor = microContent.AssociatedResponseEditor;
            _response = microContent.Response;
            _viewer = null;
        }

        public override void Do() {
            // If the node had no editor when the change was built, the first Do takes the one it
            // has now, so a later Undo can restore it.
            if (_editor == null) {
                if (_microContent.AssociatedResponseEditor != null) {
                    _editor = _microContent.AssociatedResponseEditor;
                }
            }

            _microContent.SetLinkToAndViewer(_linkTo, _viewer);
        }

        public override void Undo() {
            // The first Undo remembers the editor that linking produced. A later redo then passes
            // that editor to SetLinkToAndViewer instead of null.
            if (_viewer == null) {
                _viewer = _microContent.AssociatedResponseEditor;
            }

            // Restore order: an earlier non-blank link together with the old editor, otherwise the
            // old editor alone, otherwise only the response text saved at construction.
            if (!string.IsNullOrWhiteSpace(_oldLinkTo)) {
                _microContent.SetLinkToAndViewer(_oldLinkTo, _editor);
            } else if (_editor != null) {
                _microContent.RestoreEditor(_editor);
            } else {
                _microContent.RestoreResponseWithoutEditor(_response);
            }
        }
    }

    /// <summary>
    /// The removed node is read in the constructor, so the index must be valid then. Undo reinserts
    /// that same instance at the same index.
    /// </summary>
    public class RemoveMicroContentNodeChange : Change
    {
        private MicroContentNodeCollection _collection;

        private int _index;
        private MicroContentNode _removedItem;

        public RemoveMicroContentNodeChange(MicroContentNodeCollection collection, int index) {
            _collection = collection;
            _index = index;
            _removedItem = _collection[_index];
        }

        public override void Do() {
            _collection.RemoveAt(_index);
        }

        public override void Undo() {
            _collection.Insert(_index, _removedItem);
        }
    }

    /// <summary>
    /// The two flags choose whether Do, Undo or both clear the selected node. Neither direction
    /// restores a selection.
    /// </summary>
    public class RemoveTreeSelectionChange : Change
    {
        private readonly MicroContentEditorViewModel _contentEditorViewModel;
        private readonly bool _onDo;
        private readonly bool _onUndo;

        public RemoveTreeSelectionChange(MicroContentEditorViewModel contentEditorViewModel, bool onDo, bool onUndo) {
            _contentEditorViewModel = contentEditorViewModel;
            _onDo = onDo;
            _onUndo = onUndo;
        }

        public override void Do() {
            if (_onDo && _contentEditorViewModel.SelectedNode != null) {
                _contentEditorViewModel.SelectedNode.IsSelected = false;
            }
        }

        public override void Undo() {
            if (_onUndo && _contentEditorViewModel.SelectedNode != null) {
                _contentEditorViewModel.SelectedNode.IsSelected = false;
            }
        }
    }
}
