using System.Text.RegularExpressions;

namespace Seagull.Framework.Utility
{
    public static class DatabaseNameValidator
    {
        /// <summary>
        /// This is the regex-escaped character-class fragment, not the plain characters.
        /// </summary>
        public static string ValidSpecialChars
        {
            get
            {
                return _validSpecialChars;
            }
        }

        /// <summary>
        /// Valid means 0 to 123 characters of \w or $#_-+!%&amp;@ with no "##", "@@" or "__":
        /// "Lab#1" passes, "Lab##1" fails, empty passes, null throws.
        /// </summary>
        public static bool IsValid(string databaseName)
        {
            return _validDBFormatExpression.IsMatch(databaseName)
                   && !_invalidDBNameFormatExpression.IsMatch(databaseName);
        }

        // "w" is alphanumeric (and underscore, '_'), e.g. [a-zA-Z0-9_] is the same as \w
        // All special characters must be preceded with a backslash for regular expression
        // purposes even if they do not require a backslash in the character set.

        //Special characters '#' and '@' impose a further restriction: that they must not be used in consecutive order

        private static readonly string _validSpecialChars = "\\$\\#_\\-\\+\\!\\%\\&\\@";

        /// <summary>
        /// \w here includes Unicode letters and digits, not only ASCII.
        /// </summary>
        private static readonly Regex
            _validDBFormatExpression = new Regex("^[\\w" + _validSpecialChars + "]{0,123}$");

        private static readonly Regex
            _invalidDBNameFormatExpression = new Regex("\\#{2}|\\@{2}|_{2}");
    }
}
