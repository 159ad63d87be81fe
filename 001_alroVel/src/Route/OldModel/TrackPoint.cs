/*
 * Abstract base for points along a track, ordered by distance, with optional latitude and
 * longitude that are written as the XML attributes "Lat" and "Lng". NaN stands for a missing
 * coordinate, and the matching Specified properties follow the XmlSerializer convention that
 * decides whether each attribute is written. Property setters raise onChange. SetLatLon raises
 * onChangeGeometry before onChange. Selected raises onSelectChanged and then onChange, but only
 * when the value really changes.
 */
using System;
using System.Xml.Serialization;

namespace alroVel.Route.OldModel
{
    public abstract class TrackPoint : IComparable, ICloneable
    {
        public const double MaxDistance = 1000000;
        public const double GapError = 0.001;
        public const double GapWarn = 0.01;

        #region Change
        public delegate void TrackPointAction(TrackPoint p);
        public event TrackPointAction onChange;
        public event TrackPointAction onChangeGeometry;
		public event TrackPointAction onSelectChanged;

        [XmlIgnore]
        public bool Selected {
            get {
                return this.selected;
            }
            set {
                if (this.selected == value)
                    return;
                this.selected = value;

                if (this.onSelectChanged != null)
                    this.onSelectChanged (this);
                this.CallChange ();
            }
        }

        /// <summary>
        /// Passes this point to the onChange subscribers, and does nothing when there are none.
        /// </summary>
        protected void CallChange()
        {
            if (this.onChange != null)
                this.onChange(this);
        }

        protected void CallChangeGeometry()
        {
            if (this.onChangeGeometry != null)
                this.onChangeGeometry(this);
        }
        #endregion Change

        [XmlAttribute]
        public double Distance
        {
            get
            {
                return this.distance;
            }
            set
            {
                // Setting the same value returns early, so no event fires. The test is exact
                // double equality, so assigning NaN over NaN still raises the event.
                if (this.distance == value)
                    return;
                this.distance = value;
                CallChange();
            }
        }

        public int CompareTo (Object other)
        {
            // Orders points by distance in ascending order, so 120 sorts before 350. A
            // non-TrackPoint argument throws InvalidCastException and a null one throws
            // NullReferenceException.
            return this.distance.CompareTo (((TrackPoint)other).distance);
        }

        /// <summary>
        /// NaN marks a coordinate as not set, so a new point has no position until one is assigned.
        /// </summary>
        protected double latitude = Double.NaN;
        protected double longitude = Double.NaN;
		bool selected = false;

        protected double distance = 0;

        public TrackPoint()
        {
        }

        public TrackPoint (double distance)
        {
            this.distance = distance;
        }

        [XmlAttribute (AttributeName = "Lat")]
        public virtual double Latitude
        {
            get
            {
                return this.latitude;
            }
            set
            {
                // Unlike SetLatLon, this setter raises only onChange and never onChangeGeometry.
                this.latitude = value;
                CallChange();
            }
        }


        [XmlIgnore]
        public bool LatitudeSpecified
        {
            get 
            { 
                // Infinity is also treated as unspecified, so XmlSerializer leaves out the Lat
                // attribute in both cases.
                return !Double.IsNaN(latitude) && !Double.IsInfinity(latitude); 
            }
            set
            {
                // Assigning true leaves the stored value as it is. Assigning false clears it to
                // NaN. Both raise onChange.
                if (!value)
                    this.latitude = Double.NaN;
                CallChange();
            }
        }

        [XmlAttribute (AttributeName = "Lng")]
        public virtual double Longitude
        {
            get
            {
                return this.longitude;
            }
            set
            {
                this.longitude = value;
                CallChange();
            }
        }

        public virtual void SetLatLon (double lat, double lon)
        {
            latitude = lat;
            longitude = lon;
            // Geometry listeners are notified before the general change listeners.
            CallChangeGeometry();
            CallChange ();
        }

        [XmlIgnore]
        public bool LongitudeSpecified
        {
            get 
            { 
                return !Double.IsNaN(longitude) && !Double.IsInfinity(longitude); 
            }
            set
            {
                if (!value)
                    this.longitude = Double.NaN;
                CallChange();
            }
        }

        public abstract object Clone();
    }
}
