using log4net.Core;
using log4net.Filter;

namespace alroVel.Logging
{
    //filter that denies every logging event
    public class DebugFilter : FilterSkeleton
    {
        /// <summary>
        /// Attached to an appender, this stops all of that appender's output.
        /// </summary>
        public override FilterDecision Decide(LoggingEvent loggingEvent)
        {
            return FilterDecision.Deny;
        }
    }
}
