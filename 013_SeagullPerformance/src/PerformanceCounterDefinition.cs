/*
 * Describes a counter by name, help text and type, and is the input to both the Windows counter
 * managers and the shared-memory managers.
 */
using System;

namespace Seagull.Performance
{
    public class PerformanceCounterDefinition
    {
        public PerformanceCounterDefinition(string counterName, string counterHelp, PerformanceCounterType type)
        {
            this.CounterName = counterName;
            this.CounterHelp = counterHelp;
            this.Type = type;
        }

        /// <summary>
        /// Leaves CounterHelp null, so InstallPerformanceCategory rejects a definition built this
        /// way.
        /// </summary>
        public PerformanceCounterDefinition(string counterName)
        {
            this.CounterName = counterName;
        }

        public string CounterName { get; set; }
        public string CounterHelp { get; set; }
        public PerformanceCounterType Type { get; set; }
    }
}
