/*
 * Holds one point of an older route model: a distance-based track point with altitude, lock flags
 * and a key-point flag, plus the inherited latitude and longitude, read and written as XML
 * attributes. Most setters store the value and then raise the base change notification. Setters
 * that move the point also raise the geometry notification. They hold geoChanged true only while
 * those calls run, so a handler can read GeometryChanging to tell a geometry edit from a plain
 * one. The constructors, Clone and RoundAltitude write fields directly and raise nothing.
 */
using System;
using System.Xml.Serialization;


namespace alroVel.Route.OldModel
{
    public sealed class AltitudePoint : TrackPoint, ICloneable
    {
        double recTime;
        public const double MaxAltitude = 10000;
        public const double MinAltitude = -1000;
        double altitude;
        bool keyPoint;
        bool lockedAlt;
        bool lockedDist;
        bool geoChanged;

        [XmlIgnore]
        public double RecordTime {
            get { return recTime; }
            set { recTime = value; } }

        /// <summary>
        /// True only while a notification raised from inside this class is running. At any other
        /// time it reads false.
        /// </summary>
        [XmlIgnore]
        public bool GeometryChanging { get { return geoChanged; } }

        [XmlAttribute("Alt")]
        public double Altitude
        {
            get { return altitude; }
            // Altitude raises only the plain change notification, not the geometry one, yet sets
            // the flag, so handlers still see an altitude edit as a geometry change.
            set {
                altitude = value;
                geoChanged = true;
                CallChange();
                geoChanged = false;
            }
        }

        [XmlAttribute("LockAlt")]
        public bool AltitudeLocked
        {
            get { return lockedAlt; }
            set {
                lockedAlt = value;
                CallChange();
            }
        }

        [XmlAttribute("LockDest")]
        public bool DistanceLocked
        {
            get { return lockedDist; }
            set {
                lockedDist = value;
                CallChange();
            }
        }


        [XmlAttribute("Key")]
        public bool KeyPoint
        {
            get { return keyPoint; }
            set {
                // Assigning the current value returns without any notification, unlike the other
                // setters, which notify on every assignment.
                if (keyPoint == value)
                    return;
                keyPoint = value;
                // Turning the key point on raises the geometry notification and then the change
                // notification, both with the flag set. Turning it off raises only the change
                // notification, with GeometryChanging false.
                if (keyPoint)
                {
                    geoChanged = true;
                    CallChangeGeometry();
                    CallChange();
                    geoChanged = false;
                    return;
                }
                CallChange();

            }
        }

        /// <summary>
        /// Raises only the geometry notification, with the flag set, and changes no data.
        /// </summary>
        public void SetGeomteryChangeEvent()
        {
            geoChanged = true;
            CallChangeGeometry();
            geoChanged = false;
        }

        [XmlAttribute("Lat")]
        public override double Latitude
        {
            get { return latitude; }
            set
            {
                geoChanged = true;
                latitude = value;
                CallChange();
                CallChangeGeometry();
                geoChanged = false;
            }
        }

        /// <summary>
        /// Assigns all three fields before notifying, so one pair of notifications covers the whole
        /// move instead of one pair per property.
        /// </summary>
        public void SetLanLon(double lat, double lon, double alt)
        {
            this.latitude = lat;
            this.longitude = lon;
            this.altitude = alt;
            geoChanged = true;
            CallChange();
            CallChangeGeometry();
            geoChanged = false;
        }

        public override void SetLatLon(double lat, double lon)
        {
            this.latitude = lat;
            this.longitude = lon;
            geoChanged = true;
            CallChange();
            CallChangeGeometry();
            geoChanged = false;
        }

        [XmlAttribute("Lng")]
        public override double Longitude
        {
            get { return longitude; }
            set
            {
                longitude = value;
                geoChanged = true;
                CallChange();
                CallChangeGeometry();
                geoChanged = false;
            }
        }

        public AltitudePoint()
        { }

        public AltitudePoint(double distance, double altitude) : base(distance)
        {
            this.altitude = altitude;
        }
        
        /// <summary>
        /// The copy is built through fields in an object initializer, so creating it raises no
        /// change events.
        /// </summary>
        public override object Clone()
        {
            return new AltitudePoint(this.distance, altitude)
            {
                latitude = latitude,
                longitude = longitude,
                keyPoint = keyPoint,
                lockedAlt = lockedAlt,
            };
        }

        /// <summary>
        /// Rounds to two decimals, for example 123.456 becomes 123.46, without raising a
        /// notification.
        /// </summary>
        public void RoundAltitude()
        {
            altitude = Math.Round(altitude, 2);
        }
    }
}
