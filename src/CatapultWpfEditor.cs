/*
 * Picks the editor for an opened URL and the view for a named side pane. CreateEditor first tries
 * the stylesheet branch, unless GlobalVariables.DebugNewEditors is set. It then tries the
 * micro-content branch and returns null when neither matches. CreatePaneView builds a view only
 * for the "LocalFormatting" pane and sets that pane's title and image as it does.
 */
using System;
using System.Drawing;

using Microsoft.Win32;

using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultProjectTemplateKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CatapultSkinEditorKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.CssEditorApi;
using TELTATRO.XmlTextApi;
using TELTATRO.CatapultContentExplorerKit;
using TELTATRO.FileBrowserKit;
using TELTATRO.CssEditorKit;
using TELTATRO.XmlFormatUserInterfaceKit;
using TELTATRO.ThemeEditorKit;
using TELTATRO.XmlStylesEditorKit;
using TELTATRO.XmlTableStyleEditorKit;
using TELTATRO.XmlConditionsUserInterfaceKit;




namespace TELTATRO.CatapultWpfKit
{
  #region class CatapultWpfEditor

  public static class CatapultWpfEditor
  {
    public static Editor CreateEditor(IUrl url)
    {
      if (!GlobalVariables.DebugNewEditors)
      {
        // && binds tighter than ||, so an explicit "css" OpenAs always enters this branch. The
        // extension test applies only when OpenAs is empty and the Tag is not a FindSelection.
        if (url.OpenAs == "css" || String.IsNullOrEmpty(url.OpenAs) && url.Tag is not FindSelection && url.HasExtensionIn("css;ccst"))
        {
          // Both css and ccst files are sorted by content type here: a Theme gets the branding
          // editor and every other type gets the plain CSS editor.
          if (FileSystem.GetCssFileType(url) == CssFileType.Theme)
            return new BrandingEditor();
          else
            return new CssEditorWpf();
        }
      }

      bool openAsMicroContent = url.OpenAs == CatapultMicroContentFile.Extension;
      bool openByMicroContentExtension = String.IsNullOrEmpty(url.OpenAs) && url.HasExtensionIn(CatapultMicroContentFile.ExtensionList);

      switch (true)
      {
        // Reached also when DebugNewEditors skipped the stylesheet branch. This case needs an
        // explicit micro-content OpenAs, or an empty OpenAs with a listed extension.
        case true when openAsMicroContent || openByMicroContentExtension:
          return new MicroContentEditor();
      }
      return null;
    }

    public static IPaneView? CreatePaneView(Pane pane)
    {
      switch (true)
      {
        // A null pane or any other name falls through to null. The pane is changed only when a
        // view is returned.
        case true when
          pane is not null &&
          pane.Name == "LocalFormatting":

          pane.Title = S.Get(86, "Formatting"); // "Formatting";
          pane.Image = new ViewOpenLocalFormattingPaneCommand().Image;

          return new LocalFormattingView();
      }
      return null;
    }
  }

  #endregion

}
