/*
 * An NLog method-call target that, instead of calling a method, turns each log event's rendered
 * parameters into a LoggerEventArgs and raises LogEvent with it.
 */
using System;
using NLog;
using NLog.Layouts;
using NLog.Targets;

namespace Seagull.Framework.Logging.Targets
{
    internal class LoggerInternalMethodCallTarget : MethodCallTargetBase
    {
        public event EventHandler<LoggerEventArgs> LogEvent;

        public LoggerInternalMethodCallTarget()
        {
        }

        protected override void DoInvoke(object[] parameterValues)
        {
            LoggerEventArgs eventArgs = new LoggerEventArgs();

            int index = 0;
            foreach (MethodCallParameter parameter in this.Parameters)
            {
                // Values arrive in the same order as Parameters, so index pairs each value with
                // its parameter; the key is the parameter name, or the layout text when the name
                // is null.
                eventArgs.Fields.Add((parameter.Name ?? parameter.Layout.ToString()), parameterValues[index].ToString());

                index++;
            }

            OnRaiseLogEvent(eventArgs);
        }

        private void OnRaiseLogEvent(LoggerEventArgs eventArgs)
        {
            EventHandler<LoggerEventArgs> handler = LogEvent;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

    }
}
