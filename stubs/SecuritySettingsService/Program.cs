// Stand-in for the security settings system service: hosts ISecuritySettings over net.tcp on
// 127.0.0.1 (default port 5150) with the NetTcpBindingConfig binding of App.config.
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Seagull.Services.SecuritySettings.Contracts;

namespace SecuritySettingsService
{
    public static class Program
    {
        /// <summary>
        /// Opens the service at net.tcp://127.0.0.1:port/SecuritySettings, answering from file.
        /// </summary>
        public static ServiceHost Start(SecuritySettingsStandIn service, int port)
        {
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(ISecuritySettings), new NetTcpBinding("NetTcpBindingConfig"),
                string.Format("net.tcp://127.0.0.1:{0}/SecuritySettings", port));
            host.Open();
            return host;
        }

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5150;
            string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "security.xml");
            ServiceHost host = Start(new SecuritySettingsStandIn(file), port);
            Console.WriteLine("Security settings stand-in listening on net.tcp://127.0.0.1:{0}/SecuritySettings ({1})", port, file);
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            host.Close();
            return 0;
        }
    }
}
