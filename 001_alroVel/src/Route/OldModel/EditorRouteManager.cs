/*
 * Scans an editor folder for old-model tracks and turns each one into a dravivioRoute. The routes
 * and their local videos are kept in two collections whose notifications are switched off. Reload
 * clears both collections, resets the negative id counter and visits each immediate subfolder of
 * EditorDirectory. A subfolder whose track XML file deserializes gets its Dir set, is passed to
 * AddVideo and is converted by CreateRouteFromOldModel. The folder comes from the saved setting
 * and falls back to a folder under the user's Personal folder when the setting is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using alroVel.IO;
using log4net;
using alroVel.Route.RouteVideo;
using alroVel.Route.RoutePoint;
using alroVel.Properties;

namespace alroVel.Route.OldModel
{
    public class EditorRouteManager
    {
        private static string _defaultEditorDirectory;
        private static string DefaultEditorDirectory
        {
            get
            {
                // Computed once and cached: a "EvriNia\Routes" folder under the user's
                // Personal folder.
                if (_defaultEditorDirectory == null)
                    _defaultEditorDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvriNia\\Routes");
                return _defaultEditorDirectory;
            }
        }

        public static string EditorDirectory
        {
            get
            {
                // An empty or null setting means the default folder is in use.
                String res = Settings.Default.EditorLoadDirectory;
                if (string.IsNullOrEmpty(res))
                    return DefaultEditorDirectory;
                return res;
            }
            set
            {
                // Choosing the default path, compared case-insensitively, stores an empty string,
                // so IsDefaultEditorDirectory reports true. Every assignment saves the settings at
                // once.
                if (!string.IsNullOrEmpty(value) && value.Equals(DefaultEditorDirectory, StringComparison.InvariantCultureIgnoreCase))
                    value = null;
                Settings.Default.EditorLoadDirectory = StringHelper.NullToEmpty(value);
                Settings.Default.Save();
            }
        }

        public static bool IsDefaultEditorDirectory
        {
            get
            {
                // Matches the getter's fallback: an empty setting is read as the default folder.
                return string.IsNullOrEmpty(Settings.Default.EditorLoadDirectory);
            }
        }

        private dravivioCollectionNotificator<dravivioRouteVideo> videos = new dravivioCollectionNotificator<dravivioRouteVideo>();
        private dravivioCollectionNotificator<dravivioRoute> editorRoutes = new dravivioCollectionNotificator<dravivioRoute>();
        /// <summary>
        /// Next id for tracks that have no server GID. It starts at -1 and drops by one after each
        /// such route is created, so local routes get -1, -2 and so on until Reload resets it.
        /// </summary>
        private int createdRouteId = -1;

        public EditorRouteManager()
        {
            videos.IsNotifying = false;
            editorRoutes.IsNotifying = false;
        }

        public dravivioRoute[] EditorRoutes
        {
            get
            {
                // Returns a new array, so callers cannot change the collection through it.
                return editorRoutes.ToArray();
            }
        }

        public dravivioRouteVideo[] Videos
        {
            get
            {
                return videos.ToArray();
            }
        }

        /// <summary>
        /// Returns null when the track names no video or the file is missing. Track.Video is null
        /// for a stream-only track while streaming is disallowed, so such tracks also return null
        /// here.
        /// </summary>
        public static FileInfo TrackVideoFile(Track track)
        {
            if (string.IsNullOrEmpty(track.Video))
                return null;
            FileInfo file = new FileInfo(track.VideoPath);
            if (!file.Exists)
                return null;
            return file;
        }

        /// <summary>
        /// Length is the distance of the last altitude point. A track with no altitude points
        /// throws here, and LoadTrack catches and logs that.
        /// </summary>
        public static dravivioRoute CreateRouteFromOldModel(Track oldRoute, int id)
        {
            dravivioRouteOverview overview = new dravivioRouteOverview()
            {
                ID = id,
                IsLocal = true,
                Name = oldRoute.Name,
                Length = (float) oldRoute.AltitudePoints[oldRoute.AltitudePoints.Count-1].Distance,
                OwnerId = oldRoute.UserOwnerGID,
            };
            dravivioRoute route = new dravivioRoute(overview);

            // Points are copied one to one and keep their order.
            dravivioRouteGeometryPoint[] geomPoints = new dravivioRouteGeometryPoint[oldRoute.AltitudePoints.Count];
            for (int i = 0; i < oldRoute.AltitudePoints.Count; i++)
            {
                AltitudePoint old = oldRoute.AltitudePoints[i];
                geomPoints[i] = new dravivioRouteGeometryPoint()
                {
                    Altitude = old.Altitude,
                    Distance = old.Distance,
                    Latitude = old.Latitude,
                    Longitude = old.Longitude,
                    KeyPoint = old.KeyPoint,
                };
            }

            dravivioRouteVideoPoint[] videoPoints = new dravivioRouteVideoPoint[oldRoute.VideoPoints.Count];
            for (int i = 0; i < oldRoute.VideoPoints.Count; i++)
            {
                VideoPoint old = oldRoute.VideoPoints[i];
                videoPoints[i] = new dravivioRouteVideoPoint()
                {
                    Distance = old.Distance,
                    Latitude = old.Latitude,
                    Longitude = old.Longitude,
                    VideoTime = old.VideoTime,
                };
            }


            route.GeometryPoints.AddRange(geomPoints);
            route.SetGpsFromGeometryPoints();
            route.VideoPoints.AddRange(videoPoints);

            // videoFile is null when the track has no existing video file.
            FileInfo videoFile = TrackVideoFile(oldRoute);
            overview.FillLocalVideo(videoFile);

            return route;
        }

        public void Reload()
        {
            videos.Clear();
            editorRoutes.Clear();
            createdRouteId = -1;
            LoadDirectory(EditorDirectory);
        }

        private void LoadDirectory(string dirName)
        {
            if (string.IsNullOrEmpty(dirName))
                return;
            LoadDirectory(new DirectoryInfo(dirName));
        }

        private void LoadDirectory(DirectoryInfo dir)
        {
            // A missing folder is skipped silently. Only immediate subfolders are read, and each
            // is treated as one track.
            if ( dir == null || !dir.Exists)
                return;
            foreach (DirectoryInfo subdir in dir.GetDirectories())
            {
                LoadTrack(subdir.FullName);
            }
        }

        private void LoadTrack(string dir)
        {
            string trackFile = Path.Combine(dir, Track.TRACK_FILE);
            if (!File.Exists(trackFile))
                return;
            // A file that fails to load yields null, and that folder is skipped.
            Track track = IO.dravivioIOUtils.LoadXmlFromFileNoException<Track>(trackFile, true);
            if (track == null)
                return;
            // Dir must be set before AddVideo, because VideoPath is built from it.
            track.Dir = dir;

            AddVideo(track);

            dravivioRoute newRoute = null;
            try
            {
                // A track that was never given a server id takes the next negative local id. For
                // example, two such tracks loaded in a row get -1 and -2.
                int id = track.GID;
                if (id < 0)
                    id = createdRouteId;
                newRoute = CreateRouteFromOldModel(track, id);
            }
            catch (Exception ex)
            {
                // A conversion error is logged and the track is skipped. Its video was already
                // registered by AddVideo above.
                log.Error("Error when CreateRouteFromOldModel file: " + trackFile, ex);
            }

            if (newRoute == null)
                return;

            // The counter moves only after a route with a negative id was created, so a failed
            // conversion does not use up an id.
            if (newRoute.Id < 0)
                createdRouteId--;
            editorRoutes.Add(newRoute);
        }

        private void AddVideo(Track track)
        {
            // Only tracks with a server id register a video. When two tracks share a GID, the
            // first one found is kept.
            if (track.GID < 0)
                return;

            FileInfo videoFile = TrackVideoFile(track);
            if (videoFile == null)
                return;

            if (videos.Any(v => v.RouteID == track.GID))
                return;

            dravivioRouteVideo video = new dravivioRouteVideo(track.GID, false, videoFile);
            video.RouteName = track.Name;
            videos.Add(video);
        }

        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
    }
}
