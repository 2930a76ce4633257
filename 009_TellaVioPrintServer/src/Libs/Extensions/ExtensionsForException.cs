using System;
using System.Text;

namespace TellaVio.PrintServer.Libs.Extensions
{
    public static class ExtensionsForException
    {
        /// <summary>
        /// The exception's message followed by the message of each inner exception.
        /// </summary>
        public static string FullMessage(this Exception ex)
        {
            var sb = new StringBuilder();
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" --> ");
                }
                sb.Append(e.GetType().Name).Append(": ").Append(e.Message);
            }
            return sb.ToString();
        }
    }
}
