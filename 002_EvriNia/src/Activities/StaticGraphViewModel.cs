/*
 * Shows a static graph of a finished activity, built on ProfileGraphViewModelBase. It has
 * visibility toggles for the power, speed, cadence, heart-rate and pedal-balance series. The
 * constructor chooses the heart fill opacity and the default power scale from the activity's
 * training type. For workout and FTP-test activities it also builds a profile from the activity.
 * The Has…Data properties tell the view whether each series has any points, and DoLoad stops the
 * inherited timer after the base load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel;
using alroVel.Activity;
using alroVel.Training;
using alroVel.Workout;
using EvriNia.Controls.Graph;
using EvriNia.Routes.Training;

using OxyPlot;

namespace EvriNia.Activities {
    public class StaticGraphViewModel : ProfileGraphViewModelBase {
        /// <summary>
        /// All series start visible.
        /// </summary>
        private bool _showPower = true;
        private bool _showSpeed = true;
        private bool _showCadence = true;
        private bool _showHeart = true;
        private bool _showPedals = true;

        /// <summary>
        /// These three fields are assigned only in the constructor, according to the training type.
        /// </summary>
        private readonly Profile _profile;
        private readonly double _heartFillOpacity;
        private readonly double _defaultMaxPower;

        public Profile Profile => _profile;
        public double HeartFillOpacity => _heartFillOpacity;
        /// <summary>
        /// Supplies the base class with the power scale chosen in the constructor.
        /// </summary>
        protected override double DefaultMaxPower => _defaultMaxPower;

        /// <summary>
        /// Only a workout or FTP-test activity whose profile factory could be created has a
        /// profile.
        /// </summary>
        public bool ShowProfile {
            get {
                return _profile != null;
            }
        }

        public bool ShowPower {
            get {
                return _showPower;
            }

            set {
                // Notifies only on an actual change. ShowPedalBalance, by contrast, notifies on
                // every assignment.
                if (_showPower != value) {
                    _showPower = value;
                    NotifyOfPropertyChange(() => ShowPower);
                }
            }
        }

        public bool ShowSpeed {
            get {
                return _showSpeed;
            }

            set {
                if (_showSpeed != value) {
                    _showSpeed = value;
                    NotifyOfPropertyChange(() => ShowSpeed);
                }
            }
        }

        public bool ShowCadence {
            get {
                return _showCadence;
            }

            set {
                if (_showCadence != value) {
                    _showCadence = value;
                    NotifyOfPropertyChange(() => ShowCadence);
                }
            }
        }

        public bool ShowHeart {
            get {
                return _showHeart;
            }

            set {
                if (_showHeart != value) {
                    _showHeart = value;
                    NotifyOfPropertyChange(() => ShowHeart);
                }
            }
        }

        public bool ShowPedalBalance {
            get {
                return _showPedals;
            }

            set {
                _showPedals = value;
                NotifyOfPropertyChange(() => ShowPedalBalance);
                // HasPedalBalanceData is raised together with the toggle, so anything bound to it
                // is re-evaluated as well.
                NotifyOfPropertyChange(() => HasPedalBalanceData);
            }
        }

        public bool HasPowerData {
            get {
                // Each Has…Data getter calls Any() on its series every time it is read.
                return PowerData.Any();
            }
        }

        public bool HasCadenceData {
            get {
                return CadenceData.Any();
            }
        }

        public bool HasSpeedData {
            get {
                return SpeedData.Any();
            }
        }

        public bool HasHeartRateData {
            get {
                return HeartData.Any();
            }
        }

        public IEnumerable<DataPoint> PedalBalanceData {
            get {
                // Read from the activity on each access, so HasPedalBalanceData reads the data
                // again each time it is queried.
                return ReadActivityData(dravivioAttribute.PowerBalance);
            }
        }

        public bool HasPedalBalanceData {
            get {
                return PedalBalanceData.Any();
            }
        }

        public StaticGraphViewModel(dravivioActivity activity) : base(activity) {
            switch (activity.TrainingType) {
            case dravivioTrainingType.FreeRide:
            case dravivioTrainingType.Route:
            case dravivioTrainingType.OnlineRace:
                // Free ride, route and online race use a half-opaque heart fill and scale power to
                // the FTP value.
                _heartFillOpacity = 0.5;
                _defaultMaxPower = _ftpPower;
                break;
            case dravivioTrainingType.Workout:
            case dravivioTrainingType.FTPTest:
                // Workout types use no heart fill.
                _heartFillOpacity = 0;
                var profileFactory = ProfileFactory.CreateFromActivity(activity);
                // Without a factory the constructor returns early. The profile stays null, the
                // default max power stays 0, and the time axis maximum below is not set.
                if (profileFactory == null) {
                    return;
                }

                _profile = profileFactory.Build();
                // Test workouts scale to FTP. Other workouts take the larger of FTP and the
                // profile's MaxSize: with FTP 250 and MaxSize 300 the scale is 300, and with
                // MaxSize 200 it is 250.
                if (_profile.WorkoutType == dravivioWorkoutType.Test) {
                    _defaultMaxPower = _ftpPower;
                } else {
                    _defaultMaxPower = Math.Max(_ftpPower, _profile.MaxSize);
                }

                break;
            default:
                // Any other training type is treated like free ride.
                _heartFillOpacity = 0.5;
                _defaultMaxPower = _ftpPower;
                break;
            }
            // Caps the time axis at the activity's duration.
            _time.SetAbsoluteMaximum(activity.Duration);
        }

        protected override void DoLoad() {
            base.DoLoad();
            // The inherited timer is stopped immediately after the base load, so it does not drive
            // this graph.
            _timer.Stop();
        }
    }
}
