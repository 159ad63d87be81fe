namespace alroVel.Logging.GA
{
    using System;

    //base class for tracker information system, intended to be singletone in application
    //that may be used for measuring user activity in production mode
    //default implementation is TrackerService - it does nothing for all calls
    //TrackerService.Instance may be replaced
    //new information services may be added to this class by descending it and overriding virtual methods
    public class TrackerService : IDisposable
    {
        /// <summary>
        /// Starts as the base instance, whose methods do nothing, so calls made before setup are
        /// dropped.
        /// </summary>
        private static TrackerService _instance = new TrackerService();

        /// <summary>
        /// There is singletone instance of this class, accessed in all application modules.
        /// You can change value of this property or change singletone instance itself to set desired tracking methodics for application. 
        /// </summary>
        public static TrackerService Instance
        {
            get
            {
                return _instance;
            }
            set
            {
                // Since null is rejected and the field starts non-null, Instance is never null.
                if (value == null)
                {
                    throw new ArgumentNullException("TrackerService.Instance cannot be null");
                }

                _instance = value;
            }
        }

        /// <summary>
        /// Checks if tracker service was set up in production mode (i.e. used especial derived class)
        /// </summary>
        public static bool IsInitialized
        {
            get
            {
                // Any subclass counts as set up, even one that also does nothing.
                return _instance != null && _instance.GetType() != typeof(TrackerService);
            }
        }

        /// <summary>
        /// Track an exception. Invoke it for known exceptions or errors.
        /// </summary>
        /// <param name="description">Exception description for tracking information system</param>
        /// <param name="isFatal">Is exception fatal (application need to be closed after exception occured)
        /// <para>[optional]</para></param>
        public virtual void TrackException(string description, bool isFatal = false)
        {
            //not used
        }

        /// <summary>
        /// Track a single event. Use it for all kinds of events (for actions by default)
        /// </summary>
        /// <param name="category">Category of event</param>
        /// <param name="action">Action of event</param>
        /// <param name="label">Label of event <para>[optional]</para></param>
        /// <param name="value">Numeric value of event <para>[optional]</para></param>
        /// <param name="nonInteraction">Should event be interpreted as non-interactive event <para>[optional]</para></param>
        public virtual void TrackEvent(string category, string action, string label = null, int? value = null, bool nonInteraction = false)
        {
            //not used
        }

        /// <summary>
        /// Track screen view. This method indicates showing new screen to user.
        /// </summary>
        /// <param name="screenName">Name of screen that appears</param>
        public virtual void TrackScreenView(string screenName)
        {
            //not used
        }

        /// <summary>
        /// Function which makes complete tracker service disposing before program termination.
        /// </summary>
        public virtual void Dispose()
        {
            //not used
        }
    }

    /// <summary>
    /// Helpers that build screen names and event names from types.
    /// </summary>
    public static class TrackerServiceExtensions
    {
        public static void TrackScreenView(this TrackerService thiz, Type type)
        {
            // Uses the full type name as the screen name, for example
            // "alroVel.Dashboard.dravivioDashboardPromo".
            thiz.TrackScreenView(type.FullName);
        }

        public static void TrackEventFeatureHit(this TrackerService thiz, string action, string label = null, int? value = null)
        {
            // The category is always "FeatureHit", and nonInteraction stays false.
            thiz.TrackEvent("FeatureHit", action, label, value);
        }

        public static void TrackEventFeatureHit(this TrackerService thiz, Type type, string action, string label = null, int? value = null)
        {
            // Builds the action as the full type name, a dot, then the action, for example
            // "alroVel.Logging.GA.GALogger.Open".
            thiz.TrackEvent("FeatureHit", type.FullName + "." + action, label, value);
        }
    }
}
