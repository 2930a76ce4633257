/*
 * Builds NLog configuration from a list of LoggerTarget descriptions and edits the process-wide
 * LogManager.Configuration. Initialize turns each entry not yet initialized into an NLog target,
 * optionally inside an async wrapper sized from app settings. It registers that target with a
 * logging rule and its filters, then assigns the combined configuration back to LogManager.
 * RemoveTarget undoes this by name, both in NLog and in the Targets list. Static helpers query and
 * reload the global configuration, map the framework's log levels to NLog levels and add a
 * debug-output target in debug builds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NLog.Filters;
using Seagull.Framework.Logging.Targets;
using Seagull.Framework.Extensions;
using NLog.Config;
using NLog;
using NLog.Targets;
using NLog.Layouts;

namespace Seagull.Framework.Logging
{
    public class LoggerConfiguration
    {
        public LoggerConfiguration()
        {
            this.Targets = new List<LoggerTarget>();
        }

        public List<LoggerTarget> Targets
        {
            get;
            private set;
        }

        public void Flush()
        {
            LogManager.Flush();
        }
        public void Initialize()
        {
            this.InitializeLogging();
        }

        public void RemoveTarget(string targetName)
        {
            if (LogManager.Configuration == null)
            {
                return;
            }

            // The NLog side is cleared first, then Targets entries are dropped by name; with no
            // NLog configuration the method has already returned and the list is left as it is.
            this.RemoveTarget(LogManager.Configuration, targetName);

            // Matches are gathered first and removed afterwards, because removing from a List
            // while a foreach walks it throws.
            var targetsToRemove = new List<LoggerTarget>();
            foreach (var target in this.Targets)
            {
                if(target.Name == targetName)
                {
                    targetsToRemove.Add(target);
                }
            }

            foreach(var target in targetsToRemove)
            {
                this.Targets.Remove(target);
            }
        }

        public static bool HasConfiguration
        {
            get
            {
                return !(LogManager.Configuration == null);
            }
        }
        public static void Reload()
        {
            LogManager.Configuration = LogManager.Configuration.Reload();
        }
        public static bool HasTarget(string targetName)
        {
            if (LogManager.Configuration == null)
            {
                return false;
            }

            var target = LogManager.Configuration.FindTargetByName(targetName);
            return target != null;
        }
        /// <summary>
        /// A level with no case falls back to Trace, the initial value; Warning maps to NLog's
        /// Warn.
        /// </summary>
        public static NLog.LogLevel ToNLogLevel(LogLevel nLoggerLevel)
        {
            NLog.LogLevel nLogLevel = NLog.LogLevel.Trace;
            switch (nLoggerLevel)
            {
                case Seagull.Framework.Logging.LogLevel.Trace:
                    {
                        nLogLevel = NLog.LogLevel.Trace;
                        break;
                    }
                case Seagull.Framework.Logging.LogLevel.Info:
                    {
                        nLogLevel = NLog.LogLevel.Info;
                        break;
                    }
                case Seagull.Framework.Logging.LogLevel.Warning:
                    {
                        nLogLevel = NLog.LogLevel.Warn;
                        break;
                    }
                case Seagull.Framework.Logging.LogLevel.Error:
                    {
                        nLogLevel = NLog.LogLevel.Error;
                        break;
                    }
            }

            return nLogLevel;
        }

        /// <summary>
        /// Because the method is Conditional, calls to it are dropped at compile time unless the
        /// calling code defines DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public static void AddOutputDebugStringTarget(string prefix = null)
        {
            try
            {
                var debugTarget = new LoggerOutputDebugStringLogTarget();
                debugTarget.LowestLogLevel = LogLevel.Trace;
                if (!String.IsNullOrEmpty(prefix))
                {
                    // With prefix "App", the existing layout text is placed after "App: ".
                    debugTarget.Layout = String.Format("{0}: {1}", prefix, debugTarget.Layout);
                }

                // A separate configuration object is built just for this target; Initialize merges
                // it into any existing global NLog configuration rather than replacing it.
                new LoggerConfiguration { Targets = { debugTarget } }.Initialize();
            }
            catch (Exception)
            { 
                    // Don't let log mess with application startup. If it fails to initialize, logging results are quietly ignored.
            }
        }

        private void InitializeLogging()
        {
            // Reusing the current global configuration lets several LoggerConfiguration instances
            // add their targets side by side.
            LoggingConfiguration config = LogManager.Configuration == null ? new LoggingConfiguration() : LogManager.Configuration;

            foreach (var item in this.Targets)
            {
                // IsInitialized keeps a second Initialize call from registering the same entry
                // twice.
                if (item.IsInitialized == false)
                {
                    var target = item.CreateTarget();
                   
                    bool addAsyncWrapper = item.Asynchronous;
                    this.AddTarget(config, target, item.CreateFilters(), item.LoggerName, item.Name, ToNLogLevel(item.LowestLogLevel), addAsyncWrapper);
                    item.IsInitialized = true;
                }
            }

            LogManager.Configuration = config;
        }
        private void AddTarget(LoggingConfiguration config, NLog.Targets.Target target, IList<Filter> filters, string loggerName, string targetName, NLog.LogLevel lowestLevelToLog, bool useAsyncTargetWrapper)
        {
            if (config == null)
            {
                throw new ArgumentException("The config argument must not be null.");
            }

            // A target with no name gets a fresh GUID as its name, which the caller does not know
            // for a later RemoveTarget.
            if (string.IsNullOrEmpty(targetName))
            {
                targetName = Guid.NewGuid().ToString();
            }

            // Async wrapper settings come from app settings with fallbacks: a queue limit of 10, a
            // batch size of 10 and 25 for the time between batches.
            int queueLimit = AppConfigExtensions.Get<int>("LoggerConfig.QueueLimit", 10);
            int batchSize = AppConfigExtensions.Get<int>("LoggerConfig.BatchSize", 10);
            int batchBlocksSec = AppConfigExtensions.Get<int>("LoggerConfig.TimeToSleepBetweenBatches", 25);

            NLog.Targets.Wrappers.AsyncTargetWrapperOverflowAction overflowAction = NLog.Targets.Wrappers.AsyncTargetWrapperOverflowAction.Block;
            // A value that cannot be read as an overflow action falls back to Block instead of
            // failing the target setup.
            try
            {
                overflowAction = AppConfigExtensions.Get<NLog.Targets.Wrappers.AsyncTargetWrapperOverflowAction>("LoggerConfig.OverflowAction", NLog.Targets.Wrappers.AsyncTargetWrapperOverflowAction.Block);
            }
            catch
            {
                overflowAction = NLog.Targets.Wrappers.AsyncTargetWrapperOverflowAction.Block;
            }

            Target targetToUse = useAsyncTargetWrapper ?
                    new NLog.Targets.Wrappers.AsyncTargetWrapper(target, queueLimit, overflowAction) { BatchSize = batchSize, TimeToSleepBetweenBatches = batchBlocksSec } : target;

            // When wrapped, the wrapper is what gets registered under the name and placed in the
            // rule, so RemoveTarget later finds and removes the wrapper.
            config.AddTarget(targetName, targetToUse);

            // The rule sends events from loggers that match loggerName, at lowestLevelToLog or
            // above, to the target.
            var logRule = new LoggingRule(loggerName, lowestLevelToLog, targetToUse);
            
            if (filters != null)
            {
                foreach (var filter in filters)
                {
                    logRule.Filters.Add(filter);
                }
            }

            config.LoggingRules.Add(logRule);
        }

        private void RemoveTarget(LoggingConfiguration config, string targetName)
        {
            if (config == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(targetName))
            {
                throw new ArgumentException("The log target name must not be null or empty.");
            }

            var target = config.FindTargetByName(targetName);
            if (target == null)
            {
                return;
            }

            var rulesToRemove = new List<LoggingRule>();

            // Rules are matched by reference to the registered target and removed after the walk,
            // since removing them during the walk would break the enumeration.
            foreach (var rule in config.LoggingRules)
            {
                foreach (var currentTarget in rule.Targets)
                {
                    if (object.ReferenceEquals(currentTarget, target))
                    {
                        rulesToRemove.Add(rule);
                    }
                }
            }

            foreach (var rule in rulesToRemove)
            {
                config.LoggingRules.Remove(rule);
            }

            config.RemoveTarget(targetName);
            config.Reload();
            // Existing logger instances are reconfigured so they stop writing to the removed
            // target.
            LogManager.ReconfigExistingLoggers();
        }
    }
}
