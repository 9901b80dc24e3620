/*
 * Carries a progress value for the task whose UniqueId is in TaskId. TaskManager forwards it
 * unchanged to its own subscribers, and no range is enforced on Progress.
 */
using System;

namespace Sydera.Nepma
{
    public class TaskProgressChangedEventArgs : EventArgs
    {
        private double _progress;

        public double Progress
        {
            get { return _progress; }
            set { _progress = value; }
        }

        private string _taskId;

        public string TaskId
        {
            get { return _taskId; }
            set { _taskId = value; }
        }

        public TaskProgressChangedEventArgs(string taskId, double progress)
        {
            _taskId = taskId;
            _progress = progress;
        }
        
    }
}
