namespace Seagull.Framework.Logging
{
   /// <summary>
   /// Severity of a log message, lowest first; LoggerConfiguration.ToNLogLevel maps it to NLog.
   /// </summary>
   public enum LogLevel
   {
      Trace,
      Info,
      Warning,
      Error
   }
}
