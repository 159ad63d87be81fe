/*
 * Drives the ride screen for a structured workout, linking one local user's training to the graph
 * or video view, per-segment countdowns, timed instructions and load changes. The training
 * lifecycle sets the order: DoStart subscribes to instruction and media-skip events and seeks the
 * video if the training resumes mid-media, OnTimeChanged refreshes the segment and workout
 * countdowns and the current-lap statistics on each tick, and DoAfterStop removes those handlers.
 * Video playback follows the training state in OnStateChanged and when the media opens, and
 * seeking is requested through a WorkoutMediaSkipMessage on the shared messenger. When a second
 * member is passed in, a RealPartner view model mirrors the countdowns. Non-primary windows keep
 * video muted and skip hotkeys and pedaling handling.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using alroVel;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Workout;
using alroVel.Workout;
using EvriNia.Controls;
using EvriNia.Controls.Video;
using EvriNia.Properties;
using EvriNia.Training;
using EvriNia.Training.CurrentDataPanel;

namespace EvriNia.Workouts.Training
{
    public class TrainingViewModel : IntervalTrainingViewModelBase<dravivioTrainingWorkoutLocalUser>, IHandle<StartTrainingMessage>
    {
        private readonly CurrentSegmentWorkoutViewModel _segmentWorkout;
        private readonly SegmentInfo _currentSegment;
        private readonly string _localVideoPath;
        /// <summary>
        /// Member colours are picked by a member's position in WorkoutTraining.Members, so position
        /// 0 gets the blue resource, 1 green, 2 yellow and 3 red.
        /// </summary>
        private readonly SolidColorBrush[] userBackgrounds = new[]
        {
            Application.Current.FindResource("VTBlueBrush") as SolidColorBrush,
            Application.Current.FindResource("VTGreenBrush") as SolidColorBrush,
            Application.Current.FindResource("VTYellowBrush") as SolidColorBrush,
            Application.Current.FindResource("VTRedBrush") as SolidColorBrush
        };

        private TrainingSimpleVideoElement _videoPlayer;
        private SettingsViewModel _settings;
        private bool _showVideoPlayerSlider;
        private string _nextSegmentValue;
        private string _instruction;
        /// <summary>
        /// Double.MinValue is the marker for no pending instruction; otherwise it holds the elapsed
        /// time at which Instruction is cleared.
        /// </summary>
        private double _instructionCleanTime = Double.MinValue;
        private bool _primaryWindow = true;
        private bool _hasRealPartner;
        private RealPartner _realPartner;
        /// <summary>
        /// Set from enablePremiumStream; HasVideo needs it to accept a remote URL when there is no
        /// local video file.
        /// </summary>
        private bool streamEnabled = false;
        private SolidColorBrush _userBackground;
        private SolidColorBrush _partnerBackground;

        protected override bool ShowLapAutomatically
        {
            get
            {
                return RideSettings.Default.DisplayAutoLaps;
            }
        }

        public CurrentSegmentWorkoutViewModel SegmentWorkout
        {
            get
            {
                return _segmentWorkout;
            }
        }

        public SegmentInfo CurrentSegment
        {
            get
            {
                return _currentSegment;
            }
        }

        public TrainingSimpleVideoElement VideoPlayer
        {
            get
            {
                return _videoPlayer;
            }
            // Mutes a non-primary window whatever the user setting says, and hooks MediaOpened so
            // that newly opened media matches the training state.
            set
            {
                _videoPlayer = value;
                MuteVideo(PrimaryWindow ? RideSettings.Default.MuteVideo : true);
                VideoPlayer.MediaOpened += _videoPlayer_MediaOpened;
            }
        }

        /// <summary>
        /// When media opens, the player pauses if the training has not started and plays if it is
        /// running. A started but paused training leaves the player as it is.
        /// </summary>
        private void _videoPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (!_localTraining.WorkoutTraining.IsStarted)
            {
                VideoPlayer.LoadedBehavior = WPFMediaKit.DirectShow.MediaPlayers.MediaState.Pause;
                VideoPlayer.Pause();
                return;
            }
            if(!_localTraining.WorkoutTraining.IsPaused)
            {
                VideoPlayer.LoadedBehavior = WPFMediaKit.DirectShow.MediaPlayers.MediaState.Play;
                VideoPlayer.Play();
            }
        }

        public override string PromoPictureURL 
        {
            get
            {
                return _localTraining.WorkoutTraining.Workout.PromoPictureUrl;
            }
        }

        /// <summary>
        /// A workout URL containing "//", such as a scheme-qualified address, takes priority over
        /// the local file path. With neither, the result is null.
        /// </summary>
        public Uri WorkoutVideoURL
        {
            get
            {
                if (!String.IsNullOrEmpty(_localTraining.WorkoutTraining.Workout.VideoURL) && _localTraining.WorkoutTraining.Workout.VideoURL.Contains("//"))
                {
                    return new Uri(_localTraining.WorkoutTraining.Workout.VideoURL);
                }
                if (!string.IsNullOrEmpty(_localVideoPath))
                {
                    return new Uri(_localVideoPath);
                }
                return null;
            }
        }

        /// <summary>
        /// True only when there is a URL and either premium streaming is on or a local file exists,
        /// so a remote-only URL without streaming counts as no video.
        /// </summary>
        public override bool HasVideo 
        { 
            get 
            {
                return WorkoutVideoURL != null && (streamEnabled ||!String.IsNullOrEmpty(_localVideoPath));
            }
        }

        public SettingsViewModel Settings
        {
            get
            {
                return _settings;
            }
            // Moves the PropertyChanged handler from the old settings object to the new one, so
            // only the current one drives ShowVideo, and copies the current ShowVideo into it
            // before listening.
            set
            {
                if (_settings != value)
                {
                    if (_settings != null)
                    {
                        _settings.PropertyChanged -= _settings_PropertyChanged;
                    }
                    _settings = value;

                    if (_settings != null)
                    {
                        _settings.ShowVideo = ShowVideo;
                        _settings.PropertyChanged += _settings_PropertyChanged;
                    }
                    NotifyOfPropertyChange(() => Settings);
                }
            }
        }

        /// <summary>
        /// Any settings property change copies ShowVideo back and re-sends the current media time,
        /// which seeks a synchronized video to where the training is.
        /// </summary>
        private void _settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ShowVideo = Settings.ShowVideo;
            training_SkipMediaTime(_localTraining.WorkoutTraining.MediaTime);
        }

        public string NextSegmentValue
        {
            get
            {
                return _nextSegmentValue;
            }
            set
            {
                if (_nextSegmentValue != value)
                {
                    _nextSegmentValue = value;
                    NotifyOfPropertyChange(() => NextSegmentValue);
                }
            }
        }

        public string Instruction
        {
            get
            {
                return _instruction;
            }
            set
            {
                if (_instruction != value)
                {
                    _instruction = value;
                    NotifyOfPropertyChange(() => Instruction);
                }
            }
        }

        public bool PrimaryWindow
        {
            get
            {
                return _primaryWindow;
            }
            set
            {
                _primaryWindow = value;
                NotifyOfPropertyChange(() => PrimaryWindow);
            }
        }

        public bool HasRealPartner
        {
            get
            {
                return _hasRealPartner;
            }
            set
            {
                _hasRealPartner = value;
                NotifyOfPropertyChange(() => HasRealPartner);
            }
        }

        public RealPartner RealPartner
        {
            get
            {
                return _realPartner;
            }
            set
            {
                _realPartner = value;
                NotifyOfPropertyChange(() => RealPartner);
            }
        }

        public SolidColorBrush UserBackground
        {
            get { return _userBackground; }
            set
            {
                _userBackground = value;
                NotifyOfPropertyChange("UserBackground");
            }
        }

        public SolidColorBrush PartnerBackground
        {
            get { return _partnerBackground; }
            set
            {
                _partnerBackground = value;
                NotifyOfPropertyChange("PartnerBackground");
            }
        }

        public bool ShowVideoPlayerSlider
        {
            get
            {
                return _showVideoPlayerSlider;
            }
            set
            {
                _showVideoPlayerSlider = value;
                NotifyOfPropertyChange(() => ShowVideoPlayerSlider);
            }
        }

        /// <summary>
        /// The partner, if any, must be one of localTraining's members, because its index in
        /// Members picks the partner colour. The same applies to localTraining itself.
        /// </summary>
        public TrainingViewModel(dravivioTrainingWorkoutLocalUser localTraining, string localVideoPath,
            bool primaryWindow = true, bool enablePremiumStream = false, dravivioTrainingWorkoutLocalUser realPartner = null) : base(localTraining, supportResistanceOffset: true)
        {
            PrimaryWindow = primaryWindow;

            _loadControl.LoadType = localTraining.WorkoutTraining.Workout.Type;
            _segmentWorkout = new CurrentSegmentWorkoutViewModel();
            _currentSegment = new SegmentInfo();
            _localVideoPath = localVideoPath;
            // Skipping a segment changes the segment layout, so the graph is rebuilt through this
            // handler.
            localTraining.WorkoutTraining.OnSegmentSkipped += WorkoutTraining_OnSegmentSkipped;
            // In future we can change this when we can start and join virtual group training.
            RealPartnerRide = localTraining.WorkoutTraining.Members.Length > 1;

            // hide dropbox for real partner ride
            _loadControl.Compact = RealPartnerRide;

            HasRealPartner = realPartner != null;

            if (HasRealPartner)
            {
                RealPartner = new RealPartner(realPartner, localTraining.WorkoutTraining.Workout.Type);
                PartnerBackground = userBackgrounds[localTraining.WorkoutTraining.Members.ToList().IndexOf(realPartner)];
            }

            UserBackground = userBackgrounds[localTraining.WorkoutTraining.Members.ToList().IndexOf(localTraining)];

            // The slider lets the user seek manually only when the video is not kept in sync with
            // the workout.
            ShowVideoPlayerSlider = !localTraining.WorkoutTraining.Workout.SynchronizeVideo;

            streamEnabled = enablePremiumStream;
        }

        private void WorkoutTraining_OnSegmentSkipped()
        {
            RecreateGraphModel();
        }

        /// <summary>
        /// RealPartner is disposed both here and in DoUnload, whichever runs.
        /// </summary>
        protected override void DoUnsubscribe()
        {
            base.DoUnsubscribe();
            if (this.RealPartner != null)
            {
                this.RealPartner.Dispose();
            }
        }

        /// <summary>
        /// Restores the saved Video mode only if this workout actually has video, otherwise falls
        /// back to Graph.
        /// </summary>
        protected override void DoLoad()
        {
            base.DoLoad();
            if (RideSettings.Default.WorkoutViewMode == TrainingViewMode.Video && HasVideo)
            {
                ViewMode = TrainingViewMode.Video;
            }
            else
            {
                ViewMode = TrainingViewMode.Graph;
            }
        }

        /// <summary>
        /// Stores the current view mode before base unload so the next ride can restore it in
        /// DoLoad.
        /// </summary>
        protected override void DoUnload()
        {
            if (this.RealPartner != null)
            {
                this.RealPartner.Dispose();
            }

            RideSettings.Default.WorkoutViewMode = ViewMode;
            base.DoUnload();
        }

        /// <summary>
        /// Pauses the player whenever the training is paused or not yet started, and starts it
        /// again when the training is running but the player has stopped.
        /// </summary>
        protected override void OnStateChanged(dravivioTraining training)
        {
            base.OnStateChanged(training);

            if (training.IsPaused || !training.IsStarted)
            {
                VideoPlayer.LoadedBehavior = WPFMediaKit.DirectShow.MediaPlayers.MediaState.Pause;
                VideoPlayer.Pause();
            }
            
            // The vídeo ended manually
            if (!training.IsPaused && !VideoPlayer.IsPlaying && training.IsStarted)
            {
                VideoPlayer.LoadedBehavior = WPFMediaKit.DirectShow.MediaPlayers.MediaState.Play;
                VideoPlayer.Play();
            }
        }

        /// <summary>
        /// For example, an instruction shown at elapsed 120 with ShowTimeDuration 10 is cleared on
        /// the first tick where the elapsed time reaches 130.
        /// </summary>
        private void training_ShowInstruction(dravivioWorkoutInstruction value)
        {
            Instruction = value.Text;
            _instructionCleanTime = _localTraining.WorkoutTraining.ElapsedTime + value.ShowTimeDuration;
        }

        /// <summary>
        /// Seek requests are ignored for workouts whose video is not synchronized.
        /// </summary>
        private void training_SkipMediaTime(double value)
        {
            if (_localTraining.WorkoutTraining.Workout.SynchronizeVideo)
            {
                _messenger.PublishOnUIThread(new WorkoutMediaSkipMessage(value));
            }
        }

        /// <summary>
        /// Clamps the new value to 0..maxLoad; on a treadmill, 29 + 2 gives 30 and 1 - 5 gives 0.
        /// If the value would not change, nothing happens. A part of the segment already ridden is
        /// split off so the graph keeps the old load for elapsed time. Example: durations
        /// 60,120,90, editing index 1 at elapsed 100 gives beginning 60 and processed 40. A
        /// 40-second copy with the old value is inserted, the segment shrinks to 80, its MediaTime
        /// moves by 40 and it takes the new value.
        /// </summary>
        private void ChangeLoad(dravivioWorkoutSegment segment, float offset)
        {
            if (segment == null)
            {
                throw new ArgumentNullException("segment");
            }

            float maxLoad = _localTraining.WorkoutTraining.Workout.Type == dravivioWorkoutType.TypeActiveTreadmill 
                ? 30f //km/hod
                : Single.MaxValue;
            float newValue = Math.Max(0, Math.Min(segment.Value + offset, maxLoad));
            if (segment.Value != newValue)
            {
                var segments = _localTraining.WorkoutTraining.Workout.Segments; 
                int segmentIndex = segments.IndexOf(segment);
                float segmentBeginning = segments.Take(segmentIndex).Sum(_ => _.Duration);
                float lastSegmentProcessedDuration = Convert.ToSingle(_localTraining.WorkoutTraining.ElapsedTime) - segmentBeginning;
                // At elapsed 200 in that example, processed is 140, which is not below 120, so the
                // same offset is applied to the next segment instead.
                if (lastSegmentProcessedDuration < segment.Duration) //current segment not passed yet
                {
                    if (lastSegmentProcessedDuration > 0) //some time passed since last skip or load change
                    {
                        var newFragment = new dravivioWorkoutSegment
                            {
                                ID = segment.ID,
                                Duration = lastSegmentProcessedDuration,
                                Value = segment.Value,
                                SecondaryValue = segment.SecondaryValue,
                                MediaTime = segment.MediaTime,
                                Text = segment.Text
                            };
                        segments.Insert(segmentIndex, newFragment);
                        // Shrinking the remaining part and moving its MediaTime keeps the total
                        // duration and the video position of later segments unchanged.
                        segment.Duration -= lastSegmentProcessedDuration;
                        segment.MediaTime += lastSegmentProcessedDuration;
                    }

                    segment.Value = newValue;
                    _loadControl.TargetLoad = newValue;

                    RecreateGraphModel();
                }
                else //current segment passed, try to change next segment
                {
                    segmentIndex++;
                    if (segmentIndex < segments.Count)
                    {
                        ChangeLoad(segments[segmentIndex], offset);
                    }
                }
                
            }
            
        }

        /// <summary>
        /// In a partner ride, only Graph and Video are toggled. Graph switches to Video only if
        /// video exists and is enabled, and any other mode throws.
        /// </summary>
        protected override void ChangeViewMode()
        {
            if (!HasRealPartner)
            {
                base.ChangeViewMode();
                return;
            }

            //Two users ride - can't change camera mode.
            switch (ViewMode)
            {
                case TrainingViewMode.Graph:
                    if (HasVideo && this.ShowVideo)
                    {
                        ViewMode = TrainingViewMode.Video;
                    }
                    break;
                case TrainingViewMode.Video:
                    ViewMode = TrainingViewMode.Graph;
                    break;
                default:
                    throw new NotImplementedException(ViewMode.ToString());
            }
        }

        protected override GraphViewModel DoCreateGraphModel()
        {
            return new GraphViewModel(
                _localTraining.Activity,
                _localTraining.WorkoutTraining.Workout);
        }

        /// <summary>
        /// Handlers attached here are removed in DoAfterStop; a MediaTime above zero means the
        /// training resumes mid-media, so the video is sought at once.
        /// </summary>
        protected override void DoStart(dravivioTraining training)
        {
            base.DoStart(training);

            var workoutTraining = (dravivioTrainingWorkout)training;
            workoutTraining.ShowInstruction += training_ShowInstruction;
            workoutTraining.SkipMediaTime += training_SkipMediaTime;

            if (workoutTraining.MediaTime > 0)
            {
                training_SkipMediaTime(workoutTraining.MediaTime);
            }
        }

        protected override void DoAfterStop(dravivioTraining training)
        {
            base.DoAfterStop(training);

            var workoutTraining = (dravivioTrainingWorkout)training;
            workoutTraining.ShowInstruction -= training_ShowInstruction;
            workoutTraining.SkipMediaTime -= training_SkipMediaTime;
        }

        /// <summary>
        /// Remaining times are clamped at zero; for example, a segment end of 300 at elapsed 310
        /// shows 0 instead of a negative span.
        /// </summary>
        protected override void OnTimeChanged(dravivioTraining training)
        {
            base.OnTimeChanged(training);

            var workoutTraining = (dravivioTrainingWorkout)training;

            //Current segment time
            _segmentWorkout.Segment = TimeSpan.FromSeconds(Math.Max(0, workoutTraining.CurrentSegmentEndTime - training.ElapsedTime));

            //Workout time
            _segmentWorkout.Workout = TimeSpan.FromSeconds(Math.Max(0, workoutTraining.Workout.Duration - training.ElapsedTime));

            if (this.RealPartner != null)
            {
                this.RealPartner.UpdateSegmentWorkout(_segmentWorkout.Segment, _segmentWorkout.Workout);
            }

            //Instruction
            if (_instructionCleanTime != Double.MinValue && _instructionCleanTime <= training.ElapsedTime)
            {
                _instructionCleanTime = Double.MinValue;
                Instruction = null;
            }

            // Averages come from the current lap, so the values shown cover the current lap rather
            // than the whole ride.
            var attributesStatistic = _localTraining.CurrentLap.Statistic.AttributesStatistics;
            _currentSegment.AvgPower = attributesStatistic.GetStatisticForAttribute(dravivioAttribute.Power).Average;
            _currentSegment.AvgCadence = attributesStatistic.GetStatisticForAttribute(dravivioAttribute.Cadence).Average;
            _currentSegment.AvgHeartRate = attributesStatistic.GetStatisticForAttribute(dravivioAttribute.HeartRate).Average;
            _currentSegment.ElapsedTime = TimeSpan.FromSeconds(_localTraining.CurrentLap.Duration);

            // Segment number, name and next value are only updated once the training has started.
            if (!_localTraining.Training.IsStarted)
            {
                return;
            }
            var currentSegments = _localTraining.WorkoutTraining.Workout.Segments;
            var currentSegment = _localTraining.WorkoutTraining.CurrentSegment;
            var currentSegmentIndex = currentSegments.IndexOf(currentSegment);

            var nextSegmentIndex = currentSegmentIndex + 1;
            // After the last segment there is no next one, so NextSegmentValue is formatted from
            // 0.
            var nextSegment = nextSegmentIndex < currentSegments.Count ? currentSegments[nextSegmentIndex] : null;

            _currentSegment.Number = currentSegmentIndex + 1;
            _currentSegment.Name = currentSegment.Text;
            NextSegmentValue = string.Format(_loadControl.GetLoadFormat(), nextSegment != null ? nextSegment.Value : 0);
        }

        /// <summary>
        /// Only the primary window reacts to pedaling changes, so a second window does not handle
        /// the same event again.
        /// </summary>
        protected override void OnPedalingChanged(dravivioPedalingChange change)
        {
            if (!_primaryWindow)
            {
                return;
            }
            base.OnPedalingChanged(change);
        }

        /// <summary>
        /// In a solo ride, the workout's segments are edited directly. In a partner ride, only this
        /// user's resistance offset changes, and the shared segments stay as they are.
        /// </summary>
        protected override void DoChangeLoad(float offset)
        {
            if (!RealPartnerRide)
            {
                ChangeLoad(_localTraining.WorkoutTraining.CurrentSegment, offset);
                return;
            }

            this._localTraining.ChangeResistanceOffset(offset);
            this._loadControl.TargetOffset = this._localTraining.ResistanceOffset;
        }

        /// <summary>
        /// Hotkeys are registered only by the primary window, so each key is bound once.
        /// </summary>
        protected override void DoRegisterHotkeys(WindowHotkeys hotKeys)
        {
            if (_primaryWindow)
            {
                base.DoRegisterHotkeys(hotKeys);
            }
        }

        public void ChangePartnerLoad(ChangeLoadRoutedEventArgs e)
        {
            this.RealPartner.ChangeLoad(e.LoadOffset);
        }

        #region Overrides

        /// <summary>
        /// Skips the current segment; the graph rebuild happens in the OnSegmentSkipped handler
        /// hooked in the constructor.
        /// </summary>
        public override void NextInterval()
        {
            _localTraining.WorkoutTraining.SkipSegment();
        }

        #endregion Overrides

        #region Menu Actions

        public void MuteVideo(bool mute)
        {
            VideoHelper.Mute(VideoPlayer, mute);
        }

        /// <summary>
        /// Each call creates a fresh settings view model, and the Settings setter moves the change
        /// handler onto it.
        /// </summary>
        public void ShowSettings()
        {
            Settings = new SettingsViewModel(this);
        }

        #endregion
    }
}
