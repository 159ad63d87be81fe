/*
 * Reports the outcome of a route video download. The constructor stores the route id and
 * DownloadResult in readonly fields, and getter-only properties expose them, so the message can't
 * change once built.
 */
using System;

namespace EvriNia.Routes.Messages
{
    /// <summary>
    /// Object used to transport video download
    /// </summary>
    public class VideoDownloadFinishedMessage
    {
        private readonly int _routeID;
        private readonly DownloadResult _result;

        public int RouteID
        {
            get { return _routeID; }
        }

        public DownloadResult Result
        {
            get { return _result; }
        }

        public VideoDownloadFinishedMessage(int routeID, DownloadResult result)
        {
            _routeID = routeID;
            _result = result;
        }
    }
}
