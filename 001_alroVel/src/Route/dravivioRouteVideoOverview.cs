/*
 * Describes one video file of a route: its URLs, its size and an HD flag.
 */
namespace alroVel.Route
{
    public class dravivioRouteVideoOverview
    {
        public string VideoURL { get; set; }
        public string VideoCdnURL { get; set; }
        public long VideoSize { get; set; }
        public bool IsHd { get; set; }

        public bool HasVideo
        {
            get
            {
                // A URL without a positive size does not count as a video.
                return VideoSize > 0 && !string.IsNullOrEmpty(VideoURL);
            }
        }

        public string VideoDownloadURL
        {
            get
            {
                // Prefers the CDN URL and falls back to VideoURL, which may itself be null.
                if (!string.IsNullOrEmpty(VideoCdnURL))
                {
                    return VideoCdnURL;
                }

                return VideoURL;
            }
        }
    }   
}
