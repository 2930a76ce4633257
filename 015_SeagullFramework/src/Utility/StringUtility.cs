/*
 * Mostly stateless string helpers, many written as extension methods, for comparing, hashing,
 * pattern conversion, trimming, decoding and naming. The only shared state is _btName, a product
 * name read from oem.ini beside the executable when first needed and reused by later
 * FormatStringForOEMString calls.
 */
using Seagull.Framework.Properties;
using Seagull.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Seagull.Framework.Utility
{
    using IO = global::System.IO;

    public static class StringUtility
    {
        /// <summary>
        /// The cached value substituted for [[BtName]]; it stays empty until first needed.
        /// </summary>
        private static string _btName = string.Empty;

        #region Public Methods

        public static bool EqualInvariantCultureIgnoreCase(this string string1, string string2)
        {
            // string.Compare treats two nulls as equal and null as less than any string, so the
            // only null case that returns true is null against null.
            return string.Compare(string1, string2, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        public static int CalcHashCode(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }

            // Unlike string.GetHashCode, the value depends only on the UTF-8 bytes, so it stays
            // the same across processes.
            using (SHA1 sha1 = System.Security.Cryptography.SHA1.Create())
            {
                byte[] toHash = System.Text.Encoding.UTF8.GetBytes(str);
                byte[] hashedBytes = sha1.ComputeHash(toHash);
                // The first four digest bytes become the result, read in machine byte order.
                return BitConverter.ToInt32(hashedBytes, 0);
            }
        }

        public static string FormatStringForOEMString(string formatString)
        {
            // This quick test lets strings without the marker skip both the regex and the file
            // read.
            if (formatString.Contains("[["))
            {
                Regex re = new Regex(@"\[\[BtName\]\]");
                
                // oem.ini is read only while no name is cached; the resource default applies when
                // the file gives nothing.
                if (string.IsNullOrEmpty(_btName))
                {
                    string exePath = Application.ExecutablePath;
                    string configDir = System.IO.Path.GetDirectoryName(exePath);
                    string oemPath = System.IO.Path.Combine(configDir, "oem.ini");
                    IniFile rwini = new IniFile(oemPath);                    
                    _btName = rwini.ReadValue("OEM Information", "BtName");
                    if (String.IsNullOrEmpty(_btName))
                        _btName = Resources.DefaultBtName;
                }
                // Every [[BtName]] is replaced; other [[...]] markers are left as they are.
                return re.Replace(formatString, _btName);
            }
            return formatString;
        }

        public static string ReplaceHexDelimiter(this string sUnicode, char fromChar, char toChar)
        {
            int i = 0;
            char[] buffer2 = sUnicode.ToCharArray();
            // The loop stops while six characters remain, so i + 5 stays in range; a match skips
            // all six of its characters.
            while (i < (sUnicode.Length - 5))
            {
                if (((sUnicode[i] == '\\') && (sUnicode[i + 1] == fromChar)) && (((Uri.IsHexDigit(sUnicode[i + 2]) && Uri.IsHexDigit(sUnicode[i + 3])) && Uri.IsHexDigit(sUnicode[i + 4])) && Uri.IsHexDigit(sUnicode[i + 5])))
                {
                    buffer2[i + 1] = toChar;
                    i += 6;
                    continue;
                }
                i++;
            }
            return new string(buffer2);
        }

        public static string WildcardToRegexPattern(string wildcard)
        {
            if (!string.IsNullOrEmpty(wildcard))
            {
                // Escapes first, then turns the escaped * and ? back into .* and ., anchored to
                // the whole input, e.g. "*.txt" gives "^.*\.txt$".
                return ("^" + Regex.Escape(wildcard).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");
            }
            // Null or empty input gives an empty pattern, which Regex matches against any input.
            return "";
        }

        /// <summary>
        /// Shared compiled instance; each run of whitespace is removed in one replacement.
        /// </summary>
        private static readonly Regex _removeWhitespace = new Regex(@"\s+", RegexOptions.Compiled);

        /// <summary>
        /// Removes all whitespace characters, e.g.
        /// \r = carriage return
        /// \n = newline
        /// \v = vertical tab
        /// \t = horizontal tab
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string RemoveWhitespace(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            return _removeWhitespace.Replace(s, string.Empty);
        }

        public static string RemoveEnclosingChars(this string value, char enclosingChar)
        {
            // Requiring a length of at least 2 keeps a lone enclosing char; whitespace-only input
            // is returned as is. For example, "abc" wrapped in double quotes with '"' gives abc.
            if (!string.IsNullOrWhiteSpace(value) && value.Length >= 2 && value[0] == enclosingChar && value[value.Length - 1] == enclosingChar)
                return value.Substring(1, value.Length - 2);

            return value;
        }

        public static string AddEnclosingChars(this string value, char enclosingChar, bool checkIfAlreadyEnclosed = false)
        {
            // Null is treated as empty, so the result is just the two enclosing chars.
            if (value == null)
                value = string.Empty;

            // With the check on, a value that is already wrapped is not wrapped again.
            if (checkIfAlreadyEnclosed && value.Length >= 2 && value[0] == enclosingChar && value[value.Length - 1] == enclosingChar)
                return value;

            return string.Format("{0}{1}{0}", enclosingChar, value);
        }

        #region Encoding Utils

        public static string Decode(byte[] data, int codePage)
        {
            if (data == null)
                return null;

            try
            {
                // ExceptionFallback makes invalid byte sequences throw, and the outer catch turns
                // that into a null result; an unknown code page ends there too.
                Encoding encoding = Encoding.GetEncoding(codePage, EncoderFallback.ReplacementFallback, DecoderFallback.ExceptionFallback);
                if (encoding != null)
                {
                    try
                    {
                        byte[] preAmble = encoding.GetPreamble();
                        // A leading byte-order mark equal to the encoding's preamble is dropped
                        // before decoding.
                        if (preAmble != null &&
                            preAmble.Length > 0 &&
                            preAmble.Length <= data.Length &&
                            preAmble.SequenceEqual(data.Take(preAmble.Length)))
                        {                            
                            return encoding.GetString(new List<byte>(data).GetRange(preAmble.Length, data.Length - preAmble.Length).ToArray());
                        }
                    }
                    catch {}
                    // Reached when there is no preamble, or after the preamble path threw; a throw
                    // here goes to the outer catch.
                    return encoding.GetString(data);
                }
            }
            catch {}
            return null;
        }

        #endregion

        public static string ComputeHash(string stringIn)
        {
            if (stringIn == null)
                return String.Empty;

            var hashAlgorithm = SHA1.Create();
            // The result is 40 uppercase hex digits, with BitConverter's dashes removed.
            return BitConverter.ToString(hashAlgorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(stringIn))).Replace("-", String.Empty);
        }

        /// <summary>
        /// GetNextSerializedName("Analyte - 1", n => !Analytes.Any(item => item["Name"] == n), "{0} - {1}");
        /// </summary>
        /// <param name="nameIn"></param>
        /// <param name="nameValidator">Returns true when the name can be used</param>
        /// <returns></returns>
        public static string GetNextSerializedName(string nameIn, Func<string, bool> nameValidator, string format = "{0}{1}")
        {
            // Empty names or formats are returned without asking the validator.
            if (string.IsNullOrEmpty(nameIn) || string.IsNullOrEmpty(format))
                return nameIn;

            // Repeats until the validator accepts, raising the trailing number on each pass.
            while (!nameValidator(nameIn))
            {
                var resultName = nameIn; var nameIndex = 0;
                // Trailing digits are split off and parsed; with none, the index starts at 0, so
                // "Label" becomes "Label1", then "Label2".
                var nameMatch = Regex.Match(nameIn, @"([0-9]+)$");
                if (nameMatch.Success)
                {
                    resultName = nameIn.Substring(0, nameMatch.Index);
                    nameIndex = int.Parse(nameMatch.Value);
                    var nameStart = format.IndexOf("{0}", StringComparison.Ordinal);
                    var indexStart = format.IndexOf("{1}", StringComparison.Ordinal);
                    // The text between {0} and {1} in the format is the separator, and it is cut
                    // from the base so it is not doubled. For example, "Analyte - 1" with "{0} -
                    // {1}" gives the base "Analyte" and then "Analyte - 2".
                    if (nameStart >= 0 && indexStart > nameStart + 3)
                    {
                        var separator = format.Substring(nameStart + 3, indexStart - nameStart - 3);
                        if (resultName.EndsWith(separator, StringComparison.Ordinal))
                            resultName = resultName.Substring(0, resultName.Length - separator.Length);
                    }
                }
                // The pre-increment makes the new index one past the parsed one.
                nameIn = string.Format(format, resultName, ++nameIndex);
            }
            return nameIn;
        }

        #endregion
    }
}
