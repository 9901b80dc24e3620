using System;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sydera.Nepma.Tests
{
    /// <summary>
    /// A task for the tests, named after its Id: runs Work, if any, then finishes as TaskBase does.
    /// </summary>
    public class TestTask : TaskBase
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        public Action Work;

        public TestTask(string id, bool isMilestone = false, bool canBeParallelized = false, int group = 0)
            : base(id, isMilestone, canBeParallelized, group)
        {
            Id = id;
        }

        public void ReportProgress(double progress)
        {
            OnTaskProgressChanged(progress);
        }

        protected override void Process()
        {
            Work?.Invoke();
            base.Process();
        }

        public static void WaitFor(ManualResetEventSlim signal)
        {
            Assert.True(signal.Wait(Timeout), "timed out");
        }
    }
}
