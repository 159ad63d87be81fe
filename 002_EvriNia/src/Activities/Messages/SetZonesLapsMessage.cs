using System.Collections.Generic;
using alroVel.Activity;
using alroVel.Activity.Statistic;
using EvriNia.Routes.Training;

namespace EvriNia.Activities.Messages
{
    /// <summary>
    /// Carries heart rate and power zone statistics, the ride duration and the numbered laps to the
    /// zones and laps view.
    /// </summary>
    public class SetZonesLapsMessage
    {
        public dravivioActivityZoneStatistic HeartRateZoneStatistic { get; private set; }
        public dravivioActivityZoneStatistic PowerZoneStatistic { get; private set; }

        /// <summary>
        /// Filled only by the constructor; receivers see laps in the same order as the source array.
        /// A property, so the zones and laps view can bind it.
        /// </summary>
        public List<dravivioLapValue> Laps { get; private set; } = new List<dravivioLapValue>();

        public int Duration { get; private set; }

        public SetZonesLapsMessage(dravivioActivityZoneStatistic hr, dravivioActivityZoneStatistic pwr, int duration,
            dravivioActivityLap[] laps)
        {
            HeartRateZoneStatistic = hr;
            PowerZoneStatistic = pwr;
            Duration = duration;

            // Each lap is wrapped with a one-based number, so the first lap of the array becomes
            // lap 1. A null laps array throws here before the message is usable.
            for (int i = 0; i < laps.Length; i++)
                Laps.Add(new dravivioLapValue(i + 1, laps[i]));
        }
    }
}
