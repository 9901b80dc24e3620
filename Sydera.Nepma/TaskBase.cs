/*
 * Runs a unit of work on its own thread. Run starts Process on a new thread. A normal return
 * raises Finished, and an exception raises TaskExceptionThrown. Both carry UniqueId, which
 * TaskManager uses to find the task. Stop only raises Aborted on the caller's thread; it does not
 * end the worker thread. Subclasses override Process and report progress through
 * OnTaskProgressChanged. If an override neither calls the base nor raises OnFinished, no Finished
 * event is sent. CompareTo orders tasks by parallelization group and, within a group, puts
 * parallelizable tasks first.
 */
using System;
using System.Threading;

namespace Sydera.Nepma
{
    public class TaskBase : ISequenceTask, IManageableTask, IProgressReporter, IExceptionReporter, IComparable
    {
        private string _name;

        private bool _isMilestone;

        private bool _canBeParallelized;

        private int _parallelizationGroup;

        private string _uniqueId;
        private string _id;

        /// <summary>
        /// Replaced by a new thread on every Run.
        /// </summary>
        private Thread _worker;

        #region Constructors

        /// <summary>
        /// Defaults are: not a milestone, not parallelizable, group 0. Id and UniqueId stay null
        /// until Id is set.
        /// </summary>
        public TaskBase(string taskName)
        {
            _name = taskName;
        }

        public TaskBase(string taskName, bool isMilestone)
            : this(taskName)
        {
            _isMilestone = isMilestone;
        }

        public TaskBase(string taskName, bool canBeParallelized, int parallelizationGroup)
            : this(taskName)
        {
            _canBeParallelized = canBeParallelized;
            _parallelizationGroup = parallelizationGroup;
        }

        /// <summary>
        /// Chains through the parallelization constructor, which chains through the name-only
        /// constructor, and then sets the milestone flag.
        /// </summary>
        public TaskBase(string taskName, bool isMilestone, bool canBeParallelized, int parallelizationGroup)
            : this(taskName, canBeParallelized, parallelizationGroup)
        {
            _isMilestone = isMilestone;
        }

        #endregion

        #region ISequenceTask Members

        public bool IsMilestone
        {
            get
            {
                return _isMilestone;
            }
            set
            {
                _isMilestone = value;
            }
        }

        public bool CanBeParallelized
        {
            get
            {
                return _canBeParallelized;
            }
            set
            {
                _canBeParallelized = value;
            }
        }

        public int ParallelizationGroup
        {
            get
            {
                return _parallelizationGroup;
            }
            set
            {
                _parallelizationGroup = value;
            }
        }

        public string UniqueId
        {
            get
            {
                return _uniqueId;
            }
        }

        public string Id
        {
            get { return _id; }
            // Each set appends the next value of the counter shared by all instances. Setting
            // "load" twice can give "load3" then "load4"; the numbers depend on every earlier set
            // on any task. Until Id is set, UniqueId is null.
            set { _id = value; _uniqueId = _id + ++_uniqueCounter; }
        }

        #endregion


        #region IManageableTask Members

        public event EventHandler<ManageableTaskEventArgs> Finished;
        public event EventHandler<ManageableTaskEventArgs> Aborted;

        protected virtual void OnFinished(ManageableTaskEventArgs e)
        {
            if (Finished != null)
            {
                Finished(this, e);
            }
        }

        protected virtual void OnAborted(ManageableTaskEventArgs e)
        {
            if (Aborted != null)
            {
                Aborted(this, e);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public virtual void Run()
        {
            // Each call starts a fresh thread and returns at once, without waiting for the work or
            // for an earlier run.
            _worker = new Thread(SafeRun);
            _worker.Start();
        }

        /// <summary>
        /// An exception escaping a worker thread would end the process, so it is caught here. It is
        /// reported through TaskExceptionThrown on the worker thread, and Finished is not raised.
        /// </summary>
        private void SafeRun()
        {
            try
            {
                Process();
            }
            catch (Exception anEx)
            {
                OnTaskExceptionThrown(new TaskExceptionThrownEventArgs(UniqueId, anEx));
            }
        }

        /// <summary>
        /// Aborted is raised synchronously on the calling thread, and the worker thread keeps
        /// going. A Finished it sends later is ignored by TaskManager, which no longer lists the
        /// task as running.
        /// </summary>
        public virtual void Stop()
        {
            OnAborted(new ManageableTaskEventArgs(UniqueId, Name, "Stopped"));
        }

        /// <summary>
        /// The default work does nothing and reports completion at once with an empty reason.
        /// </summary>
        protected virtual void Process()
        {
            OnFinished(new ManageableTaskEventArgs(UniqueId, Name, string.Empty));
        }



        #endregion

        #region IComparable Members

        public override string ToString()
        {
            // Example output: "Copy | not milestone | parallelizable | group 2".
            return string.Format("{0} | {1}milestone | {2}parallelizable | group {3}", Name, (IsMilestone ? string.Empty : "not "), (CanBeParallelized ? string.Empty : "not "), ParallelizationGroup);
        }

        /// <summary>
        /// Groups are compared first, so group 1 sorts before group 2. Within one group, the
        /// reversed bool comparison makes a parallelizable task sort before a non-parallelizable
        /// one. For this.Can = true and t.Can = false, false.CompareTo(true) is negative, so this
        /// task comes first.
        /// </summary>
        public int CompareTo(object obj)
        {
            var t = obj as TaskBase;
            if (t == null)
            {
                throw new ArgumentException("obj is not a TaskBase");
            }
            int pg = ParallelizationGroup.CompareTo(t.ParallelizationGroup);

            if (pg == 0)
            {
                //It's in the same group, and the order of execution is "lower priority first". => we invert the comparison, as that is more "comprehensive".
                return t.CanBeParallelized.CompareTo(CanBeParallelized);
            }

            return pg;
            
        }

        #endregion

        #region IProgressReporter Members

        public event EventHandler<TaskProgressChangedEventArgs> TaskProgressChanged;

        protected virtual void OnTaskProgressChanged(TaskProgressChangedEventArgs e)
        {
            if (TaskProgressChanged != null)
            {
                TaskProgressChanged(this, e);
            }
        }

        /// <summary>
        /// Wraps the value with this task's UniqueId.
        /// </summary>
        protected virtual void OnTaskProgressChanged(double progress)
        {
            OnTaskProgressChanged(new TaskProgressChangedEventArgs(UniqueId, progress));
        }

        #endregion

        #region IExceptionReporter Members

        public event EventHandler<TaskExceptionThrownEventArgs> TaskExceptionThrown;

        protected virtual void OnTaskExceptionThrown(TaskExceptionThrownEventArgs e)
        {
            if (TaskExceptionThrown != null)
            {
                TaskExceptionThrown(this, e);
            }
        }


        #endregion



        #region unique Id

        /// <summary>
        /// Static and shared by every TaskBase, and incremented each time any task's Id is set.
        /// </summary>
        private static int _uniqueCounter;

        #endregion
    }
}
