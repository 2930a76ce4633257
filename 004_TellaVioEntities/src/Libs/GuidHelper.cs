/*
 * Makes random hex identifiers by cutting the 32 hyphen-free digits of a new GUID: 30 digits by
 * default, or the first length digits.
 */
using System;

namespace TellaVio.Entities.Libs
{
    public class GuidHelper
    {
        public static string NewGuidString()
        {
            string guidString = Guid.NewGuid().ToString("N");
            return guidString.Substring(0, guidString.Length - 2);
        }

        public static string NewGuidString(int length)
        {
            string guidString = Guid.NewGuid().ToString("N");
            // A length above 32 or below 0 throws.
            return guidString.Substring(0, length);
        }
    }
}
