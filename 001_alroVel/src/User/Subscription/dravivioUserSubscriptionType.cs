/*
 * Lists subscription levels; Free is zero and so the default value.
 */
namespace alroVel.User.Subscription
{
    public enum dravivioUserSubscriptionType
    {
        Free = 0,
        Trial = 1,
        Automatic = 2,
        Standard = 3,
        Premium = 4,
        Unlimited = 5
    }
}
