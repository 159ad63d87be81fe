/*
 * Free-ride participant for a local user. It drives the trainer in slope mode with
 * ResistanceSlope, or in power mode with ResistancePower, following the training's SlopeMode. On
 * each new whole time step it updates its speed and distance from the measured power. It also
 * names the warm-up, main and cool-down activities and sets the device's display texts.
 */
using System;
using System.Globalization;
using alroVel.Activity;
using alroVel.Device;
using alroVel.Route;
using alroVel.Training.Member;
using alroVel.User;
using alroVel.User.Bike;

namespace alroVel.Training.Freeride
{
    public sealed class dravivioTrainingFreerideLocalUser : dravivioTrainingLocalUser
    {
        /// <summary>
        /// Target sent in power mode; GetHotCalibrationResumePower also returns it in that mode.
        /// </summary>
        private float _resistancePower = 100;

        public float ResistancePower
        {
            get { return _resistancePower; }
            set { _resistancePower = value; }
        }

        /// <summary>
        /// Slope in percent: TrainingChanged divides it by 100, so the default 1 becomes a grade of
        /// 0.01 in the speed calculation.
        /// </summary>
        private float _resistanceSlope = 1;

        public float ResistanceSlope
        {
            get { return _resistanceSlope; }
            set { _resistanceSlope = value; }
        }

        public dravivioTrainingFreerideLocalUser(dravivioTraining training,
                                            dravivioUser user,
                                            dravivioBike bike,
                                            dravivioActivityManager activityManager)
            : base(training, user, bike, activityManager)
        {
            // This constructor creates a fresh main activity; the other one passes an existing
            // activity to the base.
            this.mainActivity = CreateNewActivityWithStatistic();
        }

        public dravivioTrainingFreerideLocalUser(dravivioTraining training,
                                            dravivioUser user,
                                            dravivioBike bike,
                                            dravivioActivity activity)
            : base(training, user, bike, activity)
        {
        }

        public dravivioTrainingFreeride FreerideTraining => (dravivioTrainingFreeride)training;

        public override void SetUpDeviceResistanceText()
        {
            if (DeviceContoroller == null)
                return;

            if (FreerideTraining.SlopeMode)
                DeviceContoroller.ResistanceText = ResistanceSlope.ToString("0.0", CultureInfo.InvariantCulture);
            else
                DeviceContoroller.ResistanceText = ResistancePower.ToString("0");
        }

        #region Events
        override protected void training_CoolDownStarted(dravivioTraining training)
        {
            base.training_CoolDownStarted(training);

            this.coolDownActivity.ActivityName = String.Format("{0} {1}", "FREE-RIDE", "cool-down");
        }

        override protected void training_WarmUpStarted(dravivioTraining training)
        {
            base.training_WarmUpStarted(training);

            this.warmUpActivity.ActivityName = String.Format("{0} {1}", "FREE-RIDE", "warm-up");
        }

        override protected void training_TrainingStarted(dravivioTraining training)
        {
            if (DeviceContoroller != null)
                DeviceContoroller.TrainingDisplayText = "FREE RIDE";

            base.training_TrainingStarted(training);

            // While warm-up is active the main activity keeps its base settings; only otherwise is
            // it tagged and named as free ride.
            if (!training.WarmUpActive)
            {
                this.mainActivity.TrainingType = dravivioTrainingType.FreeRide;
                this.mainActivity.ActivityName = "FREE-RIDE";
            }            
        }

        override protected void TrainingChanged()
        {
            base.TrainingChanged();
            int elapsedTime = (int)training.ElapsedTime;

            // Continues only when the truncated elapsed time has moved past valuesCount, that is,
            // at least one new whole step has passed.
            if (elapsedTime - valuesCount <= 0)
                return;

            // Power stays 0 when the reading is missing or invalid, so the speed calculation gets
            // zero input.
            double watt = 0;
            dravivioDeviceAttributeValue pwrVal = this.reader.GetCurrectValueByAttribute(dravivioAttribute.Power);
            if (pwrVal != null && pwrVal.IsValid)
                watt = pwrVal.Value;

            // Distance uses the speed from the previous step, before it is recomputed: speed 8
            // with elapsed time 12 and valuesCount 10 adds 16.
            _elapsedDistance += _speed * (elapsedTime - valuesCount);

            if (FreerideTraining.SlopeMode)
            {
                user.DeviceManager.Trainer.SetSelectedResistanceMode(dravivioDeviceTrainerControlMode.SlopeControl);
                user.DeviceManager.Trainer.SetSlope(_resistanceSlope, this.reader.GetCurrectValueByAttribute(dravivioAttribute.Speed), this.reader.GetCurrectValueByAttribute(dravivioAttribute.Cadence));
                // Speed comes from power, the combined rider and bike weight, and the grade, and
                // is capped at 20.
                _speed = Math.Min(20.0, dravivioRouteMath.GetSpeedFromWat(watt, user.Weight + bike.Weight, _resistanceSlope / 100));
            }
            else
            {
                user.DeviceManager.Trainer.SetSelectedResistanceMode(dravivioDeviceTrainerControlMode.PowerControl);
                // The power target is truncated to an int, so 150.9 is sent as 150.
                user.DeviceManager.Trainer.SetPower((int)_resistancePower);
                _speed = this.GetSpeedFromWat(watt);
            }
        }
        #endregion

        override public float GetHotCalibrationResumePower()
        {
            if (FreerideTraining.SlopeMode)
                return base.GetHotCalibrationResumePower();
            else
                return _resistancePower;
        }
    }
}
