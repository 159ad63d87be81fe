/*
 * Track point that links a distance on the route to a time in seconds within a video. VideoTime is
 * the serialized value. VideoTimeDateTime shows the same value as a DateTime counted from
 * 1900-01-01. Clone copies only the distance and the video time, so the copy starts with NaN
 * coordinates, IsValid true and no selection.
 */
using System;
using System.Xml.Serialization;

namespace alroVel.Route.OldModel
{
    public sealed class VideoPoint : TrackPoint, ICloneable
    {
        /// <summary>
        /// Not serialized, and true unless a caller clears it.
        /// </summary>
        private bool isValid = true;
		private double videoTime;

        public VideoPoint()
        {

        }

        public VideoPoint (double distance, double videoTime) : base(distance)
        {
            this.videoTime = videoTime;
        }

        [XmlIgnore]
        public DateTime VideoTimeDateTime
        {
            get 
            { 
                // For example, 3725.5 seconds gives 1900-01-01 01:02:05.500. Values of one day or
                // more roll over into later dates.
                return new DateTime(1900, 1, 1, 0, 0, 0, 0).Add(TimeSpan.FromSeconds(videoTime));
            }
            set 
            { 
                // Uses only the time-of-day parts, keeping the fraction. Example:
                // 01:02:05.500 gives 3725.5, and full days are lost. A Change event is raised.
                VideoTime = (
                    TimeSpan.FromMilliseconds(value.Millisecond)
                    .Add( TimeSpan.FromSeconds(value.Second) )
                    .Add( TimeSpan.FromMinutes(value.Minute) )
                    .Add( TimeSpan.FromHours(value.Hour) ).TotalSeconds);
            }
        }

        [XmlAttribute]
        public double VideoTime
        {
            get
            {
                return this.videoTime;
            }
            set
            {
                this.videoTime = value;
                CallChange();
            }
        }

        [XmlIgnore]
        public bool IsValid
        {
            get
            {
                return this.isValid;
            }
            set
            {
                this.isValid = value;
                CallChange();
            }
        }

        public override object Clone()
        {
            return new VideoPoint(distance, videoTime);
        }
    }
}
