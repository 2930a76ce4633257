using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;

using Seagull.Framework.Utility;

namespace Seagull.Framework.Services.Host
{
    /// <summary>
    /// Base class to help us minimize boiler plate code, call stack operation, and avoid
    /// letting Windows Service controller get blocked on starting the WCF ServiceHost
    /// 
    /// For those WCF services that want to start/stop themselves with the Windows Services Host, 
    /// they can create an instance of this class directly.
    /// </summary>
    public class WcfWindowsServiceBase : ServiceBase
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// AddWcfService adds without the lock, while start and stop iterate under _lockService.
        /// </summary>
        private List<IWcfWindowsService> _wcfServices = new List<IWcfWindowsService>();
        private object _lockService = new object();

        #region Constructors
        public WcfWindowsServiceBase()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Add a WCF service to be gracefully started and stop on windows service start and stop
        /// </summary>
        /// <param name="service">Service to start and stop</param>
        public void AddWcfService(IWcfWindowsService service)
        {
            this._wcfServices.Add(service);
        }
        #endregion

        #region Override Methods

        protected override void OnStart(string[] args)
        {
            // Start the services in a background thread, so the calling
            // WindowsService controller won't get blocked
            //
            // WCF services should not open ServiceHost synchornously in the main thread of the Windows Service main program. 
            // Opening long-running services in the Load event may delay the startup 
            // of the Windows Service; instead, open the ServiceHost 
            // on a background thread that runs independently of the main thread of the service.

            CultureSupport.UpdateServiceCultureForAppDomain();
           
            // Starting on another thread lets OnStart return to the service controller at once.
            Thread startThread = new Thread(new ThreadStart(delegate
            {
                // Holding the lock while starting makes OnStop wait until every Start has
                // returned, so Stop never overlaps Start.
                lock (this._lockService)
                {
                    // A Start that throws is traced, and the services after it are still started.
                    this._wcfServices.ForEach(item =>
                    {
                        try
                        {
                            item.Start();
                        }
                        catch (System.Exception ex)
                        {
                            System.Diagnostics.Trace.TraceError(ex.ToString());
                        }
                    });
                }
            }));
            // As a background thread, it does not keep the process alive after the service stops.
            startThread.IsBackground = true;
            startThread.Start();
        }
        protected override void OnStop()
        {
            lock (this._lockService)
            {
                this._wcfServices.ForEach(item => item.Stop());
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
