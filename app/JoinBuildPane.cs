using TELTATRO.AppKit;
using TELTATRO.CatapultWpfKit;

namespace TELTATRO.App
{
    internal static partial class Program
    {
        /// <summary>
        /// The build window, which nothing in src/ creates, connected to the build controller.
        /// </summary>
        static partial void JoinBuildPane(MainWindow window)
        {
            var builds = new BuildWindowEditor();
            builds.Connect(TELTATRO.AppKit.Application.Shared.BuildController);
            window.ShowPane(new Pane("Builds") { Title = "Builds" }, builds);
        }
    }
}
