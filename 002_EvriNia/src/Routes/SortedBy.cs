/*
 * Route sort keys with Name as zero. Only the first four carry VTRepresentation resource keys, so
 * Date through TSS have none.
 */
using EvriNia.ComponentModel;

namespace EvriNia.Routes
{
    public enum SortedBy
    {
        [VTRepresentation(typeof(Resources), "txtSortByName")]
        Name = 0,
        [VTRepresentation(typeof(Resources), "txtSortByDistance")]
        Distance,
        [VTRepresentation(typeof(Resources), "txtSortByRating")]
        Rating,
        [VTRepresentation(typeof(Resources), "txtSortByAuthor")]
        Author,
        Date,
        TypeOfActivity,
        Duration,
        TSS,
    }
}
