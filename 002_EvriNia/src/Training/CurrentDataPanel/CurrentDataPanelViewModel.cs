/*
 * Turns a running training session into the values of a live data panel: ride time, distance,
 * power, speed, cadence, heart rate, gears and climb, each held in its own child view model. The
 * constructor creates the children and subscribes to the session, the local member and, when the
 * trainer supports gearing, the selected bike's gears. Per-sample values come through the member's
 * ValueChanged event, and each attribute is sent to its child. Time ticks refresh the running
 * totals, the distance to the finish and the climb figures. Pause and cool-down zero the speed,
 * and DoUnsubscribe removes every handler the constructor added.
 */
using alroVel.Activity;
using alroVel.Activity.Statistic;
using alroVel;
using alroVel.Route;
using alroVel.Training.Profile;
using alroVel.User;
using alroVel.User.Bike;
using System;
using alroVel.Training;
using EvriNia.Controls;

namespace EvriNia.Training.CurrentDataPanel
{
    public class CurrentDataPanelViewModel : SubscribedViewModelBase
    {
        /// <summary>
        /// Converts metres per second to kilometres per hour: 10 becomes 36. It is applied to
        /// current, maximum and average speed alike.
        /// </summary>
        private const double CONVERT_SPEED_RATIO= 3.6;
        /// <summary>
        /// Тренирующийся человек.
        /// </summary>
        private readonly dravivioTrainingProfileLocalUser _trainingUser;
        /// <summary>
        /// The session whose time, pause, cool-down and route drive the panel.
        /// </summary>
        private readonly dravivioTrainingProfile _training;
        /// <summary>
        /// Пользователь.
        /// </summary>
        private readonly dravivioUser _user;
        /// <summary>
        /// Время езды.
        /// </summary>
        private readonly CurrentRideTimeViewModel _rideTime;
        /// <summary>
        /// Преодоленная дистанция.
        /// </summary>
        private readonly ProfileTrainingDistanceViewModel _distance;
        /// <summary>
        /// Мощность.
        /// </summary>
        private readonly ProfileTrainingPowerViewModel _power;
        /// <summary>
        /// Скорость.
        /// </summary>
        private readonly CurrentSpeedViewModel _speed;
        /// <summary>
        /// Каденс.
        /// </summary>
        private readonly CurrentCadenceViewModel _cadence;
        /// <summary>
        /// Пульс.
        /// </summary>
        private readonly CurrentHeartRateViewModel _heartRate;
        /// <summary>
        /// Шестерни.
        /// </summary>
        private readonly CurrentGearsViewModel _gears;
        /// <summary>
        /// Подъем, уклон.
        /// </summary>
        private readonly CurrentClimbViewModel _climb;

        /// <summary>
        /// Пользователь.
        /// </summary>
        public dravivioUser User
        {
            get { return _user; }
        }

        /// <summary>
        /// Время езды.
        /// </summary>
        public CurrentRideTimeViewModel RideTime
        {
            get { return _rideTime; }
        }
        /// <summary>
        /// Преодоленная дистанция.
        /// </summary>
        public ProfileTrainingDistanceViewModel DistanceWork
        {
            get { return _distance; }
        }
        /// <summary>
        /// Мощность.
        /// </summary>
        public CurrentPowerViewModel Power
        {
            get { return _power; }
        }
        /// <summary>
        /// Скорость.
        /// </summary>
        public CurrentSpeedViewModel Speed
        {
            get { return _speed; }
        }
        /// <summary>
        /// Каденс.
        /// </summary>
        public CurrentCadenceViewModel Cadence
        {
            get { return _cadence; }
        }
        /// <summary>
        /// Пульс.
        /// </summary>
        public CurrentHeartRateViewModel HeartRate
        {
            get { return _heartRate; }
        }
        /// <summary>
        /// Шестерни.
        /// </summary>
        public CurrentGearsViewModel Gears
        {
            get { return _gears; }
        }
        /// <summary>
        /// Подъем, уклон.
        /// </summary>
        public CurrentClimbViewModel Climb
        {
            get { return _climb; }
        }

        /// <summary>
        /// All child view models are created here and never replaced, so the public getters always
        /// return the same instances. Each event attached below must have a matching detach in
        /// DoUnsubscribe.
        /// </summary>
        public CurrentDataPanelViewModel(dravivioTrainingProfileLocalUser trainingUser, dravivioTrainingProfile training)
        {
            _trainingUser = trainingUser;
            _training = training;
            _user = _trainingUser.User;
            _rideTime = new CurrentRideTimeViewModel();
            _distance = new ProfileTrainingDistanceViewModel();
            _power = new ProfileTrainingPowerViewModel();
            _speed = new CurrentSpeedViewModel();
            _cadence = new CurrentCadenceViewModel();
            _heartRate = new CurrentHeartRateViewModel();
            _gears = new CurrentGearsViewModel();
            _climb = new CurrentClimbViewModel();

            _training.TrainingPaused += _training_TrainingPaused;
            _training.TrainingTimeChanged += Training_TrainingTimeChanged;
            _trainingUser.ValueChanged += TrainingUser_ValueChanged;
            _training.CoolDownStarted += _training_CoolDownStarted;

            // The gear display is shown only when the trainer reports gearing support, and only
            // then is the selected bike's gear set subscribed and first shown.
            _gears.Visible = _user.DeviceManager.Trainer.SupportGearing;
            if (_gears.Visible)
            {
                var selectedBikeGears = _user.Bikes.SelectedBike.Gears;
                selectedBikeGears.SelectedGearChanged += Gears_SelectedGearChanged;
                _gears.Update(selectedBikeGears);
            }
        }

        /// <summary>
        /// Pausing zeroes the speed, so the panel does not keep showing the last reading while the
        /// rider is stopped.
        /// </summary>
        private void _training_TrainingPaused(dravivioTraining training)
        {
            SetZeroSpeed();
        }

        /// <summary>
        /// Once cool-down is active, speed samples are ignored in SetViewByAttributeValue, so the
        /// zero set here stays on screen until cool-down ends.
        /// </summary>
        private void _training_CoolDownStarted(dravivioTraining training)
        {
            SetZeroSpeed();
        }

        private void SetZeroSpeed()
        {
            _speed.Current = 0;
        }

        /// <summary>
        /// Runs on every tick of session time and refreshes everything that depends on time or
        /// position rather than on a single sample.
        /// </summary>
        private void Training_TrainingTimeChanged(dravivioTraining training)
        {
            // In a race with one local member who has finished, the ride time freezes at the
            // finish time. In any other case it follows ElapsedTime, read as seconds.
            if (_trainingUser.InFinish && _training.RaceMode && _training.LocalMembers.Length == 1)
            {
                _rideTime.Current = _trainingUser.FinishTime;
            }
            else
            {
                _rideTime.Current = TimeSpan.FromSeconds(_training.ElapsedTime);
            }

            // Aggregates are refreshed only once the member has an activity. Before that, the
            // values already shown are left as they are.
            if (_trainingUser.Activity != null)
            {
                SetViewByActivity(_trainingUser.Activity);
            }

            var route = _training.Route;
            var routeLength = route.OverView.Length;
            var userDistance = _trainingUser.Distance;
            // Route length and member distance are both in metres, so the result is in kilometres:
            // a 42,000 route with 12,500 covered gives 29.5.
            _distance.DistanceToFinish = (route.OverView.Length - userDistance) / 1000d;

            // Slope is divided by 100, so a value of 5 becomes 0.05.
            _climb.CurrentSlope = _trainingUser.Slope / 100d;
            // Climbed metres are rounded down to whole metres, and the remaining ascent below is
            // rounded the same way.
            _climb.CurrentClimb = Math.Floor(_trainingUser.Climbed);
            // The ascent still ahead is summed over the route geometry from the member's distance
            // to the route length.
            _climb.RemainingClimb = Math.Floor(dravivioRouteMath.GetTotalAscended(route.GeometryPoints, userDistance, routeLength));
        }

        private void TrainingUser_ValueChanged(alroVel.Training.Member.dravivioITrainingMember member, dravivioAttributeValue val)
        {
            SetViewByAttributeValue(val);
        }

        /// <summary>
        /// The gear list is read again from the currently selected bike rather than taken from the
        /// event argument.
        /// </summary>
        private void Gears_SelectedGearChanged(dravivioGear value)
        {
            _gears.Update(_user.Bikes.SelectedBike.Gears);
        }

        /// <summary>
        /// Copies the activity's running aggregates into the child view models. The FTP share uses
        /// the power's current value, so it reflects the latest power sample set before this call.
        /// </summary>
        private void SetViewByActivity(dravivioActivity activity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            // The current power as a percentage of the rider's FTP: 250 W against an FTP of 200
            // gives 125.
            _power.FTP = _power.Current / activity.Statistic.UserFTP * 100;
            _power.Work = activity.Statistic.Work;
            _power.Max = activity.GetMaxValue(dravivioAttribute.Power);
            _power.Avg = activity.GetAverageValue(dravivioAttribute.Power);

            _speed.Max = activity.GetMaxValue(dravivioAttribute.Speed) * CONVERT_SPEED_RATIO;
            _speed.Avg = activity.GetAverageValue(dravivioAttribute.Speed) * CONVERT_SPEED_RATIO;

            _cadence.Max = activity.GetMaxValue(dravivioAttribute.Cadence);
            _cadence.Avg = activity.GetAverageValue(dravivioAttribute.Cadence);

            _heartRate.Max = activity.GetMaxValue(dravivioAttribute.HeartRate);
            _heartRate.Avg = activity.GetAverageValue(dravivioAttribute.HeartRate);

            // When the activity has no statistic, TSS and IF show zero instead of keeping older
            // values.
            var statistic = activity.Statistic;
            if (statistic == null)
            {
                _rideTime.TSS = 0;
                _rideTime.IF = 0;
            }
            else
            {
                _rideTime.TSS = statistic.TSS;
                _rideTime.IF = statistic.IF;
            }
        }

        /// <summary>
        /// Sends a single live sample to the child for its attribute. Attributes not listed in the
        /// switch are ignored.
        /// </summary>
        private void SetViewByAttributeValue(dravivioAttributeValue attributeValue)
        {
            if (attributeValue == null)
            {
                throw new ArgumentNullException("attributeValue");
            }

            // GetValidValue is read once and used by every branch.
            double val = attributeValue.GetValidValue();
            switch (attributeValue.Attribute)
            {
                case dravivioAttribute.Power:
                    _power.SetCurentValue(val);
                    // The power and heart-rate zones are worked out from the same sample that set
                    // the current value.
                    _power.Zone = new ZoneInfo(_trainingUser.GetCurrentZone(attributeValue));
                    break;
                case dravivioAttribute.Speed:
                    // Speed samples are dropped during warm-up and cool-down, so the displayed
                    // speed stays at its last value, or at zero after cool-down starts.
                    if (!_training.WarmUpActive && !_training.CoolDownActive)
                    {
                        _speed.Current = val * CONVERT_SPEED_RATIO;
                    }
                    break;
                case dravivioAttribute.Dest:
                    // Distance arrives in metres and is shown in kilometres: 3,250 becomes 3.25.
                    _distance.Distance = val / 1000;
                    break;
                case dravivioAttribute.Cadence:
                    _cadence.SetCurentValue(val);
                    break;
                case dravivioAttribute.HeartRate:
                    _heartRate.SetCurentValue(val);
                    _heartRate.Zone = new ZoneInfo(_trainingUser.GetCurrentZone(attributeValue));
                    break;
            }
        }

        /// <summary>
        /// Mirrors the constructor's subscriptions and calls the base last. The gear handler is
        /// detached from the bike selected at this moment.
        /// </summary>
        protected override void DoUnsubscribe()
        {
            _user.Bikes.SelectedBike.Gears.SelectedGearChanged -= Gears_SelectedGearChanged;
            _training.TrainingTimeChanged -= Training_TrainingTimeChanged;
            _training.TrainingPaused -= _training_TrainingPaused;
            _trainingUser.ValueChanged -= TrainingUser_ValueChanged;
            _training.CoolDownStarted -= _training_CoolDownStarted;

            base.DoUnsubscribe();
        }
    }
}
