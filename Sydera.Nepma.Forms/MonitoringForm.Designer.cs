using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Sydera.Nepma.Forms.Properties;
using System.Globalization;
using System.Reflection;

namespace Sydera.Nepma.Forms {
	public partial class MonitoringForm {

		private volatile bool _runPerfCounters = true;
		private readonly Dictionary<string, int> _rowBindings = new Dictionary<string, int>();
		private readonly Dictionary<int, TaskBase> _reverseRowBindings = new Dictionary<int, TaskBase>();

		private void RegisterManager() {

			if (_manager is null) {
				return;
			}

			_manager.TaskStarted -= _manager_TaskStarted;
			_manager.TaskProgressChanged -= _manager_TaskProgressChanged;
			_manager.TaskCompleted -= _manager_TaskCompleted;
			_manager.TaskAborted -= _manager_TaskAborted;
			_manager.Completed -= _manager_Completed;
			_manager.Paused -= _manager_Paused;
			_manager.TaskExceptionThrown -= _manager_TaskExceptionThrown;
			_manager.PropertyChanged -= _manager_PropertyChanged;

			_manager.TaskStarted += _manager_TaskStarted;
			_manager.TaskProgressChanged += _manager_TaskProgressChanged;
			_manager.TaskCompleted += _manager_TaskCompleted;
			_manager.TaskAborted += _manager_TaskAborted;
			_manager.Completed += _manager_Completed;
			_manager.Paused += _manager_Paused;
			_manager.TaskExceptionThrown += _manager_TaskExceptionThrown;
			_manager.PropertyChanged += _manager_PropertyChanged;
		}

		private void LoadTasks(TaskBase[] tasks) {

			dgvTasks.RowCount = tasks.Length;

			int rowIndex = 0;

			foreach (var task in tasks) {
				dgvTasks.Rows[rowIndex].Cells[dgcCheck.Index].Value = true;
				dgvTasks.Rows[rowIndex].Cells[dgcTask.Index].Value = task.Name;
				dgvTasks.Rows[rowIndex].Cells[dgcStatus.Index].Value = Resources.TaskStatePending;
				dgvTasks.Rows[rowIndex].Cells[dgcStatus.Index].Style.ForeColor = Color.Gainsboro;
				dgvTasks.Rows[rowIndex].Cells[dgcParallelizable.Index].Value = imlIcons.Images[task.CanBeParallelized ? 1 : 0];
				dgvTasks.Rows[rowIndex].Cells[dgcMilestone.Index].Value = imlIcons.Images[task.IsMilestone ? 2 : 3];

				_rowBindings[task.UniqueId] = rowIndex;
				_reverseRowBindings[rowIndex] = task;

				rowIndex++;
			}

			PaintParallelTasks();
		}

		private void InitializeLocalization() {
			Resources.Culture = new CultureInfo("fr-FR");

			btnCheckAll.Text = Resources.btnCheckAll;
			btnRun.Text = Resources.btnRun;
			btnUncheckAll.Text = Resources.btnUncheckAll;
			dgcCheck.HeaderText = Resources.dgcCheck;
			dgcMilestone.HeaderText = Resources.dgcMilestone;
			dgcParallelizable.HeaderText = Resources.dgcParallelizable;
			dgcStatus.HeaderText = Resources.dgcStatus;
			dgcTask.HeaderText = Resources.dgcTask;
			lblTasksDescription.Text = Resources.lblTasksDescription;
			tslCpuUsage.Text = Resources.CpuUsageFormatString;
			tslMemoryUsage.Text = Resources.MemoryUsageFormatString;
			tslThreadCount.Text = Resources.ThreadsCountFormatString;
			Text = Resources.MonitoringForm;
		}

		private void InitializePerformanceCounters() {

			// Mono names the instances of the Process category by process id.
			var entryName = Type.GetType("Mono.Runtime") != null ? Process.GetCurrentProcess().Id.ToString() : Assembly.GetEntryAssembly().GetName().Name;

			pfcMemoryUsage.InstanceName = entryName;
			pfcCpuUsage.InstanceName = entryName;
			pfcThreads.InstanceName = entryName;
		}

		private void bgwPerfCounters_DoWork(object sender, DoWorkEventArgs e) {

			while (_runPerfCounters) {
				bgwPerfCounters.ReportProgress(0);
				System.Threading.Thread.Sleep(2000);
			}
		}

		private void bgwPerfCounters_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			tslMemoryUsage.Text = string.Format(Resources.MemoryUsageFormatString, pfcMemoryUsage.NextValue() / (1024.0f * 1024));
			tslCpuUsage.Text = string.Format(Resources.CpuUsageFormatString, pfcCpuUsage.NextValue());
			tslThreadCount.Text = string.Format(Resources.ThreadsCountFormatString, pfcThreads.NextValue());
		}

		void _manager_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			SetTasksStatus();
		}

		void _manager_Paused(object sender, PausedEventArgs e) {
			if (MessageBox.Show(Resources.MessageBoxTextPaused, Resources.MessageBoxCaptionPaused,
				MessageBoxButtons.YesNo, (e.Reason == PausedReasonType.AbortedTaskSkipped) ? MessageBoxIcon.Question : MessageBoxIcon.Stop,
				MessageBoxDefaultButton.Button1) == DialogResult.Yes) {

				_manager.Resume();
			}
		}

		void _manager_Completed(object sender, EventArgs e) {
			MessageBox.Show(Resources.MessageBoxTextFinished);
		}

		void _manager_TaskExceptionThrown(object sender, TaskExceptionThrownEventArgs e) {
			SetTaskError(e.TaskId, e.InnerException);
		}

		void _manager_TaskProgressChanged(object sender, TaskProgressChangedEventArgs e) {
			SetTaskStatus(e.TaskId, string.Format(Resources.TaskStateRunningProgress, e.Progress), Color.MediumBlue);
		}

		void _manager_TaskAborted(object sender, ManageableTaskEventArgs e) {
			SetTaskStatus(e.ID, Resources.TaskStateAborted, Color.DarkOrange);
		}

		void _manager_TaskCompleted(object sender, ManageableTaskEventArgs e) {
			SetTaskStatus(e.ID, Resources.TaskStateCompleted, Color.SeaGreen);
		}

		void _manager_TaskStarted(object sender, ManageableTaskEventArgs e) {
			SetTaskStatus(e.ID, Resources.TaskStateRunningGeneric, Color.MediumBlue);
		}

		private void PaintParallelTasks() {

			Color c1 = Color.Ivory, c2 = Color.Beige;
			Color currentColor = c1;
			int currentSequence = -1;

			for (int i = 0; i < dgvTasks.RowCount; i++) {

				if (_highlightParallels) {
					// Surcoloriage des taches parallelisables
					var task = _reverseRowBindings[i];

					if ((currentSequence != task.ParallelizationGroup) || (task.CanBeParallelized == false)) {
						currentColor = (currentColor == c1) ? c2 : c1;
						currentSequence = task.ParallelizationGroup;
					}

				} else {
					// Alternance def/grise simple
					currentColor = (currentColor == c1) ? c2 : c1;
				}

				dgvTasks.Rows[i].Cells[dgcMilestone.Index].Style.BackColor = currentColor;
				dgvTasks.Rows[i].Cells[dgcCheck.Index].Style.BackColor = currentColor;
				dgvTasks.Rows[i].Cells[dgcParallelizable.Index].Style.BackColor = currentColor;
				dgvTasks.Rows[i].Cells[dgcTask.Index].Style.BackColor = currentColor;
				dgvTasks.Rows[i].Cells[dgcStatus.Index].Style.BackColor = currentColor;
			}
		}

		private void SetTasksStatus() {

			if (this.InvokeRequired) {
				this.Invoke((MethodInvoker)(() => SetTasksStatus()));
				return;
			}

			lblTasksDescription.Text = string.Format(Resources.TasksGlobalState,
				_manager.RemainingTasksCount,
				_manager.RunningTasksCount,
				_manager.FinishedTasksCount,
				_manager.AbortedTasksCount);
		}

		private void SetTaskStatus(string taskId, string taskStatus, Color itemColor) {

			if (this.InvokeRequired) {
				this.Invoke((MethodInvoker)(() => SetTaskStatus(taskId, taskStatus, itemColor)));
				return;
			}

			var rowIndex = _rowBindings[taskId];

			if ((rowIndex >= 0) && (rowIndex < dgvTasks.RowCount)) {
				dgvTasks.Rows[rowIndex].Cells[dgcStatus.Index].Value = taskStatus;
				dgvTasks.Rows[rowIndex].Cells[dgcStatus.Index].Style.ForeColor = itemColor;
			}
		}

		private void SetTaskError(string taskId, Exception ex) {

			if (this.InvokeRequired) {
				this.Invoke((MethodInvoker)(() => SetTaskError(taskId, ex)));
				return;
			}

			var rowIndex = _rowBindings[taskId];

			if ((rowIndex < dgvTasks.RowCount) && (rowIndex >= 0)) {
				dgvTasks.Rows[rowIndex].Cells[dgcStatus.Index].Value = Resources.TaskStateError;
				dgvTasks.Rows[rowIndex].Cells[dgcStatus.Index].Style.ForeColor = Color.Red;
				dgvTasks.Rows[rowIndex].Tag = ex;
			}
		}

		private void SetCheckAll(bool isChecked) {

			for (int rowIndex = 0; rowIndex < dgvTasks.Rows.Count; rowIndex++) {
				dgvTasks.Rows[rowIndex].Cells[dgcCheck.Index].Value = isChecked;
			}
		}

		public bool HighlightParallelTasks {
			get { return _highlightParallels; }
			set {
				_highlightParallels = value;
				PaintParallelTasks();
			}
		}

		private TaskManager _manager;
		public TaskManager Manager {
			get { return _manager; }
			set {
				_manager = value;
				RegisterManager();
			}
		}

		public TaskBase[] Tasks { set { LoadTasks(value); } }

		private IContainer components;

		private DataGridView dgvTasks;
		private DataGridViewCheckBoxColumn dgcCheck;
		private DataGridViewImageColumn dgcParallelizable;
		private DataGridViewImageColumn dgcMilestone;
		private DataGridViewTextBoxColumn dgcTask;
		private DataGridViewTextBoxColumn dgcStatus;
		private ImageList imlIcons;
		private GroupBox gpbStats;
		private Label lblTasksDescription;
		private Button btnUncheckAll;
		private Button btnCheckAll;
		private Button btnRun;
		private StatusStrip statusBar;
		private ToolStripStatusLabel tslMemoryUsage;
		private ToolStripStatusLabel tslCpuUsage;
		private ToolStripStatusLabel tslThreadCount;
		private PerformanceCounter pfcThreads;
		private PerformanceCounter pfcCpuUsage;
		private PerformanceCounter pfcMemoryUsage;
		private BackgroundWorker bgwPerfCounters;
		private bool _highlightParallels;

		public MonitoringForm() {
			InitializeComponent();
			InitializePerformanceCounters();
			InitializeLocalization();

			bgwPerfCounters.RunWorkerAsync();
		}

		protected override void Dispose(bool disposing) {
			_runPerfCounters = false;
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MonitoringForm));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			this.dgvTasks = new System.Windows.Forms.DataGridView();
			this.dgcCheck = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.dgcParallelizable = new System.Windows.Forms.DataGridViewImageColumn();
			this.dgcMilestone = new System.Windows.Forms.DataGridViewImageColumn();
			this.dgcTask = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dgcStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.imlIcons = new System.Windows.Forms.ImageList(this.components);
			this.gpbStats = new System.Windows.Forms.GroupBox();
			this.lblTasksDescription = new System.Windows.Forms.Label();
			this.btnUncheckAll = new System.Windows.Forms.Button();
			this.btnCheckAll = new System.Windows.Forms.Button();
			this.btnRun = new System.Windows.Forms.Button();
			this.statusBar = new System.Windows.Forms.StatusStrip();
			this.tslMemoryUsage = new System.Windows.Forms.ToolStripStatusLabel();
			this.tslCpuUsage = new System.Windows.Forms.ToolStripStatusLabel();
			this.tslThreadCount = new System.Windows.Forms.ToolStripStatusLabel();
			this.pfcThreads = new System.Diagnostics.PerformanceCounter();
			this.pfcCpuUsage = new System.Diagnostics.PerformanceCounter();
			this.pfcMemoryUsage = new System.Diagnostics.PerformanceCounter();
			this.bgwPerfCounters = new System.ComponentModel.BackgroundWorker();
			((System.ComponentModel.ISupportInitialize)(this.dgvTasks)).BeginInit();
			this.gpbStats.SuspendLayout();
			this.statusBar.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pfcThreads)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pfcCpuUsage)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pfcMemoryUsage)).BeginInit();
			this.SuspendLayout();
			// 
			// dgvTasks
			// 
			this.dgvTasks.AllowUserToAddRows = false;
			this.dgvTasks.AllowUserToDeleteRows = false;
			this.dgvTasks.AllowUserToResizeRows = false;
			resources.ApplyResources(this.dgvTasks, "dgvTasks");
			this.dgvTasks.BackgroundColor = System.Drawing.Color.White;
			this.dgvTasks.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			this.dgvTasks.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dgcCheck,
            this.dgcParallelizable,
            this.dgcMilestone,
            this.dgcTask,
            this.dgcStatus});
			this.dgvTasks.GridColor = System.Drawing.Color.White;
			this.dgvTasks.MultiSelect = false;
			this.dgvTasks.Name = "dgvTasks";
			this.dgvTasks.RowHeadersVisible = false;
			this.dgvTasks.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.ActiveBorder;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			this.dgvTasks.RowsDefaultCellStyle = dataGridViewCellStyle2;
			this.dgvTasks.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.dgvTasks.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dgvTasks.ShowEditingIcon = false;
			this.dgvTasks.ShowRowErrors = false;
			this.dgvTasks.StandardTab = true;
			this.dgvTasks.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvTasks_CellDoubleClick);
			// 
			// dgcCheck
			// 
			this.dgcCheck.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.dgcCheck.FalseValue = "false";
			this.dgcCheck.FillWeight = 1F;
			this.dgcCheck.HeaderText = global::Sydera.Nepma.Forms.Properties.Resources.dgcCheck;
			this.dgcCheck.Name = "dgcCheck";
			this.dgcCheck.TrueValue = "true";
			resources.ApplyResources(this.dgcCheck, "dgcCheck");
			// 
			// dgcParallelizable
			// 
			this.dgcParallelizable.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.dgcParallelizable.FillWeight = 1F;
			this.dgcParallelizable.HeaderText = global::Sydera.Nepma.Forms.Properties.Resources.dgcParallelizable;
			this.dgcParallelizable.Name = "dgcParallelizable";
			this.dgcParallelizable.ReadOnly = true;
			resources.ApplyResources(this.dgcParallelizable, "dgcParallelizable");
			// 
			// dgcMilestone
			// 
			this.dgcMilestone.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.dgcMilestone.FillWeight = 1F;
			this.dgcMilestone.HeaderText = global::Sydera.Nepma.Forms.Properties.Resources.dgcMilestone;
			this.dgcMilestone.Name = "dgcMilestone";
			this.dgcMilestone.ReadOnly = true;
			resources.ApplyResources(this.dgcMilestone, "dgcMilestone");
			// 
			// dgcTask
			// 
			this.dgcTask.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.dgcTask, "dgcTask");
			this.dgcTask.Name = "dgcTask";
			this.dgcTask.ReadOnly = true;
			this.dgcTask.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// dgcStatus
			// 
			this.dgcStatus.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.dgcStatus.FillWeight = 25F;
			resources.ApplyResources(this.dgcStatus, "dgcStatus");
			this.dgcStatus.Name = "dgcStatus";
			this.dgcStatus.ReadOnly = true;
			this.dgcStatus.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// imlIcons
			// 
			this.imlIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlIcons.ImageStream")));
			this.imlIcons.TransparentColor = System.Drawing.Color.Transparent;
			this.imlIcons.Images.SetKeyName(0, "");
			this.imlIcons.Images.SetKeyName(1, "");
			this.imlIcons.Images.SetKeyName(2, "");
			this.imlIcons.Images.SetKeyName(3, "");
			// 
			// gpbStats
			// 
			resources.ApplyResources(this.gpbStats, "gpbStats");
			this.gpbStats.Controls.Add(this.lblTasksDescription);
			this.gpbStats.Name = "gpbStats";
			this.gpbStats.TabStop = false;
			// 
			// lblTasksDescription
			// 
			resources.ApplyResources(this.lblTasksDescription, "lblTasksDescription");
			this.lblTasksDescription.Name = "lblTasksDescription";
			// 
			// btnUncheckAll
			// 
			resources.ApplyResources(this.btnUncheckAll, "btnUncheckAll");
			this.btnUncheckAll.Name = "btnUncheckAll";
			this.btnUncheckAll.UseVisualStyleBackColor = true;
			this.btnUncheckAll.Click += new System.EventHandler(this.btnUncheckAll_Click);
			// 
			// btnCheckAll
			// 
			resources.ApplyResources(this.btnCheckAll, "btnCheckAll");
			this.btnCheckAll.Name = "btnCheckAll";
			this.btnCheckAll.UseVisualStyleBackColor = true;
			this.btnCheckAll.Click += new System.EventHandler(this.btnCheckAll_Click);
			// 
			// btnRun
			// 
			resources.ApplyResources(this.btnRun, "btnRun");
			this.btnRun.Name = "btnRun";
			this.btnRun.UseVisualStyleBackColor = true;
			this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
			// 
			// statusBar
			// 
			this.statusBar.AllowMerge = false;
			this.statusBar.GripMargin = new System.Windows.Forms.Padding(0);
			this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tslMemoryUsage,
            this.tslCpuUsage,
            this.tslThreadCount});
			resources.ApplyResources(this.statusBar, "statusBar");
			this.statusBar.Name = "statusBar";
			this.statusBar.ShowItemToolTips = true;
			// 
			// tslMemoryUsage
			// 
			resources.ApplyResources(this.tslMemoryUsage, "tslMemoryUsage");
			this.tslMemoryUsage.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
			this.tslMemoryUsage.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
			this.tslMemoryUsage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tslMemoryUsage.Name = "tslMemoryUsage";
			this.tslMemoryUsage.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
			// 
			// tslCpuUsage
			// 
			resources.ApplyResources(this.tslCpuUsage, "tslCpuUsage");
			this.tslCpuUsage.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
			this.tslCpuUsage.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
			this.tslCpuUsage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tslCpuUsage.Name = "tslCpuUsage";
			// 
			// tslThreadCount
			// 
			resources.ApplyResources(this.tslThreadCount, "tslThreadCount");
			this.tslThreadCount.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
			this.tslThreadCount.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
			this.tslThreadCount.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tslThreadCount.Name = "tslThreadCount";
			// 
			// pfcThreads
			// 
			this.pfcThreads.CategoryName = "Process";
			this.pfcThreads.CounterName = "Thread Count";
			// 
			// pfcCpuUsage
			// 
			this.pfcCpuUsage.CategoryName = "Process";
			this.pfcCpuUsage.CounterName = "% Processor Time";
			// 
			// pfcMemoryUsage
			// 
			this.pfcMemoryUsage.CategoryName = "Process";
			this.pfcMemoryUsage.CounterName = "Working Set";
			// 
			// bgwPerfCounters
			// 
			this.bgwPerfCounters.WorkerReportsProgress = true;
			this.bgwPerfCounters.WorkerSupportsCancellation = true;
			this.bgwPerfCounters.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwPerfCounters_DoWork);
			this.bgwPerfCounters.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwPerfCounters_ProgressChanged);
			// 
			// MonitoringForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.btnRun);
			this.Controls.Add(this.gpbStats);
			this.Controls.Add(this.btnUncheckAll);
			this.Controls.Add(this.btnCheckAll);
			this.Controls.Add(this.dgvTasks);
			this.Name = "MonitoringForm";
			((System.ComponentModel.ISupportInitialize)(this.dgvTasks)).EndInit();
			this.gpbStats.ResumeLayout(false);
			this.gpbStats.PerformLayout();
			this.statusBar.ResumeLayout(false);
			this.statusBar.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pfcThreads)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pfcCpuUsage)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pfcMemoryUsage)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

	}

}
