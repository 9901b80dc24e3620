/*
 * Handles the form's buttons and grid double-click. Run resets the checked rows to pending,
 * collects their tasks by row index from _reverseRowBindings, clears the manager, adds them as one
 * group and starts the sequence. Manager events then update the rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Sydera.Nepma.Forms {
	public partial class MonitoringForm : Form {

		private void btnCheckAll_Click(object sender, EventArgs e) {
			SetCheckAll(true);
		}

		private void btnUncheckAll_Click(object sender, EventArgs e) {
			SetCheckAll(false);
		}

		private void btnRun_Click(object sender, EventArgs e) {

			// Réinitialisation des états

			for (int i = 0; i < dgvTasks.Rows.Count; i++) {
				// Convert.ToBoolean accepts both the bool set by LoadTasks and SetCheckAll and the
				// "true"/"false" strings set as the column's TrueValue and FalseValue.
				if (Convert.ToBoolean(dgvTasks.Rows[i].Cells[dgcCheck.Index].Value)) {
					dgvTasks.Rows[i].Cells[dgcStatus.Index].Value = Properties.Resources.TaskStatePending;
					dgvTasks.Rows[i].Cells[dgcStatus.Index].Style.ForeColor = Color.Gainsboro;
				}
			}

			// Construction de la liste des taches exécutables

			var tasks = new List<TaskBase>();

			foreach (var rowIndex in _reverseRowBindings.Keys) {
				if (Convert.ToBoolean(dgvTasks.Rows[rowIndex].Cells[dgcCheck.Index].Value)) {
					tasks.Add(_reverseRowBindings[rowIndex]);
				}
			}

			// Paramétrage des taches dans le gestionnaire

			_manager.ClearTasks();
			_manager.AddGroup(tasks.ToArray());

			// Exécution

			_manager.StartSequence();
		}

		private void dgvTasks_CellDoubleClick(object sender, DataGridViewCellEventArgs e) {

			// A double-click on the column header gives a RowIndex of -1.
			if (e.RowIndex < 0) {
				return;
			}


			// Détail des états d'erreur

			if (dgvTasks.Rows[e.RowIndex].Tag is Exception error) {
				// The Tag holds the exception stored by SetTaskError. Rows that never failed have
				// no exception there, so nothing is shown.
				MessageBox.Show(error.ToString(), Properties.Resources.MessageBoxCaptionInternalTaskError,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}

}
