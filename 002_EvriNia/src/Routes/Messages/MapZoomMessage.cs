namespace EvriNia.Routes.Messages {
    /// <summary>
    /// Object used to transport map zoom action.
    /// </summary>
    public class MapZoomMessage
    {
        private ZoomType _type;

        public MapZoomMessage(ZoomType type)
        {
            _type = type;
        }

        public ZoomType Zoom {  get { return _type; } }
    }
}
