/*
 * Enumerations for feature-list message targets, message severity and dialog buttons. ButtonType
 * values are single bits, so ContinueCancel and YesNo are bitwise combinations.
 */
using System;

namespace Seagull.License.Edition
{ 
    public enum UpdateFeatureListMessageType { Designer, Administration, Both };
    public enum SeverityType { Information, Warning, Error };

    [Flags]
    public enum ButtonType
    {
        None = 0,
        Close = 1 << 0,
        Continue = 1 << 1,
        Cancel = 1 << 2,
        Yes = 1 << 3,
        No = 1 << 4,
        RunAivationWizard = 1 << 5,

        ContinueCancel = Continue | Cancel,
        YesNo = Yes | No
    }   
}
