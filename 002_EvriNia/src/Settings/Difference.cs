/*
 * Distance or Time, each tied to a Resources key through VTRepresentation.
 */
using EvriNia.ComponentModel;

namespace EvriNia.Settings
{
    public enum Difference
    {
        [VTRepresentation(typeof(Resources), "txtDifferenceDistance")]
        Distance,
        [VTRepresentation(typeof(Resources), "txtDifferenceTime")]
        Time
    }
}
