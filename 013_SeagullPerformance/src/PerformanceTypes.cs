using System.Diagnostics;

namespace Seagull.Performance
{
    /// <summary>
    /// Kind of value a counter holds.
    /// </summary>
    public enum PerformanceCounterType
    {
        NumberOfItems,
        ItemsPerSecond,
        Average
    }

    /// <summary>
    /// Whether a system counter category has one instance or several named ones.
    /// </summary>
    public enum PerformanceCategoryInstanceType
    {
        SingleInstance,
        MultiInstance
    }

    /// <summary>
    /// Reads the current value of a counter.
    /// </summary>
    public interface IPerformanceCounterReader
    {
        float NextValue();
    }

    /// <summary>
    /// Changes the value of a counter.
    /// </summary>
    public interface IPerformanceCounterWriter
    {
        void UpdateValue(long value);
        void UpdateValue(double value);
        void Increment();
        void Decrement();
        void IncrementBy(long value);
    }
}
