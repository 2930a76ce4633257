using System;
using System.Collections.Generic;

namespace Seagull.Framework.Logging
{
    /// <summary>
    /// Defines the data to be reported in the ILogger.LogMessage event
    /// </summary>
    public class LoggerEventArgs : EventArgs
    {
        public LoggerEventArgs()
        {
        }

        /// <summary>
        /// The dictionary is created once per instance and only exposed, so handlers add or read
        /// fields in place.
        /// </summary>
        private Dictionary<string, string> _fieldsDictionary = new Dictionary<string, string>();
        public Dictionary<string, string> Fields
        {
            get 
            {
                return _fieldsDictionary;
            }
        }
    }
}
