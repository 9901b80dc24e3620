/*
 * Loads the example assembly's tasks and expects four sorted by group: two group-1 tasks in either
 * order, then CheckTask in group 2 and PublishTask in group 3. A manager built from the same
 * assembly holds all four.
 */
using System.Linq;
using Sydera.Nepma.Example;
using Xunit;

namespace Sydera.Nepma.Tests
{
    public class TaskLoaderTests
    {
        [Fact]
        public void LoadsEveryTaskOfTheExampleSorted()
        {
            var assembly = typeof(CopyTask).Assembly;

            var tasks = TaskLoader.GetTasksFromAssembly(assembly);

            Assert.Equal(new[] { 1, 1, 2, 3 }, tasks.Select(t => t.ParallelizationGroup));
            Assert.Equal(
                new[] { typeof(CopyTask), typeof(IndexTask) },
                tasks.Take(2).Select(t => t.GetType()).OrderBy(t => t.Name));
            Assert.IsType<CheckTask>(tasks[2]);
            Assert.IsType<PublishTask>(tasks[3]);
            Assert.Equal(4, TaskLoader.GetTaskManagerFromAssembly(assembly).TasksCount);
        }
    }
}
