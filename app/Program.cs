using System;
using System.IO;

using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.App
{
    /// <summary>
    /// The start: TELTATRO.App [project file] [file ...]
    /// </summary>
    internal static partial class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            // The WPF views look up Application.Current (resources, dialog owners); the WinForms loop runs the program.
            new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
            var application = TELTATRO.AppKit.Application.Shared;
            var window = new MainWindow(application);
            JoinEditors(application);
            JoinPaneController(window);
            JoinFormattingPane(window);
            JoinBuildPane(window);
            JoinTextAnalysisPane(window);

            if (args.Length > 0)
            {
                application.OpenProject(CatapultProject.TryLoadProject(new Url(Path.GetFullPath(args[0]))));
            }
            for (int i = 1; i < args.Length; i++)
            {
                application.PrimaryEditor.OpenEditorForUrl(new Url(Path.GetFullPath(args[i])));
            }

            System.Windows.Forms.Application.Run(window);
        }

        /// <summary>
        /// Sets the factory that gives the editor for a url (JoinEditors.cs).
        /// </summary>
        static partial void JoinEditors(TELTATRO.AppKit.Application application);

        /// <summary>
        /// The side panes, one file each: JoinFormattingPane.cs, JoinBuildPane.cs, JoinTextAnalysisPane.cs.
        /// </summary>
        static partial void JoinFormattingPane(MainWindow window);
        static partial void JoinBuildPane(MainWindow window);
        static partial void JoinTextAnalysisPane(MainWindow window);

        /// <summary>
        /// Installs the controller of the pane context menus (JoinPaneController.cs).
        /// </summary>
        static partial void JoinPaneController(MainWindow window);
    }
}
