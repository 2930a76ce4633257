using System;
using System.Collections.Generic;

namespace Seagull.Framework.Logging.Targets
{
    /// <summary>
    /// Forwards NLog entries to the LogEvent subscribers of this object through an internal
    /// method-call target.
    /// </summary>
    public class LoggerMethodLogTarget : LoggerTarget
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="LoggerMethodLogTarget"/> class.
        /// </summary>
        public LoggerMethodLogTarget()
        {
            this.Name = string.Empty; // default name
        }

        /// <summary>
        /// Gets or sets the ClientID.
        /// </summary>
        public Guid ClientID { get; set; }

        /// <summary>
        /// Occurs when a log is created.
        /// </summary>
        public event EventHandler<LoggerEventArgs> LogEvent;

        private List<string> _logEventLayoutParameterList = new List<string>();

        /// <summary>
        /// Gets a list of string members used as parameters for the EventArg MethodArgs.
        /// </summary>
        public List<string> LogEventLayouts
        {
            get { return _logEventLayoutParameterList; }
        }

        public override NLog.Targets.Target CreateTarget()
        {
            EventHandler<LoggerEventArgs> methodCallLogEvent = LogEvent;
            if (methodCallLogEvent == null)
            {
                // Building the target fails unless at least one subscriber exists at this point.
                throw new ArgumentException("A LogEvent must be specified for the MethodLogTaget.");
            }

            var returningTarget = new LoggerInternalMethodCallTarget();
            // The internal target raises its event into this object, which re-raises it to this
            // object's subscribers.
            returningTarget.LogEvent += MethodCallTarget_LogEvent;

            // if no memebers specified, used an intance of "Layout" as paramter.
            if (_logEventLayoutParameterList.Count == 0)
            {
                // With no layouts configured, this target's single Layout becomes the only
                // parameter. Otherwise each string is parsed as a layout, in list order.
                returningTarget.Parameters.Add(new NLog.Targets.MethodCallParameter((NLog.Layouts.Layout)this.Layout));
            }
            else
            {
                foreach (string paramLayout in _logEventLayoutParameterList)
                {
                    returningTarget.Parameters.Add(new NLog.Targets.MethodCallParameter((NLog.Layouts.Layout)paramLayout));
                }
            }
            return returningTarget;
        }

        public override IList<NLog.Filters.Filter> CreateFilters()
        {
            IList<NLog.Filters.Filter> overridedFilters = base.CreateFilters();

            var cbf = new NLog.Filters.ConditionBasedFilter();
            // Entries marked LoggerCalledFromMethod=true are ignored here. This keeps log calls
            // made inside a subscriber from being forwarded back into it.
            cbf.Condition = "starts-with('${event-context:item=LoggerCalledFromMethod}','true')";
            cbf.Action = NLog.Filters.FilterResult.Ignore;

            overridedFilters.Add(cbf);
            return overridedFilters;
        }

        private void MethodCallTarget_LogEvent(object sender, LoggerEventArgs e)
        {
            this.OnRaiseLogEvent(e);
        }

        private void OnRaiseLogEvent(LoggerEventArgs eventArgs)
        {
            // The delegate is copied first so a subscriber removed concurrently cannot cause a
            // null call.
            EventHandler<LoggerEventArgs> raiseEvent = LogEvent;
            if (raiseEvent != null)
                raiseEvent(this, eventArgs);
        }
    }
}
