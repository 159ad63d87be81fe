/*
 * Defines the stages of a social connection and the external services a user can connect.
 */
namespace alroVel.User.Social
{
    /// <summary>
    /// Values run from 0 to 4, so None is the default value.
    /// </summary>
    public enum dravivioUserSocialConnectionPhase
    {
        None = 0,
        Initialization = 1,
        WebPhase = 2,
        Connecting = 3,
        DisConnecting = 4
    }
    public enum dravivioUserSocialConnectionType
    {
        Facebook = 0,
        Twitter = 1,
        MapMyRide = 2,
        Strava = 3,
        Email = 4,
        RunKeeper = 5,
        TrainingPeaks = 6,
        RideWithGPS = 7,
        Selfloops = 8
    }
}
