/*
 * All is zero, so an unset Distance equals All.
 */
namespace EvriNia.Routes
{
    public enum Distance
    {
        All = 0,
        Ten,
        Twenty,
        Thirty,
        Fifty,
        SeventyFive,
        Hundred,
        AboveHundred
    }
}
