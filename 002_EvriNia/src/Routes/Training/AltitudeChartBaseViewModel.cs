using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Route;
using alroVel.Route.RoutePoint;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// The altitude profile of a route for the altitude charts: its points by distance, the slope
    /// at a distance and the split points.
    /// </summary>
    public class AltitudeChartBaseViewModel : ViewModelBase
    {
        private readonly dravivioRouteGeometryPoint[] _points;
        private readonly double[] _splits;

        public AltitudeChartBaseViewModel(IList<dravivioRouteGeometryPoint> points)
        {
            _points = points.ToArray();
            _splits = new double[0];
        }

        public AltitudeChartBaseViewModel(dravivioRoute route)
        {
            _points = route.GeometryPoints.ToArray();
            _splits = route.Splits.Select(s => (double)s.Distance).ToArray();
        }

        public int Count => _points.Length;

        public IEnumerable<double> Splits => _splits;

        public double GetDistance(int index) => _points[index].Distance;

        public double GetAltitude(int index) => _points[index].Altitude;

        /// <summary>
        /// The middle of the segment that ends at the point; the first point's own distance.
        /// </summary>
        public double GetSlopeDistance(int index)
        {
            return index == 0 ? GetDistance(0) : (GetDistance(index - 1) + GetDistance(index)) / 2;
        }

        /// <summary>Slope in percent of the segment holding the distance.</summary>
        public double GetSlope(double distance)
        {
            if (_points.Length < 2)
                return 0;
            int i = SegmentEnd(distance);
            double run = GetDistance(i) - GetDistance(i - 1);
            return run <= 0 ? 0 : (GetAltitude(i) - GetAltitude(i - 1)) * 100 / run;
        }

        public double GetAltitudeInDistance(double distance)
        {
            if (_points.Length == 0)
                return 0;
            if (_points.Length == 1 || distance <= GetDistance(0))
                return GetAltitude(0);
            int i = SegmentEnd(distance);
            double run = GetDistance(i) - GetDistance(i - 1);
            if (run <= 0 || distance >= GetDistance(i))
                return GetAltitude(i);
            return GetAltitude(i - 1) + (GetAltitude(i) - GetAltitude(i - 1)) * (distance - GetDistance(i - 1)) / run;
        }

        /// <summary>Index (1 or more) of the first point at or beyond the distance; the last if none.</summary>
        private int SegmentEnd(double distance)
        {
            int lo = 1, hi = _points.Length - 1;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (GetDistance(mid) < distance) lo = mid + 1; else hi = mid;
            }
            return lo;
        }

        public MinMax<double> GetDistanceBounds()
        {
            return _points.Length == 0 ? new MinMax<double>(0, 0) : new MinMax<double>(GetDistance(0), GetDistance(_points.Length - 1));
        }

        public virtual MinMax<double> GetAltitudeBounds()
        {
            return _points.Length == 0 ? new MinMax<double>(0, 0) : new MinMax<double>(_points.Min(p => p.Altitude), _points.Max(p => p.Altitude));
        }
    }
}
