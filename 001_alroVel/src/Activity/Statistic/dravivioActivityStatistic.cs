/*
 * Builds training statistics for an activity step by step: power sum and work, normalized power,
 * IF and TSS, power surges in four bands scaled by body weight, peak power over seven durations,
 * time and distance in power and heart-rate zones, and per-attribute statistics. Refresh takes
 * only the samples beyond _countedTime, copies them into oldest-first arrays, and passes those
 * arrays to the child items. On the first run it instead builds the normalize, surge and peak
 * items from the whole series. A final Refresh sets Finalized, and every later call returns at
 * once. RecountAllStatistis resets everything and runs one final Refresh. The constructor that
 * takes a user creates the zone and attribute accumulators that Refresh and RecountAllStatistis
 * use.
 */
using alroVel.User;
using alroVel.IO;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace alroVel.Activity.Statistic
{
    public class dravivioActivityStatistic
    {
        /// <summary>
        /// Przefiltrowane punkty działań
        /// </summary>
        int _countedTime = 0;

        /// <summary>
        /// Czy statystyka została juz wyfinalizowana
        /// </summary>
        bool _finalized = false;

        /// <summary>
        /// Wartość FTP w chwili działania
        /// </summary>
        float ftp = 0;

        /// <summary>
        /// Waga użytkownika w chwili działania
        /// </summary>
        float weight = -1;

        /// <summary>
        /// Suma wszystkich przefiltrowanych wartości dla atrybutu POWER
        /// </summary>
        double _powerSum = 0;

        /// <summary>
        /// Przefiltrowane punkty surge (x, y)
        /// </summary>
        List<dravivioActivitySurge> _powerSurges = new List<dravivioActivitySurge>();

        /// <summary>
        /// Przefiltrowane punkty peaków (x, y)
        /// </summary>
        List<dravivioActivityPeakValue> _powerPeaks = new List<dravivioActivityPeakValue>();

        /// <summary>
        /// Licznik znormalizowanej mocy
        /// </summary>
        dravivioActivityNormalizeValue _powerNormalize;

        /// <summary>
        /// Statystyka czasu i dystansu w strefach mocy
        /// </summary>
        dravivioActivityZoneStatistic _powerZoneStat;

        /// <summary>
        /// Statystyka czasu i dystansu w strefach HR
        /// </summary>
        dravivioActivityZoneStatistic _hrmZoneStat;

        /// <summary>
        /// Statystyka wszystkich atrybutów
        /// </summary>
        dravivioActivityAtributeStatistic _attributesStatistics;

        /// <summary>
        /// Suma wszystkich przefiltrowanych wartości dla atrybutu POWER
        /// </summary>
        /// <remarks>
        /// Jest uzywane tylko do liczenia pracy
        /// </remarks>
        public double PowerSum
        {
            get
            {
                return _powerSum;
            }
            set
            {
                _powerSum = value;
            }
        }

        /// <summary>
        /// Czy statystyka została juz wyfinalizowana
        /// </summary>
        public bool Finalized
        {
            get
            {
                return _finalized;
            }
            set
            {
                _finalized = value;
            }
        }

        /// <summary>
        /// Wartość FTP w chwili działania
        /// </summary>
        public float UserFTP
        {
            get
            {
                return ftp;
            }
            set
            {
                ftp = value;
            }
        }

        /// <summary>
        /// Waga użytkownika w chwili działania
        /// </summary>
        public float UserWeight
        {
            get
            {
                return weight;
            }
            set
            {
                weight = value;
            }
        }


        /// <summary>
        /// Statystyka wszystkich atrybutów
        /// </summary>
        public dravivioActivityAtributeStatistic AttributesStatistics
        {
            get
            {
                return _attributesStatistics;
            }
            set
            {
                _attributesStatistics = value;
            }
        }

        /// <summary>
        /// Statystyka czasu i dystansu w strefach mocy
        /// </summary>
        public dravivioActivityZoneStatistic PowerZonesStatistic
        {
            get
            {
                return _powerZoneStat;
            }
            set
            {
                _powerZoneStat = value;
            }
        }

        /// <summary>
        /// Statystyka czasu i dystansu w strefach HR
        /// </summary>
        public dravivioActivityZoneStatistic HeartRateZonesStatistic
        {
            get
            {
                return _hrmZoneStat;
            }
            set
            {
                _hrmZoneStat = value;
            }
        }

        /// <summary>
        /// Licznik znormalizowanej mocy
        /// </summary>
        public dravivioActivityNormalizeValue PowerNormalizeCounter
        {
            get
            {
                return _powerNormalize;
            }
            set
            {
                _powerNormalize = value;
            }
        }

        /// <summary>
        /// Pobiera znormalizowaną moc
        /// </summary>
        [XmlIgnore]
        public double NormalizedPower
        {
            get
            {
                if (_powerNormalize == null)
                    return 0;
                return _powerNormalize.NormalizedValue;
            }
        }

        /// <summary>
        /// Pobiera IF
        /// </summary>
        [XmlIgnore]
        public double IF
        {
            get
            {
                if (_powerNormalize == null || ftp <= 0)
                    return 0;
                // For example, a normalized power of 200 with an FTP of 250 gives 0.8. Without a
                // normalizer, or with an FTP of 0 or less, the result is 0.
                return _powerNormalize.NormalizedValue / ftp;
            }
        }

        /// <summary>
        /// Gets an  wykonana praca
        /// </summary>
        public double Work
        {
            get
            {
                // CountedTime treats one sample as one second, so the sum of watts is in joules
                // and this gives kJ. For example, one hour at 200 W sums to 720000, which gives
                // 720.
                return _powerSum / 1000;
            }
        }

        /// <summary>
        /// Gets an  TSS
        /// </summary>
        [XmlIgnore]
        public double TSS
        {
            get
            {
                // Hours × 100 × IF². For example, 3600 s at an IF of 1.0 gives 100. _countedTime
                // also grows from speed-only or heart-rate-only refreshes, so those seconds count
                // here too.
                return ((_countedTime / 3600.0) * 100.0) * Math.Pow(IF, 2);
            }
        }

        /// <summary>
        /// Surge
        /// </summary>
        public List<dravivioActivitySurge> PowerSurges
        {
            get
            {
                return _powerSurges;
            }
        }

        /// <summary>
        /// Peaki
        /// </summary>
        public List<dravivioActivityPeakValue> PowerPeaks
        {
            get
            {
                return _powerPeaks;
            }
        }

        [XmlIgnore]
        public float ZeroWatsPercent
        {
            get
            {
                if (_powerNormalize == null)
                    return 0;
                return _powerNormalize.ZeroValueTimePercent;
            }
        }

        [XmlIgnore]
        public TimeSpan ZeroWatsTime
        {
            get
            {
                if (_powerNormalize == null)
                    return TimeSpan.Zero;
                return _powerNormalize.ZeroValueTime;
            }
        }

        /// <summary>
        /// Zwraca czas policzony w serializowanym formacie
        /// </summary>
        [XmlElement(Type = typeof(dravivioTimeSpanXmlWrapper))]
        public TimeSpan CountedTime
        {
            get
            {
                return TimeSpan.FromSeconds(_countedTime);
            }
            set
            {
                // Truncates to whole seconds, so 90.9 s is stored as 90.
                _countedTime = (int)value.TotalSeconds;
            }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public dravivioActivityStatistic()
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="user"></param>
        public dravivioActivityStatistic(dravivioUser user)
        {
            // The user must not be null. Zone thresholds, FTP and weight are snapshots taken now,
            // so later changes to the user do not reach these statistics.
            _powerZoneStat = new dravivioActivityZoneStatistic(user.GetPowerZones());
            _hrmZoneStat = new dravivioActivityZoneStatistic(user.GetHeartRateZones());
            _attributesStatistics = new dravivioActivityAtributeStatistic();
            this.ftp = user.FTP;
            this.weight = user.Weight;
        }

        /// <summary>
        /// Odświeża branie pod uwagę tylko nowo dodanych punktów
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="final"></param>
        public void Refresh(dravivioActivity activity, bool final = false)
        {
            Refresh(activity, null, final);
        }

        /// <summary>
        /// Odświeża branie pod uwagę tylko nowo dodanych punktów
        /// </summary>
        /// <param name="activity">Działanie</param>
        /// <param name="lap">Nie uwzględnia segmentu</param>
        /// <param name="final">Czy finalizować obliczenia</param>
        public void Refresh(dravivioActivity activity, dravivioActivityLap lap, bool final = false)
        {
            if (_finalized)
                return;

            float[] speeds = null;
            float[] power = null;
            float[] hrm = null;

            // Set before any work, so a call with final true is the last one that does anything.
            _finalized = final;

            #region POWER
            // Number of new samples in this call. The power section sets it first, and the speed
            // and heart-rate arrays take this length so index i means the same second in all of
            // them.
            int newValues = 0;

            dravivioActivityTimeseries powerSeries = activity.GetTimeseries(dravivioAttribute.Power);
            IEnumerable<float> timeSeries = null;
            int count = 0;
            if (powerSeries != null)
            {
                if (lap == null)
                {
                    timeSeries = powerSeries.Values;
                    count = powerSeries.Values.Count;
                }
                else
                {
                    // The series is walked newest first. Skip and Take count from the end of the
                    // list, the slice is turned back to newest first, and count becomes the lap
                    // duration rather than the series length.
                    timeSeries = ((IEnumerable<float>)powerSeries.Values).Reverse().Skip((int)lap.StartTime).Take((int)lap.Duration).Reverse();
                    count = (int)lap.Duration;
                }
            }

            // Only samples beyond those already counted are processed. For example, with 120
            // values and _countedTime 100, power gets 20 slots. The first 20 values enumerated
            // fill slots 19 down to 0, so power[0] is the oldest new sample. NaN counts as 0 both
            // in the array and in the sum.
            if (timeSeries != null && count > _countedTime)
            {
                power = new float[count - _countedTime];
                newValues = power.Length;
                int index = power.Length - 1;
                foreach (var f in timeSeries)
                {
                    power[index] = Single.IsNaN(f) ? 0 : f;
                    _powerSum += Single.IsNaN(f) ? 0 : f;
                    index--;
                    if (index == -1)
                        break;
                }
                _countedTime += power.Length;

                if (_powerNormalize == null)
                {
                    // The first run builds the normalizer from the whole series. Later runs feed
                    // it only the new array.
                    _powerNormalize = new dravivioActivityNormalizeValue(dravivioAttribute.Power, timeSeries, 30);
                }
                else
                {
                    _powerNormalize.Refresh(power, final);
                }

                if (_powerSurges.Count == 0)
                {
                    // Each surge takes (max, min) in that order, so the bands run 4-6, 6-8, 8-10
                    // and 10-1000 times the weight. For example, at 70 kg the first band is
                    // 280-420 W.
                    _powerSurges.Add(new dravivioActivitySurge(dravivioAttribute.Power, timeSeries, 6 * UserWeight, 4 * UserWeight, final));
                    _powerSurges.Add(new dravivioActivitySurge(dravivioAttribute.Power, timeSeries, 8 * UserWeight, 6 * UserWeight, final));
                    _powerSurges.Add(new dravivioActivitySurge(dravivioAttribute.Power, timeSeries, 10 * UserWeight, 8 * UserWeight, final));
                    _powerSurges.Add(new dravivioActivitySurge(dravivioAttribute.Power, timeSeries, 1000 * UserWeight, 10 * UserWeight, final));
                }
                else
                {
                    foreach (dravivioActivitySurge powerSurge in _powerSurges)
                    {
                        powerSurge.Refresh(power, final);
                    }
                }

                if (_powerPeaks.Count == 0)
                {
                    // Peak windows run from 5 s to 1 h. Like the surges, they are built from the
                    // whole series on the first run and refreshed with new arrays after that.
                    _powerPeaks.Add(new dravivioActivityPeakValue(dravivioAttribute.Power, timeSeries, TimeSpan.FromSeconds(5)));
                    _powerPeaks.Add(new dravivioActivityPeakValue(dravivioAttribute.Power, timeSeries, TimeSpan.FromSeconds(30)));
                    _powerPeaks.Add(new dravivioActivityPeakValue(dravivioAttribute.Power, timeSeries, TimeSpan.FromSeconds(60)));
                    _powerPeaks.Add(new dravivioActivityPeakValue(dravivioAttribute.Power, timeSeries, TimeSpan.FromSeconds(300)));
                    _powerPeaks.Add(new dravivioActivityPeakValue(dravivioAttribute.Power, timeSeries, TimeSpan.FromSeconds(1200)));
                    _powerPeaks.Add(new dravivioActivityPeakValue(dravivioAttribute.Power, timeSeries, TimeSpan.FromSeconds(1800)));
                    _powerPeaks.Add(new dravivioActivityPeakValue(dravivioAttribute.Power, timeSeries, TimeSpan.FromSeconds(3600)));
                }
                else
                {
                    foreach (dravivioActivityPeakValue powerPeak in _powerPeaks)
                    {
                        powerPeak.Refresh(power, final);
                    }
                }
            }
            #endregion

            #region SPEED
            dravivioActivityTimeseries speedSeries = activity.GetTimeseries(dravivioAttribute.Speed);

            int speedCount = 0;
            IEnumerable<float> speedTimeSeries = null;
            if (speedSeries != null)
            {
                if (lap == null)
                {
                    speedTimeSeries = speedSeries.Values;
                    speedCount = speedSeries.Values.Count;
                }
                else
                {
                    speedTimeSeries = ((IEnumerable<float>)speedSeries.Values).Reverse().Skip((int)lap.StartTime).Take((int)lap.Duration).Reverse();
                    speedCount = (int)lap.Duration;
                }
            }

            // When power produced new values, speeds are sized to match and do not advance
            // _countedTime again. Without power, speed alone decides how many samples are new.
            if (newValues > 0 && speedTimeSeries != null) //Dołączamy do danych z Watt
            {
                speeds = new float[newValues];
            }
            else if (speedTimeSeries != null && speedCount > _countedTime) //Mamy tylko prędkość
            {
                speeds = new float[speedCount - _countedTime];
                _countedTime += speeds.Length;
                newValues = speeds.Length;
            }
            if (speeds != null)
            {
                int index = speeds.Length - 1;
                foreach (var f in speedTimeSeries)
                {
                    speeds[index] = f;
                    index--;
                    if (index == -1)
                        break;
                }
            }
            #endregion

            #region HRM
            dravivioActivityTimeseries hrSeries = activity.GetTimeseries(dravivioAttribute.HeartRate);

            int hrCount = 0;
            IEnumerable<float> hrTimeSeries = null;
            if (hrSeries != null)
            {
                if (lap == null)
                {
                    hrTimeSeries = hrSeries.Values;
                    hrCount = hrSeries.Values.Count;
                }
                else
                {
                    hrTimeSeries = ((IEnumerable<float>)hrSeries.Values).Reverse().Skip((int)lap.StartTime).Take((int)lap.Duration).Reverse();
                    hrCount = (int)lap.Duration;
                }
            }

            // Same pairing rule as speed. Heart rate only advances _countedTime when neither power
            // nor speed produced new values.
            if (newValues > 0 && hrTimeSeries != null) //Dołączamy do danych z Watt
            {
                hrm = new float[newValues];
            }
            else if (hrTimeSeries != null && hrCount > _countedTime) //Mamy tylko tętno
            {
                hrm = new float[hrCount - _countedTime];
                _countedTime += hrm.Length;
                newValues = hrm.Length;
            }
            if (hrm != null)
            {
                int index = hrm.Length - 1;
                foreach (var f in hrTimeSeries)
                {
                    hrm[index] = f;
                    index--;
                    if (index == -1)
                        break;
                }
            }
            #endregion

            // Speeds may be null, in which case the zones count time but no distance. Both zone
            // calls always pass false for final.
            if (power != null)
            {
                _powerZoneStat.Refresh(power, speeds, false);
            }
            if (hrm != null)
            {
                _hrmZoneStat.Refresh(hrm, speeds, false);
            }

            if (newValues > 0)
            {
                foreach (dravivioActivityTimeseries powerSeriesItem in activity.Timeseries)
                {
                    // Takes the first newValues values of every series, including series not used
                    // above, and reverses them so the attribute statistics also receive the oldest
                    // first.
                    var values = powerSeriesItem.Values.Take(newValues).Reverse();
                    _attributesStatistics.Refresh(powerSeriesItem.Attribute, values, final);
                }
            }
        }

        /// <summary>
        /// Resetuje licznik i liczy od początku
        /// </summary>
        /// <param name="activity"></param>
        public void RecountAllStatistis(dravivioActivity activity)
        {
            // Recounts the whole activity without a lap.
            RecountAllStatistis(activity, null);
        }

        /// <summary>
        /// Resetuje licznik i liczy od początku
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="lap"></param>
        public void RecountAllStatistis(dravivioActivity activity, dravivioActivityLap lap)
        {
            // Clearing the counters, the surge and peak lists and the zone and attribute
            // accumulators makes Refresh rebuild them from the full series.
            _finalized = false;
            _countedTime = 0;
            _powerSum = 0;
            _powerNormalize = null;
            _powerPeaks.Clear();
            _powerSurges.Clear();
            // Clears the zone arrays in place, so the zone definitions are kept. Both zone objects
            // must exist, which only the user constructor guarantees.
            Array.Clear(_powerZoneStat.TimeInZones, 0, _powerZoneStat.TimeInZones.Length);
            Array.Clear(_powerZoneStat.DistanceInZones, 0, _powerZoneStat.DistanceInZones.Length);
            Array.Clear(_hrmZoneStat.TimeInZones, 0, _hrmZoneStat.TimeInZones.Length);
            Array.Clear(_hrmZoneStat.DistanceInZones, 0, _hrmZoneStat.DistanceInZones.Length);
            _attributesStatistics = new dravivioActivityAtributeStatistic();
            // Runs as a final refresh, so the statistics are finalized again and further Refresh
            // calls do nothing until the next recount.
            Refresh(activity, lap, true);
        }
    }
}
