using System.ComponentModel;
using System.IO;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;

namespace TELTATRO.CssEditorApi
{
    /// <summary>The view of a CssEditor (CssEditor.CreateView); the editor sets its Editor and loads the document into it.</summary>
    public interface ICssEditorView : IPaneView
    {
        Editor Editor { get; set; }

        INotifyPropertyChanged ViewModel { get; set; }

        bool NeedsRefresh { get; set; }

        void AddPropertyBagChanges(Operation op, PropertyBag bag);

        void ClearCache();

        void EndEditing();

        void Load(IUrl url);

        void Load(ExpandedStylesheet doc);

        void Reload(Selection sel);

        void Refresh();

        void HideView();

        void ShowView();

        void RefreshMedia();

        void OnFileSystemChangedOutside(FileSystemEventArgs e);

        void ReloadTagTree();

        bool TryToSelect(string sel, bool checkStyleFilter = false);

        void LoadSettings(Registry reg);

        void SaveSettings(Registry reg);
    }

    /// <summary>Sets the selected property to var(--name) of a CSS variable the user picks.</summary>
    public class EditInsertCssVariableCommand : Command
    {
        public override string MenuTitle => "Insert &Variable...";

        public override string ToolTipText => "Set the property to a CSS variable";
    }
}
