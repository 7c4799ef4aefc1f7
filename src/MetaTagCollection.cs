#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

#endregion

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// Collection of the meta tags.
	/// The collection binds underlayed model collection and <see cref="MetaTag"/> view model for each model.
	/// </summary>
	public class MetaTagCollection : ViewModelCollection<MetaTag>
	{
		#region Private Fields

		private ObservableCollection<MetaTagModel> _dataItems;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates new instance of the <see cref="MetaTagCollection"/>.
		/// </summary>
		/// <param name="dataItems">Input collection.</param>
		/// <param name="parentModel">Parent view model.</param>
		public MetaTagCollection(
			ObservableCollection<MetaTagModel> dataItems,
			MetaTagSet parentModel)
		{
			BindToDataCollection(dataItems, parentModel);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Bind view model collection to the model collection.
		/// Replaces old collection of source data with specified, forcing a full update of UI to happen.
		/// </summary>
		/// <param name="dataItems">The new collection of items.</param>
		/// <param name="parentModel">The new parent model.</param>
		public void BindToDataCollection(ObservableCollection<MetaTagModel> dataItems, MetaTagSet parentModel)
		{
			ParentModel = parentModel;

			if (dataItems == null)
			{
				throw new ArgumentNullException(nameof(dataItems));
			}

			_dataItems = null;
			Clear();

			var sortedList = dataItems.OrderBy(x => x.Name).ToList();
			for (var i = 0; i < sortedList.Count; ++i)
			{
				dataItems.Move(dataItems.IndexOf(sortedList[i]), i);
			}

			foreach (var item in dataItems)
			{
				Add(new MetaTag(item, parentModel));
			}

			_dataItems = dataItems;
		}

		/// <summary>
		/// Validates all meta tags.
		/// </summary>
		public void ValidateNames()
		{
			foreach (var metaTag in this)
			{
				metaTag.ValidateName();
			}
		}

		#endregion

		#region Protected Members

		/// <time>2013-06-24</time>
		/// <summary>
		/// Clears the collection.
		/// </summary>
		/// <remarks> 
		/// Called to implement <see cref="System.Collections.ObjectModel.Collection{T}.Clear"/>.
		/// </remarks>
		protected override void ClearItems()
		{
			if (_dataItems != null)
			{
				_dataItems.Clear();
			}

			base.ClearItems();
		}

		/// <time>2013-06-24</time>
		/// <summary>
		/// Inserts the item into the collection in the location given by the index.
		/// </summary>
		/// <param name="index">The zero-based index at which item shold be inserted.</param>
		/// <param name="item">The view item to insert.</param>
		/// <remarks>
		/// Called to implement <see cref="System.Collections.ObjectModel.Collection{T}.Add"/> and
		/// <see cref="System.Collections.ObjectModel.Collection{T}.Insert"/>.
		/// </remarks>
		protected override void InsertItem(int index, MetaTag item)
		{
			if (_dataItems != null)
			{
				_dataItems.Insert(index, item.Model);
			}

			base.InsertItem(index, item);
		}

		/// <summary>
		/// Method is called when an item is moved inside of the collection.
		/// </summary>
		/// <param name="oldIndex">Old index.</param>
		/// <param name="newIndex">New index.</param>
		protected override void MoveItem(int oldIndex, int newIndex)
		{
			base.MoveItem(oldIndex, newIndex);
		}

		/// <time>2013-06-24</time>
		/// <summary>
		/// Removes item from collection.
		/// </summary>
		/// <param name="index">The index of item to remove.</param>
		/// <remarks>
		/// Called to implement <see cref="System.Collections.ObjectModel.Collection{T}.Remove"/> and
		/// <see cref="System.Collections.ObjectModel.Collection{T}.RemoveAt"/>.
		/// </remarks>
		protected override void RemoveItem(int index)
		{
			if (_dataItems != null)
			{
				_dataItems.Remove(this[index].Model);
			}

			base.RemoveItem(index);
		}

		/// <time>2013-06-24</time>
		/// <summary>
		/// Changes item in the collection.
		/// </summary>
		/// <param name="index">The index to put item to.</param>
		/// <param name="item">The item to insert.</param>
		/// <remarks> 
		/// Called to implement the indexer setter of <see cref="System.Collections.ObjectModel.Collection{T}"/>.
		/// </remarks>
		protected override void SetItem(int index, MetaTag item)
		{
			if (_dataItems != null)
			{
				var indexInRootSet = _dataItems.IndexOf(this[index].Model);
				_dataItems[indexInRootSet] = item.Model;
			}

			base.SetItem(index, item);
		}

		#endregion
	}
}
