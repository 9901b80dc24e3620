using System.Collections.Generic;

namespace Sydera.Nepma.Stats {
    /// <summary>
    /// Collection of Listener instance
    /// </summary>
    public class ListenerCollection : List<Listener> {
        /// <summary>
        /// Search a manager inside the collection
        /// </summary>
        /// <param name="manager">manager instance</param>
        /// <returns>listener instance if found, else null</returns>
        public Listener Find(ITaskManager manager) {
            // Compares by reference; the first matching listener is returned, and a null manager
            // matches an unregistered listener.
            foreach (Listener l in this) {
                if (l.TaskManager == manager) return l;
            }
            return null;
        }
    }
}
