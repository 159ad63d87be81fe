/*
 * Runs a local rider through a structured workout: it opens and names laps from the workout's
 * segments, drives the trainer toward each segment's target, and adds that target to the recorded
 * values. TrainingChanged is the per-tick path. It opens a new lap when the current segment object
 * changes, sends a slope or a power target to the trainer, and then updates the simulated speed.
 * ResistanceOffset is added to every target that is sent or recorded, but not to the on-device
 * text or to lap names. Warm-up and cool-down mostly fall back to the base behaviour and only tag
 * their activities with the workout.
 */
using alroVel.Activity;
using alroVel.Device;
using alroVel.User;
using alroVel.User.Bike;
using alroVel.Workout;
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Training.Workout
{
    public class dravivioTrainingWorkoutLocalUser : Member.dravivioTrainingLocalUser
    {
        /// <summary>
        /// Signed adjustment, in the workout's own unit (watts, percent, W/kg or slope), added to
        /// each segment's target. It changes only through ChangeResistanceOffset.
        /// </summary>
        public float ResistanceOffset { get; private set; }
        /// <summary>
        /// Creates a fresh main activity through the manager, whereas the other constructor keeps
        /// the activity it is given.
        /// </summary>
        public dravivioTrainingWorkoutLocalUser(dravivioTrainingWorkout training, dravivioUser user, dravivioBike bike, dravivioActivityManager activityManager) : base(training, user, bike, activityManager)
        {
            mainActivity = activityManager.CreateNewActivity();
        }

        public dravivioTrainingWorkoutLocalUser(dravivioTrainingWorkout training, dravivioUser user, dravivioBike bike, dravivioActivity activity) : base(training, user, bike, activity)
        {
        }

        public override void SetUpDeviceResistanceText()
        {

            if (training.WarmUpActive || training.CoolDownActive)
            {
                base.SetUpDeviceResistanceText();
                return;
            }
            // Without a device controller there is nowhere to show the text.
            if (DeviceContoroller == null)
            {
                return;
            }
            // Shows the value of the segment stored at the last lap, without the offset. Power and
            // FTP are shown as whole numbers, PowerWeight with two decimals and Slope with one.
            // Any other type leaves the text unchanged.
            switch (WorkoutTraining.Workout.Type)
            {
                case dravivioWorkoutType.FTP:
                    DeviceContoroller.ResistanceText = $"{ lastSegment.Value:0}";
                    break;
                case dravivioWorkoutType.Power:
                    DeviceContoroller.ResistanceText = $"{lastSegment.Value:0}";
                    break;
                case dravivioWorkoutType.PowerWeight:
                    DeviceContoroller.ResistanceText = $"{lastSegment.Value:0.00}";
                    break;
                case dravivioWorkoutType.Slope:
                    
                    DeviceContoroller.ResistanceText = $"{ lastSegment.Value:0.0}";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The segment in effect when the last lap was opened. TrainingChanged compares it by
        /// reference to detect a segment change.
        /// </summary>
        dravivioWorkoutSegment lastSegment;
        /// <summary>
        /// Opens a base lap and names it after the segment's own Text. If that text is empty, it
        /// builds a label with a unit instead, for example a Power segment of 250 becomes "250 W"
        /// and a PowerWeight segment of 3.46 becomes "3.5 W/kg". An unknown type keeps the base lap
        /// name.
        /// </summary>
        void CreateLapSafely()
        {
            base.CreateLap();
            lastSegment = WorkoutTraining.CurrentSegment;
            if (String.IsNullOrEmpty(lastSegment.Text))
            {
                switch (WorkoutTraining.Workout.Type)
                {
                    case dravivioWorkoutType.FTP:
                        currentLap.Name = $"{lastSegment.Value:0} %";
                        break;
                    case dravivioWorkoutType.Power:
                        currentLap.Name = $"{lastSegment.Value:0} W";
                        break;
                    case dravivioWorkoutType.PowerWeight:
                        currentLap.Name = $"{lastSegment.Value:0.0} W/kg";
                        break;
                    case dravivioWorkoutType.Slope:
                        currentLap.Name = $"{lastSegment.Value:0.0} %";
                        break;
                    default:
                        break;
                }
            }
            else
            {
                currentLap.Name = lastSegment.Text;
            }

        }
        /// <summary>
        /// Only the very first lap may be requested from outside, and the caller receives null
        /// rather than the lap. Once any lap exists, a call throws, because later laps come only
        /// from segment changes.
        /// </summary>
        public override dravivioActivityLap CreateLap()
        {
            if (RunningActivity.Laps.Count == 0)
            {
                lastSegment = WorkoutTraining.CurrentSegment;
                CreateLapSafely();
                return null;
            }
            throw new InvalidOperationException("in workout training is not allowed to create laps manually");
        }

        /// <summary>
        /// Typed view of the training held by the base class, used for the workout's type, name, id
        /// and current segment.
        /// </summary>
        public dravivioTrainingWorkout WorkoutTraining => (dravivioTrainingWorkout)training;


        protected override void training_WarmUpStarted(dravivioTraining training)
        {
            if (DeviceContoroller != null)
            {
                DeviceContoroller.TrainingDisplayText = $"{WorkoutTraining.Workout.Name} - warmup";
            }
            base.training_WarmUpStarted(training);
            // The tags are applied after the base handler has run.
            warmUpActivity.IntervalId = WorkoutTraining.Workout.Id;
            warmUpActivity.ActivityName = $"{WorkoutTraining.Workout.Name} {"warm-up"}";
        }
        protected override void training_CoolDownStarted(dravivioTraining training)
        {
            if (DeviceContoroller != null)
            {
                DeviceContoroller.TrainingDisplayText = $"{WorkoutTraining.Workout.Name} - cooldown";
            }
            base.training_CoolDownStarted(training);
            coolDownActivity.IntervalId = WorkoutTraining.Workout.Id;
            coolDownActivity.ActivityName = $"{WorkoutTraining.Workout.Name} {"cool-down"}";
        }
        protected override void training_TrainingStarted(dravivioTraining training)
        {
            if (DeviceContoroller != null)
            {
                DeviceContoroller.TrainingDisplayText = $"{WorkoutTraining.Workout.Name}";
            }
            base.training_TrainingStarted(training);
            // The main activity is tagged as a workout only if warm-up is not active at the moment
            // the training starts.
            if (!training.WarmUpActive)
            {
                mainActivity.TrainingType = dravivioTrainingType.Workout;
                mainActivity.IntervalId = WorkoutTraining.Workout.Id;
                mainActivity.ActivityName = WorkoutTraining.Workout.Name;
            }
        }

        /// <summary>
        /// Converts the current target plus the offset into watts, clamped at zero. For example,
        /// FTP 90 with an offset of 5 and a user FTP of 200 gives 95 / 100 × 200 = 190. PowerWeight
        /// 3.0 at 70 kg gives 210. Power truncates the value and the offset separately, so 250.7 +
        /// 4.9 gives 254. Slope and unknown types return 0.
        /// </summary>
        int GetCurrentResistancePower()
        {

            switch (WorkoutTraining.Workout.Type)
            {
                case dravivioWorkoutType.Power:
                    return Math.Max(0, (int)WorkoutTraining.CurrentSegment.Value + (int)ResistanceOffset);
                case dravivioWorkoutType.FTP:
                    return Math.Max(0, (int)((WorkoutTraining.CurrentSegment.Value + ResistanceOffset) / 100f * user.FTP));
                case dravivioWorkoutType.PowerWeight:
                    return Math.Max(0, (int)((WorkoutTraining.CurrentSegment.Value + ResistanceOffset) * user.Weight));
                case dravivioWorkoutType.Slope:
                default:
                    return 0;
            }
        }

        protected override void TrainingChanged()
        {
            base.TrainingChanged();
            // The base counter is compared with the whole elapsed seconds, so nothing past this
            // point runs until time has advanced.
            int timeChanged = (int)training.ElapsedTime - valuesCount;
            if (timeChanged <= 0) return;

            double power = 0;
            dravivioDeviceAttributeValue powerValue = reader.GetCurrectValueByAttribute(dravivioAttribute.Power);
            if (powerValue != null && powerValue.IsValid)
            {
                power = powerValue.Value;
            }

            // Distance advances using the speed from the previous tick, which is recomputed at the
            // end of this method.
            _elapsedDistance += _speed * timeChanged;
            // The check is a reference comparison, so a new segment with the same value still
            // opens a new lap.
            if (!ReferenceEquals(this.lastSegment,this.WorkoutTraining.CurrentSegment))
            {
                this.CreateLapSafely();
            }
            switch (WorkoutTraining.Workout.Type)
            {
                case dravivioWorkoutType.Slope:
                    user.DeviceManager.Trainer.SetSelectedResistanceMode(dravivioDeviceTrainerControlMode.SlopeControl);
                    // The slope plus the offset is clamped at zero, so a negative target is sent
                    // as flat. The current speed and cadence are passed along with it.
                    user.DeviceManager.Trainer.SetSlope(Math.Max(0.0f, WorkoutTraining.CurrentSegment.Value + ResistanceOffset), reader.GetCurrectValueByAttribute(dravivioAttribute.Speed), reader.GetCurrectValueByAttribute(dravivioAttribute.Cadence));
                    break;
                case dravivioWorkoutType.Power:
                case dravivioWorkoutType.PowerWeight:
                case dravivioWorkoutType.FTP:
                    user.DeviceManager.Trainer.SetSelectedResistanceMode(dravivioDeviceTrainerControlMode.PowerControl);
                    user.DeviceManager.Trainer.SetPower(GetCurrentResistancePower());
                    break;
                default:
                    break;
            }
            // For slope workouts, speed comes from the route physics with the rider's and the
            // bike's weight combined and the slope given as a fraction (5 becomes 0.05). It is
            // capped at 20 and ignores the offset. Other types use the base conversion.
            if (WorkoutTraining.Workout.Type == dravivioWorkoutType.Slope)
            {
                _speed = Math.Min(20.0, Route.dravivioRouteMath.GetSpeedFromWat(power, user.Weight + bike.Weight, (WorkoutTraining.CurrentSegment.Value / 100.0f)));
            }
            else
            {
                _speed = GetSpeedFromWat(power);
            }
           

        }

        /// <summary>
        /// During warm-up the base values are returned untouched. Otherwise one target attribute
        /// (the segment value plus the offset, clamped at zero) is placed before the base values.
        /// ValueChanged is raised only for that target, and the combined array is kept in
        /// lastActivityValues.
        /// </summary>
        protected override dravivioAttributeValue[] RecordValues()
        {
            dravivioAttributeValue[] recordedValues = base.RecordValues();
            if (training.WarmUpActive)
            {
                return recordedValues;
            }
            List<dravivioAttributeValue> attributes = new List<dravivioAttributeValue>();
            double value = Math.Max(0, WorkoutTraining.CurrentSegment.Value + ResistanceOffset);
            switch (WorkoutTraining.Workout.Type)
            {
                case dravivioWorkoutType.Slope:
                    attributes.Add(new dravivioAttributeValue(dravivioAttribute.TargetSlope, value));
                    break;
                case dravivioWorkoutType.Power:
                    attributes.Add(new dravivioAttributeValue(dravivioAttribute.TargetPower, value));
                    break;
                case dravivioWorkoutType.FTP:
                    attributes.Add(new dravivioAttributeValue(dravivioAttribute.TargetFTP, value));
                    break;
                case dravivioWorkoutType.PowerWeight:
                    attributes.Add(new dravivioAttributeValue(dravivioAttribute.TargetPowerPerKg, value));
                    break;
                default:
                    break;
            }
            foreach (dravivioAttributeValue attribute in attributes)
            {
                CallEvent(_ValueChanged, this, attribute);
            }
            attributes.AddRange(recordedValues);
            lastActivityValues = attributes.ToArray();
            return lastActivityValues;
        }
        /// <summary>
        /// Resumes at the workout's target watts when there is one. Slope workouts always get 0
        /// here, so they use the base value.
        /// </summary>
        public override float GetHotCalibrationResumePower()
        {
            var targetPower = GetCurrentResistancePower();
            if (targetPower > 0)
                return targetPower;
            return base.GetHotCalibrationResumePower();
        }

        /// <summary>
        /// Keeps the current segment's value plus the offset from going below zero. For example,
        /// with a segment of 100, an offset of 0 and a change of −150, the offset becomes −100. The
        /// limit applies only to the current segment, so the Math.Max calls elsewhere handle later,
        /// lower segments.
        /// </summary>
        public void ChangeResistanceOffset(float offset)
        {
            if (WorkoutTraining.CurrentSegment.Value + ResistanceOffset + offset >= 0)
            {
                ResistanceOffset += offset;
            }
            else
            {
                ResistanceOffset = -WorkoutTraining.CurrentSegment.Value;
            }
        }
    }
}
