/*
 * Opens URLs sent through the Ninject message broker and shows modal warning dialogs on the WPF UI
 * thread.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Ninject.Extensions.MessageBroker;
using TellaVio.Entities.Libs;

namespace TellaVio.Installer.Libs
{
    public class WindowMediator
    {
        /// <summary>
        /// Subscribed to the "MSGOPENURLCLICKED" topic. The event data string is handed to
        /// Process.Start as the file name.
        /// </summary>
        [Subscribe("MSGOPENURLCLICKED")]
        public void OperUrl(object sender, EventArgs<string> args)
        {
            Process.Start(new ProcessStartInfo(args.EventData));
        }

        public virtual void ShowWindow(string caption,string warning)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;

            // Called off the UI thread, it re-enters itself synchronously through the dispatcher
            // and returns, so the dialog is only created on the dispatcher's thread.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(DispatcherPriority.Normal,
                    new System.Action(() =>
                    {
                        ShowWindow(caption, warning);
                    }));
                return;
            }
            var wnd = new WarningDialog() { Caption = caption, Warning = warning };
            
            // Blocks until the dialog closes.
            wnd.ShowDialog();
        }
    }
}
