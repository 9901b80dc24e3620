namespace Sydera.Nepma {
    /// <summary>
    /// Defines what the TaskManager expects to find when executing a Task.
    /// </summary>
    public interface ISequenceTask : IManageableTask, IProgressReporter, IExceptionReporter {
        bool IsMilestone { get; set; }
        bool CanBeParallelized { get; set; }
        int ParallelizationGroup { get; set; }
        /// <summary>
        /// UniqueId has no setter, so it cannot be reassigned from outside, while Id stays
        /// settable.
        /// </summary>
        string UniqueId { get; }
        string Id { get; set; }
    }
}
