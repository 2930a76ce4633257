using System.Drawing;
using System.Windows.Forms;
using Seagull.Librarian.Core;

namespace Seagull.Librarian
{
	/// <summary>
	/// Asks whether a submitted file is checked in as a new revision (Yes) or kept as a draft (No),
	/// with a box to stop asking.
	/// </summary>
	public class PromptForCheckInForm : Form
	{
		private readonly CheckBox _dontAskAgain;

		public PromptForCheckInForm()
		{
			Text = Identity.Product.Name;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(380, 130);

			Label label = new Label { Text = "Check the file in as a new revision?\nChoose No to save it as a draft.", Location = new Point(12, 12), Size = new Size(356, 40) };
			_dontAskAgain = new CheckBox { Text = "Do not ask again", Location = new Point(12, 58), AutoSize = true, Name = "dontAskAgainCheckBox" };
			Button yes = new Button { Text = "&Yes", Location = new Point(206, 94), DialogResult = DialogResult.Yes, Name = "yesButton" };
			Button no = new Button { Text = "&No", Location = new Point(290, 94), DialogResult = DialogResult.No, Name = "noButton" };
			Controls.AddRange(new Control[] { label, _dontAskAgain, yes, no });
			AcceptButton = yes;
			CancelButton = no;
		}

		public bool DontAskAgain
		{
			get { return _dontAskAgain.Checked; }
		}
	}
}
