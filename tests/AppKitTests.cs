/*
 * Tests AppKit's command routing and its file collection. Route, Invoke and UpdateItems are driven
 * through a chain of logging responders. The shared log shows which links ran, in which pass and
 * in which order. The responders and the log are static and shared between tests, so each case
 * rebuilds the route with MakeRoute before it starts. The file-system case builds a throwaway
 * folder of stylesheets and checks how deep CollectFiles looks and how a theme stylesheet is told
 * from a plain one.
 */
using System.Collections.Generic;
using System.IO;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class AppKitCommandRoutingTests
    {
        /// <summary>
        /// An empty Command subclass, enough to build a CommandContext for the router.
        /// </summary>
        private class TestCommand : Command
        {
        }

        // A link of the route that logs each call and handles the command when told to.
        private class Responder : IResponder, IResponderController
        {
            private readonly string _name;
            private readonly List<string> _log;

            public Responder(string name, List<string> log)
            {
                _name = name;
                _log = log;
            }

            public IResponder Next { get; set; }
            public bool Handles { get; set; }
            public bool Enables { get; set; }
            public bool Checks { get; set; }
            public object ArgumentToSet { get; set; }
            public object ArgumentSeen { get; private set; }

            public IResponder GetNextResponder() { return Next; }

            public IResponder GetFirstResponder() { return this; }

            /// <summary>
            /// In the update pass it may set the argument, and when Enables is true it sets Enabled
            /// and copies Checks into Checked; in either pass it returns Handles, and a true result
            /// is what makes the router stop at this link.
            /// </summary>
            public bool OnCommand(CommandContext cc)
            {
                _log.Add(_name + (cc.InUpdate ? ":update" : ":run"));
                if (cc.InUpdate)
                {
                    if (ArgumentToSet != null)
                    {
                        cc.Argument = ArgumentToSet;
                    }
                    if (Enables)
                    {
                        cc.Enabled = true;
                        cc.Checked = Checks;
                    }
                    return Handles;
                }
                // The run pass only records the argument, so a test can see what the update pass
                // left in the context.
                ArgumentSeen = cc.Argument;
                return Handles;
            }
        }

        /// <summary>
        /// A command item that keeps the last context it was given, so the test can read the
        /// Enabled, Checked and Argument that the update pass produced.
        /// </summary>
        private class Item : ICommandItem
        {
            public Command Command { get; set; }
            public IResponder Responder { get; set; }
            public object Argument { get; set; }
            public bool IsAlive { get { return true; } }
            public CommandContext Applied { get; private set; }
            public void Apply(CommandContext cc) { Applied = cc; }
        }

        /// <summary>
        /// Static and shared, so every test must call MakeRoute first to get a fresh log and
        /// cleared flags.
        /// </summary>
        private static List<string> log;
        private static Responder controller, view, editor, application;

        /// <summary>
        /// Links view to editor to application; controller gets no Next, so it shows up in the log
        /// only because the router is handed it apart from the chain.
        /// </summary>
        private static void MakeRoute()
        {
            log = new List<string>();
            controller = new Responder("controller", log);
            view = new Responder("view", log);
            editor = new Responder("editor", log);
            application = new Responder("application", log);
            view.Next = editor;
            editor.Next = application;
        }

        [Fact]
        public void RouteGoesControllerViewEditorApplication()
        {
            MakeRoute();
            // With no responder handling, all four run once in order and Route returns false.
            bool handled = CommandRouter.Route(controller, view, new CommandContext(new TestCommand(), null, null, false));
            Assert.False(handled);
            Assert.Equal(new[] { "controller:run", "view:run", "editor:run", "application:run" }, log);
        }

        [Fact]
        public void RouteStopsAtTheFirstResponderThatHandles()
        {
            MakeRoute();
            editor.Handles = true;
            Assert.True(CommandRouter.Route(controller, view, new CommandContext(new TestCommand(), null, null, false)));
            Assert.Equal(new[] { "controller:run", "view:run", "editor:run" }, log);
        }

        [Fact]
        public void RouteEndsOnACycle()
        {
            MakeRoute();
            // Application now points back to view; the log shows each link once, so the walk ends
            // when it comes back to a link it has already visited, and the null controller is
            // skipped.
            application.Next = view;
            Assert.False(CommandRouter.Route(null, view, new CommandContext(new TestCommand(), null, null, false)));
            Assert.Equal(new[] { "view:run", "editor:run", "application:run" }, log);
        }

        [Fact]
        public void InvokeRunsOnlyWhatTheUpdatePassEnabled()
        {
            MakeRoute();
            // Nobody enables the command, so Invoke stops after the update pass: there are no :run
            // entries and it returns false.
            Assert.False(CommandRouter.Invoke(controller, view, new TestCommand(), null, null, null));
            Assert.Equal(new[] { "controller:update", "view:update", "editor:update", "application:update" }, log);

            MakeRoute();
            // The update pass stops at editor because it handles; the run pass then starts again
            // from controller and ends at the same link.
            editor.Enables = true;
            editor.Handles = true;
            Assert.True(CommandRouter.Invoke(controller, view, new TestCommand(), null, null, null));
            Assert.Equal(new[] { "controller:update", "view:update", "editor:update", "controller:run", "view:run", "editor:run" }, log);
        }

        [Fact]
        public void ArgumentSetByTheControllerReachesTheRun()
        {
            MakeRoute();
            // The controller does not handle, yet the argument it sets in the update pass replaces
            // the command's DefaultArgument and is what view sees when it runs.
            controller.ArgumentToSet = "node";
            view.Enables = true;
            view.Handles = true;
            Assert.True(CommandRouter.Invoke(controller, view, new TestCommand { DefaultArgument = "default" }, null, null, null));
            Assert.Equal("node", view.ArgumentSeen);
        }

        [Fact]
        public void UpdatePassSetsEnabledAndChecked()
        {
            MakeRoute();
            editor.Enables = true;
            editor.Checks = true;
            editor.Handles = true;
            var enabled = new Item { Command = new TestCommand(), Responder = view, Argument = "column" };
            var disabled = new Item { Command = new TestCommand(), Responder = application };

            // Each item is routed from its own responder with no controller: enabled starts at
            // view and stops at editor, disabled starts at application and ends unhandled, giving
            // three update calls in all.
            CommandRouter.UpdateItems(new ICommandItem[] { enabled, disabled }, null);

            Assert.True(enabled.Applied.InUpdate);
            Assert.True(enabled.Applied.Enabled);
            Assert.True(enabled.Applied.Checked);
            Assert.Equal("column", enabled.Applied.Argument);
            // An unhandled item still gets a context, with Enabled and Checked both false.
            Assert.False(disabled.Applied.Enabled);
            Assert.False(disabled.Applied.Checked);
            Assert.Equal(new[] { "view:update", "editor:update", "application:update" }, log);
        }
    }

    public class AppKitFileSystemTests
    {
        [Fact]
        public void CollectsFilesAndTellsThemeStylesheets()
        {
            // A unique folder under the temp path; the finally block deletes it with everything in
            // it.
            string folder = Path.Combine(Path.GetTempPath(), "appkit-fs-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            try
            {
                // Only theme.css opens with the branding-template comment, which GetCssFileType
                // reads as Theme; note.txt is there to be left out by the pattern.
                File.WriteAllText(Path.Combine(folder, "theme.css"), "/* branding-template: Templates/Blue */\n:root { --a: 1; }");
                File.WriteAllText(Path.Combine(folder, "sub", "plain.css"), "p { color: red; }");
                File.WriteAllText(Path.Combine(folder, "note.txt"), "x");

                // The trailing separator marks the Url as a folder. FolderOnly finds theme.css
                // alone, while Everything also goes into sub, giving 2.
                var top = FileSystem.Shared.CollectFiles(new Url(folder + Path.DirectorySeparatorChar), "*.css", FileTreeOperation.FolderOnly, HiddenAttributeOperation.None);
                var all = FileSystem.Shared.CollectFiles(new Url(folder + Path.DirectorySeparatorChar), "*.css", FileTreeOperation.Everything, HiddenAttributeOperation.None);

                Assert.Single(top);
                Assert.Equal(2, all.Count);
                Assert.Equal(CssFileType.Theme, FileSystem.GetCssFileType(new Url(Path.Combine(folder, "theme.css"))));
                Assert.Equal(CssFileType.Standard, FileSystem.GetCssFileType(new Url(Path.Combine(folder, "sub", "plain.css"))));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
