namespace TellaVio.Entities.Exceptions
{
    /// <summary>
    /// A licence limit was reached (the web API returns it with status 403).
    /// </summary>
    public class TellaVioLicenseException : TellaVioException
    {
        public TellaVioLicenseException(string message) : base(message)
        {
        }
    }
}
