/*
 * All is zero, so an unset MaxGrade equals All.
 */
namespace EvriNia.Routes
{
    public enum MaxGrade
    {
        All = 0,
        Five,
        Ten,
        Fifteen,
        Twenty,
        AboveTwenty
    }
}
