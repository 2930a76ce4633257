/*
 * Equality comparer that treats two references as equal only when they are the same object.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Seagull.Framework.Collections
{
    /// <summary>
    /// Compares objects by identity, whatever Equals they override.
    /// </summary>
    public sealed class ReferenceEqualityComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();

        private ReferenceEqualityComparer()
        {
        }

        public new bool Equals(object x, object y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(object obj)
        {
            // Identity-based hash that ignores any GetHashCode override; null hashes to 0.
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
