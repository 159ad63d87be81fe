/*
 * Keeps a route video in step with a rider. The constructor picks the source once and subscribes
 * to the member and its training. Training events set a running flag, and UpdatePlaying plays only
 * while the training runs, the video is enabled and there is a source. Each distance update is
 * mapped through the sorted video points to a video time, and the player seeks there when it has
 * drifted past MaxDrift.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.Route.RoutePoint;
using alroVel.Route.RouteVideo;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using EvriNia.Routes;

namespace EvriNia.Controls.Video
{
    /// <summary>
    /// Plays the route's video (the downloaded file, else the stream) in step with the rider: the
    /// video point at the rider's distance gives the video time; the video pauses with the
    /// training and while it is not shown.
    /// </summary>
    public class TrainingVideoPlayerController
    {
        /// <summary>Drift in seconds after which the video jumps to the rider's place.</summary>
        private const double MaxDrift = 1.0;

        private readonly TrainingVideoElement _player;
        private readonly dravivioTrainingProfileLocalUser _member;
        private readonly dravivioRouteVideoPoint[] _points;
        private bool _videoEnabled = true;
        private bool _running;

        public TrainingVideoPlayerController(TrainingVideoElement player, dravivioTrainingProfileLocalUser member, dravivioRouteVideoManager media, VideoTypeSelection videoTypeSelection)
        {
            _player = player;
            _member = member;
            dravivioRoute route = member.ProfileTraining.Route;
            _points = route.VideoPoints.OrderBy(p => p.Distance).ToArray();
            _player.Source = GetSource(route, media, videoTypeSelection);

            member.ValueChanged += Member_ValueChanged;
            member.Training.TrainingStarted += t => SetRunning(true);
            member.Training.TrainingResume += t => SetRunning(true);
            member.Training.TrainingPaused += t => SetRunning(false);
            member.Training.TrainingFinished += t => SetRunning(false);
        }

        public bool VideoEnabled
        {
            get { return _videoEnabled; }
            set
            {
                _videoEnabled = value;
                UpdatePlaying();
            }
        }

        private static Uri GetSource(dravivioRoute route, dravivioRouteVideoManager media, VideoTypeSelection selection)
        {
            var video = media.GetVideoInfoForRoute(route.Id);
            // The local file is used when the choice is local or the video is downloaded, and only
            // with a non-empty path; otherwise the stream address is used.
            if (video != null && (selection.IsLocal() || video.IsDownloaded) && !string.IsNullOrEmpty(video.LocalFilePath))
                return new Uri(video.LocalFilePath);
            var overview = route.OverView;
            // HD takes the HD CDN address, else the HD address; otherwise the CDN address, else
            // the plain one. A missing address leaves Source null, and UpdatePlaying never plays a
            // null source.
            string url = selection.IsHd() ? overview.VideoHdCdnURL ?? overview.VideoHdURL : overview.VideoCdnURL ?? overview.VideoURL;
            return string.IsNullOrEmpty(url) ? null : new Uri(url);
        }

        private void SetRunning(bool running)
        {
            _running = running;
            // Play or pause always runs on the UI thread, whichever thread raises the training
            // event.
            Execute.OnUIThread(UpdatePlaying);
        }

        private void UpdatePlaying()
        {
            if (_running && _videoEnabled && _player.Source != null)
            {
                if (!_player.IsPlaying)
                    _player.Play();
            }
            else if (_player.IsPlaying)
                _player.Pause();
        }

        private void Member_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue value)
        {
            if (value.Attribute != dravivioAttribute.Dest || _points.Length == 0)
                return;
            double target = VideoTimeAt(_member.Distance);
            Execute.OnUIThread(() =>
            {
                // MediaPosition counts 1e7 units per second. With a target of 25 s, a position of
                // 24.5 s keeps playing and a position of 23.8 s jumps to 25 s.
                if (Math.Abs(_player.MediaPosition / 1e7 - target) > MaxDrift)
                    _player.MediaPosition = (long)(target * 1e7);
            });
        }

        /// <summary>Video time in seconds at a distance, between the two video points around it.</summary>
        private double VideoTimeAt(double distance)
        {
            int i = 0;
            // Points (0 m, 0 s), (100 m, 10 s) and (300 m, 40 s) at 200 m stop at i = 1.
            while (i < _points.Length - 1 && _points[i + 1].Distance < distance)
                i++;
            var a = _points[i];
            // Before the first point or past the last, that end point's time is used with no
            // extrapolation.
            if (i == _points.Length - 1 || distance <= a.Distance)
                return a.VideoTime;
            var b = _points[i + 1];
            double run = b.Distance - a.Distance;
            // At 200 m this gives 10 + 30 × 100 / 200 = 25 s. Two points at one distance give a's
            // time instead of dividing by zero.
            return run <= 0 ? a.VideoTime : a.VideoTime + (b.VideoTime - a.VideoTime) * (distance - a.Distance) / run;
        }
    }
}
