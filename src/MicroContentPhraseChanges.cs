/*
 * Undoable changes for micro content phrase nodes and the tree selection: removing a node at an
 * index, inserting one at its sorted place, and setting the selected path. Each constructor
 * captures the item or the position, so Do and Undo replay against the collection as it stood when
 * the change was built.
 */
using System;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// The item is captured at construction, so Undo puts that same node back at the index Do
    /// removed it from.
    /// </summary>
    public class RemoveMicroContentPhraseChange : Change
    {
        public RemoveMicroContentPhraseChange(MicroContentPhraseNodeCollection collection, int index)
        {
            _collection = collection;
            _index = index;
            _removedItem = _collection[_index];
        }

        public override void Do()
        {
            _collection.RemoveAt(_index);
        }

        public override void Undo()
        {
            _collection.Insert(_index, _removedItem);
        }

        MicroContentPhraseNodeCollection _collection;
        int _index;
        MicroContentPhraseNode _removedItem;
    }

    public class InsertMicroContentPhraseChange : Change
    {
        public InsertMicroContentPhraseChange(MicroContentPhraseNodeCollection collection, MicroContentPhraseNode newcomer)
        {
            _collection = collection;
            _newcomer = newcomer;
            // The index is that of the first phrase sorting after the newcomer, ignoring case:
            // with apple and Cherry, banana gets 1. An equal phrase goes after its match, and an
            // empty collection gives 0.
            var stringComparison = StringComparison.CurrentCultureIgnoreCase;
            var count = _collection.Count;
            int i;
            for (i = 0; i < count; i++)
            {
                if (String.Compare(newcomer.Phrase, _collection[i].Phrase, stringComparison) < 0)
                {
                    break;
                }
            }
            Index = i;
        }

        public override void Do()
        {
            _collection.Insert(Index, _newcomer);
        }

        public override void Undo()
        {
            _collection.RemoveAt(Index);
        }

        public int Index { get; }

        MicroContentPhraseNodeCollection _collection;
        readonly MicroContentPhraseNode _newcomer;
    }

    public class RestoreTreeSelectionChange : Change
    {
        public RestoreTreeSelectionChange(MicroContentEditorViewModel contentEditorViewModel, Tuple<int,int> selectedPath)
        {
            _contentEditorViewModel = contentEditorViewModel;
            _selectedPath = selectedPath;
        }

        /// <summary>
        /// Do and Undo both set the path given at construction, and they write it only when it
        /// differs.
        /// </summary>
        public override void Do()
        {
            if (!Equals(_contentEditorViewModel.SelectedPath, _selectedPath))
            {
                _contentEditorViewModel.SelectedPath = _selectedPath;
            }
        }

        public override void Undo()
        {
            if (!Equals(_contentEditorViewModel.SelectedPath, _selectedPath))
            {
                _contentEditorViewModel.SelectedPath = _selectedPath;
            }
        }

        MicroContentEditorViewModel _contentEditorViewModel;
        Tuple<int, int> _selectedPath;
    }
}
