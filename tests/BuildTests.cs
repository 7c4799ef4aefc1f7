/*
 * Tests BuildController against a sample project that is created fresh for each test instance.
 * Builds hand their work back through a SynchronizationContext. The tests give the controller a
 * queue context and run the posted callbacks on the test thread with PumpUntil. This lets each
 * case decide when builds move on and check statuses between steps.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class BuildTests
    {
        // The UI thread's context as the controller sees it: what the builds post runs when PumpUntil runs it.
        private class QueueContext : SynchronizationContext
        {
            private readonly BlockingCollection<Action> _posted = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                _posted.Add(() => callback(state));
            }

            /// <summary>
            /// Runs posted callbacks one at a time until done() holds, waiting up to 20 seconds in
            /// all; if the wait times out the loop ends and the final assert fails the test.
            /// </summary>
            public void PumpUntil(Func<bool> done)
            {
                DateTime end = DateTime.Now.AddSeconds(20);
                while (!done() && _posted.TryTake(out Action action, end - DateTime.Now))
                {
                    action();
                }
                Assert.True(done());
            }
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so each case gets its own project folder,
        /// context and controller.
        /// </summary>
        private readonly string _folder = SampleProject.Create();
        private readonly QueueContext _context = new QueueContext();
        private readonly BuildController _controller;

        public BuildTests()
        {
            // The queue is current only while the controller is constructed, then cleared again so
            // the test thread keeps no context of its own.
            SynchronizationContext.SetSynchronizationContext(_context);
            _controller = new BuildController { CreateCompiler = TargetCompilerLoaderClient.CreateCompiler };
            SynchronizationContext.SetSynchronizationContext(null);
        }

        private BuildDefinition Queue(string target)
        {
            _controller.RunTargetBuild(SampleProject.UrlOf(_folder, "Sample.flprj"), SampleProject.UrlOf(_folder, "Project/Targets/" + target), true, false, null);
            // The newest build sits at index 0: the second call returns the print build, as the
            // different statuses of web and print show.
            return _controller.Builds[0];
        }

        private static bool IsFinished(BuildDefinition def)
        {
            return def.Status == BuildStatus.Success || def.Status == BuildStatus.Failed;
        }

        [Fact]
        public void ABuildRunsToSuccessWithItsOutputAndLogWhileASecondOneWaits()
        {
            BuildDefinition web = Queue("Web.fltar");
            BuildDefinition print = Queue("Print.fltar");
            // The first build starts preparing while the second waits in the queue, yet
            // IsBuildRunning also counts the queued one.
            Assert.Equal(BuildStatus.Preparing, web.Status);
            Assert.Equal(BuildStatus.Queued, print.Status);
            Assert.True(_controller.IsBuildRunning(print));

            _context.PumpUntil(() => IsFinished(web));
            Assert.Equal(BuildStatus.Success, web.Status);
            Assert.Equal(Path.Combine(_folder, "Output", "Web", "Topics", "Intro.htm"), web.OutputPath);
            Assert.True(File.Exists(Path.Combine(_folder, "Output", "Web", "Topics", "Next.htm")));
            Assert.Contains("Build succeeded.", File.ReadAllText(web.LogFile));
            // Once web finishes, print leaves the queue.
            Assert.NotEqual(BuildStatus.Queued, print.Status);

            _context.PumpUntil(() => IsFinished(print));
            // Print writes to its own target's Out folder, not to Output.
            Assert.True(File.Exists(Path.Combine(_folder, "Out", "Print", "Topics", "Intro.htm")));
            _controller.ClearFinishedBuilds();
            Assert.Empty(_controller.Builds);
        }

        [Fact]
        public void StoppingAQueuedBuildRemovesIt()
        {
            BuildDefinition web = Queue("Web.fltar");
            BuildDefinition print = Queue("Print.fltar");
            // Stopping a queued build takes it out of Builds at once; the running web build goes
            // on and ends as the only entry.
            _controller.StopBuild(print);
            Assert.DoesNotContain(print, _controller.Builds);

            _context.PumpUntil(() => IsFinished(web));
            Assert.Single(_controller.Builds);
        }

        [Fact]
        public void ABuildWhoseOutputFolderCannotBeWrittenFailsAndARebuildQueuesItAgain()
        {
            // The output folder is placed under the project file's path, which is a file, so the
            // build cannot write its output there.
            File.WriteAllText(Path.Combine(_folder, "Project/Targets/Web.fltar"), "<CatapultTarget OutputFolder=\"Sample.flprj/Web\" />");
            BuildDefinition web = Queue("Web.fltar");
            _context.PumpUntil(() => IsFinished(web));
            Assert.Equal(BuildStatus.Failed, web.Status);
            Assert.True(web.BuildErrors);
            Assert.Contains("Build failed.", File.ReadAllText(web.LogFile));

            // The failed build does not stay beside the rebuilt one: Builds holds a single build
            // for the same target, and it is pumped to the end so no work outlives the test.
            _controller.RebuildTarget(web);
            BuildDefinition again = Assert.Single(_controller.Builds);
            Assert.Equal(web.Target, again.Target);
            _context.PumpUntil(() => IsFinished(again));
        }
    }
}
