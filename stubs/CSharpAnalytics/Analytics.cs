// Stand-in for the CSharpAnalytics library, which the registry does not serve. Plain: written from
// the backend's callers (alroVel.Logging.GA), it keeps the calls' shapes, sends nothing and writes
// each tracked hit to the DebugWriter.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CSharpAnalytics.Environment;
using CSharpAnalytics.Protocols.Measurement;

namespace CSharpAnalytics.Environment
{
    public interface IEnvironment
    {
        string CharacterSet { get; }
        string FlashVersion { get; }
        bool? JavaEnabled { get; }
        string LanguageCode { get; }
        uint ScreenColorDepth { get; }
        uint ScreenHeight { get; }
        uint ScreenWidth { get; }
        uint ViewportHeight { get; }
        uint ViewportWidth { get; }
    }
}

namespace CSharpAnalytics
{
    public class MeasurementConfiguration
    {
        public MeasurementConfiguration(string accountId, string applicationName, string applicationVersion)
        {
            AccountId = accountId;
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
        }

        public string AccountId { get; }
        public string ApplicationName { get; }
        public string ApplicationVersion { get; }
    }

    public abstract class BaseAutoMeasurement
    {
        public Action<string> DebugWriter { get; set; }

        public MeasurementAnalyticsClient Client { get; } = new MeasurementAnalyticsClient();

        protected Func<Uri, CancellationToken, Task<bool>> Requester { get; set; }

        public void Start(MeasurementConfiguration configuration)
        {
            Client.Configure(configuration, GetEnvironment(), s => DebugWriter?.Invoke(s));
            HookEvents();
            SetupRequesterAsync().Wait();
        }

        protected async Task StopRequesterAsync()
        {
            UnhookEvents();
            Requester = null;
            await Task.FromResult(0);
        }

        protected abstract void HookEvents();
        protected abstract void UnhookEvents();
        protected abstract IEnvironment GetEnvironment();
        protected abstract Task<T> Load<T>(string name);
        protected abstract Task Save<T>(T data, string name);
        protected abstract Task SetupRequesterAsync();
        protected abstract bool IsInternetAvailable();
    }
}

namespace CSharpAnalytics.Protocols.Measurement
{
    public class MeasurementAnalyticsClient
    {
        private Action<string> writer;
        private MeasurementConfiguration configuration;

        /// <summary>
        /// The environment is ignored here, so hits carry no screen, viewport or language values,
        /// while CSharpAnalytics sends those it reads from the environment.
        /// </summary>
        internal void Configure(MeasurementConfiguration configuration, IEnvironment environment, Action<string> writer)
        {
            this.configuration = configuration;
            this.writer = writer;
        }

        private void Write(string hit)
        {
            writer?.Invoke((configuration != null ? configuration.AccountId + " " : "") + hit);
        }

        public void TrackException(string description, bool isFatal)
        {
            Write("exception fatal=" + isFatal + " " + description);
        }

        /// <summary>
        /// nonInteraction is ignored in this stub, while in CSharpAnalytics it marks the hit as a
        /// non-interaction event.
        /// </summary>
        public void TrackEvent(string action, string category, string label = null, int? value = null, bool nonInteraction = false)
        {
            Write("event " + category + "/" + action + " " + label + " " + value);
        }

        public void TrackScreenView(string screenName)
        {
            Write("screenview " + screenName);
        }
    }
}

namespace CSharpAnalytics.Network
{
    public class HttpClientRequester
    {
        public HttpClient HttpClient { get; } = new HttpClient();

        /// <summary>Sends nothing: the stand-in has no analytics server.</summary>
        public Task<bool> Request(Uri uri, CancellationToken token)
        {
            return Task.FromResult(false);
        }
    }
}

namespace CSharpAnalytics.SystemInfo
{
    public static class WindowsSystemInfo
    {
        public static string GetSystemUserAgent()
        {
            return "(" + System.Environment.OSVersion.VersionString + ")";
        }
    }
}
