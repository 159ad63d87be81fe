/*
 * Message carrying whether the route video should be shown; the flag is fixed when the message is
 * constructed.
 */
namespace EvriNia.Routes.Messages
{
    public class ShowRouteVideChangeMessage
    {
        private bool _showVideo;
        public bool ShowVideo { get { return _showVideo; } }

        public ShowRouteVideChangeMessage(bool showvideo)
        {
            _showVideo = showvideo;
        }
    }
}
