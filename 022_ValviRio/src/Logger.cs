using System;
using System.Diagnostics;

namespace ValviRio
{
    /// <summary>
    /// Debug log of one class (the project's own missing Logger&lt;T&gt;, written from its callers in
    /// MySocketClient): Write traces "[time] Type.method: message" only when debugMode is on.
    /// </summary>
    public class Logger<T>
    {
        private readonly bool _debugMode;

        public Logger(bool debugMode)
        {
            _debugMode = debugMode;
        }

        public void Write(string message, string method)
        {
            if (!_debugMode)
            {
                return;
            }

            Trace.WriteLine(string.Format("[{0:HH:mm:ss.fff}] {1}.{2}: {3}", DateTime.Now, typeof(T).Name, method, message));
        }
    }
}
