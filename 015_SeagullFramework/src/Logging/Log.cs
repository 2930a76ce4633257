namespace Seagull.Framework.Logging
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Diagnostics;
   using System.Diagnostics.CodeAnalysis;
   using System.Linq;
   using System.Runtime.CompilerServices;

   using global::NLog;
   using global::NLog.Config;

   /// <summary>
   /// Wrapper around NLog with extensions.
   /// Support for architecture independent logs.
   /// </summary>
   /// <seealso cref="LoggerConfiguration"/>
   public class Log
   {
      /// <summary>
      /// The _logger
      /// </summary>
      private Logger _logger;

      /// <summary>
      /// The _logger name
      /// </summary>
      private string _loggerName;

      /// <summary>
      /// Checks if NLog logging is enabled
      /// </summary>
      /// <returns><c>true</c> if NLog configuration is setup correctly and logging is enabled, otherwise <c>false</c>.</returns>
      public bool IsLoggingEnabled()
      {
         // Checks the configuration first, so the call returns false instead of failing when no
         // NLog configuration has been loaded.
         return (LogManager.Configuration != null) && LogManager.IsLoggingEnabled();
      }

      /// <summary>
      /// Used to log information that is useful in deep tracing of the application.
      /// When debugging the program and you want to log more details (such as messages between modules) use Trace.
      /// Functionality is a bit different than the original debug(),  Use DebugWrite() if you want to replicate original exactly.
      /// </summary>
      /// <param name="message">The message format string.</param>
      /// <param name="args">The message list of arguments.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Trace(string message, params object[] args)
      {
         WriteMessageInternal(LogLevel.Trace, 0, message, _defaults, args);
      }

      /// <summary>
      /// Used to log information that is useful in deep tracing of the application.
      /// When debugging the program and you want to log more details (such as messages between modules) use Trace.
      /// Functionality is a bit different than the original debug(),  Use DebugWrite() if you want to replicate original exactly.
      /// </summary>
      /// <param name="messageNumber">The message number for cross-error searching.</param>
      /// <param name="message">The message format string.</param>
      /// <param name="args">The message list of arguments.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Trace(int messageNumber, string message, params object[] args)
      {
         WriteMessageInternal(LogLevel.Trace, messageNumber, message, _defaults, args);
      }

      /// <summary>
      /// Log informational messages that highlight the progress of the application at coarse-grained level
      /// </summary>
      /// <param name="message">The message format string.</param>
      /// <param name="args">The message list of arguments.</param>
      [SuppressMessage("Seagull.FxCop", "SG0103:StringsShouldBeLocalizable", MessageId = "2",
         Justification = "Documented.")]
      [SuppressMessage("Seagull.FxCop", "SG0103:StringsShouldBeLocalizable", MessageId = "0",
         Justification = "Documented.")]
      [MethodImpl(MethodImplOptions.NoInlining)]
      [Localizable(false)]
      public void Info(string message, params object[] args)
      {
         WriteMessageInternal(LogLevel.Info, 0, message, _defaults, args);
      }

      /// <summary>
      /// Log informational messages that highlight the progress of the application at coarse-grained level
      /// </summary>
      /// <param name="messageNumber">The message number for cross-error searching.</param>
      /// <param name="message">The message format string.</param>
      /// <param name="args">The message list of arguments.</param>
      [SuppressMessage("Seagull.FxCop", "SG0103:StringsShouldBeLocalizable", MessageId = "2",
         Justification = "Documented.")]
      [SuppressMessage("Seagull.FxCop", "SG0103:StringsShouldBeLocalizable", MessageId = "0",
         Justification = "Documented.")]
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Info(int messageNumber, string message, params object[] args)
      {
         WriteMessageInternal(LogLevel.Info, messageNumber, message, _defaults, args);
      }

      /// <summary>
      /// Log potentially harmful situations that are not immediate errors
      /// </summary>
      /// <param name="message">The message format string.</param>
      /// <param name="args">The message list of arguments.</param>
      [SuppressMessage("Seagull.FxCop", "SG0103:StringsShouldBeLocalizable", MessageId = "2",
         Justification = "Documented.")]
      [SuppressMessage("Seagull.FxCop", "SG0103:StringsShouldBeLocalizable", MessageId = "0",
         Justification = "Documented.")]
      [MethodImpl(MethodImplOptions.NoInlining)]
      [Localizable(false)]
      public void Warning(string message, params object[] args)
      {
         WriteMessageInternal(LogLevel.Warning, 0, message, _defaults, args);
      }

      /// <summary>
      /// Log potentially harmful situations that are not immediate errors.
      /// </summary>
      /// <param name="messageNumber">The message number for cross-error searching.</param>
      /// <param name="message">The message format string.</param>
      /// <param name="args">The message list of arguments.</param>
      [SuppressMessage("Seagull.FxCop", "SG0103:StringsShouldBeLocalizable", MessageId = "2",
         Justification = "Documented.")]
      [SuppressMessage("Seagull.FxCop", "SG0103:StringsShouldBeLocalizable", MessageId = "0",
         Justification = "Documented.")]
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Warning(int messageNumber, string message, params object[] args)
      {
         WriteMessageInternal(LogLevel.Warning, messageNumber, message, _defaults, args);
      }

      /// <summary>
      /// Log error events.
      /// </summary>
      /// <param name="message">The message format string.</param>
      /// <param name="args">The message list of arguments.</param>
      [SuppressMessage("Seagull.FxCop", "SG0103:StringsShouldBeLocalizable", MessageId = "2",
         Justification = "Documented.")]
      [SuppressMessage("Seagull.FxCop", "SG0103:StringsShouldBeLocalizable", MessageId = "0",
         Justification = "Documented.")]
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Error(string message, params object[] args)
      {
         WriteMessageInternal(LogLevel.Error, 0, message, _defaults, args);
      }

      /// <summary>
      /// Log error events.
      /// </summary>
      /// <param name="messageNumber">The message number for cross-error searching.</param>
      /// <param name="message">The message format string.</param>
      /// <param name="args">The message list of arguments.</param>
      [SuppressMessage("Seagull.FxCop", "SG0103:StringsShouldBeLocalizable", MessageId = "2",
         Justification = "Documented.")]
      [SuppressMessage("Seagull.FxCop", "SG0103:StringsShouldBeLocalizable", MessageId = "0",
         Justification = "Documented.")]
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Error(int messageNumber, string message, params object[] args)
      {
         WriteMessageInternal(LogLevel.Error, messageNumber, message, _defaults, args);
      }

      /// <summary>
      /// Debug-only logging.
      /// Logs to backends only if compiled as DEBUG (not RELEASE).
      /// Specify logLevel to emulate log level from NLog.
      /// </summary>
      /// <param name="logLevel">LogLevel value.</param>
      /// <param name="message">The message format string.</param>
      /// <param name="args">The message list of arguments.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      [Conditional("DEBUG")]
      public void DebugWrite(LogLevel logLevel, string message, params object[] args)
      {
         // Debug builds only; with the Conditional attribute, calls from release builds are
         // removed at compile time, including the evaluation of their arguments.
         WriteMessageInternal(logLevel, 0, message, _defaults, args);
      }

      /// <summary>
      /// Assert logger.
      /// Logs an error to NLog including the call site.
      /// </summary>
      /// <param name="message">The message.</param>
      /// <param name="args">The arguments.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Assert(string message, params object[] args)
      {
         // Unlike Error, this always records the call site, whatever the level.
         WriteMessageInternal(LogLevel.Error, 0, message, new LogOptions { ForceLoggerCallSite = true }, args);
      }

      /// <summary>
      /// Assert logger.
      /// Logs an error to NLog including the call site if the condition is false.
      /// </summary>
      /// <param name="condition">if set to <c>true</c> [condition].</param>
      /// <param name="message">The message.</param>
      /// <param name="args">The arguments.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethodsCA1062",
         Justification = "Message is optional.")]
      public void Assert(bool condition, string message, params object[] args)
      {
         if (!condition)
         {
            // A true condition logs nothing and evaluates nothing further.
            WriteMessageInternal(LogLevel.Error, 0, message, new LogOptions { ForceLoggerCallSite = true }, args);
         }
      }

      /// <summary>
      /// Logs with string.Format.
      /// Informational logging. Use this instead of using NLog based Write functions.
      /// </summary>
      /// <param name="logLevel">LogLevel value.</param>
      /// <param name="message">The message format string.</param>
      /// <param name="args">The message list of arguments.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Write(LogLevel logLevel, string message, params object[] args)
      {
         WriteMessageInternal(logLevel, 0, message, _defaults, args);
      }

      /// <summary>
      /// Logs with string.Format.
      /// Informational logging. Use this instead of using NLog based Write functions.
      /// </summary>
      /// <param name="logLevel">LogLevel value.</param>
      /// <param name="messageNumber">The message number for cross-error searching.</param>
      /// <param name="message">The message format string.</param>
      /// <param name="args">The message list of arguments.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Write(LogLevel logLevel, int messageNumber, string message, params object[] args)
      {
         WriteMessageInternal(logLevel, messageNumber, message, _defaults, args);
      }

      /// <summary>
      /// Logs with string.Format and sets parameters.
      /// Informational logging. Use this instead of using NLog based Write functions.
      /// </summary>
      /// <param name="logLevel">LogLevel value.</param>
      /// <param name="parameters">The dictionary of parameters.</param>
      /// <param name="message">The message format string.</param>
      /// <param name="args">The message list of arguments.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethodsCA1062",
         Justification = "Not a main use case to set a null dictionary.")]
      public void Write(LogLevel logLevel, Dictionary<string, object> parameters, string message, params object[] args)
      {
         // A new options object keeps StackLevels at 3, which is still correct because both Write
         // overloads call WriteMessageInternal directly.
         WriteMessageInternal(logLevel, 0, message, new LogOptions { Parameters = parameters }, args);
      }

      /// <summary>
      /// Logs with string.Format and sets parameters.
      /// Informational logging. Use this instead of using NLog based Write functions.
      /// </summary>
      /// <param name="logLevel">LogLevel value.</param>
      /// <param name="messageNumber">The message number for cross-error searching.</param>
      /// <param name="parameters">The dictionary of parameters.</param>
      /// <param name="message">The message format string.</param>
      /// <param name="args">The message list of arguments.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethodsCA1062",
         Justification = "Not a main use case to set a null dictionary.")]
      public void Write(LogLevel logLevel, int messageNumber, Dictionary<string, object> parameters, string message,
         params object[] args)
      {
         WriteMessageInternal(logLevel, messageNumber, message, new LogOptions { Parameters = parameters }, args);
      }

      /// <summary>
      /// Logs with string.Format and NLog parameters.
      /// </summary>
      /// <param name="logLevel">The logLevel.</param>
      /// <param name="messageNumber">The message number for cross-error searching.</param>
      /// <param name="message">The message.</param>
      /// <param name="options">The options.</param>
      /// <param name="args">The arguments.</param>
      [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethodsCA1062", MessageId = "4",
         Justification = "Passing the message directly, expecting null.")]
      [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethodsCA1062", MessageId = "5",
         Justification = "Not void.")]
      private void WriteMessageInternal(LogLevel logLevel, int messageNumber, string message, LogOptions options,
         params object[] args)
      {
         if (!IsLoggingEnabled())
         {
            return;
         }

         // Converts the wrapper's level to NLog's level; the conversion lives in
         // LoggerConfiguration.
         global::NLog.LogLevel nLogLevel = LoggerConfiguration.ToNLogLevel(logLevel);

         // cache logger by type
         if (_logger == null)
         {
            // The logger is created lazily, and only once some rule accepts this level, so early
            // calls made before any rule is enabled leave _logger null and are retried on the next
            // call.
            var enabled = LogManager.Configuration.LoggingRules.Any(rule => rule.IsLoggingEnabledForLevel(nLogLevel));
            if (!enabled)
            {
               return;
            }

            // StackLevels of 3 skips GetLoggerName, WriteMessageInternal and the public wrapper,
            // which names the logger after the caller's type. A new public method must call
            // WriteMessageInternal directly, with no intermediate call, or the name shifts;
            // NoInlining on the wrappers keeps that frame count stable.
            _loggerName = GetLoggerName(options.StackLevels);
            // The name is fixed by the first call that gets this far, so one Log instance shared
            // by several types logs every message under the first caller's type.
            _logger = LogManager.GetLogger(_loggerName);
         }

         // Drops the message unless some rule matches this logger's name, even when another rule
         // would accept the level.
         bool logEnabled = LogManager.Configuration.LoggingRules.Any(rule => rule.NameMatches(_loggerName));

         if (!logEnabled)
         {
            return;
         }

         if (!_logger.IsEnabled(nLogLevel))
         {
            return;
         }

         // The message and args go to NLog unformatted, so formatting only happens for messages
         // that pass every check above.
         var info = new LogEventInfo(nLogLevel, _loggerName, null, message, args);

         // Pass log specific parameters
         info.Properties["Source"] = _loggerName;
         // Local time in ticks, taken when the call is made rather than when an asynchronous
         // target writes the entry.
         info.Properties["MessageTimestampTicks"] = DateTime.Now.Ticks;

         // A message number of 0 means no number, so it is left out of the properties.
         if (messageNumber != 0)
         {
            info.Properties["MessageNumber"] = messageNumber.ToString();
         }

         // Pass user specific parameters
         if (options.Parameters != null)
         {
            foreach (var param in options.Parameters)
            {
               // User parameters are applied after Source and MessageTimestampTicks, so a key with
               // the same name overwrites those values.
               info.Properties[param.Key] = param.Value;
            }
         }

         // Only capture call site when tracing or forced.
         if (logLevel == LogLevel.Trace || options.ForceLoggerCallSite)
         {
            // Uses the same frame depth as GetLoggerName, so the recorded call site is the line in
            // the caller, not inside this class.
            info.Properties["LoggerCallSite"] = GetStackMethodNameAndLine(options.StackLevels);
         }

         _logger.Log(info);
      }

      /// <summary>
      /// Gets the stack method name and line.
      /// </summary>
      /// <param name="methodsToSkip">The methods to skip.</param>
      /// <returns>The method name and line</returns>
      private static string GetStackMethodNameAndLine(int methodsToSkip)
      {
         const bool NEED_FILE_INFO = true;

         // File and line details appear in the output only when symbol files are available.
         var stackFrame = new StackFrame(methodsToSkip, NEED_FILE_INFO);
         var stackTrace = new StackTrace(stackFrame);

         return stackTrace.ToString();
      }

      /// <summary>
      /// Gets the name of the logger.
      /// </summary>
      /// <param name="methodsToSkip">The methods to skip.</param>
      /// <returns>The logger name</returns>
      [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethodsCA1062",
         Justification = "Defaults, so null test is unnecessary.")]
      private static string GetLoggerName(int methodsToSkip)
      {
         const bool NEED_FILE_INFO = true;

         var stackFrame = new StackFrame(methodsToSkip, NEED_FILE_INFO);
         var stackTrace = new StackTrace(stackFrame);

         var mb = stackFrame.GetMethod();
         var declType = mb.DeclaringType;

         if (declType == null)
         {
            // DeclaringType can be null, for example for a global method, and then the method name
            // is used as the logger name.
            return mb.Name;
         }

         return declType.FullName;
      }

      /// <summary>
      /// Debugs the break.
      /// </summary>
      [Conditional("DEBUG")]
      private void DebugBreak()
      {
         if (Debugger.IsAttached)
         {
            Debugger.Break();
         }
      }

      /// <summary>
      /// Options for the logger, including parameters and stack level.
      /// </summary>
      private class LogOptions
      {
         /// <summary>
         /// The parameters
         /// </summary>
         public Dictionary<string, object> Parameters;

         /// <summary>
         /// The forced logger call site
         /// </summary>
         public bool ForceLoggerCallSite;

         /// <summary>
         /// The stack levels
         /// </summary>
         public int StackLevels = 3;
      }

      /// <summary>
      /// The _defaults
      /// </summary>
      private static LogOptions _defaults = new LogOptions();
   }
}
