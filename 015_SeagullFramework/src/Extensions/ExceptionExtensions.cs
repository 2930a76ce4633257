/*
 * Joins an exception chain's messages into one space-separated string and checks an IOException's
 * HRESULT for given Win32 error codes. The AggregateException overload flattens nested aggregates
 * first, then runs each inner exception through the single-exception overload.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Seagull.Framework.Extensions
{
    public static class ExceptionExtensions
    {
        public static string FlattenMessage(this Exception obj)
        {
            Exception ex = obj;
            var sb = new StringBuilder(obj.Message);
            while (ex.InnerException != null)
            {
                string s = ex.InnerException.Message;

                // This compares against all the text built so far, not just the last message:
                // outer "A" with inner "A" gives "A", but "A", "B", "B" gives "A B B".
                if (sb.ToString() != s)
                {
                    sb.Append(" ");
                    sb.Append(s);
                }

                ex = ex.InnerException;
            }

            return sb.ToString();
        }

        public static string FlattenMessage(this AggregateException ae)
        {
            var sb = new StringBuilder();

            foreach (var exception in ae.Flatten().InnerExceptions)
            {
                if (sb.Length > 0) sb.Append(" ");
                sb.Append(exception.FlattenMessage());
            }

            return sb.ToString();
        }

        public static bool IsFileLockedOut(this IOException ioException)
        {
            // Masking with (1 << 16) - 1, that is 0xFFFF, keeps the low 16 bits of the HRESULT,
            // which is where a Win32-derived HRESULT holds its error code.
            int errorCode = Marshal.GetHRForException(ioException) & ((1 << 16) - 1);
            return errorCode == 32 || errorCode == 33;
        }

        public static bool FileExists(this IOException ioException)
        {
            int errorCode = Marshal.GetHRForException(ioException) & ((1 << 16) - 1);
            return errorCode == 80;
        }
    }
}
