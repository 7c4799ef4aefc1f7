using TELTATRO.CatapultWpfKit;

namespace TELTATRO.App
{
    internal static partial class Program
    {
        /// <summary>
        /// The pane tabs' context menus get the application commands of CatapultWpfPaneController.
        /// </summary>
        static partial void JoinPaneController(MainWindow window)
        {
            window.PaneController = new CatapultWpfPaneController();
        }
    }
}
