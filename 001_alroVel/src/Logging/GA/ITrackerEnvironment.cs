namespace alroVel.Logging.GA
{
    /// <summary>Screen and language facts of the application, for the tracker.</summary>
    public interface ITrackerEnvironment
    {
        string CharacterSet { get; }
        string LanguageCode { get; }
        uint ScreenColorDepth { get; }
        uint ScreenHeight { get; }
        uint ScreenWidth { get; }
        uint ViewportHeight { get; }
        uint ViewportWidth { get; }
    }
}
