/*
 * Undoable removal of one enum value by index: the constructor saves the value at that index, Do
 * removes it and Undo reinserts it at the same position, each followed by a refresh on the value's
 * MetaTag.
 */
using System.Collections.ObjectModel;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
  /// <summary>
  /// Remov enum change
  /// </summary>
  public class RemoveMetaTagEnumChange : Change
  {
    private ObservableCollection<MetaEnumValue> _collection;
    private int _index;
    private MetaEnumValue _removedItem;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="collection"></param>
    /// <param name="index"></param>
    public RemoveMetaTagEnumChange(ObservableCollection<MetaEnumValue> collection, int index)
    {
      _collection = collection;
      _index = index;
      // Read before Do so that Undo can restore it; an index outside the collection throws here.
      _removedItem = _collection[_index];
    }

    /// <summary>
    /// Do
    /// </summary>
    public override void Do()
    {
      _collection.RemoveAt(_index);
      _removedItem.MetaTag.RefreshEnumValues();
    }

    /// <summary>
    /// Undo
    /// </summary>
    public override void Undo()
    {
      _collection.Insert(_index, _removedItem);
      _removedItem.MetaTag.RefreshEnumValues();
    }
  }
}
