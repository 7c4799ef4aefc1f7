/*
 * Runs queued target builds one at a time. RunTargetBuild adds a definition at the front of
 * Builds, StartNext starts the oldest queued one on a thread-pool task, and Run loads the project,
 * writes a log and lets a compiler from CreateCompiler compile and publish. Changes made from that
 * task go through Post to the creating thread's context. The posted end of Run clears _running and
 * calls StartNext, which moves the queue on.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// The build engine's compiler of one target (the start sets BuildController.CreateCompiler).
    /// </summary>
    public interface ITargetCompiler : IDisposable
    {
        /// <summary>
        /// Writes the target's output and its output file (CatapultTargetOutputFile); false when it failed.
        /// Reports progress (0 to 100) and throws OperationCanceledException when cancelled.
        /// </summary>
        bool Compile(CatapultProject project, CatapultTargetFile target, TextWriter log, IProgress<double> progress, CancellationToken token);

        /// <summary>
        /// Publishes the output to <paramref name="cloud"/>; false when it failed.
        /// </summary>
        bool Publish(CatapultTargetFile target, string cloud, TextWriter log);
    }

    /// <summary>
    /// The build queue: builds wait Queued, then run one at a time on a background task (Preparing,
    /// Building) and end Success or Failed, each with its log file. The builds' changes are made on the
    /// thread that created the controller (the UI's).
    /// </summary>
    public class BuildController : IBuildController
    {
        /// <summary>
        /// Captured at construction; null when the controller is created on a thread without a
        /// context, and then Post runs actions directly.
        /// </summary>
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        /// <summary>
        /// The build now running, or null; only StartNext sets it and only the posted end of Run
        /// clears it.
        /// </summary>
        private BuildDefinition _running;
        /// <summary>
        /// Token source of the running build; StartNext replaces it per build and StopBuild cancels
        /// it.
        /// </summary>
        private CancellationTokenSource _cancel;

        public ObservableCollection<BuildDefinition> Builds { get; } = new ObservableCollection<BuildDefinition>();

        /// <summary>
        /// Gives the build engine's compiler of a target.
        /// </summary>
        public Func<CatapultTargetFile, ITargetCompiler> CreateCompiler { get; set; }

        public void RunTargetBuild(Url projectPath, Url targetPath, bool build, bool publish, string cloud)
        {
            // Inserting at 0 keeps the newest first; paths are stored as file system strings and
            // turned back into Urls when compared or rebuilt.
            Builds.Insert(0, new BuildDefinition
            {
                ProjectPath = projectPath.ToFileSystemPath(),
                Target = targetPath.ToFileSystemPath(),
                Build = build,
                Publish = publish,
                Cloud = cloud,
                Status = BuildStatus.Queued
            });
            // Starts this build only when nothing runs; otherwise it waits until the running
            // build's end calls StartNext.
            StartNext();
        }

        public bool IsBuildRunning(BuildDefinition def)
        {
            return IsBuildRunning(new Url(def.ProjectPath), new Url(def.Target));
        }

        public bool IsBuildRunning(Url projectPath, Url targetPath)
        {
            // A build counts while Queued or while it is _running, even though its Status then is
            // Preparing or Building; finished entries with the same paths do not count.
            return Builds.Any(b => (b.Status == BuildStatus.Queued || b == _running) &&
                new Url(b.ProjectPath).EqualsPlainNoCase(projectPath) && new Url(b.Target).EqualsPlainNoCase(targetPath));
        }

        public void StopBuild(BuildDefinition def)
        {
            // The running build is only asked to stop: its token is cancelled and Run's end later
            // sets the final status. A queued one is dropped; finished ones are left as they are.
            if (def == _running)
            {
                def.State = BuildActionStatus.CancelRequested;
                _cancel.Cancel();
            }
            else if (def.Status == BuildStatus.Queued)
            {
                Builds.Remove(def);
            }
        }

        public void RemoveBuild(BuildDefinition def)
        {
            // A running build leaves the list at once, but its task goes on, and its end still
            // clears _running and starts the next build.
            StopBuild(def);
            Builds.Remove(def);
        }

        public void RebuildTarget(BuildDefinition def)
        {
            // Queued or running builds are not queued again.
            if (def == _running || def.Status == BuildStatus.Queued)
            {
                return;
            }
            // The old entry goes and a fresh definition with the same settings is queued at the
            // front, with its statuses reset.
            Builds.Remove(def);
            RunTargetBuild(new Url(def.ProjectPath), new Url(def.Target), def.Build, def.Publish, def.Cloud);
        }

        public void ClearFinishedBuilds()
        {
            // ToList copies the matches first, since removing from the collection while
            // enumerating it would throw.
            foreach (BuildDefinition def in Builds.Where(b => b.Status == BuildStatus.Success || b.Status == BuildStatus.Failed).ToList())
            {
                Builds.Remove(def);
            }
        }

        // starts the oldest queued build when none runs
        private void StartNext()
        {
            // Builds is newest first, so the last Queued entry is the oldest request: queuing A
            // then B gives [B, A], and A starts.
            BuildDefinition next = Builds.LastOrDefault(b => b.Status == BuildStatus.Queued);
            if (_running != null || next == null)
            {
                return;
            }
            _running = next;
            _cancel = new CancellationTokenSource();
            next.Status = BuildStatus.Preparing;
            next.State = BuildActionStatus.Started;
            next.BuildStartTime = DateTime.Now.ToString("T");
            CancellationToken token = _cancel.Token;
            // The task gets the token itself, not _cancel, so a later StartNext that replaces
            // _cancel does not touch this build.
            Task.Run(() => Run(next, token));
        }

        private void Run(BuildDefinition def, CancellationToken token)
        {
            bool success = false;
            // Stays Error unless the build succeeds (Complete or PublishComplete) or is cancelled
            // (Cancelled).
            BuildActionStatus state = BuildActionStatus.Error;
            using (CatapultProject project = CatapultProject.TryLoadProject(new Url(def.ProjectPath)))
            {
                CatapultTargetFile target = project?.TryLoadTarget(new Url(def.Target));
                // Without a target the log goes beside the target file, as the target path with
                // the extension .log; otherwise it goes into the project's Reports folder, named
                // after the target's file.
                string logFile = target == null ? Path.ChangeExtension(def.Target, ".log")
                    : new Url(project.ProjectFolder, "Reports/" + target.SourceUrl.GetFileName() + " Build Log.txt").ToFileSystemPath();
                Post(() => def.LogFile = logFile);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logFile));
                    using (StreamWriter log = new StreamWriter(logFile))
                    {
                        log.WriteLine("Build of {0} ({1}), started {2}", def.Target, def.ProjectPath, DateTime.Now);
                        try
                        {
                            // Without a target, Build is skipped, success stays false and state
                            // becomes Error.
                            success = target != null && Build(project, target, def, log, token);
                            state = success ? (def.Publish ? BuildActionStatus.PublishComplete : BuildActionStatus.Complete) : BuildActionStatus.Error;
                            if (target == null)
                            {
                                log.WriteLine("The project or the target cannot be read.");
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation is logged and reported as Cancelled, which later keeps
                            // BuildErrors false.
                            log.WriteLine("The build was cancelled.");
                            state = BuildActionStatus.Cancelled;
                        }
                        catch (Exception e)
                        {
                            log.WriteLine("Error: " + e.Message);
                        }
                        log.WriteLine(success ? "Build succeeded." : "Build failed.");
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // the log cannot be written: the build fails without one
                    success = false;
                }
            }
            // Posted last, so the final status, the clearing of _running and the start of the next
            // build all run on the context's thread.
            Post(() =>
            {
                def.Status = success ? BuildStatus.Success : BuildStatus.Failed;
                def.BuildErrors = !success && state != BuildActionStatus.Cancelled;
                def.State = state;
                _running = null;
                StartNext();
            });
        }

        private bool Build(CatapultProject project, CatapultTargetFile target, BuildDefinition def, TextWriter log, CancellationToken token)
        {
            Post(() =>
            {
                def.TargetType = target.Type;
                def.Status = BuildStatus.Building;
                def.CompilerStatus = BuildActionStatus.Running;
            });
            // CreateCompiler must be set before builds run; the compiler is disposed when Build
            // returns, also on cancellation.
            using (ITargetCompiler compiler = CreateCompiler(target))
            {
                if (def.Build)
                {
                    bool compiled = compiler.Compile(project, target, log, new Progress(this, def), token);
                    // The output path is read from the target's output file after compiling and
                    // kept only when compiling succeeded.
                    string output = target.LoadOutputFile(null)?.GeneratedTarget?.ToFileSystemPath();
                    Post(() =>
                    {
                        def.CompilerStatus = compiled ? BuildActionStatus.Success : BuildActionStatus.Error;
                        def.OutputPath = compiled ? output : null;
                    });
                    if (!compiled)
                    {
                        return false;
                    }
                }
                if (def.Publish)
                {
                    Post(() => def.PublishStatus = BuildActionStatus.PublishStarted);
                    bool published = compiler.Publish(target, def.Cloud, log);
                    Post(() => def.PublishStatus = published ? BuildActionStatus.PublishComplete : BuildActionStatus.PublishError);
                    return published;
                }
                return true;
            }
        }

        private void Post(Action action)
        {
            // Without a captured context, actions run at once on the calling thread, the build
            // task included.
            if (_context == null)
            {
                action();
            }
            else
            {
                // Post does not wait, so the build task goes on before the action runs.
                _context.Post(state => action(), null);
            }
        }

        /// <summary>
        /// Turns each reported value into a posted CompilerProgress update.
        /// </summary>
        private class Progress : IProgress<double>
        {
            private readonly BuildController _controller;
            private readonly BuildDefinition _def;

            public Progress(BuildController controller, BuildDefinition def)
            {
                _controller = controller;
                _def = def;
            }

            public void Report(double value)
            {
                _controller.Post(() => _def.CompilerProgress = value);
            }
        }
    }
}
