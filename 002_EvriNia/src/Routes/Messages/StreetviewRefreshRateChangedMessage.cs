namespace EvriNia.Routes.Messages {
    /// <summary>
    ///  Object used to transport desired streetview refresh rate changed action
    /// </summary>
    public class StreetviewRefreshRateChangedMessage
    {
    }
}
