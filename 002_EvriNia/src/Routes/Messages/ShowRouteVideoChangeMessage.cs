using System;

namespace EvriNia.Routes.Messages
{
    /// <summary>
    /// Object used to transport show route video changed action
    /// </summary>
    public class ShowRouteVideoChangeMessage
    {
        private bool _showVideo;

        public bool ShowVideo
        {
            get { return _showVideo; }
        }

        public ShowRouteVideoChangeMessage(bool showvideo)
        {
            _showVideo = showvideo;
        }
    }
}
