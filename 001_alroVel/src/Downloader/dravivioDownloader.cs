/*
 * Downloads one URL on a thread-pool task into an output supplied by a derived class. It asks an
 * HTTP server only for the bytes after what the target already holds. Start and Run share the
 * running, paused and canceled flags. Start launches Run only when no run is active and the
 * download is not canceled. Run clears running before raising its closing event, so a handler may
 * call Resume. Pause and CancelDownload only set flags that the copy loop checks after each read;
 * a run stopped that way raises no closing event. All events are raised on the worker thread.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace alroVel.Downloader
{
    /// <summary>
    /// Downloads a URL in the background, continuing a partial download where the target already
    /// holds data. The download starts when the object is made; Resume starts it again after a
    /// pause or a failure.
    /// </summary>
    public abstract class dravivioDownloader
    {
        public delegate void dravivioDownloadTaskAction(dravivioDownloader downloadTask);

        public event dravivioDownloadTaskAction DownloadSuccess;
        public event dravivioDownloadTaskAction DownloadFailed;
        public event dravivioDownloadTaskAction DownloadStatusChanged;

        private static readonly log4net.ILog log = dravivioLogger.GetLogger(typeof(dravivioDownloader));
        private readonly object sync = new object();
        /// <summary>
        /// Guarded by sync; true from Start until Run's finally, so at most one Run is active.
        /// </summary>
        private bool running;
        /// <summary>
        /// Once set, Start never launches again and the current run ends without events.
        /// </summary>
        private volatile bool canceled;
        /// <summary>
        /// Cleared by Start, so a Pause followed by Resume before the loop notices lets the current
        /// run go on.
        /// </summary>
        private volatile bool paused;

        protected dravivioDownloader(string url, long expectedSize)
        {
            Url = url;
            TotalSize = expectedSize;
        }

        public string Url { get; }

        /// <summary>
        /// Bytes held by the target, counting those present before this run.
        /// </summary>
        public long CurrectSize { get; protected set; }

        /// <summary>
        /// Starts as the size given to the constructor; Run replaces it with the size the server
        /// reports, when the server reports one.
        /// </summary>
        public long TotalSize { get; protected set; }

        /// <summary>True while no download runs (paused, failed, canceled or done).</summary>
        public bool IsPaused { get { lock (sync) return !running || paused; } }

        /// <summary>Length of the data the target already holds.</summary>
        protected abstract long ExistingLength();

        /// <summary>
        /// append is true only when the server answered 206 for the range starting at
        /// ExistingLength. With false, the received data starts at byte 0 of the download, so the
        /// output must then begin empty.
        /// </summary>
        protected abstract Stream OpenOutput(bool append);

        /// <summary>
        /// Clearing paused first lets Resume undo a Pause while the earlier run is still going; in
        /// that case no new run is started.
        /// </summary>
        protected void Start()
        {
            lock (sync)
            {
                paused = false;
                if (running || canceled) return;
                running = true;
            }
            Task.Run(() => Run());
        }

        public void Resume()
        {
            Start();
        }

        /// <summary>Stops the download quietly; Resume continues it.</summary>
        public void Pause()
        {
            paused = true;
        }

        /// <summary>Stops the download for good; no event is raised for it afterwards.</summary>
        public void CancelDownload()
        {
            canceled = true;
        }

        private void Run()
        {
            bool success = false;
            bool stopped = false;
            try
            {
                long offset = ExistingLength();
                // With a known size and a target already that long, the download counts as done
                // without any request. An unknown size (0 or less) always asks the server.
                if (TotalSize > 0 && offset >= TotalSize)
                {
                    CurrectSize = offset;
                    success = true;
                    return;
                }
                var request = WebRequest.Create(Url);
                var http = request as HttpWebRequest;
                // Only HTTP requests get a Range header; for other schemes, or an empty target,
                // the download restarts at byte 0.
                if (http != null && offset > 0)
                    http.AddRange(offset);
                else
                    offset = 0;
                using (var response = request.GetResponse())
                {
                    var httpResponse = response as HttpWebResponse;
                    // A server that ignores the range answers 200 with the whole body, so the
                    // target is rewritten from the start instead of being appended to.
                    bool append = offset > 0 && httpResponse != null && httpResponse.StatusCode == HttpStatusCode.PartialContent;
                    if (!append) offset = 0;
                    // Example: with 1,000 bytes held, a 206 answer with ContentLength 4,000 gives
                    // TotalSize 5,000. ContentLength -1 (unknown) keeps the old TotalSize.
                    if (response.ContentLength >= 0)
                        TotalSize = offset + response.ContentLength;
                    CurrectSize = offset;
                    using (var input = response.GetResponseStream())
                    using (var output = OpenOutput(append))
                    {
                        var buffer = new byte[64 * 1024];
                        DateTime lastReport = DateTime.MinValue;
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // Checked after each read but before writing. The chunk just read is
                            // dropped, and the next run asks for it again from ExistingLength.
                            if (canceled || paused)
                            {
                                stopped = true;
                                return;
                            }
                            output.Write(buffer, 0, read);
                            CurrectSize += read;
                            // Progress events are limited to one per 250 ms; lastReport starts at
                            // MinValue, so the first chunk reports at once.
                            if ((DateTime.Now - lastReport).TotalMilliseconds >= 250)
                            {
                                lastReport = DateTime.Now;
                                DownloadStatusChanged?.Invoke(this);
                            }
                        }
                    }
                }
                success = true;
            }
            catch (Exception ex)
            {
                // Only the message is logged; callers see the failure as DownloadFailed.
                log.Warn("Download of " + Url + " failed: " + ex.Message);
            }
            finally
            {
                bool quiet;
                lock (sync)
                {
                    // running is cleared before the events, so a DownloadFailed handler can call
                    // Resume and get a new run.
                    running = false;
                    // A cancel that arrives after the last chunk also silences success, but a
                    // pause that arrives after the last read does not.
                    quiet = canceled || stopped;
                }
                if (!quiet)
                {
                    if (success)
                    {
                        // A final status event carries the finished sizes, because the throttled
                        // loop may have skipped the last update.
                        DownloadStatusChanged?.Invoke(this);
                        DownloadSuccess?.Invoke(this);
                    }
                    else
                        DownloadFailed?.Invoke(this);
                }
            }
        }
    }
}
