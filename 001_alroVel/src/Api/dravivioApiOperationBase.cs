/*
 * Runs one API call and records its outcome on the operation object. Start resets the outcome, has
 * the subclass fill the parameter list, and builds the request from that list, signing it when the
 * user holds a token. It then sends the request through one HttpClient shared by all operations
 * and hands the status and body to ReadReply, which either records the error or passes the data to
 * OperationResult. Network failures count as a lost connection and update the static ApiConnected
 * flag. Every run ends by logging any failure and raising onFinish, whatever happened.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using alroVel.JsonStatus;
using alroVel.User;

namespace alroVel.Api
{
    /// <summary>
    /// One call of the remote API: MethodUri on dravivioApplicationBackendConfig.ApiUrl with the
    /// parameters of SetUpParameters (query string for GET and DELETE, form body otherwise), signed
    /// with the logged user's token pair when there is one. The reply envelope (dravivioJsonStatus)
    /// gives ErrorCode/Error or the data handed to OperationResult; onFinish is raised either way.
    /// Signature: header "Authorization: dravivio token=KEY, timestamp=UNIX, signature=SIG", SIG being
    /// base64 HMAC-SHA256 with the token secret over METHOD\nPATH\nTIMESTAMP\nPARAMS, PARAMS the
    /// parameters sorted by name (ordinal) as name=value joined by '&amp;', unencoded.
    /// </summary>
    public abstract class dravivioApiOperation : dravivioApiOAuthBase
    {
        public delegate void OAuthOperationAction(dravivioApiOperation op);
        /// <summary>
        /// Raised exactly once per Start, from its finally block, on success and failure alike;
        /// RaiseFinish logs and swallows exceptions from handlers.
        /// </summary>
        public event OAuthOperationAction onFinish;

        public static event Action<bool> ApiConnectedChanged;
        public static event dravivioUser.dravivioUserAction OAuthFailedForUser;

        /// <summary>
        /// Starts true, so ApiConnectedChanged fires only when a call first fails to reach the
        /// server, not before any call is made.
        /// </summary>
        private static bool apiConnected = true;
        public static bool ApiConnected
        {
            get { return apiConnected; }
            private set
            {
                // Only real transitions raise ApiConnectedChanged, so repeated failures or
                // successes notify once.
                if (apiConnected == value)
                    return;
                apiConnected = value;
                ApiConnectedChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Shared by all operations and all threads; a timeout after 60 seconds surfaces as
        /// TaskCanceledException, which Start treats as a lost connection.
        /// </summary>
        private static readonly HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(60) };
        private static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        /// <summary>
        /// Rebuilt at every Start; the same list feeds both the query or form body and the
        /// signature.
        /// </summary>
        protected List<QueryParameter> parameters = new List<QueryParameter>();
        protected dravivioUser oAuthUser;
        /// <summary>
        /// Set only when sending or reading the reply threw a network exception; it makes
        /// IsErrorIgnored true and makes ThrowExceptionIfError throw the disconnected exception.
        /// </summary>
        private bool disconnected;

        public dravivioApiOperation(dravivioUser loggedUser)
        {
            oAuthUser = loggedUser;
        }

        public dravivioUser LoggedUser { get { return oAuthUser; } }

        protected abstract string MethodUri { get; }
        protected virtual HttpMethod HttpMethod { get { return HttpMethod.Get; } }

        protected virtual void SetUpParameters() { }
        protected virtual void OperationResult(JsonObject json) { }

        public int ErrorCode { get; private set; }
        public dravivioError Error { get; private set; }
        public bool Success { get; private set; }
        public TimeSpan ElapsedTime { get; private set; }

        /// <summary>
        /// An Error already recorded, such as the server's message, is kept; otherwise the
        /// exception text is paired with the current ErrorCode, which may still be 0.
        /// </summary>
        protected void Fail(Exception ex)
        {
            Success = false;
            if (Error == null)
                Error = new dravivioError(ErrorCode, ex.Message);
        }

        /// <summary>
        /// Errors the caller expects (a lost connection here; subclasses add their codes) are not
        /// logged as errors. They still leave Success false.
        /// </summary>
        public virtual bool IsErrorIgnored()
        {
            return disconnected;
        }

        protected virtual dravivioApiException GetSpecificException()
        {
            return null;
        }

        /// <summary>
        /// Precedence: a subclass-specific exception first, then disconnection, then code 404, then
        /// the general exception. For example, ErrorCode 404 on a reachable server gives
        /// dravivioApiNotFoundException.
        /// </summary>
        public void ThrowExceptionIfError()
        {
            if (Success)
                return;
            dravivioApiException ex = GetSpecificException();
            if (ex != null)
                throw ex;
            // When no Error was recorded, only the code is known, so a generic message is used.
            dravivioError error = Error ?? new dravivioError(ErrorCode, "API operation failed");
            if (disconnected)
                throw new dravivioApiDisconnectedException(error);
            if (ErrorCode == 404)
                throw new dravivioApiNotFoundException(error);
            throw new dravivioApiException(error);
        }

        public dravivioErrorEventArgs GetErrorEventArgs()
        {
            return new dravivioErrorEventArgs(Error ?? new dravivioError(ErrorCode, "API operation failed"));
        }

        public async Task Start()
        {
            // The reply is always handled off the caller's thread (Mono's HttpClient may complete
            // at once), as the synchronizers expect when they register after starting.
            await Task.Yield();
            // Every run starts as failed with no error, so an operation object can be started
            // again; only ReadReply sets Success.
            Success = false;
            ErrorCode = 0;
            Error = null;
            disconnected = false;
            try
            {
                // Cleared first so that parameters from an earlier run are not sent twice.
                parameters.Clear();
                SetUpParameters();
                using (HttpRequestMessage request = BuildRequest())
                {
                    Stopwatch watch = Stopwatch.StartNew();
                    HttpResponseMessage response = null;
                    string body;
                    try
                    {
                        response = await client.SendAsync(request).ConfigureAwait(false);
                        body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                    catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is System.Net.WebException)
                    {
                        disconnected = true;
                        ApiConnected = false;
                        Error = new dravivioError("API not reachable: " + ex.Message);
                        // The return still runs both finally blocks: the elapsed time, disposal,
                        // logging at info level (IsErrorIgnored is true now) and onFinish.
                        return;
                    }
                    finally
                    {
                        // Covers sending and reading the body, and is set on failure too.
                        ElapsedTime = watch.Elapsed;
                        // Disposing is possible here because the body is already a string; only
                        // the status code is read afterwards.
                        response?.Dispose();
                    }
                    // Any reply, even an HTTP error status, shows the server is reachable.
                    ApiConnected = true;
                    ReadReply((int)response.StatusCode, body);
                }
            }
            catch (Exception ex)
            {
                Fail(ex);
            }
            finally
            {
                if (!Success)
                {
                    // Expected failures go to the info log and the rest to the error log; both
                    // leave Success false.
                    if (IsErrorIgnored())
                        log.InfoFormat("{0} {1} failed: {2}", HttpMethod, MethodUri, Error);
                    else
                        log.ErrorFormat("{0} {1} failed: {2}", HttpMethod, MethodUri, Error);
                }
                RaiseFinish();
            }
        }

        private void ReadReply(int httpStatus, string body)
        {
            // The envelope is read from the HTTP status together with the body.
            dravivioJsonStatus status = dravivioJsonStatus.Read(httpStatus, body);
            if (!status.IsOk)
            {
                ErrorCode = status.Code;
                Error = new dravivioError(status.Code, status.Message);
                // A 401 for a signed-in user is reported through OAuthFailedForUser; anonymous
                // operations never raise it.
                if (httpStatus == 401 && oAuthUser != null)
                    OAuthFailedForUser?.Invoke(oAuthUser);
                return;
            }
            // Success is set first so that Fail from OperationResult can take it back.
            Success = true;
            // An exception thrown in OperationResult reaches Start's catch, and Fail then takes
            // Success back.
            OperationResult(status.Data);
        }

        private void RaiseFinish()
        {
            try
            {
                onFinish?.Invoke(this);
            }
            catch (Exception ex)
            {
                log.Error("onFinish handler of " + MethodUri + " threw", ex);
            }
        }

        private HttpRequestMessage BuildRequest()
        {
            // Trimming puts exactly one slash between the base and the method: a base ending in
            // "api/" and MethodUri "/user/dashboard" give "api/user/dashboard".
            string url = dravivioApplicationBackendConfig.ApiUrl.AbsoluteUri.TrimEnd('/') + "/" + MethodUri.TrimStart('/');
            // Names and values are escaped and a null value is sent as empty; the same string
            // becomes the query or the form body.
            string query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            // GET and DELETE carry the parameters in the URL; every other method sends them as a
            // form body.
            bool inQuery = HttpMethod == HttpMethod.Get || HttpMethod == HttpMethod.Delete;
            if (inQuery && query.Length > 0)
                url += "?" + query;
            var request = new HttpRequestMessage(HttpMethod, url);
            if (!inQuery)
                request.Content = new StringContent(query, Encoding.UTF8, "application/x-www-form-urlencoded");
            request.Headers.TryAddWithoutValidation("User-Agent", dravivioUserAgentProvider.UserAgent);
            // Without a token key no Authorization header is added, and the call goes out
            // unsigned.
            if (oAuthUser != null && !string.IsNullOrEmpty(oAuthUser.OAuthTokenKey))
            {
                // Whole seconds since the Unix epoch in UTC, with the fraction cut off.
                string timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
                // The path is taken without the query string, and the parameters come unescaped
                // from the list, not from the escaped query.
                string signature = Sign(oAuthUser.OAuthTokenSecret, HttpMethod.Method, request.RequestUri.AbsolutePath, timestamp, parameters);
                request.Headers.TryAddWithoutValidation("Authorization",
                    "dravivio token=" + oAuthUser.OAuthTokenKey + ", timestamp=" + timestamp + ", signature=" + signature);
            }
            return request;
        }

        private static string Sign(string secret, string method, string path, string timestamp, IEnumerable<QueryParameter> pars)
        {
            // Ordinal sorting makes the signature independent of the order in which parameters
            // were added: b=2 and a=1 give "a=1&b=2". OrderBy is stable, so duplicate names keep
            // their relative order.
            string ps = string.Join("&", pars.OrderBy(p => p.Name, StringComparer.Ordinal).Select(p => p.Name + "=" + p.Value));
            // A null secret is used as an empty key.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret ?? "")))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(method + "\n" + path + "\n" + timestamp + "\n" + ps)));
        }
    }
}
