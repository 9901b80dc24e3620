/*
 * Checks TaskManager's scheduling: groups run in turn, parallelizable tasks of one group run
 * together, milestones and errors pause until Resume, and stops abort or drop tasks. xUnit builds
 * a new class instance per test, so each test gets a fresh manager. The constructor records that
 * manager's events as strings in _events, and tests compare their positions with IndexOf.
 * Completed releases a semaphore so WaitCompleted can await each run separately. Handlers fire on
 * worker threads, hence the locks around both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace Sydera.Nepma.Tests
{
    public class TaskManagerTests
    {
        private readonly TaskManager _manager = new TaskManager();
        private readonly List<string> _events = new List<string>();
        private readonly List<string> _properties = new List<string>();
        /// <summary>
        /// A semaphore rather than a reset event so two Completed raises in a row are both counted,
        /// as the restart test needs.
        /// </summary>
        private readonly SemaphoreSlim _completed = new SemaphoreSlim(0);

        public TaskManagerTests()
        {
            _manager.Started += (s, e) => Record("Started");
            _manager.TaskStarted += (s, e) => Record("started " + e.ID);
            _manager.TaskCompleted += (s, e) => Record("completed " + e.ID);
            _manager.TaskAborted += (s, e) => Record("aborted " + e.ID);
            _manager.TaskProgressChanged += (s, e) => Record("progress " + e.TaskId + " " + e.Progress);
            _manager.Completed += (s, e) => { Record("Completed"); _completed.Release(); };
            // Collected under its own lock. The first test requires the four counter names to be
            // among the raised ones.
            _manager.PropertyChanged += (s, e) => { lock (_properties) _properties.Add(e.PropertyName); };
        }

        private void Record(string e)
        {
            lock (_events) _events.Add(e);
        }

        /// <summary>
        /// Returns -1 for an event never recorded, which tests use to show that a task never
        /// started.
        /// </summary>
        private int IndexOf(string e)
        {
            lock (_events) return _events.IndexOf(e);
        }

        private void WaitCompleted()
        {
            // Consumes one Completed release, failing after TestTask.Timeout.
            Assert.True(_completed.Wait(TestTask.Timeout), "no Completed");
        }

        [Fact]
        public void StartSequenceRunsGroupsInTurnAndParallelTasksTogether()
        {
            // a and b each wait at this two-party barrier. The test passes only if they run at the
            // same time; run one after the other, they would time out.
            var together = new Barrier(2);
            Action meet = () => { if (!together.SignalAndWait(TestTask.Timeout)) throw new TimeoutException(); };
            var a = new TestTask("a", false, true, 1);
            a.Work = () => { meet(); a.ReportProgress(50); };
            var b = new TestTask("b", false, true, 1) { Work = meet };
            // c is serial in group 1, so it may start only after both a and b have completed.
            var c = new TestTask("c", false, false, 1);
            var d = new TestTask("d", false, true, 2);
            var e = new TestTask("e", false, true, 2);
            // AddGroup and AddTask feed one sequence, so d and e form group 2 after group 1's
            // three tasks.
            _manager.AddGroup(new ISequenceTask[] { a, b, c });
            _manager.AddTask(d);
            _manager.AddTask(e);

            _manager.StartSequence();

            WaitCompleted();
            Assert.Equal(0, IndexOf("Started"));
            Assert.Equal(_events.Count - 1, IndexOf("Completed"));
            Assert.True(IndexOf("progress " + a.UniqueId + " 50") > 0);
            Assert.True(IndexOf("started " + c.UniqueId) > Math.Max(IndexOf("completed " + a.UniqueId), IndexOf("completed " + b.UniqueId)));
            Assert.True(IndexOf("started " + d.UniqueId) > IndexOf("completed " + c.UniqueId));
            Assert.True(IndexOf("completed " + e.UniqueId) > 0);
            // After the run, all 5 tasks are finished, none is aborted, running or remaining, and
            // TasksCount still reports 5.
            Assert.Equal(new[] { 5, 0, 0, 0, 5 }, new[] { _manager.FinishedTasksCount, _manager.AbortedTasksCount, _manager.RunningTasksCount, _manager.RemainingTasksCount, _manager.TasksCount });
            Assert.Subset(new HashSet<string>(_properties), new HashSet<string> { "TasksCount", "RemainingTasksCount", "RunningTasksCount", "FinishedTasksCount" });
        }

        [Fact]
        public void ACompletedHandlerCanStartTheSequenceAgain()
        {
            int runs = 0;
            // Restarts from inside the Completed handler once. The second run reuses task a, so
            // FinishedTasksCount reaches 2 and two Completed raises arrive.
            _manager.Completed += (s, e) => { if (++runs == 1) _manager.StartSequence(); };
            _manager.AddTask(new TestTask("a"));

            _manager.StartSequence();

            WaitCompleted();
            WaitCompleted();
            Assert.Equal(2, _manager.FinishedTasksCount);
        }

        [Fact]
        public void StartNextGroupAndStartNextTaskStepThroughTheTasks()
        {
            var a = new TestTask("a", false, true, 1);
            var b = new TestTask("b", false, true, 1);
            var c = new TestTask("c", false, true, 1);
            _manager.AddGroup(new ISequenceTask[] { a, b, c, new TestTask("d", false, false, 2) });

            // StartNextGroup runs only group 1 (a, b, c) and then raises Completed, leaving
            // TasksCount at 1. StartNextTask runs the remaining task, leaving 0. Each call raises
            // Started once, hence the count of 2.
            _manager.StartNextGroup();
            WaitCompleted();
            Assert.Equal(new[] { 3, 1 }, new[] { _manager.FinishedTasksCount, _manager.TasksCount });

            _manager.StartNextTask();
            WaitCompleted();
            Assert.Equal(new[] { 4, 0 }, new[] { _manager.FinishedTasksCount, _manager.TasksCount });
            Assert.Equal(2, _events.Count(e => e == "Started"));
        }

        [Fact]
        public void StopSequenceDropsTheRestOnceTheRunningGroupEnds()
        {
            var gate = new ManualResetEventSlim();
            var running = new ManualResetEventSlim();
            var a = new TestTask("a", false, false, 1) { Work = () => { running.Set(); gate.Wait(TestTask.Timeout); } };
            var b = new TestTask("b", false, false, 2);
            _manager.AddGroup(new ISequenceTask[] { a, b });
            _manager.StartSequence();
            TestTask.WaitFor(running);

            // Called while a blocks, with the gate opened only afterwards, so the stop lands
            // mid-group. a still finishes, b never starts and nothing remains.
            _manager.StopSequence();
            gate.Set();

            WaitCompleted();
            Assert.Equal(new[] { 1, 0 }, new[] { _manager.FinishedTasksCount, _manager.RemainingTasksCount });
            Assert.Equal(-1, IndexOf("started " + b.UniqueId));
        }

        [Fact]
        public void StopCurrentGroupAbortsTheRunningGroupCountingEachTaskOnce()
        {
            var gate = new ManualResetEventSlim();
            // Reaches zero once both parallel tasks are inside Work, so the stop hits both while
            // they run.
            var running = new CountdownEvent(2);
            Action work = () => { running.Signal(); gate.Wait(TestTask.Timeout); };
            var a = new TestTask("a", false, true, 1) { Work = work };
            var b = new TestTask("b", false, true, 1) { Work = work };
            _manager.AddGroup(new ISequenceTask[] { a, b, new TestTask("c", false, false, 2) });
            try
            {
                _manager.StartSequence();
                Assert.True(running.Wait(TestTask.Timeout));

                _manager.StopCurrentGroup();

                // Checked without waiting: StopCurrentGroup has already counted each task aborted
                // once and raised TaskAborted. The gate is still closed at the later check, yet
                // group 2's task c finishes and the aborted count stays 2.
                Assert.Equal(2, _manager.AbortedTasksCount);
                Assert.True(IndexOf("aborted " + a.UniqueId) > 0 && IndexOf("aborted " + b.UniqueId) > 0);
                WaitCompleted();
                Assert.Equal(new[] { 1, 2 }, new[] { _manager.FinishedTasksCount, _manager.AbortedTasksCount });
            }
            finally
            {
                gate.Set();
            }
        }

        [Fact]
        public void AMilestonePausesAfterItsGroupUntilResume()
        {
            // The milestone and its partner share group 1; both finish before Paused reports
            // Milestone as reason and details.
            var milestone = new TestTask("m", true, true, 1);
            var partner = new TestTask("p", false, true, 1);
            var next = new TestTask("n", false, false, 2);
            PausedEventArgs paused = null;
            var pausedSignal = new ManualResetEventSlim();
            _manager.Paused += (s, e) => { paused = e; pausedSignal.Set(); };
            _manager.AddGroup(new ISequenceTask[] { milestone, partner, next });

            _manager.StartSequence();

            TestTask.WaitFor(pausedSignal);
            Assert.Equal(PausedReasonType.Milestone, paused.Reason);
            Assert.Equal("Milestone", paused.Details);
            Assert.Equal(2, _manager.FinishedTasksCount);
            // Longer than the supervisor's 500 ms poll: nothing else starts while paused.
            Thread.Sleep(700);
            Assert.Equal(-1, IndexOf("started " + next.UniqueId));
            Assert.Equal(0, _completed.CurrentCount);

            // Resume lets group 2 start, and the run completes with 3 finished.
            _manager.Resume();

            WaitCompleted();
            Assert.Equal(3, _manager.FinishedTasksCount);
        }

        [Fact]
        public void AnErrorIsForwardedAndWithPauseOnErrorPausesWithItsText()
        {
            var failure = new InvalidOperationException("boom");
            // f fails in group 1. With PauseOnError set, the manager pauses with the exception's
            // ToString as details before n in group 2 starts.
            var failing = new TestTask("f", false, false, 1) { Work = () => throw failure };
            var next = new TestTask("n", false, false, 2);
            TaskExceptionThrownEventArgs thrown = null;
            PausedEventArgs paused = null;
            bool nextStartedBeforeResume = true;
            _manager.TaskExceptionThrown += (s, e) => thrown = e;
            // Resumes from the handler, as MonitoringForm does.
            _manager.Paused += (s, e) => { paused = e; nextStartedBeforeResume = IndexOf("started " + next.UniqueId) >= 0; _manager.Resume(); };
            _manager.PauseOnError = true;
            _manager.AddGroup(new ISequenceTask[] { failing, next });

            _manager.StartSequence();

            WaitCompleted();
            Assert.Same(failure, thrown.InnerException);
            Assert.Equal(failing.UniqueId, thrown.TaskId);
            Assert.Equal(PausedReasonType.Error, paused.Reason);
            Assert.Equal(failure.ToString(), paused.Details);
            Assert.False(nextStartedBeforeResume);
            // Worked counts: n finishes and f counts as aborted, giving 1 each.
            Assert.Equal(new[] { 1, 1 }, new[] { _manager.FinishedTasksCount, _manager.AbortedTasksCount });
        }

        [Fact]
        public void ClearTasksEmptiesEveryListAndRemovalIsNotSupported()
        {
            _manager.AddGroup(new ISequenceTask[] { new TestTask("a"), new TestTask("f") { Work = () => throw new Exception() } });
            _manager.StartSequence();
            WaitCompleted();
            // Of the two tasks, the failing one counts as aborted and the other as finished, and
            // TasksCount is still 2.
            Assert.Equal(new[] { 1, 1, 2 }, new[] { _manager.FinishedTasksCount, _manager.AbortedTasksCount, _manager.TasksCount });

            _manager.ClearTasks();

            // new int[5] holds five zeros, so every counter must reset.
            Assert.Equal(new int[5], new[] { _manager.FinishedTasksCount, _manager.AbortedTasksCount, _manager.RunningTasksCount, _manager.RemainingTasksCount, _manager.TasksCount });
            var task = new TestTask("r");
            // Assert.Throws matches the exact type, so both removals must throw a plain Exception
            // whose message contains "not support".
            Assert.Contains("not support", Assert.Throws<Exception>(() => _manager.RemoveTask(task)).Message);
            Assert.Contains("not support", Assert.Throws<Exception>(() => _manager.RemoveGroup(new ISequenceTask[] { task })).Message);
        }
    }
}
