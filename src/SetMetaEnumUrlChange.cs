/*
 * Undoable change of a MetaTag's enum URL that also swaps the tag's enum value list. The
 * constructor snapshots the old URL and values. The first Do parses the enum from the new URL and
 * caches the result, so a redo restores that cache instead of parsing again. Both directions then
 * raise change notices for EnumUrl and EnumValues around a refresh.
 */
using System;
using System.Linq;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
  /// <summary>
  /// Change for setting Meta Enum Url
  /// </summary>
  public class SetMetaEnumUrlChange : Change
  {
    private IUrl _url;
    private IUrl _prevUrl;
    private MetaTag _metaTag;
    private MetaEnumValue[] _values;
    private MetaEnumValue[] _prevValues;

    /// <summary>
    /// Constructor
    /// </summary>
    public SetMetaEnumUrlChange(MetaTag metaTag, IUrl url)
    {
      _url = url;
      _metaTag = metaTag;
      _prevUrl = _metaTag.EnumUrl;
      _prevValues = metaTag.EnumValues.ToArray();
    }

    /// <summary>
    /// Do
    /// </summary>
    public override void Do()
    {
      _metaTag.Model.EnumUrl = _url;
      // Null only before the first Do.
      if (_values == null)
      {
        _metaTag.ParseEnum();
        _values = _metaTag.EnumValues.ToArray();
      }
      else
      {
        _metaTag.EnumValues.Clear();
        _metaTag.EnumValues.AddRange(_values);
      }
      _metaTag.ExecutePropertyChanged(nameof(MetaTag.EnumUrl));
      _metaTag.RefreshEnumValues();
      _metaTag.ExecutePropertyChanged(nameof(MetaTag.EnumValues));
    }

    /// <summary>
    /// Undo
    /// </summary>
    public override void Undo()
    {
      _metaTag.Model.EnumUrl = _prevUrl;
      _metaTag.EnumValues.Clear();
      _metaTag.EnumValues.AddRange(_prevValues);
      _metaTag.ExecutePropertyChanged(nameof(MetaTag.EnumUrl));
      _metaTag.RefreshEnumValues();
      _metaTag.ExecutePropertyChanged(nameof(MetaTag.EnumValues));
    }
  }
}
