namespace Sydera.Nepma.Forms.Properties {
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Resources.resx, the texts of the monitoring form.
    /// </summary>
    internal class Resources {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan is null) {
                    resourceMan = new ResourceManager("Sydera.Nepma.Forms.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string TaskStatePending {
            get { return ResourceManager.GetString("TaskStatePending", Culture); }
        }

        internal static string TaskStateRunningGeneric {
            get { return ResourceManager.GetString("TaskStateRunningGeneric", Culture); }
        }

        internal static string TaskStateRunningProgress {
            get { return ResourceManager.GetString("TaskStateRunningProgress", Culture); }
        }

        internal static string TaskStateCompleted {
            get { return ResourceManager.GetString("TaskStateCompleted", Culture); }
        }

        internal static string TaskStateAborted {
            get { return ResourceManager.GetString("TaskStateAborted", Culture); }
        }

        internal static string TaskStateError {
            get { return ResourceManager.GetString("TaskStateError", Culture); }
        }

        internal static string MessageBoxCaptionInternalTaskError {
            get { return ResourceManager.GetString("MessageBoxCaptionInternalTaskError", Culture); }
        }

        internal static string MessageBoxTextPaused {
            get { return ResourceManager.GetString("MessageBoxTextPaused", Culture); }
        }

        internal static string MessageBoxCaptionPaused {
            get { return ResourceManager.GetString("MessageBoxCaptionPaused", Culture); }
        }

        internal static string MessageBoxTextFinished {
            get { return ResourceManager.GetString("MessageBoxTextFinished", Culture); }
        }

        internal static string btnCheckAll {
            get { return ResourceManager.GetString("btnCheckAll", Culture); }
        }

        internal static string btnRun {
            get { return ResourceManager.GetString("btnRun", Culture); }
        }

        internal static string btnUncheckAll {
            get { return ResourceManager.GetString("btnUncheckAll", Culture); }
        }

        internal static string dgcCheck {
            get { return ResourceManager.GetString("dgcCheck", Culture); }
        }

        internal static string dgcMilestone {
            get { return ResourceManager.GetString("dgcMilestone", Culture); }
        }

        internal static string dgcParallelizable {
            get { return ResourceManager.GetString("dgcParallelizable", Culture); }
        }

        internal static string dgcStatus {
            get { return ResourceManager.GetString("dgcStatus", Culture); }
        }

        internal static string dgcTask {
            get { return ResourceManager.GetString("dgcTask", Culture); }
        }

        internal static string lblTasksDescription {
            get { return ResourceManager.GetString("lblTasksDescription", Culture); }
        }

        internal static string MonitoringForm {
            get { return ResourceManager.GetString("MonitoringForm", Culture); }
        }

        internal static string CpuUsageFormatString {
            get { return ResourceManager.GetString("CpuUsageFormatString", Culture); }
        }

        internal static string MemoryUsageFormatString {
            get { return ResourceManager.GetString("MemoryUsageFormatString", Culture); }
        }

        internal static string ThreadsCountFormatString {
            get { return ResourceManager.GetString("ThreadsCountFormatString", Culture); }
        }

        internal static string TasksGlobalState {
            get { return ResourceManager.GetString("TasksGlobalState", Culture); }
        }
    }
}
