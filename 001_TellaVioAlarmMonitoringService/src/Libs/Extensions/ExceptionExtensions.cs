using System;
using System.Text;

namespace TellaVio.AlarmMonitoringService.Libs.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message of the exception and of each inner exception, outermost first, joined by
        /// " ---> ".
        /// </summary>
        public static string FullMessage(this Exception exception)
        {
            var message = new StringBuilder();
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (message.Length > 0)
                {
                    message.Append(" ---> ");
                }
                message.Append(e.GetType().Name).Append(": ").Append(e.Message);
            }
            return message.ToString();
        }
    }
}
