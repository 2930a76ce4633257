using System.Drawing;
using System.Windows.Forms;

namespace Seagull.Librarian
{
	/// <summary>
	/// Asks whether an existing vault file may be replaced by the file being saved.
	/// </summary>
	public class VaultOverwritePrompt : Form
	{
		public enum VaultDialogResults
		{
			None,
			Yes,
			No
		}

		private VaultDialogResults _result = VaultDialogResults.None;

		public VaultOverwritePrompt(string message, string title)
		{
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(380, 120);

			Label label = new Label { Text = message, Location = new Point(12, 12), Size = new Size(356, 60), Name = "messageLabel" };
			Button yes = new Button { Text = "&Yes", Location = new Point(206, 84), Name = "yesButton", DialogResult = System.Windows.Forms.DialogResult.Yes };
			Button no = new Button { Text = "&No", Location = new Point(290, 84), Name = "noButton", DialogResult = System.Windows.Forms.DialogResult.No };
			Controls.AddRange(new Control[] { label, yes, no });
			AcceptButton = yes;
			CancelButton = no;
		}

		/// <summary>
		/// The answer: Yes to replace, No to keep the vault file (also when the prompt is closed).
		/// </summary>
		public new VaultDialogResults DialogResult
		{
			get { return _result; }
		}

		public new VaultDialogResults ShowDialog()
		{
			_result = base.ShowDialog() == System.Windows.Forms.DialogResult.Yes ? VaultDialogResults.Yes : VaultDialogResults.No;
			return _result;
		}
	}
}
