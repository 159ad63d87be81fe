namespace alroVel.User.Subscription
{
    /// <summary>
    /// Ordered by level, so numeric comparison ranks subscription tiers.
    /// </summary>
    public enum dravivioUserSubscriptionType
    {
        Free = 0,
        Standard = 1,
        Premium = 2,
        /// <summary>
        /// Never expires.
        /// </summary>
        Unlimited = 3
    }
}
