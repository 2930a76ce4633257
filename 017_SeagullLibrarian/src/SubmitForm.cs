using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Seagull.Librarian.Core;

namespace Seagull.Librarian
{
	/// <summary>
	/// Collects what a check-in needs: a comment, the workflow state the file takes and whether it
	/// stays checked out. OK is accepted only when the user may add the file in that state.
	/// </summary>
	public class SubmitForm : Form
	{
		public enum SubmitMode
		{
			CheckIn
		}

		private readonly string _path;
		private readonly TextBox _comments;
		private readonly ComboBox _states;
		private readonly CheckBox _leaveCheckedOut;

		public SubmitForm(string path, SubmitMode mode)
		{
			_path = path;
			Text = "Check In - " + path;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(420, 230);

			Label commentLabel = new Label { Text = "&Comment:", Location = new Point(12, 12), AutoSize = true };
			_comments = new TextBox { Multiline = true, Location = new Point(12, 32), Size = new Size(396, 90), Name = "commentsTextBox" };
			Label stateLabel = new Label { Text = "&State:", Location = new Point(12, 134), AutoSize = true };
			_states = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, 130), Size = new Size(200, 21), Name = "stateComboBox" };
			_leaveCheckedOut = new CheckBox { Text = "&Keep checked out", Location = new Point(12, 162), AutoSize = true, Name = "leaveCheckedOutCheckBox" };
			Button ok = new Button { Text = "OK", Location = new Point(252, 194), Name = "okButton" };
			Button cancel = new Button { Text = "Cancel", Location = new Point(334, 194), DialogResult = DialogResult.Cancel, Name = "cancelButton" };
			ok.Click += OkButton_Click;
			Controls.AddRange(new Control[] { commentLabel, _comments, stateLabel, _states, _leaveCheckedOut, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public bool LeaveCheckedOut
		{
			get { return _leaveCheckedOut.Checked; }
			set { _leaveCheckedOut.Checked = value; }
		}

		public string Comments
		{
			get { return _comments.Text; }
			set { _comments.Text = value ?? string.Empty; }
		}

		public RepositoryClientSupport RepositoryClientSupport { get; set; }

		/// <summary>
		/// Whether OK must also find the edit permission (the caller could not check it before).
		/// </summary>
		public bool CheckEditPermission { get; set; }

		public FileState SelectedFileState
		{
			get { return _states.SelectedItem as FileState; }
		}

		/// <summary>
		/// Lists the workflow states a check-in may set, selecting the default one.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			IWorkflow workflow = RepositoryClientSupport != null ? RepositoryClientSupport.GetWorkflow(_path) : null;
			IEnumerable<FileState> states = workflow != null ? workflow.GetStates() : null;
			if (states == null)
			{
				_states.Enabled = false;
				return;
			}

			foreach (FileState state in states)
			{
				if (state.AllowedOnCheckIn)
				{
					_states.Items.Add(state);
					if (state.DefaultOnCheckIn)
					{
						_states.SelectedItem = state;
					}
				}
			}

			if (_states.SelectedIndex < 0 && _states.Items.Count > 0)
			{
				_states.SelectedIndex = 0;
			}
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			if (RepositoryClientSupport != null &&
				!RepositoryClientSupport.HasPermissionToAddFiles(SelectedFileState, CheckEditPermission, Handle))
			{
				return;
			}

			DialogResult = DialogResult.OK;
		}
	}
}
