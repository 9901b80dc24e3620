using System;

namespace Sydera.Nepma.Stats {
    /// <summary>
    /// A listener listens to task manager events and calculate statistics
    /// </summary>
    public class Listener {
        /// <summary>
        /// Task manager to listen
        /// </summary>
        private ITaskManager _manager = null;
        /// <summary>
        /// Task manager to listen
        /// </summary>
        public ITaskManager TaskManager { get { return _manager; } }
        /// <summary>
        /// Sessions
        /// </summary>
        private SessionCollection _sessions = new SessionCollection();
        /// <summary>
        /// Sessions
        /// </summary>
        public SessionCollection Sessions { get { return _sessions; } }

        /// <summary>
        /// Register an instance to listen
        /// </summary>
        /// <param name="tm">task manager instance</param>
        public void Register(ITaskManager tm) {
            // Checked before any field changes, so a null argument leaves the current registration
            // as it was.
            if (null == tm) throw new ArgumentNullException("tm");

            // Removes the handlers from the previous manager, if any. Removing first also keeps a
            // second Register with the same instance from subscribing each handler twice.
            Unregister();

            _manager = tm;

            // Register events
            // Listen to task manager events
            _manager.Started += new EventHandler<EventArgs>(_manager_Started);
            _manager.Completed += new EventHandler<EventArgs>(_manager_Completed);
            _manager.TaskStarted += new EventHandler<ManageableTaskEventArgs>(_manager_TaskStarted);
            _manager.TaskCompleted += new EventHandler<ManageableTaskEventArgs>(_manager_TaskCompleted);
            _manager.TaskAborted += new EventHandler<ManageableTaskEventArgs>(_manager_TaskAborted);
            _manager.TaskExceptionThrown += new EventHandler<TaskExceptionThrownEventArgs>(_manager_TaskExceptionThrown);
        }

        /// <summary>
        /// Unregister listener from tm
        /// </summary>
        public void Unregister() {
            // Returns without effect when never registered or already unregistered, so
            // UnregisterEvents never sees a null manager.
            if (null == _manager) return;
            // Unregister events
            UnregisterEvents();
            // Cleared after removal so ListenerCollection.Find stops matching this listener for
            // that manager, and a repeated call returns early.
            _manager = null;
        }

        /// <summary>
        /// Remove all events from task manager
        /// </summary>
        private void UnregisterEvents() {
            // Each fresh delegate equals the one added in Register because delegates compare by
            // target and method, so -= removes that subscription. Requires _manager to be
            // non-null.
            _manager.Started -= new EventHandler<EventArgs>(_manager_Started);
            _manager.Completed -= new EventHandler<EventArgs>(_manager_Completed);
            _manager.TaskStarted -= new EventHandler<ManageableTaskEventArgs>(_manager_TaskStarted);
            _manager.TaskCompleted -= new EventHandler<ManageableTaskEventArgs>(_manager_TaskCompleted);
            _manager.TaskAborted -= new EventHandler<ManageableTaskEventArgs>(_manager_TaskAborted);
            _manager.TaskExceptionThrown -= new EventHandler<TaskExceptionThrownEventArgs>(_manager_TaskExceptionThrown);
        }

        #region Manager events

        /// <summary>
        /// Manager started
        /// </summary>
        /// <param name="sender">manager</param>
        /// <param name="e">none</param>
        void _manager_Started(object sender, EventArgs e) {
            lock (_sessions) {
                _sessions.Add(new Session { StartedAt = DateTime.Now });
            }
        }

        /// <summary>
        /// Manager completed
        /// </summary>
        /// <param name="sender">manager</param>
        /// <param name="e">none</param>
        void _manager_Completed(object sender, EventArgs e) {
            Count(s => s.CompletedAt = DateTime.Now);
        }

        /// <summary>
        /// Task started
        /// </summary>
        /// <param name="sender">manager</param>
        /// <param name="e">manager event arg</param>
        void _manager_TaskStarted(object sender, ManageableTaskEventArgs e) {
            Count(s => s.StartedTasksCount++);
        }

        /// <summary>
        /// Task completed
        /// </summary>
        /// <param name="sender">manager</param>
        /// <param name="e">manager event arg</param>
        void _manager_TaskCompleted(object sender, ManageableTaskEventArgs e) {
            Count(s => s.CompletedTasksCount++);
        }

        void _manager_TaskAborted(object sender, ManageableTaskEventArgs e) {
            Count(s => s.AbortedTasksCount++);
        }

        void _manager_TaskExceptionThrown(object sender, TaskExceptionThrownEventArgs e) {
            Count(s => s.ExceptionsCount++);
        }

        /// <summary>
        /// Applies a change to the newest session, under the lock, since the manager raises its
        /// events from several threads
        /// </summary>
        /// <param name="change">change to apply</param>
        private void Count(Action<Session> change) {
            lock (_sessions) {
                if (_sessions.Count > 0) change(_sessions[_sessions.Count - 1]);
            }
        }

        #endregion Manager events
    }
}
