using System;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
  /// <summary>
  /// Insert metatag change
  /// </summary>
  public class InsertMetaTagChange : Change
  {
    private MetaTagCollection _collection;
    private readonly MetaTag _newcomer;

    /// <summary>
    /// Insert position
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// Constructor
    /// </summary>
    public InsertMetaTagChange(MetaTagCollection collection, MetaTag newcomer)
    {
      _collection = collection;
      _newcomer = newcomer;
      Index = _collection.Count;
    }

    /// <summary>
    /// Do
    /// </summary>
    public override void Do()
    {
      _collection.Insert(Index, _newcomer);
    }

    /// <summary>
    /// Undo
    /// </summary>
    public override void Undo()
    {
      _collection.RemoveAt(Index);
    }
  }
}
