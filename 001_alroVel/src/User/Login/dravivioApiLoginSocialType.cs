namespace alroVel.User.Login
{
    /// <summary>
    /// These values equal the first three of dravivioUserSocialConnectionType; keep both in step.
    /// </summary>
    public enum dravivioApiLoginSocialType
    {
        Facebook = 0,
        Twitter = 1,
        MapMyRide = 2
    }
}
