/*
 * Carries a task's id, name and a short reason string for task events. TaskBase fills it for
 * Finished and Aborted, and TaskManager re-raises it with the reasons "Started", "Finished" or
 * "Aborted".
 */
using System;

namespace Sydera.Nepma
{
    public class ManageableTaskEventArgs : EventArgs
    {
        private string _name;
        public string Name 
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _id;
        /// <summary>
        /// Holds the task's UniqueId. TaskManager matches it against running tasks to find the task
        /// that raised the event.
        /// </summary>
        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _reason;
        public string Reason
        {
            get { return _reason; }
            set { _reason = value; }
        }

        public ManageableTaskEventArgs(string id, string name, string reason)
        {
            _id = id;
            _name = name;
            _reason = reason;
        }
    }
}
