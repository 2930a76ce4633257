/*
 * Exception thrown by the performance managers for missing groups, categories or counters,
 * mismatched counter types and invalid definitions, optionally wrapping the underlying error.
 */
using System;

namespace Seagull.Performance
{
    public class PerformanceException : Exception
    {
        public PerformanceException()
            : base()
        { }

        public PerformanceException(string message)
            : base(message)
        { }

        public PerformanceException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
