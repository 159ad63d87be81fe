using alroVel.User;
using System;
using System.Xml.Serialization;

namespace alroVel.Activity.Statistic
{
    /// <summary>
    /// Time and distance per zone. A sample goes to the first zone whose threshold is at or above
    /// the value. Anything above every threshold but the last goes into the last zone.
    /// </summary>
    public class dravivioActivityZoneStatistic : dravivioActivityStatisticItem
    {
        /// <summary>
        /// Definicja stref (progi)
        /// </summary>
        private int[] zoneDefs;

        /// <summary>
        /// Dystans przejechany w każdej strefie (wymaga obecności danych prędkości oraz timeseries dla strefy)
        /// </summary>
        private float[] zoneDist;

        /// <summary>
        /// Czas w każdej strefie (wymaga obecności danych prędkości oraz timeseries dla strefy)
        /// </summary>
        private int[] zoneTimes;

        /// <summary>
        /// Definicja stref (progi)
        /// </summary>
        public int[] ZonesDefinition
        {
            get
            {
                return zoneDefs;
            }
            set
            {
                zoneDefs = value;
            }
        }

        /// <summary>
        /// Dystans przejechany w każdej strefie (wymaga obecności danych prędkości oraz timeseries dla strefy)
        /// </summary>
        public float[] DistanceInZones
        {
            get
            {
                return zoneDist;
            }
            set
            {
                zoneDist = value;
            }
        }

        /// <summary>
        /// Czas w każdej strefie (wymaga obecności danych prędkości oraz timeseries dla strefy)
        /// </summary>
        public int[] TimeInZones
        {
            get
            {
                return zoneTimes;
            }
            set
            {
                zoneTimes = value;
            }
        }

        dravivioUserZonesSettings.dravivioUserZonesSettingsType type = dravivioUserZonesSettings.dravivioUserZonesSettingsType.Custom;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public dravivioActivityZoneStatistic()
        { }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="zonesProfile"></param>
        public dravivioActivityZoneStatistic(dravivioUserZonesSettings zonesProfile)
        {
            // The array sizes come from the number of zones in the profile, and each threshold is
            // copied so later changes to the profile do not affect it.
            zoneDefs = new int[zonesProfile.Zones.Count];
            for (int i = 0; i < zoneDefs.Length; i++)
            {
                zoneDefs[i] = zonesProfile.Zones[i].ThresholdValue;
            }
            zoneDist = new float[zoneDefs.Length];
            zoneTimes = new int[zoneDefs.Length];
            type = zonesProfile.Type;
        }

        /// <summary>
        /// Może dodawać bez danych prędkości
        /// </summary>
        /// <param name="newData"></param>
        /// <param name="final"> </param>
        public override void Refresh(float[] newData, bool final)
        {
            Refresh(newData, null, final);
        }

        /// <param name="newData"></param>
        /// <param name="speedData">Wielkość tablic musi być równa</param>
        /// <param name="final"> </param>
        public void Refresh(float[] newData, float[] speedData, bool final)
        {
            // With no zones defined, the sample is not counted anywhere.
            if (zoneDefs.Length == 0)
                return;

            for (int i = 0; i < newData.Length; i++)
            {
                int z = 0;
                // The last zone is never tested, so every sample lands in some zone even when it
                // exceeds the last threshold. Example: thresholds {100,200,300} and 350 W go to
                // zone 2.
                for (; z < (zoneDefs.Length - 1); z++)
                {
                    if (zoneDefs[z] >= newData[i])
                        break;
                }
                zoneTimes[z]++;
                if (speedData != null)
                {
                    // speedData has to be at least as long as newData, or indexing throws. Each
                    // one second sample adds its speed to the zone distance.
                    zoneDist[z] += speedData[i];
                }
            }
        }
    }
}
