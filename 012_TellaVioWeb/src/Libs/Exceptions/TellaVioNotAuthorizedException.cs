using System;

namespace TellaVio.Web.Libs.Exceptions
{
    /// <summary>
    /// The caller may not do what it asked; ApiExceptionFilter answers it with 401.
    /// </summary>
    public class TellaVioNotAuthorizedException : Exception
    {
        public TellaVioNotAuthorizedException(string message) : base(message)
        {
        }
    }
}
