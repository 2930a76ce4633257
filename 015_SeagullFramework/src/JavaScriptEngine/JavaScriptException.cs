/*
 * Exception for JavaScript evaluation failures that stores an error-type code and the failing
 * expression. Its Message is built from resource format strings chosen by that code. ErrorCode
 * gives alternative names for the same five numbers. Only the inner-exception constructor passes a
 * message to the base, and the default Message branch appends that text after the general
 * formatted text.
 */
using System;
using Seagull.Framework.Properties;

namespace Seagull.Framework.JavaScriptEngine
{
    public class JavaScriptException : ApplicationException
    {
        #region Internal Types
        public const int ErrorType_ResultIsJavaScriptUndefinedValue = 1;
        public const int ErrorType_ResultIsNotSupportedVariableDataType = 2;
        public const int ErrorType_TargetInvocationError = 3;
        public const int ErrorType_ScriptError = 4;
        public const int ErrorType_GeneralJavaScriptError = 5;

        /// <summary>
        /// The names JavaScriptEngine throws with, on the codes above.
        /// </summary>
        public static class ErrorCode
        {
            /// <summary>
            /// Each alias equals the ErrorType constant it is assigned, so either name can be
            /// compared with ErrorType.
            /// </summary>
            public const int ScriptMissingReturnValue = ErrorType_ResultIsJavaScriptUndefinedValue;
            public const int ScriptInvalidReturnValue = ErrorType_ResultIsNotSupportedVariableDataType;
            public const int HostCodeExecutionFailed = ErrorType_TargetInvocationError;
            public const int ScriptExecutionFailed = ErrorType_ScriptError;
            public const int ScriptEvaluationFailed = ErrorType_GeneralJavaScriptError;
        }
        #endregion

        #region 属性
        public int ErrorType { get; private set; }
        public string Expression { get; private set; }
        #endregion

        #region Constructors
        public JavaScriptException(int errorType, string expression)
        {
            ErrorType = errorType;
            Expression = expression;
        }

        public JavaScriptException(int errorType, string expression, Exception innerException)
            : base((innerException != null ? innerException.Message : ""), innerException)
        {
            ErrorType = errorType;
            Expression = expression;
        }
        #endregion

        #region Overrides
        public override string Message
        {
            get
            {
                // Types 1 and 2 use their own formats with only the expression; every other code,
                // including unknown ones, falls to the general format.
                switch (this.ErrorType)
                {
                    case ErrorType_ResultIsJavaScriptUndefinedValue:
                        return string.Format(Resources.Msg_JavaScriptException_ResultIsJavaScriptUndefinedValue, this.Expression);
                    case ErrorType_ResultIsNotSupportedVariableDataType:
                        return string.Format(Resources.Msg_JavaScriptException_ResultIsNotSupportedVariableDataType, this.Expression);
                    default:
                        string msg = base.Message;
                        System.Text.StringBuilder strBld = new System.Text.StringBuilder();
                        strBld.AppendFormat(Resources.Msg_JavaScriptException_GeneralEvaluationError, this.Expression);
                        // Example: type 4 with an inner message of "x is not defined" yields the
                        // general text, a space, then "x is not defined"; an empty base message
                        // adds nothing.
                        if (!String.IsNullOrEmpty(msg))
                        {
                            strBld.Append(' ').Append(msg);
                        }
                        return strBld.ToString();
                }
            }
        }
        #endregion
    }
}
