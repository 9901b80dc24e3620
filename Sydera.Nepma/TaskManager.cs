/*
 * Runs queued tasks group by group on a background supervisor thread. AddTask and AddGroup fill
 * _availableTasks. StartSequence copies all of it into _runnableTasks, while StartNextGroup and
 * StartNextTask move one group or one task across. The supervisor waits until nothing is running,
 * then starts the next run of consecutive tasks that share the head's group. Task callbacks move
 * each task to the finished or aborted list. A milestone, or an error when PauseOnError is set,
 * ends the supervisor once that group drains and raises Paused; Resume starts it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Sydera.Nepma
{
    public class TaskManager : ITaskManager, IExceptionReporter, IInterruptableProcess, IProgressReporter, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Tasks added but not yet handed over. StartSequence copies from it without removing,
        /// while StartNextGroup and StartNextTask dequeue from it.
        /// </summary>
        private readonly Queue<ISequenceTask> _availableTasks = new Queue<ISequenceTask>();
        /// <summary>
        /// Tasks handed to the supervisor, in run order. It is shared with the supervisor thread
        /// and guarded by locking on itself.
        /// </summary>
        private readonly Queue<ISequenceTask> _runnableTasks = new Queue<ISequenceTask>();
        private readonly List<ISequenceTask> _finishedTasks = new List<ISequenceTask>();
        private readonly List<ISequenceTask> _abortedTasks = new List<ISequenceTask>();
        /// <summary>
        /// Tasks started and not yet finished or aborted. It is also the monitor the supervisor
        /// waits on.
        /// </summary>
        private readonly List<ISequenceTask> _runningTasks = new List<ISequenceTask>();

        /// <summary>
        /// Loop condition for ProcessQueue. It is cleared on pause or completion and set again by
        /// RunSupervisor or Resume. It is volatile because task threads write it while the
        /// supervisor reads it.
        /// </summary>
        private volatile bool _runSupervisor = true;
        /// <summary>
        /// Set when a milestone starts or, with PauseOnError, when a task throws. The callback that
        /// empties _runningTasks acts on it and clears it.
        /// </summary>
        private volatile bool _mustPauseAfterCurrentGroup = false;
        /// <summary>
        /// Reason for the pending pause, handed to Paused.
        /// </summary>
        private volatile PausedEventArgs _pausedEventArgs;

        private Thread _supervisor;


        #region Configuration

        private bool _pauseOnError;
        public bool PauseOnError
        {
            get { return _pauseOnError; }
            set
            {
                // Notifies only on a real change.
                if (value != _pauseOnError)
                {
                    _pauseOnError = value;
                    OnPropertyChanged("PauseOnError");
                }
            }
        }

        #endregion


        #region Observable interface

        public int RunningTasksCount
        {
            get { return _runningTasks.Count; }
        }

        public int FinishedTasksCount
        {
            get { return _finishedTasks.Count; }
        }

        public int AbortedTasksCount
        {
            get { return _abortedTasks.Count; }
        }

        /// <summary>
        /// Tasks handed over but not yet started, not the overall remainder of the list.
        /// </summary>
        public int RemainingTasksCount
        {
            get { return _runnableTasks.Count; }
        }

        /// <summary>
        /// After StartSequence this still counts every task, because StartSequence copies rather
        /// than moves.
        /// </summary>
        public int TasksCount
        {
            get { return _availableTasks.Count; }
        }

        #endregion


        #region ITaskManager Members

        public event EventHandler<EventArgs> Completed;
        public event EventHandler<EventArgs> Started;
        public event EventHandler<ManageableTaskEventArgs> TaskStarted;
        public event EventHandler<ManageableTaskEventArgs> TaskCompleted;
        public event EventHandler<ManageableTaskEventArgs> TaskAborted;


        protected virtual void OnCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }

        protected virtual void OnStarted()
        {
            if (Started != null)
            {
                Started(this, EventArgs.Empty);
            }
        }

        protected virtual void OnTaskStarted(ManageableTaskEventArgs e)
        {
            if (TaskStarted != null)
            {
                TaskStarted(this, e);
            }
        }

        protected virtual void OnTaskCompleted(ManageableTaskEventArgs e)
        {
            if (TaskCompleted != null)
            {
                TaskCompleted(this, e);
            }
        }

        protected virtual void OnTaskAborted(ManageableTaskEventArgs e)
        {
            if (TaskAborted != null)
            {
                TaskAborted(this, e);
            }
        }

        /// <summary>
        /// Only queues the task; nothing runs until a Start method hands it to the supervisor.
        /// </summary>
        public void AddTask(ISequenceTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            _availableTasks.Enqueue(task);
            OnPropertyChanged("TasksCount");
        }

        /// <summary>
        /// Elements are queued in array order. Whether they later run together depends on their
        /// group numbers and CanBeParallelized, not on being passed as one array.
        /// </summary>
        public void AddGroup(ISequenceTask[] group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            foreach (var t in group)
            {
                _availableTasks.Enqueue(t);
            }
            OnPropertyChanged("TasksCount");
        }

        public void RemoveTask(ISequenceTask task)
        {
            //Does not make much sense to support that feature
            throw new Exception("The current implementation does not support removal of task.");
        }

        public void RemoveGroup(ISequenceTask[] group)
        {
            //Does not make much sense to support that feature
            throw new Exception("The current implementation does not support removal of task.");
        }

        /// <summary>
        /// Empties each collection in turn, each under its own lock. Tasks already running keep
        /// their threads.
        /// </summary>
        public void ClearTasks()
        {
            lock (_availableTasks)
            {
                _availableTasks.Clear();
                OnPropertyChanged("TasksCount");
            }
            lock (_runnableTasks)
            {
                _runnableTasks.Clear();
                OnPropertyChanged("RemainingTasksCount");
            }
            lock (_abortedTasks)
            {
                _abortedTasks.Clear();
                OnPropertyChanged("AbortedTasksCount");
            }
            lock (_finishedTasks)
            {
                _finishedTasks.Clear();
                OnPropertyChanged("FinishedTasksCount");
            }
            lock (_runningTasks)
            {
                _runningTasks.Clear();
                OnPropertyChanged("RunningTasksCount");
            }
        }

        /// <summary>
        /// _availableTasks is left intact, so calling this again reruns the whole list. Leftover
        /// unstarted tasks are discarded first.
        /// </summary>
        public void StartSequence()
        {
            OnStarted();

            //We have to copy the queue, otherwise we lose it
            lock (_runnableTasks)
            {
                _runnableTasks.Clear();
                foreach (var t in _availableTasks)
                {
                    _runnableTasks.Enqueue(t);
                }
                OnPropertyChanged("RemainingTasksCount");
            }
            RunSupervisor();
        }

        /// <summary>
        /// Example: available tasks are [1p, 1p, 1n, 2p], where p means parallelizable. The first
        /// 1p is taken unconditionally and the second 1p because it matches. The loop stops at 1n,
        /// which is not parallelizable. The next call takes 1n alone, because 2p is in another
        /// group.
        /// </summary>
        public void StartNextGroup()
        {
            OnStarted();
            
            // With nothing available, Started has already been raised but no supervisor is
            // started.
            if (_availableTasks.Count == 0)
            {
                return;
            }

            int currentGroup = _availableTasks.Peek().ParallelizationGroup;
            bool groupchecking = true;
            bool isFirstTask = true;
            // The first task must always be taken, after it's checked the group. The supervisor
            // dequeues from _runnableTasks at the same time.
            lock (_runnableTasks)
            do
            {
                if (_availableTasks.Count > 0)
                {
                    if (isFirstTask || (_availableTasks.Peek().ParallelizationGroup == currentGroup && _availableTasks.Peek().CanBeParallelized))
                    {
                        var t = _availableTasks.Dequeue();
                        _runnableTasks.Enqueue(t);
                    }
                    else
                    {
                        // we reached the end of the group
                        groupchecking = false;
                    }
                }
                else
                {
                    //no more elements available : end of group
                    groupchecking = false;
                }
                // Cleared after the first pass, so only the following tasks face the group check.
                isFirstTask = false;
            } while (groupchecking);


            OnPropertyChanged("RemainingTasksCount");

          RunSupervisor();
        }

        /// <summary>
        /// Moves exactly one task. Queue.Dequeue throws InvalidOperationException when
        /// _availableTasks is empty, and Started has already been raised by then.
        /// </summary>
        public void StartNextTask()
        {
            OnStarted();
            
            lock (_runnableTasks)
            {
                _runnableTasks.Enqueue(_availableTasks.Dequeue());
            }
            OnPropertyChanged("RemainingTasksCount");

            RunSupervisor();
        }

        /// <summary>
        /// Drops only tasks not yet started; running tasks continue. Once they end, the supervisor
        /// finds nothing left and raises Completed.
        /// </summary>
        public void StopSequence()
        {
            lock (_runnableTasks)
            {
                _runnableTasks.Clear();
            }
            OnPropertyChanged("RemainingTasksCount");
        }

        /// <summary>
        /// Stops running tasks in the group of the first running task. _runnableTasks is not
        /// touched, so the supervisor goes on to the next group afterwards.
        /// </summary>
        public void StopCurrentGroup()
        {
            lock (_runningTasks)
            {
                if (_runningTasks.Count == 0)
                {
                    return;
                }

                int currentGroup = _runningTasks[0].ParallelizationGroup;

                // The snapshot is needed because TaskBase.Stop raises Aborted synchronously, and
                // that handler counts the task as aborted and removes it from _runningTasks during
                // this loop. The lock is re-entrant on the same thread.
                foreach (var t in _runningTasks.ToArray())
                {
                    if (currentGroup == t.ParallelizationGroup)
                    {
                        t.Stop();
                    }
                }
            }
            OnPropertyChanged("RemainingTasksCount");
            OnPropertyChanged("AbortedTasksCount");
        }

        /// <summary>
        /// Stops the whole current group, not just one task.
        /// </summary>
        public void StopCurrentTask()
        {
            StopCurrentGroup();
        }

        #endregion


        #region Queue Management

        /// <summary>
        /// Four cases are handled. With no thread yet, one is started. When stopped by a pause or
        /// completion, the old thread is replaced. When flagged running but the thread has died, it
        /// is restarted. When running and alive, nothing happens, so repeated Start calls share one
        /// supervisor.
        /// </summary>
        private void RunSupervisor()
        {
            if (_supervisor == null)
            {
                //Never started
                _supervisor = new Thread(ProcessQueue);
                // Set before Start so the new loop does not exit on its first check.
                _runSupervisor = true;
                _supervisor.Start();
            }
            else
            {
                //Already started
                if (!_runSupervisor)
                {
                    //Has been aborted or paused
                    if (_supervisor.IsAlive && _supervisor != Thread.CurrentThread)
                    {
                        // A stopped loop that is still alive, for example one sleeping in its
                        // poll, is aborted so that two loops never drain the queue. Called from
                        // its own Completed handler, the loop ends itself instead.
                        _supervisor.Abort();
                    }
                    _supervisor = new Thread(ProcessQueue);
                    _runSupervisor = true;
                    _supervisor.Start();
                }
                else
                {
                    if (_runSupervisor && !_supervisor.IsAlive)
                    {
                        _supervisor = new Thread(ProcessQueue);
                        _runSupervisor = true;
                        _supervisor.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Each pass either waits for the running group to drain, or ends with Completed when
        /// nothing is runnable, or starts the next group.
        /// </summary>
        private void ProcessQueue()
        {
            while (_runSupervisor)
            {
                lock (_runningTasks)
                {
                    if (_runningTasks.Count > 0)
                    {
                        // Wait releases the lock, so task callbacks can remove finished tasks.
                        // Nothing in this class pulses the monitor, so the 500 ms timeout drives
                        // the recheck.
                        Monitor.Wait(_runningTasks, 500);
                        continue;
                    }
                    // A pause that emptied the list while this loop waited for the lock ends it here.
                    if (!_runSupervisor)
                    {
                        break;
                    }
                }

                lock (_runnableTasks)
                {
                    // Clearing the flag before raising Completed means a Completed handler that
                    // starts more work gets a fresh supervisor from RunSupervisor.
                    if (_runnableTasks.Count == 0)
                    {
                        Thread.Sleep(0);
                        _runSupervisor = false;
                        OnCompleted();
                        break;
                    }

                    int currentGroup = _runnableTasks.Peek().ParallelizationGroup;
                    bool groupchecking = true;
                    bool isFirstTask = true;
                    // The first task must always be taken, after it's checked the group. The whole
                    // group joins _runningTasks before any of its callbacks can empty it.
                    lock (_runningTasks)
                    do
                    {
                        if (_runnableTasks.Count > 0)
                        {
                            if (isFirstTask || (_runnableTasks.Peek().ParallelizationGroup == currentGroup && _runnableTasks.Peek().CanBeParallelized))
                            {
                                var t = _runnableTasks.Dequeue();
                                // Removing before adding keeps one subscription per handler when
                                // the same task object runs again, for example after StartSequence
                                // is called twice.
                                t.Finished -= new EventHandler<ManageableTaskEventArgs>(aTask_Finished);
                                t.Aborted -= new EventHandler<ManageableTaskEventArgs>(aTask_Aborted);
                                t.TaskProgressChanged -= new EventHandler<TaskProgressChangedEventArgs>(aTask_ProgressChanged);
                                t.TaskExceptionThrown -= new EventHandler<TaskExceptionThrownEventArgs>(aTask_TaskExceptionThrown);
                                t.Finished += new EventHandler<ManageableTaskEventArgs>(aTask_Finished);
                                t.Aborted += new EventHandler<ManageableTaskEventArgs>(aTask_Aborted);
                                t.TaskProgressChanged += new EventHandler<TaskProgressChangedEventArgs>(aTask_ProgressChanged);
                                t.TaskExceptionThrown += new EventHandler<TaskExceptionThrownEventArgs>(aTask_TaskExceptionThrown);
                                // TaskStarted is raised before the task joins _runningTasks and
                                // before Run.
                                OnTaskStarted(new ManageableTaskEventArgs(t.UniqueId, t.Name, "Started"));
                                _runningTasks.Add(t);
                                OnPropertyChanged("RemainingTasksCount");
                                OnPropertyChanged("RunningTasksCount");
                                // A milestone does not stop the group. Later tasks of the same
                                // group still start, and the pause happens when the whole group
                                // has drained.
                                if (t.IsMilestone)
                                {
                                    _mustPauseAfterCurrentGroup = true;
                                    _pausedEventArgs = new PausedEventArgs(PausedReasonType.Milestone, "Milestone");
                                }
                                // TaskBase.Run returns after starting its thread. A Run that works
                                // synchronously would raise its callbacks here, on this thread,
                                // which already holds both locks (Monitor locks are re-entrant).
                                t.Run();
                                isFirstTask = false;
                            }
                            else
                            {
                                // we reached the end of the group
                                groupchecking = false;
                            }
                        }
                        else
                        {
                            //no more elements available : end of group
                            groupchecking = false;
                        }
                    } while (groupchecking);
                }
            }
        }

        /// <summary>
        /// Linear search by UniqueId. It returns null for a task no longer running, such as one
        /// already stopped, which makes late callbacks no-ops in the Aborted and Finished handlers.
        /// </summary>
        private ISequenceTask FindRunningTaskById(string id)
        {
            lock (_runningTasks)
            {
                foreach (var t in _runningTasks)
                {
                    if (t.UniqueId.Equals(id))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the Aborted and Finished handlers, this one proceeds even when no running task
        /// matches. It forwards the exception before recording the task as aborted.
        /// </summary>
        private void aTask_TaskExceptionThrown(object sender, TaskExceptionThrownEventArgs e)
        {
            var t = FindRunningTaskById(e.TaskId);
            if (_pauseOnError)
            {
                _mustPauseAfterCurrentGroup = true;
                _pausedEventArgs = new PausedEventArgs(PausedReasonType.Error, e.InnerException.ToString());
            }
            OnTaskExceptionThrown(e);
            lock (_abortedTasks)
            {
                if (t != null)
                {
                    _abortedTasks.Add(t);
                }
            }
            lock (_runningTasks)
            {
                _runningTasks.Remove(t);
                // Only the callback that leaves the list empty pauses, so the pause waits for the
                // whole group.
                if (_mustPauseAfterCurrentGroup && _runningTasks.Count == 0)
                {
                    // The supervisor sees the cleared flag at its next check and ends its loop.
                    _runSupervisor = false;
                    _mustPauseAfterCurrentGroup = false;
                    OnPaused(_pausedEventArgs);
                }
            }
            OnPropertyChanged("AbortedTasksCount");
            OnPropertyChanged("RunningTasksCount");
        }

        private void aTask_ProgressChanged(object sender, TaskProgressChangedEventArgs e)
        {
            OnTaskProgressChanged(e);
        }

        private void aTask_Aborted(object sender, ManageableTaskEventArgs e)
        {
            var t = FindRunningTaskById(e.ID);
            if (t != null)
            {
                // Re-raised with the reason replaced by "Aborted".
                OnTaskAborted(new ManageableTaskEventArgs(t.UniqueId, t.Name, "Aborted"));
                lock (_abortedTasks)
                {
                    _abortedTasks.Add(t);
                }
                lock (_runningTasks)
                {
                    _runningTasks.Remove(t);
                    if (_mustPauseAfterCurrentGroup && _runningTasks.Count == 0)
                    {
                        _runSupervisor = false;
                        _mustPauseAfterCurrentGroup = false;
                        OnPaused(_pausedEventArgs);
                        // Cleared after use so a later pause cannot report a stale reason.
                        _pausedEventArgs = null;
                    }
                }
                OnPropertyChanged("AbortedTasksCount");
                OnPropertyChanged("RunningTasksCount");
            }
        }

        private void aTask_Finished(object sender, ManageableTaskEventArgs e)
        {
            var t = FindRunningTaskById(e.ID);
            if (t != null)
            {
                // Re-raised with the reason replaced by "Finished".
                OnTaskCompleted(new ManageableTaskEventArgs(t.UniqueId, t.Name, "Finished"));
                lock (_finishedTasks)
                {
                    _finishedTasks.Add(t);
                }
                lock (_runningTasks)
                {
                    _runningTasks.Remove(t);
                    if (_mustPauseAfterCurrentGroup && _runningTasks.Count == 0)
                    {
                        _runSupervisor = false;
                        _mustPauseAfterCurrentGroup = false;
                        OnPaused(_pausedEventArgs);
                        _pausedEventArgs = null;
                    }
                }
                OnPropertyChanged("FinishedTasksCount");
                OnPropertyChanged("RunningTasksCount");
            }
        }

        public event EventHandler<PausedEventArgs> Paused;

        public void Resume()
        {
            // Setting the flag first sends RunSupervisor to its last branch. A supervisor thread
            // still alive simply keeps looping, and one that has ended is replaced.
            _runSupervisor = true;
            RunSupervisor();

        }
        protected void OnPaused(PausedEventArgs e)
        {
            if (Paused != null)
            {
                Paused(this, e);
            }
        }

        public event EventHandler<TaskProgressChangedEventArgs> TaskProgressChanged;

        protected virtual void OnTaskProgressChanged(TaskProgressChangedEventArgs e)
        {
            if (TaskProgressChanged != null)
            {
                TaskProgressChanged(this, e);
            }
        }

        public event EventHandler<TaskExceptionThrownEventArgs> TaskExceptionThrown;

        protected virtual void OnTaskExceptionThrown(TaskExceptionThrownEventArgs e)
        {
            if (TaskExceptionThrown != null)
            {
                TaskExceptionThrown(this, e);
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on whatever thread changed the value, often the supervisor or a task thread, and
        /// subscribers receive it on that thread.
        /// </summary>
        protected virtual void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        #endregion

    }
}
