namespace TELTATRO.AppKit
{
    /// <summary>
    /// The texts shared by the dialogs.
    /// </summary>
    public static class SharedStrings
    {
        public static string DialogOK
        {
            get { return "OK"; }
        }

        public static string DialogCancel
        {
            get { return "Cancel"; }
        }
    }

    /// <summary>
    /// Where pasted items go relative to the selection.
    /// </summary>
    public enum InsertWhere
    {
        Before,
        After
    }

    /// <summary>
    /// A pane whose settings (columns, sizes) can be loaded, saved, reset and managed.
    /// </summary>
    public interface IPaneSettingsProvider
    {
        void LoadSettings();

        void SaveSettings();

        void ResetSettings();

        void ManageSettings();
    }

    /// <summary>
    /// Picks a bookmark (a link target) in a file for a link dialog.
    /// </summary>
    public interface IHyperlinkProvider
    {
        string PickBookmark(object selectedFile, string bookmark, TELTATRO.WpfKit.WpfDialog owner);
    }
}
