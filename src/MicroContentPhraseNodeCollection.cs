/*
 * Holds MicroContentPhraseNode view models over an ObservableCollection of phrase models, sorted
 * by phrase text when created. After construction, adding, removing, clearing or replacing nodes
 * is written to the source collection. Moving nodes is not written back, so the source keeps its
 * own order for GetNodeByIndexInFile.
 */
namespace TELTATRO.CatapultWpfKit
{
    using TELTATRO.CoreKit;
    using TELTATRO.XmlKit;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class MicroContentPhraseNodeCollection : ObservableCollection<MicroContentPhraseNode>
    {
        #region Fields

        ObservableCollection<MicroContentPhraseBaseModel> _dataItems;
        #endregion Fields


        #region Constructors and Destructor

        /// <summary>
        /// Null data throws ArgumentNullException. Nodes are built from a copy sorted
        /// case-insensitively in the current culture. The source is attached only after filling, so
        /// these Adds do not append the models to it a second time.
        /// </summary>
        public MicroContentPhraseNodeCollection(ObservableCollection<MicroContentPhraseBaseModel> dataItems, IViewModel parentModel)
        {
            if (dataItems == null)
            {
                throw new ArgumentNullException("dataItems");
            }

            // To irregardless of the order of elements in dataItems.
            var list = new List<MicroContentPhraseBaseModel>(dataItems);
            list.Sort((MicroContentPhraseBaseModel a, MicroContentPhraseBaseModel b) =>
            {
                return string.Compare(a.Value, b.Value, StringComparison.CurrentCultureIgnoreCase);
            });

            foreach (var item in list)
            {
                Add(new MicroContentPhraseNode(item, parentModel));
            }

            _dataItems = dataItems;

        }
        #endregion Constructors and Destructor

        public MicroContentPhraseNode GetNodeByIndexInFile(int index)
        {
            // The index counts positions in the source collection, and the matching node is the
            // one holding that same model.
            if (index < 0 || index >= _dataItems.Count)
                return null;

            var item = _dataItems[index];
            foreach (var node in this)
                if (node.MicroContentPhrase == item)
                    return node;
            return null;
        }


        #region Collection<PhraseNode> Implementation

        protected override void ClearItems()
        {
            if (_dataItems != null)
            {
                _dataItems.Clear();
            }
            base.ClearItems();
        }

        protected override void InsertItem(int index, MicroContentPhraseNode item)
        {
            if (_dataItems != null)
            {
                // The model is appended to the end of the source whatever index the node gets, so
                // the two orders can differ.
                _dataItems.Add(item.MicroContentPhrase);
            }
            base.InsertItem(index, item);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            base.MoveItem(oldIndex, newIndex);
        }

        protected override void RemoveItem(int index)
        {
            if (_dataItems != null)
            {
                // The model is read before base.RemoveItem drops the node at that index.
                MicroContentPhraseBaseModel item = this[index].MicroContentPhrase;
                _dataItems.Remove(item);
            }
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, MicroContentPhraseNode item)
        {
            if (_dataItems != null)
            {
                int i = _dataItems.IndexOf(this[index].MicroContentPhrase);
                _dataItems[i] = item.MicroContentPhrase;
            }
            base.SetItem(index, item);
        }
        #endregion Collection<PhraseNode> Implementation

    }
}
