using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
  /// <summary>
  /// Remove metatag change
  /// </summary>
  public class RemoveMetaTagChange : Change
  {
    private MetaTagCollection _collection;
    private int _index;
    private MetaTag _removedItem;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="collection"></param>
    /// <param name="index"></param>
    public RemoveMetaTagChange(MetaTagCollection collection, int index)
    {
      _collection = collection;
      _index = index;
      _removedItem = _collection[_index];
    }

    /// <summary>
    /// Do
    /// </summary>
    public override void Do()
    {
      _collection.RemoveAt(_index);
    }

    /// <summary>
    /// Undo
    /// </summary>
    public override void Undo()
    {
      _collection.Insert(_index, _removedItem);
    }
  }
}
