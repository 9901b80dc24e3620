/*
 * Reports an exception caught from a task's work. TaskId holds the task's UniqueId so TaskManager
 * can find the running task, and InnerException holds the caught exception itself.
 */
using System;

namespace Sydera.Nepma
{
    public class TaskExceptionThrownEventArgs : EventArgs
    {
        private string _id;
        public string TaskId
        {
            get { return _id; }
            set { _id = value; }
        }

        private Exception _innerException;

        public Exception InnerException
        {
            get { return _innerException; }
            set { _innerException = value; }
        }

        public TaskExceptionThrownEventArgs(string taskId, Exception ex)
        {
            _id = taskId;
            _innerException = ex;
        }
        
    }
}
