/*
 * Carries the Sysuser for whom a verification code is being requested.
 */
using TellaVio.Entities;

namespace TellaVio.Web.Libs.Messages;

public class VerificationCodeRequestMessage
{
    public VerificationCodeRequestMessage(Sysuser sysuser)
    {
        Sysuser = sysuser;
    }

    public Sysuser Sysuser { get; }
}
