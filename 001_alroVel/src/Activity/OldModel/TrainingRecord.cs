/*
 * Holds a recorded training in a form XmlSerializer can read and write, and builds one from a
 * dravivioActivity. TrackRecordSplit stores a split as seconds and distance attributes.
 * TrainingRecordPause stores a pause as an index and a duration, and TrainingFtpResult carries the
 * outcome of an FTP test. TrainingRecord.fromDravivioActivity copies the activity's scalar fields,
 * maps its training type and activity type onto the nested enums, and fills the section and sample
 * lists. ToXmlStream updates each sample's indexes and then serializes the whole object. The list
 * properties only have getters, so when reading XmlSerializer adds items to the lists that already
 * exist instead of replacing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace alroVel.Activity.OldModel
{
    /// <summary>
    /// FTP test outcome that fromDravivioActivity copies from the activity: whether the test
    /// succeeded and the new value. The lowercase property names become the XML element names as
    /// written.
    /// </summary>
    public class TrainingFtpResult
    {
        public bool success
        {
            get;
            set;
        }
        public float newvalue
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One split: elapsed seconds and distance, both written as XML attributes. XmlSerializer needs
    /// the parameterless constructor.
    /// </summary>
    public class TrackRecordSplit
    {
        double time;
        double dist;
        public TrackRecordSplit()
        {
        }
        /// <summary>
        /// Takes the distance first and the time second, which is the reverse of the field order,
        /// so callers must pass the arguments in that order.
        /// </summary>
        public TrackRecordSplit(double dst, double tm)
        {
            time = tm;
            dist = dst;
        }
        [XmlAttribute("time")]
        public double TimeInSeconds
        {
            get
            {
                return time;
            }
            set
            {
                time = value;
            }
        }
        [XmlAttribute("dist")]
        public double Distance
        {
            get
            {
                return dist;
            }
            set
            {
                dist = value;
            }
        }
        /// <summary>
        /// TimeSpan view over the same seconds field. XML ignores it, so only the numeric "time"
        /// attribute is stored; for example, setting 1:30 stores 90.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Time
        {
            get
            {
                return TimeSpan.FromSeconds(time);
            }
            set
            {
                time = value.TotalSeconds;
            }
        }
    }
    /// <summary>
    /// A structure contains all parameters of a recorded training. There are:
    /// - number of rcord in the database,
    /// - greated time of the record,
    /// - training time,
    /// - distance
    /// - energy (kj)
    /// - average speed
    /// - average cadence
    /// - average power
    /// - average heart rate
    /// - nick of the user
    /// </summary>
    public class TrainingRecord
    {
        int nRecordID;
        string userNick;

        /// <summary>
        /// the track ID trained. -1 if no track.
        /// </summary>
        int trackID;

        /// <summary>
        /// the workout ID trained. -1 if no track.
        /// </summary>
        int workoutID;

        /// <summary>
        /// Starts at -1, so NetRaceID reads -1 until fromDravivioActivity or deserialization sets
        /// it.
        /// </summary>
        int raceID = -1;

        /// <summary>
        /// is true, wehen the training was done in when virtual
        /// objects (like a favorite track or the track along another
        /// recorded training).
        /// </summary>
        bool trackRec;

        /// <summary>
        /// The rate of the track made by the user after the training
        /// </summary>
        int trackRate;

        /// <summary>
        /// Written as the "kj" element. fromDravivioActivity fills WorkKJ, not this field, so this
        /// stays 0 unless set elsewhere.
        /// </summary>
        int energy;

        int workKJ;

        /// <summary>
        /// the name of the training device
        /// </summary>
        string deviceName;

        /// <summary>
        /// length (in kilometers) of the track
        /// </summary>
        double dist;

        /// <summary>
        /// ascent of the track in meters
        /// </summary>
        double ascent;

        /// <summary>
        /// descent of the track in meters
        /// </summary>
        double descent;

        string name;

        bool passage;

        protected List<TrainingRecordSample> manager = new List<TrainingRecordSample>();

        /// <summary>
        /// Stays DateTime.MinValue until RecordStart is set.
        /// </summary>
        DateTime start = DateTime.MinValue;

        int timeZone;

        /// <summary>
        /// Sport and SportID both read and write this one field; only the integer form is
        /// serialized.
        /// </summary>
        dravivioSport sport = dravivioSport.Unknown;

        /// <summary>
        /// These three lists are created with the object and are only exposed through getters, so
        /// callers and the serializer add items to these instances.
        /// </summary>
        List<TrackRecordSplit> splitTimes = new List<TrackRecordSplit>();

        List<TrainingRecordSection> sections = new List<TrainingRecordSection>();

        List<TrainingRecordPause> pauses = new List<TrainingRecordPause>();

        int fitnessID;

        TrainingRecordActivityType activityType;

        TrainingRecordActivityBaseType activityBaseType;

        TimeSpan raceTime = TimeSpan.Zero;

        TimeSpan raceTimeUnOffical = TimeSpan.Zero;

        /// <summary>
        /// -1 marks "not set"; the CalculationVersion getter reports it as 0.
        /// </summary>
        int calculationVersion = -1;

        /// <summary>
        /// Records the machine's offset from UTC, in whole hours, at the moment of construction.
        /// </summary>
        public TrainingRecord()
        {
            DateTime date = DateTime.UtcNow;
            DateTime localDate = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond, DateTimeKind.Local);
            // UTC now is relabelled as local time without conversion, and then subtracted from
            // local now. For example, at UTC+2, 14:00 minus 12:00 gives 2. A +5:30 zone gives 5.5,
            // and Math.Round turns that into 6 because ties go to the even number. The two clock
            // reads are separate, and rounding absorbs the small gap between them.
            timeZone = (int)Math.Round(DateTime.Now.Subtract(localDate).TotalHours);
        }

        public TrainingFtpResult FTPTestResult
        {
            get
            {
                return ftpresult;
            }
            set
            {
                ftpresult = value;
            }
        }

        /// <summary>
        /// Null unless fromDravivioActivity finds an FTP test that has a result, or a caller sets
        /// it.
        /// </summary>
        TrainingFtpResult ftpresult;

        [XmlElement]
        public int RecordID
        {
            get
            {
                return nRecordID;
            }
            set
            {
                nRecordID = value;
            }
        }

        public TrainingRecordActivityBaseType ActivityBaseType
        {
            get
            {
                return activityBaseType;
            }
            set
            {
                activityBaseType = value;
            }
        }


        public TrainingRecordActivityType ActivityType
        {
            get
            {
                return activityType;
            }
            set
            {
                activityType = value;
            }
        }

        [XmlElement]
        public int FitnessID
        {
            get
            {
                return fitnessID;
            }
            set
            {
                fitnessID = value;
            }
        }

        [XmlElement("trainingName")]
        public string TrainingName
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        [XmlElement("CalcVersion")]
        public int CalculationVersion
        {
            get
            {
                // Clamps the -1 default to 0, so the value read or written is never negative.
                return Math.Max(calculationVersion, 0);
            }
            set
            {
                calculationVersion = value;
            }
        }

        [XmlElement]
        public int WorkKJ
        {
            get
            {
                return workKJ;
            }
            set
            {
                workKJ = value;
            }
        }

        [XmlElement]
        public int NetRaceID
        {
            get
            {
                return raceID;
            }
            set
            {
                raceID = value;
            }
        }

        [XmlElement]
        public int TimeZone
        {
            get
            {
                return timeZone;
            }
            set
            {
                timeZone = value;
            }
        }

        [XmlIgnore]
        public dravivioSport Sport
        {
            get
            {
                return sport;
            }
            set
            {
                sport = value;
            }
        }

        /// <summary>
        /// Integer form of Sport that is written to XML; setting it casts straight back to
        /// dravivioSport without a range check.
        /// </summary>
        [XmlElement]
        public int SportID
        {
            get
            {
                return (int)sport;
            }
            set
            {
                sport = (dravivioSport)value;
            }
        }

        [XmlElement("passage")]
        public bool TrackPassage
        {
            get
            {
                return passage;
            }
            set
            {
                passage = value;
            }
        }

        [XmlElement("ascent")]
        public double RecordAscent
        {
            get
            {
                return ascent;
            }
            set
            {
                ascent = value;
            }
        }

        [XmlElement("descent")]
        public double RecordDecent
        {
            get
            {
                return descent;
            }
            set
            {
                descent = value;
            }
        }

        [XmlElement("device")]
        public string DeviceName
        {
            get
            {
                return deviceName;
            }
            set
            {
                deviceName = value;
            }
        }

        /// <summary>
        /// Stored as a TimeSpan and exposed in seconds, so fractional seconds survive the round
        /// trip.
        /// </summary>
        [XmlElement("racetime")]
        public double RaceTimeInSeconds
        {
            get
            {
                return raceTime.TotalSeconds;
            }
            set
            {
                raceTime = TimeSpan.FromSeconds(value);
            }
        }

        [XmlElement("kj")]
        public int Energy
        {
            get
            {
                return energy;
            }
            set
            {
                energy = value;
            }
        }

        [XmlElement("trackrate")]
        public int TrackRating
        {
            get
            {
                return trackRate;
            }
            set
            {
                // Values outside 1..5 are ignored silently and the previous rating stays. For
                // example, setting 7 leaves the initial 0 or whatever was set before.
                if (value < 1 || value > 5)
                    return;
                trackRate = value;
            }
        }

        [XmlElement("trackrec")]
        public bool TrackRecord
        {
            get
            {
                return trackRec;
            }
            set
            {
                trackRec = value;
            }
        }

        [XmlElement("track")]
        public int TrackID
        {
            get
            {
                return trackID;
            }
            set
            {
                trackID = value;
            }
        }

        [XmlElement("workoutid")]
        public int WorkoutID
        {
            get
            {
                return workoutID;
            }
            set
            {
                workoutID = value;
            }
        }

        [XmlElement("user")]
        public string UserNick
        {
            get
            {
                return userNick;
            }
            set
            {
                userNick = value;
            }
        }

        [XmlElement("start")]
        public DateTime RecordStart
        {
            get
            {
                return start;
            }
            set
            {
                // Drops the milliseconds and labels the value Local without converting it. For
                // example, 10:15:30.250 UTC becomes 10:15:30 Local, and the clock fields stay
                // unchanged.
                start = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, DateTimeKind.Local);
            }
        }

        [XmlElement("dist")]
        public double RecordDistance
        {
            get
            {
                return dist;
            }
            set
            {
                dist = value;
            }
        }

        /// <summary>
        /// Backed by the protected manager list, so subclasses and this getter share one list.
        /// </summary>
        [XmlArray("samples")]
        public List<TrainingRecordSample> Samples
        {
            get
            {
                return manager;
            }
        }

        [XmlArray("pauses")]
        public List<TrainingRecordPause> RidePauses
        {
            get
            {
                return pauses;
            }
        }

        [XmlArray]
        public List<TrackRecordSplit> Splits
        {
            get
            {
                return splitTimes;
            }
        }

        [XmlArray]
        public List<TrainingRecordSection> Sections
        {
            get
            {
                return sections;
            }
        }

        /// <summary>
        /// Saves the training record as a XML stram to the target stream.
        /// </summary>
        /// <param name="stream">the target stream</param>
        public void ToXmlStream(Stream stream)
        {
            // No XML declaration and indented output. XmlWriterSettings leaves CloseOutput false
            // by default, so disposing the writer does not close the caller's stream.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                // Every sample's UpdateIndexes runs before Serialize reads the samples, so this
                // loop must stay ahead of the Serialize call.
                foreach (TrainingRecordSample sample in manager)
                    sample.UpdateIndexes();
                XmlSerializer ser = new XmlSerializer(typeof(TrainingRecord));
                ser.Serialize(writer, this);
            }
        }

        /// <summary>
        /// Returns null for a null activity. Otherwise it builds a new record whose time zone is
        /// the current machine offset, not one taken from the activity.
        /// </summary>
        public static TrainingRecord fromDravivioActivity(dravivioActivity activity)
        {
            if (activity == null)
                return null;
            TrainingRecord rrec = new TrainingRecord();

            rrec.UserNick = activity.Owner.UserName;
            rrec.Sport = activity.Sport;
            rrec.RecordStart = activity.StartTime;
            rrec.RecordDistance = activity.Distance;
            rrec.DeviceName = activity.DeviceType;
            // A passage is any ride with a positive virtual route id, so 0 or a negative id counts
            // as no track.
            rrec.TrackPassage = (activity.VirtualRouteId > 0);
            rrec.TrackID = activity.VirtualRouteId;
            rrec.TrainingName = activity.ActivityName;
            rrec.WorkoutID = activity.IntervalId;
            // Work is the power sum divided by 1000, rounded to whole kJ here. For example,
            // 123456.7 becomes 123.4567, which rounds to 123.
            rrec.WorkKJ = (int)Math.Round(activity.Statistic.Work);
            rrec.NetRaceID = activity.NetRaceID;
            // The rating given during a route ride; 0 (not rated) is dropped by the setter.
            rrec.TrackRating = activity.Rating;
            // Training types that match no case leave ActivityBaseType at its default, freeride,
            // because freeride is the first enum member.
            switch (activity.TrainingType)
            {
                case Training.dravivioTrainingType.FreeRide:
                    rrec.ActivityBaseType = TrainingRecordActivityBaseType.freeride;
                    break;
                case Training.dravivioTrainingType.FTPTest:
                    rrec.ActivityBaseType = TrainingRecordActivityBaseType.ftptest;
                    // The FTP result is copied only when the activity has one, so FTPTestResult
                    // can stay null even for FTP tests.
                    if (activity.FTPResult != null)
                        rrec.FTPTestResult = new TrainingFtpResult() { success = activity.FTPResult.Success, newvalue = activity.FTPResult.NewValue };
                    break;
                case Training.dravivioTrainingType.OnlineRace:
                    rrec.ActivityBaseType = TrainingRecordActivityBaseType.onlinerace;
                    break;
                case Training.dravivioTrainingType.Route:
                    // A route ride that has a net race id counts as an online race rather than a
                    // route.
                    if (activity.NetRaceID > 0)
                        rrec.ActivityBaseType = TrainingRecordActivityBaseType.onlinerace;
                    else
                        rrec.ActivityBaseType = TrainingRecordActivityBaseType.route;
                    break;
                case Training.dravivioTrainingType.Workout:
                    rrec.ActivityBaseType = TrainingRecordActivityBaseType.workout;
                    break;
                case Training.dravivioTrainingType.Outdoor:
                    rrec.ActivityBaseType = TrainingRecordActivityBaseType.outdoor;
                    break;
            }

            // Race time and calculation version are only set for race records. Otherwise the race
            // time stays zero and CalculationVersion reads 0.
            if (activity.RaceRecord)
            {
                rrec.RaceTimeInSeconds = activity.DurationPrecise.TotalSeconds;
                rrec.CalculationVersion = (activity.OldFormula ? 0 : 1);
            }

            // Each lap becomes one section, in the order the activity lists its laps.
            foreach (var lap in activity.Laps)
            {

                rrec.Sections.Add(
                    new TrainingRecordSection()
                    {
                        Name = lap.Name,
                        DistanceEnd = lap.EndDistance,
                        DistanceStart = lap.StartDistance,
                        End = lap.EndTime,
                        Start = lap.StartTime
                    });
            }
            if (activity.Timeseries != null)
            {
                // Makes one sample per time series, in series order, and skips the RouteDest
                // series.
                rrec.Samples.AddRange(from ts in activity.Timeseries.Where<dravivioActivityTimeseries>(ts => ts.Attribute != dravivioAttribute.RouteDest) select TrainingRecordSample.fromDravivioActivityTimeseries(ts));
                
            }

            // Writes the field directly. Unmatched types leave the default warmup, which is the
            // first enum member.
            switch (activity.ActivityType)
            {
                case dravivioActivity.dravivioActivityType.normal:
                    rrec.activityType = TrainingRecordActivityType.normal;
                    break;
                case dravivioActivity.dravivioActivityType.coolDown:
                    rrec.activityType = TrainingRecordActivityType.cooldown;
                    break;
                case dravivioActivity.dravivioActivityType.warmUp:
                    rrec.activityType = TrainingRecordActivityType.warmup;
                    break;
            }

            return rrec;
        }

        /// <summary>
        /// Members are stored by position, so warmup is 0 and is also the value of an unset field;
        /// reordering them changes stored meanings.
        /// </summary>
        public enum TrainingRecordActivityType
        {
            warmup,
            cooldown,
            normal
        }

        /// <summary>
        /// The first member, freeride, is what an unset ActivityBaseType reads as; reordering
        /// members changes stored meanings.
        /// </summary>
        public enum TrainingRecordActivityBaseType
        {
            freeride,
            route,
            workout,
            ftptest,
            onlinerace,
            outdoor
        }
    }

    /// <summary>
    /// One pause: a record index and a duration, both written as XML attributes.
    /// </summary>
    [XmlRoot("RidePause")]
    public class TrainingRecordPause
    {
        int recordIndex;
        int duration;

        [XmlAttribute("index")]
        public int PauseRecordIndex
        {
            get
            {
                return recordIndex;
            }
            set
            {
                recordIndex = value;
            }
        }

        [XmlAttribute("duration")]
        public int Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
            }
        }
    }
}
