/*
 * Bit flags that choose which data series show in the main graph and in the preview.
 */
using System;

namespace EvriNia.Controls
{
    [Flags]
    public enum GraphDataVisibility
    {
        None = 0,
        ProfileInMain = 1 << 0,
        PowerInMain = 1 << 1,
        RateInMain = 1 << 2,
        ProfileInPreview = 1 << 3,
        PowerInPreview = 1 << 4,
        /// <summary>
        /// All sets all five bits, giving the value 31.
        /// </summary>
        All = ProfileInMain |
              PowerInMain |
              RateInMain |
              ProfileInPreview |
              PowerInPreview
    }
}
