/*
 * Polls a native smart card library on a background thread every 500 ms, reading into a shared
 * 32-byte buffer. When a call reports more than two bytes, the last two are combined into a number
 * and published on the PubSub hub as a SmartCardReadMessage. Errors pass through a throttle that
 * shows only some of them as DisplayMessage. Dispose sets a stop flag, then aborts and joins the
 * thread.
 */
namespace TellaVio.RADS.Models
{
    using TellaVio.RADS.Libs.Messages;
    using PubSub;
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;

    public class SmartCardModel: IDisposable
    {
        private bool requestDispose;
        private Thread thread;
        private const int ERRORCOUNTRESETLIMIT = 1200;
        private int errorCount;

        public SmartCardModel()
        {
            thread = new Thread(StartUp);
            thread.IsBackground = true;
            thread.Name = "SmartCardThread";
            thread.Start();
        }

        private void StartUp()
        {
            while (!requestDispose)
            {
                int i = 0;
                try
                {
                    i = GetATR(buffer);
                }
                catch(Exception ex)
                {
                    ReportError(ex.Message);
                }
                if (i > 2)
                {
                    StringBuilder hwstring = new StringBuilder();
                    try
                    {
                        int freq;
                        for (int j = 0; j < 8; j++)
                        {
                            hwstring.Append(buffer[j]);
                        }
                        string str = hwstring.ToString();
                        // The last two reported bytes are read big-endian; for example, i = 10
                        // with bytes 1 and 44 at indexes 8 and 9 gives 300.
                        freq = (buffer[i - 2] * 256) + buffer[i - 1];
                        if (str.Length > 0)
                        {
                            Hub.Default.Publish(new SmartCardReadMessage($"{freq}"));
                        }
                        // back to waiting
                    }catch (Exception ex)
                    {
                        ReportError($@"Error in parsing smartcard results: {ex.Message}");
                    }
                }
                Thread.Sleep(500);
            }
        }

        private void ReportError(string message)
        {
            if (message == null || message.Length == 0)
                message = "Error in SmartCardReader";
            if (errorCount == 0)
            {
                Hub.Default.Publish<DisplayMessage>(new DisplayMessage($@"Error in SmartCardModel - {message}"));
            }
            // errorCount wraps from 1200 to 0, so calls 1, 1202 and 2403 publish, about every ten
            // minutes if every poll fails.
            errorCount = errorCount >= ERRORCOUNTRESETLIMIT ? 0 : errorCount + 1;
        }

        public void Dispose()
        {
            // first thing is to have this thread get killed
            requestDispose = true;

            if (thread != null && thread.IsAlive)
            {
                // this waits till the thread is killed
                thread.Abort();
                thread.Join();
                thread = null;
            }
        }

        private static System.Diagnostics.BooleanSwitch smartCard_trace = new System.Diagnostics.BooleanSwitch("SMARTCARD_TRACE", "Smart Card trace switch");

        [DllImport("JalreVex.SmartCardProject.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetATR([Out] byte[] lpBuffer);
        /// <summary>
        /// StartUp reads this buffer up to index i - 1, so the count returned by GetATR must not
        /// exceed 32.
        /// </summary>
        byte[] buffer = new byte[32];
    }
}
