/*
 * Checks the Stats listener. A Listener registered on a TaskManager records one Session per run,
 * holding counts of started, completed, aborted and failed tasks with start and end times.
 * Registering it with another manager detaches it from the first. Run starts a sequence, lets the
 * caller act while it runs, and returns once Completed fires.
 */
using System;
using System.Threading;
using Sydera.Nepma.Stats;
using Xunit;

namespace Sydera.Nepma.Tests
{
    public class StatsTests
    {
        /// <summary>
        /// The handler is attached before StartSequence so a fast run cannot complete unobserved.
        /// It is detached afterwards so a later run on the same manager does not touch a spent
        /// event.
        /// </summary>
        private static void Run(TaskManager manager, Action whileRunning = null)
        {
            var completed = new ManualResetEventSlim();
            EventHandler<EventArgs> onCompleted = (s, e) => completed.Set();
            manager.Completed += onCompleted;
            manager.StartSequence();
            whileRunning?.Invoke();
            TestTask.WaitFor(completed);
            manager.Completed -= onCompleted;
        }

        [Fact]
        public void KeepsOneSessionPerRunWithWhatHappenedToItsTasks()
        {
            var manager = new TaskManager();
            var listener = new Listener();
            listener.Register(manager);
            var gate = new ManualResetEventSlim();
            var running = new ManualResetEventSlim();
            // Three serial tasks in groups 1, 2 and 3. The third blocks until the test stops its
            // group.
            manager.AddGroup(new ISequenceTask[]
            {
                new TestTask("ok", false, false, 1),
                new TestTask("fail", false, false, 2) { Work = () => throw new Exception() },
                new TestTask("stopped", false, false, 3) { Work = () => { running.Set(); gate.Wait(TestTask.Timeout); } },
            });

            try
            {
                // The stop waits until the third task is running. In the first session, ok
                // completes, fail adds one exception and stopped adds one abort, after three
                // starts.
                Run(manager, () => { TestTask.WaitFor(running); manager.StopCurrentGroup(); });
            }
            finally
            {
                gate.Set();
            }
            // ClearTasks leaves the second run holding only the new task, while the listener keeps
            // the first session.
            manager.ClearTasks();
            manager.AddTask(new TestTask("again"));
            Run(manager);

            Assert.Equal(2, listener.Sessions.Count);
            Session first = listener.Sessions[0], second = listener.Sessions[1];
            Assert.Equal(new[] { 3, 1, 1, 1 }, new[] { first.StartedTasksCount, first.CompletedTasksCount, first.AbortedTasksCount, first.ExceptionsCount });
            Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { second.StartedTasksCount, second.CompletedTasksCount, second.AbortedTasksCount, second.ExceptionsCount });
            // Sessions are recorded in time order and do not overlap.
            Assert.True(first.StartedAt <= first.CompletedAt && first.CompletedAt <= second.StartedAt && second.StartedAt <= second.CompletedAt);
        }

        [Fact]
        public void RegisteringWithAnotherManagerStopsListeningToTheFirst()
        {
            var first = new TaskManager();
            var second = new TaskManager();
            var listener = new Listener();
            // The collection is used only for Find, which must return the listener now serving
            // each manager.
            var listeners = new ListenerCollection { new Listener(), listener };
            listener.Register(first);

            // From here on, only second's events reach listener, so running first leaves Sessions
            // empty.
            listener.Register(second);

            first.AddTask(new TestTask("first"));
            Run(first);
            Assert.Empty(listener.Sessions);
            Assert.Same(listener, listeners.Find(second));
            Assert.Null(listeners.Find(first));
        }
    }
}
