/*
 * Event arguments carrying one string, which the constructor sets and Data reads back unchanged.
 */
using System;

namespace Seagull.Interop
{
    public class ConsoleOutputEventArgs : EventArgs
    {
        private string _data;
        public ConsoleOutputEventArgs(string data)
        {
            _data = data;
        }

        public string Data { get { return _data; } }
    }
}
