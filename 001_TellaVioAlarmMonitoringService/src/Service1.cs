/*
 * Empty Windows service shell: OnStart and OnStop do nothing, and the designer code only names the
 * service and disposes its component container.
 */
using System.ServiceProcess;

namespace TellaVio.AlarmMonitoringService
{
	public class Service1 : ServiceBase
	{
		public Service1()
		{
			InitializeComponent();
		}

		protected override void OnStart(string[] args)
		{
		}
		protected override void OnStop()
		{
		}

		#region Component Designer generated code

		private System.ComponentModel.IContainer components = null;
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ServiceName = "Service1";
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
	}
}
