/*
 * Tests a value against an inline list with LINQ Contains and default equality, so 3.In(1, 2, 3)
 * is true and 3.NotIn(1, 2) is true.
 */
using System.Linq;

// ReSharper disable CheckNamespace
namespace Seagull.Framework.Extensions
// ReSharper restore CheckNamespace
{
    public static class InExtensions
    {
        public static bool In<T>(this T t, params T[] values)
        {
            return values.Contains(t);
        }

        public static bool NotIn<T>(this T t, params T[] values)
        {
            return !values.Contains(t);
        }
    }
}
