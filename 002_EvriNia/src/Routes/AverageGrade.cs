/*
 * All is zero, so an unset AverageGrade equals All.
 */
namespace EvriNia.Routes
{
    public enum AverageGrade
    {
        All = 0,
        Three,
        Five,
        Seven,
        Ten,
        AboveTen
    }
}
