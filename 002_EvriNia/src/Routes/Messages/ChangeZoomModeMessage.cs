namespace EvriNia.Routes.Messages {
    /// <summary>
    /// Object used to transport changing zoom mode messages downwards.
    /// </summary>
    public class ChangeZoomModeMessage
    {
        public ZoomMode ZoomMode { get; private set; }
        public int PartnerIndex { get; private set; }

        /// <summary>
        /// PartnerIndex defaults to 0, the first partner, when not given.
        /// </summary>
        public ChangeZoomModeMessage(ZoomMode zoomMode, int partnerIndex = 0)
        {
            ZoomMode = zoomMode;
            PartnerIndex = partnerIndex;
        }
    }
}
