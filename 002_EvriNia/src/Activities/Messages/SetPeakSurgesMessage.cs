/*
 * Bundles the peak values and surges lists together.
 */
using System.Collections.Generic;
using alroVel.Activity.Statistic;

namespace EvriNia.Activities.Messages
{
    public class SetPeakSurgesMessage
    {
        public List<dravivioActivityPeakValue> PeakValues { get; private set; }
        public List<dravivioActivitySurge> Surges { get; private set; }

        /// <summary>
        /// Stores the given list references without copying or null checks, so later edits to those
        /// lists show through.
        /// </summary>
        public SetPeakSurgesMessage(List<dravivioActivityPeakValue> peakValues, List<dravivioActivitySurge> surges)
        {
            PeakValues = peakValues;
            Surges = surges;
        }
    }
}
