/*
 * Log4net appender that reports error and fatal events to the current TrackerService as
 * exceptions. It builds a description from the logger name, level, rendered message and exception
 * text, capped at 2000 characters.
 */
namespace alroVel.Logging
{
    using GA;
    using log4net.Appender;
    using log4net.Core;
    using System.Text;

    public class GALogErrorAppender : AppenderSkeleton
    {
        private const int GA_EXD_LENGTH = 2000;

        /// <summary>
        /// Adds a space before str only when the builder already has content, and skips null or
        /// empty str entirely, so no double or trailing spaces appear.
        /// </summary>
        static void StringBuilderAppendWithSpace(StringBuilder sb, string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return;
            }

            if (sb.Length > 0)
            {
                sb.Append(" ");
            }

            sb.Append(str);
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (loggingEvent.Level < Level.Error) //filter for error or higher only
            {
                return;
            }

            var rendered = loggingEvent.RenderedMessage.NullToEmpty();
            var exceptionStr = loggingEvent.GetExceptionString().NullToEmpty();

            var sb = new StringBuilder(rendered.Length + exceptionStr.Length + 100);

            sb.Append(loggingEvent.LoggerName);
            sb.Append(" ");
            sb.Append(loggingEvent.Level);

            StringBuilderAppendWithSpace(sb, rendered);
            StringBuilderAppendWithSpace(sb, exceptionStr);

            // Cuts the text to GA_EXD_LENGTH characters; a 2600-character description, for
            // example, keeps its first 2000.
            if (sb.Length > GA_EXD_LENGTH)
            {
                sb.Remove(GA_EXD_LENGTH, sb.Length - GA_EXD_LENGTH);
            }

            var description = sb.ToString();

            // Only Fatal or higher is flagged as fatal; Error events are sent as non-fatal.
            TrackerService.Instance.TrackException(description, loggingEvent.Level >= Level.Fatal);
        }
    }
}
