using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Seagull.License.About.Library
{
	/// <summary>
	/// Picture box created with the WS_EX_TRANSPARENT extended style so what lies behind it shows
	/// through.
	/// </summary>
	public class TransparentPictureBox : PictureBox
	{
		private System.ComponentModel.IContainer components;

		///<summary>
		///Constructor
		///</summary>
		public TransparentPictureBox()
		{
			InitializeComponent();
		}

		///<summary>
		///This function overrides the CreateParams function
		///which is used when the control is created to allow
		///the addition of special styles, among other things.
		///In this case, the style added is Transparent.
		///</summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams param = base.CreateParams;
				param.ExStyle |= 0x20;		//transparent style
				return param;
			}
		}

		/// <summary>
		/// Redraws the parent over this control's bounds, since a transparent control cannot
		/// repaint its own background; does nothing while the control has no parent.
		/// </summary>
		protected void InvalidateEx()
		{
			if (Parent == null)
				return;

			// Calculate the area of control to invalidate
			Rectangle rc = new Rectangle(Location, Size);

			// Invalidate
			Parent.Invalidate(rc, true);
		}

		/// <summary>
		/// Disposes the designer container only when called from Dispose(), never from a finalizer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
