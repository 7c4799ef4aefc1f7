using TELTATRO.AppKit;
using TELTATRO.CatapultWpfKit;

namespace TELTATRO.App
{
    internal static partial class Program
    {
        /// <summary>
        /// The formatting pane from CatapultWpfEditor, and its commands (which only the ribbon offered) in the View and
        /// Format menus, routed to the pane.
        /// </summary>
        static partial void JoinFormattingPane(MainWindow window)
        {
            var formatting = new Pane("LocalFormatting");
            var view = CatapultWpfEditor.CreatePaneView(formatting);
            window.ShowPane(formatting, view);
            var pane = (IResponder)view;
            window.AddMenuCommand("&View", CommonViewModel.GetControlData<ViewToggleHideEmptyRulesCommand, MenuItemData>("HideEmptyRules"), pane);
            window.AddMenuCommand("&View", CommonViewModel.GetControlData<ViewToggleIncludeSystemStylesCommand, MenuItemData>("IncludeSystemStyles"), pane);
            window.AddMenuCommand("F&ormat", CommonViewModel.GetControlData<FormatCreateStyleClassCommand, MenuItemData>("CreateStyleClass"), pane);
            window.AddMenuCommand("F&ormat", CommonViewModel.GetControlData<FormatCreateStyleIDCommand, MenuItemData>("CreateStyleID"), pane);
        }
    }
}
