using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
  /// <summary>
  /// Change info for Property Change
  /// </summary>
  public class PropertyChangeInfo
  {
    /// <summary>
    /// Property View Model being changed
    /// </summary>
    public IViewModel ViewModel { get; set; }

    /// <summary>
    /// Name of propertyh changed
    /// </summary>
    public string Name { get; set; }
  }
}
