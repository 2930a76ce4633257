namespace Seagull.Framework.Logging
{
   using System.Collections.Generic;
   using System.Diagnostics.CodeAnalysis;

   using global::NLog.Filters;
   using global::NLog.Targets;

   /// <summary>
   /// Generic logger target class
   /// </summary>
   public abstract class LoggerTarget
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="LoggerTarget"/> class.
      /// </summary>
      [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames",
         MessageId = "string",
         Justification = "Documented.")]
      public LoggerTarget()
      {
         // Defaults give an unnamed target that listens to every logger, writes only the rendered
         // message text, and accepts Warning and above.
         Name = string.Empty;
         // The asterisk is an NLog logger name pattern that matches all loggers.
         LoggerName = "*";
         Layout = @"${message}";
         // Info and Trace messages reach this target only if a subclass or caller lowers the
         // threshold.
         LowestLogLevel = LogLevel.Warning;
         // Starts false so the target is configured once; the flag is internal and is set by other
         // framework code, not here.
         IsInitialized = false;
         // Asynchronous by default, so writes do not block the caller.
         Asynchronous = true;
      }

      /// <summary>
      /// Gets or sets the name of the target.
      /// </summary>
      /// <value>The name of the target.</value>
      public string Name { get; set; }

      /// <summary>
      /// Gets or sets the name of the logger.
      /// </summary>
      /// <value>The name of the logger.</value>
      public string LoggerName { get; set; }

      /// <summary>
      /// Gets or sets the log message layout.
      /// Uses NLog layout rendering
      /// </summary>
      /// <value>The layout.</value>
      public string Layout { get; set; }

      /// <summary>
      /// Gets or sets the lowest log level to log to this target.
      /// </summary>
      /// <value>The lowest log level.</value>
      public LogLevel LowestLogLevel { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether this <see cref="LoggerTarget"/> is asynchronous.
      /// Wraps the target with a NLog.Targets.AsyncTargetWrapper
      /// </summary>
      /// <value><c>true</c> if asynchronous; otherwise, <c>false</c>.</value>
      public bool Asynchronous { get; set; }

      [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames",
         MessageId = "bool",
         Justification = "This class is not the same as System.Int.")]
      internal bool IsInitialized { get; set; }

      /// <summary>
      /// Creates a log target for NLog backend.
      /// </summary>
      /// <returns></returns>
      public abstract Target CreateTarget();

      /// <summary>
      /// Creates log filters for NLog backend.
      /// Override to use filters.
      /// </summary>
      /// <returns></returns>
      public virtual IList<Filter> CreateFilters()
      {
         // The default is an empty list, meaning no filtering; a new list is returned on each
         // call, so callers may add to it.
         return new List<Filter>();
      }
   }
}
