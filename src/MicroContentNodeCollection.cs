/*
 * Keeps a list of MicroContentNode view models over MicroContentModel data. When the list is bound
 * to an ObservableCollection, it copies adds, removals, clears and replacements of nodes into that
 * data collection. Binding fills the nodes in data order, while the IEnumerable constructor builds
 * an unbound list sorted by phrase. Sort, Unsort and Order only move nodes, and MoveItem passes
 * nothing to the data, so the data keeps its file order. GetNodeByIndexInFile relies on that order
 * to map a file index back to a node.
 */
namespace TELTATRO.CatapultWpfKit
{
    using TELTATRO.CoreKit;
    using TELTATRO.XmlKit;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;

    public class MicroContentNodeCollection : ObservableCollection<MicroContentNode>
    {
        #region Fields

        /// <summary>
        /// Bound data collection. It is null while the list is unbound or being rebound, and that
        /// null turns off write-back in the overrides below.
        /// </summary>
        ObservableCollection<MicroContentModel> _dataItems;
        bool isSorted;
        #endregion Fields

        public bool IsSorted
        {
            get { return isSorted; }
        }

        #region Constructors and Destructor

        public MicroContentNodeCollection(ObservableCollection<MicroContentModel> dataItems, IViewModel parentModel)
        {
            BindToDataCollection(dataItems, parentModel);
        }

        /// <summary>
        /// Builds nodes sorted by phrase, case-insensitive in the current culture, and never sets
        /// _dataItems, so later edits are not written back anywhere.
        /// </summary>
        public MicroContentNodeCollection(IEnumerable<MicroContentModel> dataItems, IViewModel parentModel)
        {
            // To irregardless of the order of elements in dataItems.
            var list = new List<MicroContentModel>(dataItems);
            list.Sort((MicroContentModel a, MicroContentModel b) => {
                return string.Compare(a.Phrase.Value, b.Phrase.Value, StringComparison.CurrentCultureIgnoreCase);
            });

            foreach (var mc in list)
            {
                Add(new MicroContentNode(mc, parentModel));
            }
        }
        #endregion Constructors and Destructor

        /// <summary>
        /// Write-back is off while the nodes are rebuilt. Otherwise Clear would empty dataItems,
        /// and each Add would append its model to dataItems again and double it. The source is
        /// attached only after filling.
        /// </summary>
        public void BindToDataCollection(ObservableCollection<MicroContentModel> dataItems, IViewModel parentModel)
        {
            if (dataItems == null)
            {
                throw new ArgumentNullException("dataItems");
            }

            // This prevents writing the changes back to the data items.
            _dataItems = null;

            // Clear all and insert dataItems.
            Clear();
            foreach (MicroContentModel mc in dataItems)
            {
                Add(new MicroContentNode(mc, parentModel));
            }

            _dataItems = dataItems;

        }
        public MicroContentNode GetNodeByIndexInFile(int index)
        {
            // The index counts positions in the bound data, not in this list, because sorting
            // moves only the nodes.
            if (index < 0 || index >= _dataItems.Count )
                return null;

            var item = _dataItems[index];
            foreach (var node in this)
                if (node.MicroContent == item)
                    return node;
            return null;
        }

        public MicroContentNode GetNodeById(string id)
        {
            foreach (var node in this)
                if (node.Id == id)
                    return node;
            return null;
        }


        /// <summary>
        /// For each target position i, the node that belongs there is moved from wherever it sits,
        /// so positions before i are already settled. For example, phrases b, c, a sort to a, b, c:
        /// a moves from 2 to 0, and then b and c are in place.
        /// </summary>
        public void Sort()
        {
            var sortlist = this.OrderBy(node => node.Phrase, StringComparer.Create(CultureInfo.CurrentCulture, true)).ToList();
            for (int i = 0; i < sortlist.Count; i++)
            {
                int ix = IndexOf(sortlist[i]);
                MoveItem(ix, i);
            }
            isSorted = true;
        }
        public void Unsort(string[] ids)
        {
            Order(ids);
            isSorted = false;
        }

        /// <summary>
        /// Each listed id is moved to position i in turn, so any nodes not listed end up after the
        /// listed ones. Dictionary.Add throws if two nodes share an Id, and an id with no node
        /// throws KeyNotFoundException.
        /// </summary>
        public void Order(string[] ids)
        {
            var items = new Dictionary<string,MicroContentNode>();
            foreach (var node in this)
                items.Add(node.Id, node);

            for (int i = 0; i < ids.Length; i++)
            {
                int ix = IndexOf(items[ids[i]]);
                MoveItem(ix, i);
            }
        }


        #region Collection<MicroContentModel> Overrides

        protected override void ClearItems()
        {
            if (_dataItems != null)
            {
                _dataItems.Clear();
            }
            base.ClearItems();
        }

        protected override void InsertItem(int index, MicroContentNode item)
        {
            if (_dataItems != null)
            {
                _dataItems.Add(item.MicroContent);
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
                _dataItems.Remove(this[index].MicroContent);
            }
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, MicroContentNode item)
        {
            if (_dataItems != null)
            {
                // The old node's model is found in the data and the new model is put at that same
                // position, so the data order is kept.
                int i = _dataItems.IndexOf(this[index].MicroContent);
                _dataItems[i] = item.MicroContent;
            }
            base.SetItem(index, item);
        }
        #endregion Collection<MicroContentModel> Overrides

    }
}
