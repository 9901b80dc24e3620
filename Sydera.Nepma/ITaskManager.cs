/*
 * Contract for a manager that holds tasks, adds or removes them singly or as array groups, and
 * drives a sequence through start and stop calls at sequence, group and task level. Events report
 * the sequence and each task, and counts expose running, finished, aborted and remaining tasks.
 */
using System;

namespace Sydera.Nepma {
    public interface ITaskManager : IExceptionReporter {
        #region events
        event EventHandler<EventArgs> Completed;
        event EventHandler<EventArgs> Started;
        event EventHandler<ManageableTaskEventArgs> TaskStarted;
        event EventHandler<ManageableTaskEventArgs> TaskCompleted;
        event EventHandler<ManageableTaskEventArgs> TaskAborted;
        #endregion
        #region properties
        bool PauseOnError { get; set; }

        int RunningTasksCount { get; }
        int FinishedTasksCount { get; }
        int AbortedTasksCount { get; }
        int RemainingTasksCount { get; }
        int TasksCount { get; }
        #endregion
        #region methods
        void AddTask(ISequenceTask task);
        void AddGroup(ISequenceTask[] group);
        void RemoveTask(ISequenceTask task);
        void RemoveGroup(ISequenceTask[] group);
        void ClearTasks();
        #endregion
        #region flow control
        void StartSequence();
        void StartNextGroup();
        void StartNextTask();
        void StopSequence();
        void StopCurrentGroup();
        void StopCurrentTask();
        #endregion
    }
    /// <summary>
    /// Reasons a pause can be attributed to; declared alongside the manager contract.
    /// </summary>
    public enum PausedReasonType { Error, Milestone, AbortedTaskSkipped }
}
