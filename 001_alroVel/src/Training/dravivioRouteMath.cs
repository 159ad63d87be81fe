using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Route.RoutePoint;

namespace alroVel.Route
{
    /// <summary>
    /// Riding physics and position along a route. Slopes given to the physics are fractions
    /// (0.05 = 5 %); slopes read from the geometry are in percent. Distances in metres, speeds in m/s.
    /// </summary>
    public static class dravivioRouteMath
    {
        const double G = 9.81;
        const double ROLLING = 0.004;
        // half of air density times drag area of a rider on the hoods
        const double AIR = 0.5 * 1.226 * 0.5;

        public static double GetWattFromSpeed(double speed, double weight, double slope)
        {
            double watt = speed * (weight * G * (ROLLING + slope) + AIR * speed * speed);
            return Math.Max(0, watt);
        }

        /// <summary>
        /// Solves power = v * (m g (crr + slope) + k v^2) for v by bisection; the right side is
        /// convex in v, so there is one root above zero.
        /// </summary>
        public static double GetSpeedFromWat(double watt, double weight, double slope)
        {
            Func<double, double> f = v => v * (weight * G * (ROLLING + slope) + AIR * v * v) - Math.Max(0, watt);
            double lo = 0, hi = 100;
            if (f(hi) <= 0)
                return hi;
            for (int i = 0; i < 60; i++)
            {
                double mid = (lo + hi) / 2;
                if (f(mid) > 0)
                    hi = mid;
                else
                    lo = mid;
            }
            return lo;
        }

        /// <summary>
        /// Slope in percent between two points.
        /// </summary>
        public static double GetSlopeValue(double startDist, double endDist, double startAlt, double endAlt)
        {
            if (endDist == startDist)
                return 0;
            return (endAlt - startAlt) / (endDist - startDist) * 100;
        }

        /// <summary>
        /// Slope in percent of the geometry segment that holds the distance.
        /// </summary>
        public static double GetSlopeInDistance(IEnumerable<dravivioRouteGeometryPoint> geometry, double distance)
        {
            var points = geometry.ToArray();
            int i = FindSegment(points, distance);
            if (i < 0)
                return 0;
            return GetSlopeValue(points[i].Distance, points[i + 1].Distance, points[i].Altitude, points[i + 1].Altitude);
        }

        public static bool GetLatLonFromDest(dravivioRoute route, double distance, out double latitude, out double longitude)
        {
            double altitude;
            return GetLatLonFromDest(route, distance, out latitude, out longitude, out altitude);
        }

        /// <summary>
        /// Position at a distance along the route, interpolated between geometry points; false
        /// (and zeros) when the route has no geometry or the distance lies outside it.
        /// </summary>
        public static bool GetLatLonFromDest(dravivioRoute route, double distance, out double latitude, out double longitude, out double altitude)
        {
            latitude = longitude = altitude = 0;
            var points = route == null ? null : route.GeometryPoints.ToArray();
            if (points == null || points.Length == 0 || distance < points[0].Distance || distance > points[points.Length - 1].Distance)
                return false;
            int i = FindSegment(points, distance);
            if (i < 0)
            {
                var p = points[points.Length - 1];
                latitude = p.Latitude;
                longitude = p.Longitude;
                altitude = p.Altitude;
                return true;
            }
            var a = points[i];
            var b = points[i + 1];
            double t = (distance - a.Distance) / (b.Distance - a.Distance);
            latitude = a.Latitude + (b.Latitude - a.Latitude) * t;
            longitude = a.Longitude + (b.Longitude - a.Longitude) * t;
            altitude = a.Altitude + (b.Altitude - a.Altitude) * t;
            return true;
        }

        /// <summary>
        /// Sum of the climbs between two distances of the route.
        /// </summary>
        public static double GetTotalAscended(IEnumerable<dravivioRouteGeometryPoint> geometry, double fromDistance, double toDistance)
        {
            var points = geometry.ToArray();
            double sum = 0;
            double? lastAlt = null;
            for (int i = 0; i < points.Length; i++)
            {
                var p = points[i];
                if (p.Distance < fromDistance)
                    continue;
                if (lastAlt == null)
                    lastAlt = i > 0 ? Interpolate(points[i - 1], p, fromDistance) : p.Altitude;
                double alt = p.Distance > toDistance ? Interpolate(points[i - 1], p, toDistance) : p.Altitude;
                if (alt > lastAlt)
                    sum += alt - lastAlt.Value;
                lastAlt = alt;
                if (p.Distance >= toDistance)
                    break;
            }
            return sum;
        }

        static double Interpolate(dravivioRoutePoint a, dravivioRoutePoint b, double distance)
        {
            if (b.Distance == a.Distance)
                return b.Altitude;
            return a.Altitude + (b.Altitude - a.Altitude) * (distance - a.Distance) / (b.Distance - a.Distance);
        }

        // index i of the segment [i, i+1] holding the distance, or -1
        static int FindSegment(IList<dravivioRouteGeometryPoint> points, double distance)
        {
            if (points == null)
                return -1;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                if (distance >= points[i].Distance && distance < points[i + 1].Distance)
                    return i;
            }
            return -1;
        }
    }
}
