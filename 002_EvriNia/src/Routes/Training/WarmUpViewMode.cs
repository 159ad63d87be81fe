/*
 * Three warm-up screen modes. WarmUp is zero, so it is the default.
 */
namespace EvriNia.Routes.Training
{
    public enum WarmUpViewMode
    {
        WarmUp,
        CoolDown,
        NetRaceWarmUp
    }
}
