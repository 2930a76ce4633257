/*
 * Compares two strings with a chosen operator, treating them as the first type both parse as:
 * unsigned integer, then decimal, then date, and otherwise plain strings. So "10" is greater than
 * "9" numerically, though it sorts before it as text.
 */
using System;

namespace Seagull.Framework.Utility
{
    public static class StringValueComparer
    {
        public static bool Compare(string left, string right, ComparisonType comparisonOperator = ComparisonType.Equal)
        {
            // A blank side makes every operator return false, NotEqual included.
            if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
            {
                return false;
            }

            ulong ulLeft, ulRight;
            if (ulong.TryParse(left, out ulLeft) && ulong.TryParse(right, out ulRight))
            {
                return BinaryComparison<ulong>(ulLeft, ulRight, comparisonOperator);
            }

            decimal decLeft, decRight;
            // Values ulong cannot parse, such as -1 or 2.5, get a second chance as decimals.
            // Parsing uses the current culture.
            if (decimal.TryParse(left, out decLeft) && decimal.TryParse(right, out decRight))
            {
                return BinaryComparison<decimal>(decLeft, decRight, comparisonOperator);
            }

            DateTime dateLeft, dateRight;
            if (DateTime.TryParse(left, out dateLeft) && DateTime.TryParse(right, out dateRight))
            {
                return BinaryComparison<DateTime>(dateLeft, dateRight, comparisonOperator);
            }

            return BinaryComparison<string>(left, right, comparisonOperator);
        }

        private static bool BinaryComparison<T>(T left, T right, ComparisonType compare) where T : IComparable
        {
            switch (compare)
            {
                case ComparisonType.Less:
                    return left.CompareTo(right) < 0;
                case ComparisonType.LessEqual:
                    return left.CompareTo(right) <= 0;
                case ComparisonType.Greater:
                    return left.CompareTo(right) > 0;
                case ComparisonType.GreaterEqual:
                    return left.CompareTo(right) >= 0;
                case ComparisonType.Equal:
                    return left.CompareTo(right) == 0;
                case ComparisonType.NotEqual:
                    return left.CompareTo(right) != 0;
                default:
                    // An operator outside the six handled cases yields false.
                    return false;
            }
        }
    }
}
