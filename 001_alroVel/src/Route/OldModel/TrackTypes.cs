namespace alroVel.Route.OldModel
{
    /// <summary>
    /// Types of the older track model; only their stored value is read, so each has its zero
    /// value for a track that never set it.
    /// </summary>
    public enum TrackAction
    {
        None = 0
    }

    public enum TrackDifficulty
    {
        None = 0
    }

    /// <summary>
    /// PLAIN: altitude profile only; GE: the track also has map geometry.
    /// </summary>
    public enum TrackMode
    {
        PLAIN = 0,
        GE = 1
    }

    public delegate void TrackNetInfoAction(TrackNetInfo info);
}
