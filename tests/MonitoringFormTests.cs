/*
 * Checks the monitoring form end to end. Each test builds tasks and a manager, shows the form,
 * finds its controls by name through Controls, and drives it with button clicks or manager calls
 * while PumpUntil keeps the message loop turning. The French texts asserted come from the form's
 * resources, so renaming a control or changing a resource text breaks these tests. The first two
 * tests create the form on the test thread. The third starts the example program on its own STA
 * thread and reaches the form only through Invoke, because its controls belong to that thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Sydera.Nepma.Example;
using Sydera.Nepma.Forms;
using Xunit;

namespace Sydera.Nepma.Tests
{
    /// <summary>
    /// Opens the form on the test's thread (under Xvfb where there is no display) and pumps its
    /// messages while the tasks report to it.
    /// </summary>
    public class MonitoringFormTests
    {
        /// <summary>
        /// Signals its end instead of raising Completed, whose handler in the form is a modal box.
        /// </summary>
        private class QuietManager : TaskManager
        {
            /// <summary>
            /// Set on whichever thread ends the run and read from the test thread. Tests poll IsSet
            /// inside PumpUntil rather than calling Wait, because a blocking wait would stop the
            /// message loop the form depends on.
            /// </summary>
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            /// <summary>
            /// Overrides without calling base, so nothing the base does on completion runs for this
            /// manager.
            /// </summary>
            protected override void OnCompleted()
            {
                Done.Set();
            }
        }

        /// <summary>
        /// Checks the condition first, so an already true condition returns at once. Otherwise it
        /// alternates Application.DoEvents and a 10 ms sleep, which lets the form created on this
        /// thread process the messages carrying task updates. The test fails once TestTask.Timeout
        /// (10 s) has passed.
        /// </summary>
        private static void PumpUntil(Func<bool> condition)
        {
            var deadline = DateTime.Now + TestTask.Timeout;
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Addresses a cell by row index and by the grid's column name, such as dgcStatus or
        /// dgcCheck.
        /// </summary>
        private static object Cell(DataGridView grid, int row, string column)
        {
            return grid.Rows[row].Cells[column].Value;
        }

        [Fact]
        public void OpensWithItsTextsLayoutAndTasks()
        {
            // Tasks a and b are parallelizable in group 1 and m is a milestone in group 2. With
            // HighlightParallelTasks on, rows 0 and 1 must share a task-cell background and row 2
            // must differ from them.
            var tasks = new TaskBase[] { new TestTask("a", false, true, 1), new TestTask("b", false, true, 1), new TestTask("m", true, false, 2) };
            BackgroundWorker counters;
            using (var form = new MonitoringForm { Manager = new TaskManager(), Tasks = tasks, HighlightParallelTasks = true })
            {
                // Taken by reflection before the form is disposed, so the private
                // performance-counter worker can still be checked once the using block has closed
                // the form.
                counters = (BackgroundWorker)typeof(MonitoringForm).GetField("bgwPerfCounters", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                form.Show();
                var grid = (DataGridView)form.Controls["dgvTasks"];

                Assert.Equal("Suivi des tâches", form.Text);
                Assert.Equal("Exécuter", form.Controls["btnRun"].Text);
                // Rows keep the order of Tasks as given, and every row starts pending ("En
                // attente") and checked.
                Assert.Equal(new[] { "a", "b", "m" }, Enumerable.Range(0, 3).Select(i => Cell(grid, i, "dgcTask")));
                Assert.All(Enumerable.Range(0, 3), i => Assert.Equal("En attente", Cell(grid, i, "dgcStatus")));
                Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(true, Cell(grid, i, "dgcCheck")));
                Assert.IsAssignableFrom<Image>(Cell(grid, 2, "dgcMilestone"));
                Color Back(int row) => grid.Rows[row].Cells["dgcTask"].Style.BackColor;
                Assert.Equal(Back(0), Back(1));
                Assert.NotEqual(Back(1), Back(2));

                var controls = form.Controls.Cast<Control>().ToList();
                // Compares each top-level control's bounds with every other control's, so no two
                // may overlap.
                Assert.All(controls, c => Assert.DoesNotContain(controls, o => o != c && o.Bounds.IntersectsWith(c.Bounds)));
                int height = grid.Height;
                // The grid must absorb exactly the 100 pixels added to the form.
                form.Height += 100;
                Assert.Equal(height + 100, grid.Height);
            }
            // The status bar's counters stop with the form.
            PumpUntil(() => !counters.IsBusy);
        }

        [Fact]
        public void RunsTheCheckedTasksInGridOrderAndShowsTheirStates()
        {
            // Keeps the waiting task blocked inside Work, so the test can observe its 50 % state
            // and then stop it mid-run.
            var gate = new ManualResetEventSlim();
            var ok = new TestTask("ok");
            var failing = new TestTask("failing") { Work = () => throw new InvalidOperationException("boom") };
            var waiting = new TestTask("waiting");
            waiting.Work = () => { waiting.ReportProgress(50); gate.Wait(TestTask.Timeout); };
            var skipped = new TestTask("skipped");
            // Used so that finishing the run opens no modal box that would block this thread's
            // message loop.
            var manager = new QuietManager();
            var started = new List<string>();
            // The handler fires on worker threads. The assertion compares against UniqueId values,
            // so e.ID carries the unique id.
            manager.TaskStarted += (s, e) => started.Add(e.ID);
            try
            {
                using (var form = new MonitoringForm { Manager = manager, Tasks = new TaskBase[] { ok, failing, waiting, skipped } })
                {
                    form.Show();
                    var grid = (DataGridView)form.Controls["dgvTasks"];
                    // The summary label lives inside the gpbStats group box, not directly on the
                    // form.
                    var label = form.Controls["gpbStats"].Controls["lblTasksDescription"];
                    ((Button)form.Controls["btnUncheckAll"]).PerformClick();
                    Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(false, Cell(grid, i, "dgcCheck")));
                    ((Button)form.Controls["btnCheckAll"]).PerformClick();
                    Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(true, Cell(grid, i, "dgcCheck")));
                    // Row 3 is unchecked: it must never start and must keep its pending state.
                    grid.Rows[3].Cells["dgcCheck"].Value = false;

                    ((Button)form.Controls["btnRun"]).PerformClick();

                    // When row 2 shows "En cours (50 %)", rows 0 and 1 have already ended, because
                    // unchecked-group-0 tasks run one after another in grid order.
                    PumpUntil(() => "En cours (50 %)".Equals(Cell(grid, 2, "dgcStatus")));
                    Assert.Equal("Terminée", Cell(grid, 0, "dgcStatus"));
                    Assert.Equal("Erreur", Cell(grid, 1, "dgcStatus"));
                    // A failed row shows its status in red and keeps the thrown exception in the
                    // row's Tag.
                    Assert.Equal(Color.Red, grid.Rows[1].Cells["dgcStatus"].Style.ForeColor);
                    Assert.Equal("boom", ((Exception)grid.Rows[1].Tag).Message);

                    manager.StopCurrentGroup();
                    PumpUntil(() => manager.Done.IsSet);
                    // Waits for the label too, since it may update after Done is set.
                    PumpUntil(() => label.Text.StartsWith("0 restante(s), 0 en cours"));
                    Assert.Equal("Interrompue", Cell(grid, 2, "dgcStatus"));
                    Assert.Equal("En attente", Cell(grid, 3, "dgcStatus"));
                    Assert.Equal(new[] { ok.UniqueId, failing.UniqueId, waiting.UniqueId }, started);
                    // Worked counts: ok is finished (1), failing and the stopped waiting task are
                    // both interrupted (2). The unchecked row is not counted as remaining.
                    Assert.Equal("0 restante(s), 0 en cours, 1 terminée(s), 2 interrompue(s)", label.Text);
                }
            }
            finally
            {
                // Released in finally so the waiting task's thread ends even when an assertion
                // fails.
                gate.Set();
            }
        }

        [Fact]
        public void TheExampleProgramOpensTheFormWithItsTasks()
        {
            // Windows Forms needs an STA thread for Main's message loop; the test thread only
            // polls.
            var ui = new Thread(Program.Main);
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            MonitoringForm form = null;
            var deadline = DateTime.Now + TestTask.Timeout;
            // Polls Application.OpenForms every 50 ms until the example's form appears or
            // TestTask.Timeout passes.
            while ((form = Application.OpenForms.OfType<MonitoringForm>().FirstOrDefault()) == null)
            {
                Assert.True(DateTime.Now < deadline, "no form");
                Thread.Sleep(50);
            }

            // Reads the row count on the form's own thread. Four rows match the four tasks
            // TaskLoaderTests finds in the example assembly.
            Assert.Equal(4, (int)form.Invoke((Func<int>)(() => ((DataGridView)form.Controls["dgvTasks"]).RowCount)));
            // Closing the form ends Main's loop, so the UI thread must finish within the timeout.
            form.Invoke((MethodInvoker)form.Close);
            Assert.True(ui.Join(TestTask.Timeout));
        }
    }
}
