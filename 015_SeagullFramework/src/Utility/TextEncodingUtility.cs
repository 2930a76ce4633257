/*
 * Finds how many leading bytes of a buffer end on a whole character in a given encoding, so text
 * can be cut without splitting a character. Each character's byte length comes from a fixed width,
 * the UTF-8 lead-byte pattern, or the Windows lead-byte test for DBCS code pages.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Seagull.Framework.Utility
{
    public static class TextEncodingUtility
    {
        // This method is NECESSARY to support all versions of windows XP.
        // http://msdn.microsoft.com/de-de/library/windows/desktop/dd318073(v=vs.85).aspx
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool IsDBCSLeadByteEx(uint codePage, byte bTestChar);

        /// <summary>
        /// Reads the character length from the high bits of a UTF-8 lead byte, e.g. 0xE2 &amp; 0xF0
        /// = 0xE0 gives 3. A continuation byte (10xxxxxx) counts as 1, so a scan that starts
        /// mid-character moves forward one byte at a time. 0xFE and 0xFF return 7.
        /// </summary>
        public static int UTF8GetCharBytesCount(byte theByte)
        {
            if ((theByte & 0xC0) == 0x80)
            {
                return 1;
            }
            if ((theByte & 0x80) == 0x00)
            {
                return 1;
            }
            if ((theByte & 0xE0) == 0xC0)
            {
                return 2;
            }
            if ((theByte & 0xF0) == 0xE0)
            {
                return 3;
            }
            if ((theByte & 0xF8) == 0xF0)
            {
                return 4;
            }
            if ((theByte & 0xFC) == 0xF8)
            {
                return 5;
            }
            if ((theByte & 0xFE) == 0xFC)
            {
                return 6;
            }
            return 7;
        }

        /// <summary>
        /// Returns the available bytes (out of total) that are considered encodable given the encoding provided.
        /// </summary>
        public static int CountAvailableEncodingBytes(Encoding encoding, byte[] bytes, int totalBytes)
        {
            // For null, single-byte and UTF-7 encodings the whole count is returned without
            // scanning.
            if (encoding == null || encoding.IsSingleByte || encoding == Encoding.UTF7)
            {
                return totalBytes;
            }

            int lastValidByte = 0;
            // The loop only reads bytes[i] while i < totalBytes, so the buffer must hold at least
            // totalBytes bytes.
            for (int i = 0; i < totalBytes; )
            {
                int bytesInChar = 0;
                // Branches match on code page, so any instance of these encodings is recognised;
                // other encodings reach the code-page test.
                if (encoding.CodePage == Encoding.UTF32.CodePage)
                {
                    bytesInChar = 4;
                }
                else if (encoding.CodePage == Encoding.Unicode.CodePage || encoding.CodePage == Encoding.BigEndianUnicode.CodePage)
                {
                    bytesInChar = 2;
                }
                else if (encoding.CodePage == Encoding.UTF8.CodePage)
                {
                    bytesInChar = UTF8GetCharBytesCount(bytes[i]);
                }
                else
                {
                    bytesInChar = IsDBCSLeadByteEx(Convert.ToUInt32(encoding.CodePage), bytes[i]) ? 2 : 1;
                }

                i = i + bytesInChar;
                // A character that runs past totalBytes is not counted. For UTF-8 bytes 41 E2 82
                // AC with totalBytes 3, i moves to 1 and then to 4, so the result is 1. For UTF-16
                // with 5 bytes the result is 4.
                if (i <= totalBytes)
                {
                    lastValidByte = i;
                }
            }
            return lastValidByte;
        }
    }
}
