/*
 * Code-behind for a resource dictionary whose hyperlink navigation handler opens the clicked URI
 * in the application's primary editor.
 */
using System.Windows;
using System.Windows.Navigation;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using Application = TELTATRO.AppKit.Application;

namespace TELTATRO.CatapultWpfKit
{
  public partial class MetaTagsViewResources : ResourceDictionary
  {
    private void NavigateToFile(object sender, RequestNavigateEventArgs e)
    {
      Application.Shared.PrimaryEditor.OpenEditorForUrl(new Url(e.Uri.ToString()));
    }
  }
}
