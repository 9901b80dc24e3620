using System;

namespace Sydera.Nepma.Stats {
    /// <summary>
    /// A session is a group to task manager executed who fire Started event and complete with Completed event
    /// </summary>
    public class Session {
        /// <summary>
        /// When the manager raised Started
        /// </summary>
        public DateTime StartedAt { get; internal set; }
        /// <summary>
        /// When the manager raised Completed; null while the session runs
        /// </summary>
        public DateTime? CompletedAt { get; internal set; }
        /// <summary>
        /// Tasks started during the session
        /// </summary>
        public int StartedTasksCount { get; internal set; }
        /// <summary>
        /// Tasks completed during the session
        /// </summary>
        public int CompletedTasksCount { get; internal set; }
        /// <summary>
        /// Tasks aborted during the session
        /// </summary>
        public int AbortedTasksCount { get; internal set; }
        /// <summary>
        /// Exceptions thrown by tasks during the session
        /// </summary>
        public int ExceptionsCount { get; internal set; }
    }
}
