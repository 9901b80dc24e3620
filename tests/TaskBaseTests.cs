/*
 * Checks TaskBase through TestTask. Run executes the work on another thread and raises progress,
 * exception, finished and aborted events. UniqueId starts with the id yet differs per instance.
 * Tasks sort by group with parallelizable ones first, and CompareTo rejects anything that is not a
 * task.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Sydera.Nepma.Tests
{
    public class TaskBaseTests
    {
        [Fact]
        public void RunWorksOnItsOwnThreadAndReportsProgress()
        {
            var task = new TestTask("copy");
            int workerThread = Thread.CurrentThread.ManagedThreadId;
            // Starts as the test thread's id, so if Work never ran the NotEqual check would fail.
            task.Work = () => { workerThread = Thread.CurrentThread.ManagedThreadId; task.ReportProgress(50); };
            TaskProgressChangedEventArgs progress = null;
            task.TaskProgressChanged += (s, e) => progress = e;
            var finished = new ManualResetEventSlim();
            task.Finished += (s, e) => finished.Set();

            // Run returns at once, so the test waits on Finished before reading what the worker
            // wrote.
            task.Run();

            TestTask.WaitFor(finished);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, workerThread);
            Assert.Equal(task.UniqueId, progress.TaskId);
            Assert.Equal(50, progress.Progress);
            Assert.StartsWith("copy", task.UniqueId);
            // Two tasks with the same id still get different UniqueIds.
            Assert.NotEqual(task.UniqueId, new TestTask("copy").UniqueId);
        }

        [Fact]
        public void AnExceptionBecomesTaskExceptionThrownAndStopRaisesAborted()
        {
            var failure = new InvalidOperationException("boom");
            var task = new TestTask("fail") { Work = () => throw failure };
            TaskExceptionThrownEventArgs thrown = null;
            var done = new ManualResetEventSlim();
            task.TaskExceptionThrown += (s, e) => { thrown = e; done.Set(); };
            var events = new List<string>();
            task.Finished += (s, e) => events.Add("Finished");
            task.Aborted += (s, e) => events.Add(e.Reason);

            task.Run();
            TestTask.WaitFor(done);
            Assert.Same(failure, thrown.InnerException);
            Assert.Equal(task.UniqueId, thrown.TaskId);
            // A failing task raises only TaskExceptionThrown: neither Finished nor Aborted.
            Assert.Empty(events);

            // Stop raises Aborted with reason "Stopped" before returning, even after the work has
            // failed, since the list is checked without waiting.
            task.Stop();
            Assert.Equal(new[] { "Stopped" }, events);
        }

        [Fact]
        public void SortsByGroupThenParallelizableFirstAndDescribesItself()
        {
            var serial = new TestTask("serial", false, false, 1);
            var parallel = new TestTask("parallel", true, true, 1);
            var first = new TestTask("first", false, false, 0);
            var tasks = new List<TaskBase> { serial, parallel, first };

            // Group 0 sorts first. Within group 1, the parallelizable task precedes the serial
            // one.
            tasks.Sort();

            Assert.Equal(new TaskBase[] { first, parallel, serial }, tasks);
            Assert.Equal("parallel | milestone | parallelizable | group 1", parallel.ToString());
            Assert.Equal("serial | not milestone | not parallelizable | group 1", serial.ToString());
            // Both a string and null throw ArgumentException instead of producing an order.
            Assert.Throws<ArgumentException>(() => serial.CompareTo("serial"));
            Assert.Throws<ArgumentException>(() => serial.CompareTo(null));
        }
    }
}
