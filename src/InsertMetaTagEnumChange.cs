/*
 * Undoable change that appends one enum value to a collection: Do inserts at an end position fixed
 * at construction and Undo removes that position, each then refreshing the value's MetaTag.
 */
using System;
using System.Collections.ObjectModel;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
  /// <summary>
  /// Insert metatag change
  /// </summary>
  public class InsertMetaTagEnumChange : Change
  {
    private ObservableCollection<MetaEnumValue> _collection;
    private readonly MetaEnumValue _newcomer;

    /// <summary>
    /// Insert position
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// Constructor
    /// </summary>
    public InsertMetaTagEnumChange(ObservableCollection<MetaEnumValue> collection, MetaEnumValue newcomer)
    {
      _collection = collection;
      _newcomer = newcomer;
      // With 3 values Index becomes 3, so Do appends at 3 and Undo removes index 3.
      Index = _collection.Count;
    }

    /// <summary>
    /// Do
    /// </summary>
    public override void Do()
    {
      _collection.Insert(Index, _newcomer);
      _newcomer.MetaTag.RefreshEnumValues();
    }

    /// <summary>
    /// Undo
    /// </summary>
    public override void Undo()
    {
      _collection.RemoveAt(Index);
      _newcomer.MetaTag.RefreshEnumValues();
    }
  }
}
