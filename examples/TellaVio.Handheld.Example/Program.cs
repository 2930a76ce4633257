// Starts the handheld app as its Android head does, against the web server on 127.0.0.1, and goes
// through its first start: set-up (server, connection mode, scanner), sign-in and the first sync.
// Usage: TellaVio.Handheld.Example [server-url] [username] [password] ["Web Services"|"Batch Mode"]
using System;
using System.Threading.Tasks;

namespace TellaVio.Handheld.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string server = args.Length > 0 ? args[0] : "http://127.0.0.1:5000";
            string username = args.Length > 1 ? args[1] : "admin", password = args.Length > 2 ? args[2] : "admin";
            string mode = args.Length > 3 ? args[3] : "Batch Mode";

            var loop = new MainLoop();
            return loop.Run(async () =>
            {
                Host.Start(loop, alert => { Console.WriteLine($"[alert] {alert.Title}: {alert.Message} -> {alert.Accept ?? alert.Cancel}"); return true; },
                    username, password, Console.WriteLine);
                var started = await FirstStart.Run(server, mode);
                Console.WriteLine(started);
                return started.StartsWith("Error") ? 1 : 0;
            });
        }
    }
}
