using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using alroVel.IO;
using alroVel.Route.RoutePoint;
using log4net;

namespace alroVel.Route.Rlv
{
    /// <summary>
    /// What the licence check reads of a Brarelio film: its product, whether the product needs a
    /// licence, and the film's description.
    /// </summary>
    public class TtsRoute
    {
        public string Product { get; set; }
        public bool ProductRequiresLicence { get; set; }
        public string VideoDescription { get; set; }
    }

    /// <summary>
    /// Loads real life video routes from files as local routes (negative ids). The XML routes are
    /// read as track points (Gpx11); a file that cannot be read gives null. The film (.tts) reader
    /// is a plain stand-in: the film format is binary and encrypted and no served package reads it.
    /// </summary>
    public static class RlvLoader
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        private const double EARTH_RADIUS = 6371000;
        private static int lastId = -100000;

        public static RlvRoute LoadRlvDeXmlRoute(string fileName)
        {
            return LoadXmlRoute(fileName);
        }

        public static RlvRoute LoadBikeLabRlvRoute(string fileName)
        {
            return LoadXmlRoute(fileName);
        }

        /// <summary>
        /// Stand-in for the film reader: a film is a route named after its file, without track,
        /// whose product (also the file name) is taken to need a licence, so no film is opened
        /// unlicensed.
        /// </summary>
        public static RlvRoute LoadTtsRoute(string fileName)
        {
            if (!File.Exists(fileName))
                return null;
            string name = Path.GetFileNameWithoutExtension(fileName);
            var overview = new dravivioRouteOverview() { ID = Interlocked.Decrement(ref lastId), IsLocal = true, Name = name };
            var film = new TtsRoute() { Product = name, ProductRequiresLicence = true, VideoDescription = name };
            return new RlvRoute(new dravivioRoute(overview), film);
        }

        public static RlvRoute LoadAnyRlv(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".tts":
                    // This path checks no licence, so only films that need none are opened here.
                    RlvRoute film = LoadTtsRoute(fileName);
                    return film != null && !((TtsRoute)film.Data).ProductRequiresLicence ? film : null;
                case ".xml":
                    return LoadXmlRoute(fileName);
                default:
                    log.Warn("Route format not readable: " + fileName);
                    return null;
            }
        }

        private static RlvRoute LoadXmlRoute(string fileName)
        {
            Gpx11 gpx = dravivioFileLoader<Gpx11>.LoadFromFile(fileName);
            wptType[] points = gpx?.trk?.Where(t => t.trkseg != null).SelectMany(t => t.trkseg).Where(s => s.trkpt != null).SelectMany(s => s.trkpt).ToArray();
            if (points == null || points.Length < 2)
                return null;

            var geometry = new dravivioRouteGeometryPoint[points.Length];
            double distance = 0, climb = 0;
            for (int i = 0; i < points.Length; i++)
            {
                if (i > 0)
                {
                    distance += Distance(points[i - 1], points[i]);
                    climb += Math.Max(0, points[i].ele - points[i - 1].ele);
                }
                geometry[i] = new dravivioRouteGeometryPoint()
                {
                    Latitude = points[i].lat,
                    Longitude = points[i].lon,
                    Altitude = points[i].ele,
                    Distance = distance,
                    KeyPoint = i == 0 || i == points.Length - 1
                };
            }
            var overview = new dravivioRouteOverview()
            {
                ID = Interlocked.Decrement(ref lastId),
                IsLocal = true,
                Name = Path.GetFileNameWithoutExtension(fileName),
                Length = (float)distance,
                UpClimb = (int)climb
            };
            var route = new dravivioRoute(overview);
            route.GeometryPoints.AddRange(geometry);
            route.SetGpsFromGeometryPoints();
            return new RlvRoute(route);
        }

        /// <summary>Great-circle distance in metres.</summary>
        private static double Distance(wptType a, wptType b)
        {
            double rad = Math.PI / 180;
            double dLat = (b.lat - a.lat) * rad, dLon = (b.lon - a.lon) * rad;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(a.lat * rad) * Math.Cos(b.lat * rad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EARTH_RADIUS * Math.Asin(Math.Sqrt(h));
        }
    }
}
