/*
 * Passes debug text, such as the analytics tracker's diagnostic output, to a log4net logger
 * created once for this class.
 */
namespace alroVel.Logging.GA
{
    using System.Reflection;

    // This logger is for GATrackerService logging.
    public class GALogger
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        public static void Debug(string str)
        {
            log.Debug(str);
        }
    }
}
