/*
 * Adapter that names itself "OutputDebugStringTarget" and builds an NLog OutputDebugStringTarget
 * that uses this target's Layout.
 */
using NLog.Targets;

namespace Seagull.Framework.Logging.Targets
{
    public class LoggerOutputDebugStringLogTarget : LoggerTarget
    {
        public LoggerOutputDebugStringLogTarget()
        {
            Name = "OutputDebugStringTarget";
        }

        public override Target CreateTarget()
        {
            var odsTarget = new OutputDebugStringTarget();
            odsTarget.Layout = Layout;
            return odsTarget;
        }
    }
}
