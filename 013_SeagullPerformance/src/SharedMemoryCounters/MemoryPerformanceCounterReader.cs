/*
 * Reads a shared-memory counter's current value as the Int64 at the start of its slot, converted
 * to float, which is exact only up to 2^24 in magnitude.
 */
namespace Seagull.Performance.SharedMemoryCounters
{
    public class MemoryPerformanceCounterReader : MemoryPerformanceCounter, IPerformanceCounterReader
    {
        internal MemoryPerformanceCounterReader(string group, string name, System.IO.MemoryMappedFiles.MemoryMappedViewAccessor memoryMappedViewer)
            : base(group, name, memoryMappedViewer) { }


        public float NextValue()
        {
            return this._sharedMemoryViewer.ReadInt64(0);
        }
    }
}
