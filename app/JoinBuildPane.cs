using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultWpfKit;

namespace TELTATRO.App
{
    internal static partial class Program
    {
        /// <summary>
        /// The build window, which nothing in src/ creates, connected to the build controller, which
        /// compiles through the build engine; the Project menu's Build Targets command goes to the window.
        /// </summary>
        static partial void JoinBuildPane(MainWindow window)
        {
            TELTATRO.AppKit.Application.Shared.BuildController.CreateCompiler = TargetCompilerLoaderClient.CreateCompiler;
            var builds = new BuildWindowEditor();
            builds.Connect(TELTATRO.AppKit.Application.Shared.BuildController);
            window.ShowPane(new Pane("Builds") { Title = "Builds" }, builds);

            var project = new ToolStripMenuItem("&Project");
            new ProjectBuildTargetsCommand().AddTo(builds, project.DropDown);
            window.MainMenuStrip.Items.Add(project);
        }
    }
}
