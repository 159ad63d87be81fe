/*
 * Connects the app's TrackerService to the CSharpAnalytics measurement protocol. GATrackerService
 * wraps the given ITrackerEnvironment in a ProxyEnvironment and builds a SimpleAutoMeasurement
 * around it. It sends the measurement's debug output to GALogger and forwards exception, event and
 * screen-view calls to the measurement's client. SimpleAutoMeasurement keeps saved values only in
 * an in-memory dictionary, checks connectivity through wininet and sets up an HTTP requester with
 * its own user agent. Start passes in the account and application details, and Dispose stops the
 * requester.
 */
namespace alroVel.Logging.GA
{
    using CSharpAnalytics;
    using CSharpAnalytics.Environment;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;

    /// <summary>
    /// Exposes the app-supplied environment through the IEnvironment interface the measurement
    /// library expects, reading each value from the wrapped object at the moment it is asked for.
    /// </summary>
    public class ProxyEnvironment : IEnvironment
    {
        private ITrackerEnvironment _proxy;

        public ProxyEnvironment(ITrackerEnvironment proxy)
        {
            _proxy = proxy;
        }

        public string CharacterSet
        {
            get { return _proxy.CharacterSet; }
        }

        /// <summary>
        /// Flash version and Java support are always reported as unknown, whatever the wrapped
        /// environment holds.
        /// </summary>
        public string FlashVersion
        {
            get { return null; }
        }

        public bool? JavaEnabled
        {
            get { return null; }
        }

        public string LanguageCode
        {
            get { return _proxy.LanguageCode; }
        }

        public uint ScreenColorDepth
        {
            get { return _proxy.ScreenColorDepth; }
        }

        public uint ScreenHeight
        {
            get { return _proxy.ScreenHeight; }
        }

        public uint ScreenWidth
        {
            get { return _proxy.ScreenWidth; }
        }

        public uint ViewportHeight
        {
            get { return _proxy.ViewportHeight; }
        }

        public uint ViewportWidth
        {
            get { return _proxy.ViewportWidth; }
        }
    }

    //simplified auto-measurement class
    public class SimpleAutoMeasurement : BaseAutoMeasurement
    {
        private IEnvironment _environment;

        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int connDescription, int reservedValue);
        /// <summary>
        /// Backs Load and Save; it lives only as long as this object, so nothing saved here
        /// survives a restart of the program.
        /// </summary>
        private Dictionary<string, object> _storage = new Dictionary<string, object>();

        public SimpleAutoMeasurement(IEnvironment environment)
        {
            _environment = environment;
        }

        protected override void HookEvents()
        {
            //not used
        }

        protected override void UnhookEvents()
        {
            //not used
        }

        protected override IEnvironment GetEnvironment()
        {
            return _environment;
        }

        /// <summary>
        /// An absent name leaves obj null before the cast to T.
        /// </summary>
        protected override Task<T> Load<T>(string name)
        {
            object obj;
            _storage.TryGetValue(name, out obj);
            return Task<T>.FromResult((T)obj);
        }

        protected override Task Save<T>(T data, string name)
        {
            _storage.Add(name, data);
            return Task.FromResult<object>(null);
        }

        protected override Task SetupRequesterAsync()
        {
            var httpClient = new CSharpAnalytics.Network.HttpClientRequester();
            // The library's own product token goes first; the system user agent, when one is
            // found, is appended to the same header.
            httpClient.HttpClient.DefaultRequestHeaders.UserAgent.ParseAdd("CSharpAnalytics/0.3");
            var systemUserAgent = CSharpAnalytics.SystemInfo.WindowsSystemInfo.GetSystemUserAgent();
            if (!string.IsNullOrEmpty(systemUserAgent))
            {
                httpClient.HttpClient.DefaultRequestHeaders.UserAgent.ParseAdd(systemUserAgent);
            }
            // Requests go through the HttpClient wrapper configured above; the returned task is
            // already complete because the setup does not wait for anything.
            Requester = httpClient.Request;
            return Task<bool>.FromResult(true);
        }

        protected override bool IsInternetAvailable()
        {
            // The connection-description flags are not needed, only whether any connection exists.
            int dummyValue;
            return InternetGetConnectedState(out dummyValue, 0);
        }

        /// <summary>
        /// Being async void, this lets Dispose start the stop without awaiting it; the caller
        /// cannot observe completion, and an exception from StopRequesterAsync is raised on the
        /// captured context instead of being returned.
        /// </summary>
        public async void StopRequester()
        {
            await StopRequesterAsync();
        }
    }

    //Type of TrackerService.Instance for using in GA application
    public class GATrackerService : TrackerService
    {
        private SimpleAutoMeasurement _measurement; 

        public GATrackerService(ITrackerEnvironment environment)
        {
            _measurement = new SimpleAutoMeasurement(new ProxyEnvironment(environment));
            // Routes the library's diagnostic text into log4net through GALogger.
            _measurement.DebugWriter = (string d) => GALogger.Debug(d);
        }

        private CSharpAnalytics.Protocols.Measurement.MeasurementAnalyticsClient Client
        {
            get { return _measurement.Client; }
        }

        public void Start(string accountId, string applicationName, string applicationVersion)
        {
            _measurement.Start(new MeasurementConfiguration (accountId, applicationName, applicationVersion));
        }

        public override void TrackException(string description, bool isFatal = false)
        {
            Client.TrackException(description, isFatal);
        }

        public override void TrackEvent(string category, string action, string label = null, int? value = null, bool nonInteraction = false)
        {
            Client.TrackEvent(action, category, label, value , nonInteraction);
        }

        public override void TrackScreenView(string screenName)
        {
            Client.TrackScreenView(screenName);
        }

        /// <summary>
        /// Don't call before last GA event track, don't dispose before program termination
        /// </summary>
        public override void Dispose()
        {
            _measurement.StopRequester();
        }
    }
}
