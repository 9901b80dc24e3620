using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Sydera.Nepma.Forms;

namespace Sydera.Nepma.Example
{
    /// <summary>
    /// Example program: loads the tasks below with TaskLoader and runs them in a MonitoringForm.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            var manager = new TaskManager { PauseOnError = true };
            var form = new MonitoringForm
            {
                Manager = manager,
                Tasks = TaskLoader.GetTasksFromAssembly(Assembly.GetExecutingAssembly()),
                HighlightParallelTasks = true
            };
            Application.Run(form);
        }
    }

    /// <summary>
    /// Reports its progress in percent for about two seconds, then finishes. The tasks below
    /// derive from it, since TaskLoader creates every TaskBase subclass, abstract ones included.
    /// </summary>
    public class CopyTask : TaskBase
    {
        public CopyTask() : this("Copie des fichiers", "copy", false, true, 1) { }

        protected CopyTask(string name, string id, bool isMilestone, bool canBeParallelized, int group)
            : base(name, isMilestone, canBeParallelized, group)
        {
            Id = id;
        }

        protected override void Process()
        {
            for (int progress = 0; progress <= 100; progress += 10)
            {
                OnTaskProgressChanged(progress);
                Thread.Sleep(200);
            }
            base.Process();
        }
    }

    public class IndexTask : CopyTask
    {
        public IndexTask() : base("Indexation", "index", false, true, 1) { }
    }

    public class CheckTask : CopyTask
    {
        public CheckTask() : base("Contrôle (jalon)", "check", true, false, 2) { }
    }

    public class PublishTask : TaskBase
    {
        public PublishTask() : base("Publication", false, 3) { Id = "publish"; }

        protected override void Process()
        {
            throw new InvalidOperationException("Le serveur de publication ne répond pas.");
        }
    }
}
