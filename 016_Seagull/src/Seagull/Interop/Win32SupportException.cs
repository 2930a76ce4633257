/*
 * An exception carrying a numeric support error code, with its message chosen by CreateMessage.
 * The message must come from a static method because it is passed to the base constructor before
 * the constructor body runs. Codes with known text get that text, and some also get the number
 * appended. Every other code, including 0, yields only "Error number: N". The nested enum names
 * the codes, but CreateMessage matches integer literals rather than its members.
 */
using System;

namespace Seagull.Interop
{
    public class Win32SupportException : Exception
    {
        /// <summary>
        /// Keeps the raw code passed to the constructor.
        /// </summary>
        private int m_win32SupportError;

        public Win32SupportException(int win32SupportError, Exception inner) : base(Win32SupportException.CreateMessage(win32SupportError), inner)
        {
            this.m_win32SupportError = win32SupportError;
        }

        private static string CreateMessage(int win32SupportError)
        {
            string result;
            // Cases are offset by one. Index 8 matches code 9 (errorBtLocation) and gives "Cannot
            // find Bartender. Error number: 9". Code 0 gives index -1 and falls to the default.
            int index = win32SupportError - 1;
            switch (index)
            {
                // Codes 1, 2, 4 and 5 use fixed text with no number, and code 3 appends it.
                case 0:
                    result = "Access is denied.";
                    break;

                case 1:
                    result = "Bartender is not registered.";
                    break;

                case 2:
                    result = "Incorrect Bartender version. " + ErrorNumberString(win32SupportError);
                    break;

                case 3:
                    result = "User cannot log on.";
                    break;

                case 4:
                    result = "Unknown error.";
                    break;

                case 8:
                    result = "Cannot find Bartender. " + ErrorNumberString(win32SupportError);
                    break;

                case 10:
                    result = "Cannot create process with log on to specified user account. " + ErrorNumberString(win32SupportError);
                    break;

                // Code 13 (errorIncorrectBtWithLogOnVersion) reuses the code 3 text and differs
                // only in the appended number.
                case 12:
                    result = "Incorrect Bartender version. " + ErrorNumberString(win32SupportError);
                    break;

                case 15:
                    result = "Cannot log on with specified user name and password. " + ErrorNumberString(win32SupportError);
                    break;

                case 20:
                    result = "Cannot impersonate specified user. " + ErrorNumberString(win32SupportError);
                    break;

                case 34:
                    result = "Cannot get user account information. " + ErrorNumberString(win32SupportError);
                    break;

                // Codes 40 and 41 map to errorChangeComAccessPermissions and errorNotFinalized in
                // the enum.
                case 39:
                    result = "Cannot change COM access permissions. " + ErrorNumberString(win32SupportError);
                    break;

                case 40:
                    result = "Previous process was not finalized. " + ErrorNumberString(win32SupportError);
                    break;

                // Code 43 is errorCreateProcess. Code 42, errorInitializeSid, has no case and gets
                // only the number.
                case 42:
                    result = "Cannot create process. " + ErrorNumberString(win32SupportError);
                    break;

                default:
                    result = ErrorNumberString(win32SupportError);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Used as the whole message for unmatched codes and as a suffix for most matched ones.
        /// </summary>
        private static string ErrorNumberString(int win32SupportError)
        {
            return "Error number: " + win32SupportError.ToString();
        }

        /// <summary>
        /// Values are declared out of numeric order. CreateMessage relies on the numbers rather
        /// than member order, so renumbering a member changes its message.
        /// </summary>
        public enum Win32SupportErrors
        {
            errorAccessDenied         = 1,
            errorAddAccessAllowedAce  = 33,
            errorAddAce               = 31,
            errorBTNotRegistered      = 2,
            errorBtInterfaceAccess    = 39,
            errorBtLocation           = 9,
            errorChangeComAccessPermissions = 40,
            errorCopySid              = 25,
            errorCoUnmarshalInterface = 12,
            errorCreateEnvironmentBlock = 36,
            errorCreateEvent          = 10,
            errorCreateNamedPipe      = 8,
            errorCreateProcess        = 43,
            errorCreateProcessAsUser  = 22,
            errorCreateProcessWithLogonW = 11,
            errorDuplicateTokenEx     = 37,
            errorGetAce               = 30,
            errorGetAclInformation    = 28,
            errorGetFileVersionInfo   = 15,
            errorGetFileVersionInfoSize = 14,
            errorGetLogonSID          = 38,
            errorGetProcessWindowStation = 17,
            errorGetSecurityDescriptorDacl = 27,
            errorGetTokenInformation  = 23,
            errorGetUserObjectSecurity = 26,
            errorHeapAlloc            = 24,
            errorImpersonateLoggedOnUser = 21,
            errorIncorrectBtVersion   = 3,
            errorIncorrectBtWithLogOnVersion = 13,
            errorInitializeAcl        = 29,
            errorInitializeSecurityDescriptor = 6,
            errorInitializeSid        = 42,
            errorLoadUserProfile      = 34,
            errorLogonFailure         = 4,
            errorLogonUser            = 16,
            errorLookupAccountName    = 35,
            errorNone                 = 0,
            errorNotFinalized         = 41,
            errorOpenDesktop          = 20,
            errorOpenWindowStation    = 18,
            errorSetProcessWindowStation = 19,
            errorSetSecurityDescriptorDacl = 7,
            errorSetUserObjectSecurity = 32,
            errorUnknown              = 5
        }
    }
}
