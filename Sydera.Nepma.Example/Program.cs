/*
 * Main sets up a TaskManager that pauses on error and a MonitoringForm holding the tasks found in
 * this assembly, then runs the form. Each ProgressTask subclass reports progress in steps of ten
 * and then calls base.Process, while PublishTask's Process always throws.
 */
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
            // TaskLoader creates one of each concrete TaskBase subclass in this assembly and
            // returns them sorted, so the abstract ProgressTask itself is never created.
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
    /// Reports its progress in percent for about two seconds, then finishes. TaskLoader leaves
    /// this abstract class out and creates the tasks below.
    /// </summary>
    public abstract class ProgressTask : TaskBase
    {
        protected ProgressTask(string name, string id, bool isMilestone, bool canBeParallelized, int group)
            : base(name, isMilestone, canBeParallelized, group)
        {
            Id = id;
        }

        protected override void Process()
        {
            // There are eleven reports (0, 10, up to 100), each followed by 200 ms of sleep, for
            // about 2.2 seconds in all.
            for (int progress = 0; progress <= 100; progress += 10)
            {
                OnTaskProgressChanged(progress);
                Thread.Sleep(200);
            }
            // Runs only after the 100 percent report has been sent.
            base.Process();
        }
    }

    public class CopyTask : ProgressTask
    {
        /// <summary>
        /// The arguments are name, id, not a milestone, can be parallelized, and group 1.
        /// </summary>
        public CopyTask() : base("Copie des fichiers", "copy", false, true, 1) { }
    }

    public class IndexTask : ProgressTask
    {
        public IndexTask() : base("Indexation", "index", false, true, 1) { }
    }

    public class CheckTask : ProgressTask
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
