using System;
using System.Collections.Generic;

namespace Seagull.Framework.Utility
{
    //
    // Usage:
    //  NaturalStringComparer.CurrentCultureIgnoreCase
    //
    // Comparison examples:
    //  NaturalStringComparer.CurrentCultureIgnoreCase.Compare("2item", "10item");            // -1
    //  System.StringComparer.CurrentCulture.Compare("2item", "10item");            // 1
    //  NaturalStringComparer.CurrentCultureIgnoreCase.Compare("foo", "FOO2");       // -1
    //  NaturalStringComparer.CurrentCultureIgnoreCase.Compare(null, "something");   // -1
    //  NaturalStringComparer.CurrentCultureIgnoreCase.Compare("ITEM2ITEM", "item0item");   // 1
    //

    /// <summary>
    /// Compares variable content strings using a simple numeric comparison algorithm, but using ordinary
    /// string comparison for non-numeric portions. For example:
    ///     NaturalStringComparer.CurrentCultureIgnoreCase.Compare("2item", "10item");
    /// returns -1
    /// however
    ///     StringComparer.CurrentCulture.Compare("2item", "10item");
    /// returns 1 because the numbers start at the left and are compared from left to right, one character at a time
    /// </summary>
    public class NaturalStringComparer : IComparer<string>
    {
        /// <summary>
        /// How the non-digit characters are compared. Runs of digits are always compared by numeric
        /// value, whatever this setting is.
        /// </summary>
        private StringComparison _comparisonType;

        //
        // Utility Methods
        //

        #region Utility Code

        /// <summary>
        /// True if the character is a numeral, false otherwise.
        /// Below 256 only the characters 0-9 count as digits; above that the
        /// digit ranges of the supported scripts are checked.
        /// </summary>
        /// <param name="chTest">The character to test.</param>
        /// <returns>True if chTest is a digit, 0-9 or a digit of one of the
        /// supported scripts, false otherwise.</returns>
        private static bool IsDigit(char chTest) {
            int i;
            return IsDigit(chTest, out i);
        }

        /// <summary>
        /// Each row is an inclusive pair of first and last code point for one script's digits. A
        /// digit's value is its offset from the first code point of its row, so the third character
        /// of a row has value 2. Rows are scanned in order and the first match wins.
        /// </summary>
        private static readonly int[,] DigitRanges = new int[,] {
                {48, 57}, // Basic Latin
                {65296, 65305}, // Fullwidth Latin
                {1632, 1641}, // Arabic
                {1776, 1785}, // Extended Arabic
                {2406, 2415}, // Devanagari (Hindi)
                {2534, 2543}, // Bengali
                {2662, 2671}, // Gurmukhi (Punjabi)
                {2790, 2799}, // Gujarati
                {2918, 2927}, // Oriya
                {3046, 3055}, // Tamil
                {3174, 3183}, // Telugu
                {3302, 3311}, // Kannada
                {3430, 3439}, // Malayalam
                {3664, 3673}, // Thai
                {3792, 3801}, // Lao
                {3872, 3881}, // Tibetan
                {4160, 4169}, // Myanmar
                {4240, 4249}, // Myanmar Shan
                {4969, 4977}, // Ethiopic
                {6112, 6121}, // Khmer
                {6160, 6169}, // Mongolian
                {6470, 6479}, // Limbu
                {6608, 6617}, // New Tai Lue
                {6992, 7001}, // Balinese
                {7088, 7097}, // Sundanese
                {7232, 7241}, // Lepcha
                {7248, 7257}, // Ol Chiki
                {8304, 8313}, // Superscripts and Subscripts
                {8320, 8329}, // Superscripts and Subscripts
                {42528, 42537}, // Vai
                {43216, 43225}, // Saurashtra
                {43264, 43273}, // Kayah Li
                {43600, 43609}, // Cham
                {66720, 66729}, // Osmanya
                {120782, 120831}, // Mathematical Symbols
            };

        /// <summary>
        /// True if the character is a numeral, false otherwise.
        /// Below 256 only the characters 0-9 count as digits; above that the
        /// digit ranges of the supported scripts are checked.
        /// </summary>
        /// <param name="chTest">The character to test.</param>
        /// <param name="numericValue">The character's numeric value if it
        /// is a digit, otherwise zero.</param>
        /// <returns>True if chTest is a digit, 0-9 or a digit of one of the
        /// supported scripts, false otherwise.</returns>
        private static bool IsDigit(char chTest, out int numericValue) {
            // Anything below 256 other than 0-9 returns false without scanning the table.
            if (chTest < 256) {
                if (chTest >= 48 && chTest <= 57) // For speed we first check in typical Western digit range
                {
                    numericValue = chTest - 48;
                    return true;
                } else {
                    numericValue = 0;
                    return false;
                }
            }

            // This is the number of rows: 35 rows of 2 columns give 70 elements, and 70 / 2 = 35.
            int digitRangesCount = DigitRanges.Length / DigitRanges.GetLength(1);
            for (int i = 0; i < digitRangesCount; i++) {
                if (chTest >= DigitRanges[i, 0] && chTest <= DigitRanges[i, 1]) {
                    numericValue = chTest - DigitRanges[i, 0];
                    return true;
                }
            }

            numericValue = 0;
            return false;
        }

        /// <summary>
        /// Compares two strings according to a numerical comparison algorithm (see class documentation).
        /// </summary>
        /// <param name="strLeft">The left element of the numeric string comparison.</param>
        /// <param name="strRight">The right element of the numeric string comparison.</param>
        /// <param name="comparisonType">Specifies how the non-numeric portions of the strings will be compared.</param>
        /// <returns>A negative value if left is less than right, a positive value if left is greater than right, 0 if they are equal.</returns>
        private static int StrcmpNatural(String strLeft, String strRight, StringComparison comparisonType) {
            // If either string is null, the culture rules are not used. A null sorts before any
            // string, and two nulls compare equal.
            if (strLeft == null || strRight == null) {
                return StringComparer.InvariantCulture.Compare(strLeft, strRight);
            }

            int iLeft = 0, iRight = 0;

            // Both strings are walked in step. Numeric comparison happens only when both sides are
            // at a digit. A digit facing a non-digit goes through the single-character compare
            // below.
            while (iLeft < strLeft.Length && iRight < strRight.Length) {
                if (IsDigit(strLeft[iLeft]) && IsDigit(strRight[iRight])) {
                    int nLeft, nRight;
                    // Get left number
                    List<int> arrLeft = new List<int>();
                    // Digits are kept as a list of values rather than parsed into an int, so a run
                    // of any length never overflows. Digits from different scripts in one run each
                    // add their own value.
                    while (iLeft < strLeft.Length && IsDigit(strLeft[iLeft], out nLeft)) {
                        arrLeft.Add(nLeft);
                        iLeft++;
                    }

                    // Get right number
                    List<int> arrRight = new List<int>();
                    while (iRight < strRight.Length && IsDigit(strRight[iRight], out nRight)) {
                        arrRight.Add(nRight);
                        iRight++;
                    }

                    // Pad the right number to same length as left
                    while (arrLeft.Count > arrRight.Count)
                        arrRight.Insert(0, 0);

                    // Pad the left number to same length as right
                    while (arrRight.Count > arrLeft.Count)
                        arrLeft.Insert(0, 0);

                    // Do the compare
                    for (int i = 0; i < arrLeft.Count; i++) {
                        // After zero-padding, both lists have the same length, so comparing from
                        // the most significant digit is a numeric comparison. For example, "2"
                        // against "10" becomes [0,2] against [1,0] and returns -1 at the first
                        // position. Equal values such as "007" and "7" fall through, and scanning
                        // continues after both runs.
                        if (arrLeft[i] < arrRight[i])
                            return -1;
                        else if (arrLeft[i] > arrRight[i])
                            return 1;
                    }
                } else {
                    // Exactly one character is compared here, so culture and case rules apply only
                    // to non-digit text. With IgnoreCase, "I" against "i" gives 0 and both indexes
                    // advance.
                    int nResult = string.Compare(strLeft, iLeft, strRight, iRight, 1, /*1 == length*/ comparisonType);

                    if (nResult != 0) {
                        return nResult;
                    }

                    iLeft++;
                    iRight++;
                }
            }

            // This is reached when every part matched or one string ran out. The whole-string
            // compare then orders prefixes, so "foo" comes before "FOO2". It also breaks numeric
            // ties such as "007" against "7", so 0 is returned only when the comparison type
            // counts the full strings as equal.
            return string.Compare(strLeft, strRight, comparisonType);
        }

        #endregion

        /// <summary>
        /// The default matches the CurrentCultureIgnoreCase singleton.
        /// </summary>
        public NaturalStringComparer() {
            _comparisonType = StringComparison.CurrentCultureIgnoreCase;
        }

        public NaturalStringComparer(StringComparison comparisonType) {
            _comparisonType = comparisonType;
        }

        public int Compare(string x, string y) => StrcmpNatural(x, y, _comparisonType);

        /// <summary>
        /// Gets a singleton instance of a NaturalStringComparer that uses StringComparison.CurrentCulture.
        /// </summary>
        public static NaturalStringComparer CurrentCulture => _currentCulture.Value;

        /// <summary>
        /// Gets a singleton instance of a NaturalStringComparer that uses StringComparison.CurrentCultureIgnoreCase.
        /// </summary>
        public static NaturalStringComparer CurrentCultureIgnoreCase => _currentCultureIgnoreCase.Value;

        /// <summary>
        /// Gets a singleton instance of a NaturalStringComparer that uses StringComparison.InvariantCulture.
        /// </summary>
        public static NaturalStringComparer InvariantCulture => _invariantCulture.Value;

        /// <summary>
        /// Gets a singleton instance of a NaturalStringComparer that uses StringComparison.InvariantCultureIgnoreCase.
        /// </summary>
        public static NaturalStringComparer InvariantCultureIgnoreCase => _invariantCultureIgnoreCase.Value;

        /// <summary>
        /// Gets a singleton instance of a NaturalStringComparer that uses StringComparison.Ordinal.
        /// </summary>
        public static NaturalStringComparer Ordinal => _ordinal.Value;

        /// <summary>
        /// Gets a singleton instance of a NaturalStringComparer that uses StringComparison.OrdinalIgnoreCase.
        /// </summary>
        public static NaturalStringComparer OrdinalIgnoreCase => _ordinalIgnoreCase.Value;

        //
        // Singleton code
        //

        private static readonly Lazy<NaturalStringComparer> _currentCulture = new Lazy<NaturalStringComparer>(() => new NaturalStringComparer(StringComparison.CurrentCulture));
        private static readonly Lazy<NaturalStringComparer> _currentCultureIgnoreCase = new Lazy<NaturalStringComparer>(() => new NaturalStringComparer(StringComparison.CurrentCultureIgnoreCase));
        private static readonly Lazy<NaturalStringComparer> _invariantCulture = new Lazy<NaturalStringComparer>(() => new NaturalStringComparer(StringComparison.InvariantCulture));
        private static readonly Lazy<NaturalStringComparer> _invariantCultureIgnoreCase = new Lazy<NaturalStringComparer>(() => new NaturalStringComparer(StringComparison.InvariantCultureIgnoreCase));
        private static readonly Lazy<NaturalStringComparer> _ordinal = new Lazy<NaturalStringComparer>(() => new NaturalStringComparer(StringComparison.Ordinal));
        private static readonly Lazy<NaturalStringComparer> _ordinalIgnoreCase = new Lazy<NaturalStringComparer>(() => new NaturalStringComparer(StringComparison.OrdinalIgnoreCase));
    }
}
