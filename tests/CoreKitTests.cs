/*
 * Tests CoreKit and nearby types in isolation. It covers undo and redo of view-model property sets
 * through OperationManager, Url relative forms, equality and extension checks, and cancellation in
 * AsyncTaskManager. It also covers Registry persistence and the rules of StringManager, StringList
 * and Maybe. Each class builds its own objects, and only the Registry case touches disk, in a temp
 * file it deletes afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class CoreKitUndoTests
    {
        private class Node : ViewModelBase
        {
            private string _title = "old";

            public string Title
            {
                get { return _title; }
                // SetProperty gets the name, the old and new values and a setter, so undo and redo
                // can write either value back through that setter.
                set { SetProperty("Title", _title, value, v => _title = v); }
            }
        }

        [Fact]
        public void SetPropertyIsUndoneAndRedoneThroughTheOperationManager()
        {
            // OperationManager is given null; the changes tracker keeps each property's value from
            // before its first change.
            var node = new Node { OperationManager = new OperationManager(null), ChangesTracker = new ViewModelChangesTracker() };
            var raised = new List<string>();
            node.PropertyChanged += (s, e) => { Assert.Same(node, s); raised.Add(e.PropertyName); };

            node.Title = "new";
            node.Title = "newer";
            // Two different sets record two operations.
            Assert.Equal(2, node.OperationManager.UndoableOperations.Count);
            // Still "old" after two changes: the tracker keeps the first original value, not the
            // latest one.
            Assert.Equal("old", node.ChangesTracker.GetOriginalValue(node, "Title"));

            // Undoing both steps brings back "old", and redoing one step then gives "new", not
            // "newer".
            node.OperationManager.Undo(2);
            Assert.Equal("old", node.Title);
            Assert.True(node.OperationManager.CanRedo);

            node.OperationManager.Redo(1);
            Assert.Equal("new", node.Title);
            // Five events: two sets, two undos and one redo, each with node as the sender.
            Assert.Equal(new[] { "Title", "Title", "Title", "Title", "Title" }, raised);
        }

        [Fact]
        public void EqualValueRecordsNoOperation()
        {
            var node = new Node { OperationManager = new OperationManager(null) };
            // Setting the current value records nothing, even with no changes tracker attached.
            node.Title = "old";
            Assert.False(node.OperationManager.CanUndo);
        }

        private class Counter : Change
        {
            /// <summary>
            /// Do adds one and Undo takes one away, so Done counts how many times the change is in
            /// effect.
            /// </summary>
            public int Done;

            public override void Do() { Done++; }

            public override void Undo() { Done--; }
        }

        [Fact]
        public void ChangeAddedAfterRunRunsAtOnceWhenRunEachChangeIsSet()
        {
            var manager = new OperationManager(null);
            var operation = manager.StartOperation("Edit");
            operation.RunEachChange = true;
            // With RunEachChange set, a change added after Run is done at once instead of waiting
            // for another Run.
            operation.Run();
            var late = new Counter();
            operation.AddChange(late);
            Assert.Equal(1, late.Done);
        }
    }

    public class UrlTests
    {
        [Fact]
        public void RelativeAndAbsoluteFormsRoundTrip()
        {
            // The trailing slash makes Content a folder, so the relative path climbs one level up
            // to project.
            var folder = new Url("/project/Content/");
            var file = new Url("/project/Resources/Styles/main.css");
            var relative = file.ToRelative(folder);
            Assert.Equal("../Resources/Styles/main.css", relative.ToString());
            Assert.Equal(file, new Url(folder, relative.ToString()));
            Assert.StartsWith("file:///", file.ToString());
        }

        [Fact]
        public void EqualUrlsFindTheSameDictionaryEntry()
        {
            // A Url resolved from a base plus relative text is equal to the absolute form and
            // finds the same key; a different fragment gives a different key.
            var map = new Dictionary<Url, int> { [new Url("file:///p/a.htm#x")] = 1 };
            Assert.True(map.ContainsKey(new Url(new Url("/p/"), "a.htm#x")));
            Assert.False(map.ContainsKey(new Url("file:///p/a.htm#y")));
            // PlainFragment is the fragment without its '#'.
            Assert.Equal("x", new Url("file:///p/a.htm#x").PlainFragment);
        }

        [Theory]
        [InlineData("/p/a.css", true)]
        [InlineData("/p/a.CCST", true)]
        [InlineData("/p/a.htm", false)]
        public void ExtensionTestIgnoresCase(string path, bool expected)
        {
            // The extensions are a semicolon list without dots, and ".CCST" matches "ccst"
            // regardless of case.
            Assert.Equal(expected, new Url(path).HasExtensionIn("css;ccst"));
        }
    }

    public class AsyncTaskManagerTests
    {
        [Fact]
        public async Task LaterRunCancelsTheEarlierOne()
        {
            var manager = new AsyncTaskManager();
            var firstCancelled = new TaskCompletionSource<bool>();
            // The first task waits until its token is cancelled, then reports it and rethrows so
            // it ends cancelled.
            manager.RunAsync(async token =>
            {
                try { await Task.Delay(Timeout.Infinite, token); }
                catch (OperationCanceledException) { firstCancelled.SetResult(true); throw; }
            });
            var secondRan = new TaskCompletionSource<bool>();
            // Starting a second run cancels the first, and the second run's own token is not
            // cancelled; the five-second waits make a hang fail instead of blocking.
            manager.RunAsync(token => { secondRan.SetResult(!token.IsCancellationRequested); return Task.CompletedTask; });
            Assert.True(await firstCancelled.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.True(await secondRan.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task CancelAsyncEndsTheRunningTask()
        {
            var manager = new AsyncTaskManager();
            var sawCancel = false;
            manager.RunAsync(async token =>
            {
                try { await Task.Delay(Timeout.Infinite, token); }
                catch (OperationCanceledException) { sawCancel = true; throw; }
            });
            // Awaiting CancelAsync completes only after the running task has seen the
            // cancellation, so sawCancel is already true.
            await manager.CancelAsync().WaitAsync(TimeSpan.FromSeconds(5));
            Assert.True(sawCancel);
        }
    }

    public class RegistryTests
    {
        private enum Side { Left, Right }

        [Fact]
        public void ValuesSurviveASaveAndReload()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                // Pane is a named section inside the file's registry; the values are read back
                // through a new Registry on the same file after the first has been disposed.
                using (var registry = new Registry(file))
                {
                    var pane = new Registry(registry, "Pane");
                    pane.Set("Width", 2.5);
                    pane.Set("Visible", true);
                    // The enum is stored as its name and read back with GetEnumValue.
                    pane.Set("Side", Side.Right.ToString());
                    pane.SetList("Recent", new StringList("a,b", ','));
                }
                using (var reloaded = new Registry(file))
                {
                    var pane = new Registry(reloaded, "Pane");
                    Assert.Equal(2.5, pane.GetDouble("Width", 0));
                    Assert.True(pane.GetBool("Visible", false));
                    Assert.Equal(Side.Right, pane.GetEnumValue("Side", Side.Left));
                    Assert.Equal(new[] { "a", "b" }, pane.GetStringList("Recent"));
                    // A missing value returns the default passed in.
                    Assert.Equal(7, pane.GetInt("Missing", 7));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    public class StringRulesTests
    {
        [Theory]
        [InlineData("6C1D0A3E-1|Variable name", "Variable name")]
        [InlineData("Plain text", "Plain text")]
        public void OneArgumentGetReturnsTheTextAfterTheBar(string idAndText, string expected)
        {
            // Text with an id and a bar gives the part after the bar; plain text comes back whole.
            Assert.Equal(expected, StringManager.Get(idAndText));
        }

        [Fact]
        public void StringListSplitsJoinsAndKeepsItemsUnique()
        {
            // With the third argument true, " b " is stored as "b"; the duplicate "a" is kept, so
            // RemoveAll finds 2.
            var list = new StringList("a, b ,a", ',', true);
            Assert.False(list.AddUnique("b"));
            Assert.Equal(2, list.RemoveAll("a"));
            Assert.True(list.AddUnique("c"));
            // ToString joins the items with the separator and no spaces.
            Assert.Equal("b,c", list.ToString());
        }

        [Fact]
        public void MaybeTellsNullFromUndefined()
        {
            // Null is a defined value that happens to be null, while Undefined has no value, so
            // IsTrue and IsFalse are both false for it.
            Assert.True(Maybe<string>.Null.IsDefined);
            Assert.Null(Maybe<string>.Null.Value);
            Assert.False(Maybe<bool>.Undefined.IsDefined);
            Assert.False(Maybe.IsTrue(Maybe<bool>.Undefined));
            Assert.False(Maybe.IsFalse(Maybe<bool>.Undefined));
            Assert.True(Maybe.IsFalse(Maybe.False));
        }
    }
}
