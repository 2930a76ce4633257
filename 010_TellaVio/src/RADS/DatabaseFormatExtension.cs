/*
 * Maps a null string to DBNull.Value for database use; any other string, including an empty one,
 * is returned unchanged.
 */
using System;

namespace TellaVio.RADS
{
    public static class DatabaseFormatExtension
    {
        public static object ToDbValue(this string strVal)
        {
            if (strVal == null)
            {
                return DBNull.Value;
            }
            return strVal;
        }
    }
}
