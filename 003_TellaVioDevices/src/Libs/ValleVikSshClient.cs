/*
 * Implements the line client over an SSH shell session using SSH.NET. Connect opens the session
 * with password credentials and a three-minute keep-alive, then creates a shell stream. Whatever
 * text each DataReceived event delivers is forwarded through LineRead. Session errors from the
 * library are reported as an InfoMessage followed by Disconnected. WriteLine sends through the
 * shell stream and does nothing while no stream exists.
 */
using System;
using Renci.SshNet;

namespace TellaVio.Devices.Libs
{
    public class ValleVikSshClient: IVTagClient
    {
        SshClient sshClient;


        ShellStream shellStream;



        public event LineReadDelegate LineRead;
        public event EventHandler Disconnected;
        public event EventHandler<string> InfoMessage;

        public bool Connect(string ipAddress, int port, string username, string password)
        {

            // we need to clean up first in case we get called
            // again without close
            if ((sshClient != null) && (sshClient.IsConnected))
                Disconnect();

            // A new client is built on each call. ErrorOccurred is hooked before connecting, so
            // errors raised during the session reach SshClient_ErrorOccurred.
            sshClient = new SshClient(ipAddress, port, username, password);
            sshClient.ErrorOccurred += SshClient_ErrorOccurred;
            // TimeSpan(days, hours, minutes, seconds), so a keep-alive is sent every 3 minutes.
            sshClient.KeepAliveInterval = new TimeSpan(0, 0, 3, 0);
            try
            {

                sshClient.Connect();



                // Requests a terminal with the given name, zero columns, rows, width and height,
                // and a 1024-byte buffer.
                shellStream = sshClient.CreateShellStream(
                    "ValleVik-Gateway", 
                    0, 0, 0, 0, 
                    1024);



                shellStream.DataReceived += ShellStream_DataReceived;

                return true;
            }
            catch(Exception ex)
            {
                // A failure to connect or to create the shell is reported through InfoMessage, and
                // the method returns false instead of throwing.
                if (this.InfoMessage != null)
                {
                    this.InfoMessage(
                        this,
                        String.Format("Can't connect to reader: {0}", ex.Message));
                }
                return false;
            }



        }

      
        private void ShellStream_DataReceived(object sender, Renci.SshNet.Common.ShellDataEventArgs e)
        {
            string line = this.shellStream.Read();

            // get rid of the CR LF, which we get at the end of every set of lines.
            line = line.Replace("\r\n", "");



            // CR LF pairs are removed rather than split on, so a chunk such as "OK\r\nDONE\r\n"
            // reaches LineRead as the single string "OKDONE".
            if (LineRead != null)
                LineRead(line);
        }

        /// <summary>
        /// Uses the same "Can't connect" wording as Connect for every library error, then raises
        /// Disconnected.
        /// </summary>
        private void SshClient_ErrorOccurred(object sender, Renci.SshNet.Common.ExceptionEventArgs e)
        {
            string error = e.Exception.Message;

            if (this.InfoMessage != null)
                this.InfoMessage(this, String.Format("Can't connect to reader: {0}", error));

            if(Disconnected != null)
            {
                Disconnected(this, new EventArgs());
            }

        }

        /// <summary>
        /// Closes the session only while it is connected. The client and stream objects stay
        /// assigned until the next Connect replaces them.
        /// </summary>
        public void Disconnect()
        {
            if ((sshClient != null) && (sshClient.IsConnected))
                sshClient.Disconnect();
        }

   



        private void DisconnectSsh()
        {
            if (sshClient != null)
            {
                if (sshClient.IsConnected)
                    sshClient.Disconnect();

                sshClient.ErrorOccurred -= SshClient_ErrorOccurred;
                sshClient = null;
            }

            if (shellStream != null)
            {
                shellStream.DataReceived -= ShellStream_DataReceived;
                shellStream = null;
            }


        }

        public void WriteLine(string line)
        {
            if(this.shellStream != null)
            {
                this.shellStream.WriteLine(line);
            }
        } // end WriteLine(..)

    }
}
