/*
 * Runs a trainer roll-down calibration dialog and exposes its progress as bindable properties. A
 * caller first calls WithTrainer, or WithTrainingUser for a user in training, which builds the
 * calibration controller; Load then subscribes to controller events and may start a run, and
 * Unload releases everything. StartAgain puts the trainer into power control, waits three seconds
 * on a one-shot timer, then asks the controller to begin. Each controller event flows through
 * OnCalibrationChanged, which maps the controller status to a Step value. When a user is attached,
 * success closes the dialog once the rider's power is near the resume target or after ten seconds.
 */
using System;
using alroVel;
using alroVel.Device;
using alroVel.Device.Contoller;
using alroVel.Training.Member;
using alroVel.User;
using log4net;
using Caliburn.Micro;
using System.Threading;
using System.Windows;

namespace EvriNia.Settings.Bike
{
    public class CalibrationDialogViewModel : ViewAware
    {
        /// <summary>
        /// Half-width in watts of the band around the resume power that counts as reached, applied
        /// on both sides.
        /// </summary>
        private const int POWER_TRESHOLD = 20;

        private dravivioTrainingLocalUser user;
        private System.Timers.Timer closeDialogTimer;

        /// <summary>
        /// Resume power read from the training user in WithTrainingUser; it stays zero when only
        /// WithTrainer was used.
        /// </summary>
        float userTrainingPower;

        public string UserTargetPowerString
        {
            get
            {
                // Shows the accepted band around the resume power; for 200 W the text is "180 -
                // 220 W".
                return $"{userTrainingPower - POWER_TRESHOLD} - {userTrainingPower + POWER_TRESHOLD} W";
            }
        }

        float _userCurrentPower;
        public float UserCurrentPower
        {
            get {
                return _userCurrentPower;
            }
            set
            {
                _userCurrentPower = value;
                NotifyOfPropertyChange();
            }
        }


        /// <summary>
        /// Builds a throwaway controller only to read ValidDevice, and the using block disposes it;
        /// a null trainer yields false without building one.
        /// </summary>
        public static bool IsValidDevice(dravivioDeviceTrainer trainer)
        {
            if (trainer == null)
                return false;
            using (var c = CreateController(trainer))
            {
                return c.ValidDevice;
            }
        }

        #region SETTINGS

        const int CALIBRATION_DEVICE_PREPARE_TIME_IN_SEC = 3;

        private static dravivioDeviceRollDownCalibrationController CreateController(dravivioDeviceTrainer trainer)
        {
            return new dravivioDeviceRollDownCalibrationController(trainer.ResistanceContorollerDevice);
        }

        #endregion

        #region STEPS
        /// <summary>
        /// Step values that the view binds to; StatusToStep produces all of them except
        /// STEP_DEVICE_PREPARE, which only StartAgain sets.
        /// </summary>
        const int STEP_DEVICE_PREPARE = -2;
        const int STEP_NOTSUPPORTED = -1;
        const int STEP_CHECK = 0;
        const int STEP_START = 1;
        const int STEP_PROGRESS = 2;
        const int STEP_STOP = 3;
        const int STEP_SUCESS = 4;
        const int STEP_FAILED = 5;
        const int STEP_HOT_CALIBRATION_SUCCESS = 6;

        private int _step = STEP_START;

        public CalibrationDialogViewModel(dravivioApplicationBackend appBackend)
        {
            UnitSystem = appBackend.LoggedUser.UnitSystem;
        }

        public dravivioUser.dravivioUserUnitSystem UnitSystem { get; private set; }

        public int Step
        {
            get { return _step; }
            set
            {
                // Skips the change notification when the step is unchanged, so repeated controller
                // events with the same status do not refresh bindings.
                if (_step == value)
                    return;

                _step = value;
                NotifyOfPropertyChange();
            }
        }

        #endregion

        #region DATA

        double _requiredTimeToFinish;

        public double RequiredTimeToFinish
        {
            get { return _requiredTimeToFinish; }
            set
            {
                _requiredTimeToFinish = value;
                NotifyOfPropertyChange();
            }
        }

        double _timeToFinish;

        public double TimeToFinish
        {
            get { return _timeToFinish; }
            set
            {
                _timeToFinish = value;
                NotifyOfPropertyChange();
                // Time is derived from this value, so it must be re-announced here or the elapsed
                // display would go stale.
                NotifyOfPropertyChange(() => Time);
            }
        }

        /// <summary>
        /// Elapsed seconds: with 30 required and 12 remaining this gives 18.
        /// </summary>
        public double Time => RequiredTimeToFinish - TimeToFinish;


        float _requiredSpeedMin;

        public float RequiredSpeedMin
        {
            // The field holds the controller's raw speed, and the 3.6 factor converts metres per
            // second to kilometres per hour in both directions, so callers set and read km/h; a
            // raw 5 is set as 18, stored as 5 and read back as 18.
            get { return _requiredSpeedMin * 3.6F; }
            set
            {
                _requiredSpeedMin = value / 3.6F;
                NotifyOfPropertyChange();
            }
        }

        float _requiredSpeedMax;

        public float RequiredSpeedMax
        {
            get { return _requiredSpeedMax * 3.6F; }
            set
            {
                _requiredSpeedMax = value / 3.6F;
                NotifyOfPropertyChange();
            }
        }

        float _calibrationSpeed;

        public float CalibrationSpeed
        {
            get { return _calibrationSpeed * 3.6F; }
            set
            {
                _calibrationSpeed = value / 3.6F;
                NotifyOfPropertyChange();
            }
        }

        #endregion

        #region LOADING
        dravivioDeviceRollDownCalibrationController _controller;
        dravivioDeviceTrainer _trainer;

        /// <summary>
        /// Needs a non-null trainer, because CreateController reads its resistance controller
        /// device before any check.
        /// </summary>
        public CalibrationDialogViewModel WithTrainer(dravivioDeviceTrainer trainer)
        {
            _controller = CreateController(trainer);
            _trainer = trainer;


            // On rejection the new controller is disposed and the user handler, which
            // WithTrainingUser subscribed before calling here, is unhooked so the failed dialog
            // leaves no subscription behind.
            if (!_controller.ValidDevice)
            { 
                _controller.Dispose();
                if (user != null)
                    user.ValueChanged -= User_ValueChanged;
                throw new ArgumentException("Device cannot be used for validation " + trainer.ResistanceContorollerDevice);
            }

            return this;
        }


        public CalibrationDialogViewModel WithTrainingUser(dravivioTrainingLocalUser user)
        {
            this.user = user;
            // Subscribes before WithTrainer runs, which is why WithTrainer unhooks this handler
            // when it rejects the device.
            user.ValueChanged += User_ValueChanged;
            userTrainingPower = user.GetHotCalibrationResumePower();
            NotifyOfPropertyChange("UserTargetPowerString");
            return WithTrainer(user.User.DeviceManager.Trainer);
        }

        /// <summary>
        /// Acts only after a hot calibration has succeeded and only on power values. Each power
        /// sample reapplies power control at the resume target, and the dialog closes once a valid
        /// reading lies inside the inclusive band; with a 200 W target, 180 or 220 closes it and
        /// 221 does not.
        /// </summary>
        void User_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue val)
        {

            if (Step != STEP_HOT_CALIBRATION_SUCCESS)
                return;

            if (val.Attribute != dravivioAttribute.Power)
                return;

            user.User.DeviceManager.Trainer.SetSelectedResistanceMode(dravivioDeviceTrainerControlMode.PowerControl);
            user.User.DeviceManager.Trainer.SetPower((int) userTrainingPower);


            // Invalid samples still re-send the target power but leave the displayed power and the
            // close check untouched.
            if (val.IsValid)
            {

                UserCurrentPower = (float) val.Value;

                if (val.Value >= userTrainingPower - POWER_TRESHOLD && val.Value <= userTrainingPower + POWER_TRESHOLD)
                {
                    (GetView() as CalibrationDialogView)?.CloseWithResult(true);
                }
            }


        }

        #region LOAD
        /// <summary>
        /// Must follow WithTrainer or WithTrainingUser, since it reads _controller directly. Idle
        /// or finished states restart the run, while a run already checking or in progress is only
        /// displayed.
        /// </summary>
        public void Load()
        {
            RequiredTimeToFinish = _controller.RequiredTimeToFinish;
            // The controller's raw speed is scaled here so the property setter can divide it back,
            // which leaves the raw value in the field.
            RequiredSpeedMin = (float)_controller.RequiredSpeedMin * 3.6F;
            RequiredSpeedMax = (float)_controller.RequiredSpeedMax * 3.6F;

            _controller.onCalibrationChanged += OnCalibrationChanged;
            _controller.onCalibrationDeviceSpeedChanged += OnCalibrationDeviceSpeedChanged;
            Step = StatusToStep(_controller.Status);
            if (Step == STEP_START || Step == STEP_SUCESS || Step == STEP_FAILED || Step == STEP_HOT_CALIBRATION_SUCCESS)
                StartAgain();
        }
       #endregion

        #region UNLOAD
        /// <summary>
        /// Cancels a pending delayed start so the controller is not started after teardown, then
        /// detaches all handlers before disposing the controller.
        /// </summary>
        public void Unload()
        {
            if (calibrationPlannedStart != null)
            {
                calibrationPlannedStart.Dispose();
                calibrationPlannedStart = null;
            }

            if (user != null)
            {
                user.ValueChanged -= User_ValueChanged;

                // The close timer is only created in the hot-success step, which StatusToStep
                // reaches only when a user is attached, so cleaning it up inside this block covers
                // it.
                if (closeDialogTimer != null)
                {
                    closeDialogTimer.Stop();
                    closeDialogTimer.Elapsed -= CloseDialogTimer_Elapsed;
                    closeDialogTimer = null;
                }
            }

            _controller.onCalibrationChanged -= OnCalibrationChanged;
            _controller.onCalibrationDeviceSpeedChanged -= OnCalibrationDeviceSpeedChanged;
            _controller.Dispose();
        }
        #endregion
        #endregion

        #region DOING

        public string RollDownTime
        {
            get
            {
                if (_controller == null)
                    return null;

                return $"{_controller.RollDownTime:0.0} s";
            }
        }

        public bool IsRollDownTimeValid
        {
            get
            {
                if (_controller == null)
                    return false;
                return _controller.Status == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success && _controller.IsRollDownValid;
            }
        }


        /// <summary>
        /// Shows the required-speed hint while time remains and the controller reports that the
        /// speed has not been hit.
        /// </summary>
        public bool RequiredTypeShow
        {
            get
            {
                if (_controller == null)
                    return TimeToFinish > 0;
                return !_controller.HitSpeed && TimeToFinish > 0;
            }
        }

        #region CALIBRATION_START
        System.Threading.Timer calibrationPlannedStart;

        /// <summary>
        /// Requires a view that is a Window, because the timer callback marshals through its
        /// Dispatcher.
        /// </summary>
        public void StartAgain()
        {
            _trainer.SetSelectedResistanceMode(dravivioDeviceTrainerControlMode.PowerControl);
            _trainer.SetPower(100);

            Step = STEP_DEVICE_PREPARE;
            // Due time is 3 × 1000 = 3000 ms with period -1, so the callback fires once; it runs
            // on a thread-pool thread, which is why the UI refresh below goes through the
            // Dispatcher.
            calibrationPlannedStart = new Timer((o) =>
                {
                    calibrationPlannedStart = null;
                    _controller.BeginStartCalibration();
                    ((Window)GetView()).Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Both handlers ignore their device argument, so passing null just
                            // pulls the controller's current state into the bindings right after
                            // the start request.
                            OnCalibrationDeviceSpeedChanged(null);
                            OnCalibrationChanged(null);

                        }));
                }, null, CALIBRATION_DEVICE_PREPARE_TIME_IN_SEC * 1000, -1);
        }
        #endregion

        private void OnCalibrationDeviceSpeedChanged(dravivioDevice dev)
        {
            CalibrationSpeed = (float)_controller.CalibrationSpeed * 3.6F;
        }

        private void OnCalibrationChanged(dravivioDevice dev)
        {
            // Step is mapped from the controller status, and an unlisted status makes StatusToStep
            // throw out of this event handler.
            TimeToFinish = _controller.TimeToFinish;
            Step = StatusToStep(_controller.Status);

            RequiredSpeedMin = (float)_controller.RequiredSpeedMin * 3.6F;
            RequiredSpeedMax = (float)_controller.RequiredSpeedMax * 3.6F;

            if (Step == STEP_HOT_CALIBRATION_SUCCESS)
            {
                // Marks the training's hot calibration as done, and the ten-second timer then
                // closes the dialog even if the rider's power never reaches the band.
                user.Training.HotCalibrationFinished = true;

                // The null check prevents a second timer from starting when later events repeat
                // the success status.
                if (closeDialogTimer == null)
                {
                    closeDialogTimer = new System.Timers.Timer(10 * 1000); // 10 seconds
                    closeDialogTimer.Elapsed += CloseDialogTimer_Elapsed;
                    closeDialogTimer.Start();
                }
            }

            // These properties have no setters that notify, and the fail instruction may have just
            // been changed by StatusToStep, so each one is announced here.
            NotifyOfPropertyChange(() => ShowFailInstruction);
            NotifyOfPropertyChange(() => ShowFinishInstruction);
            NotifyOfPropertyChange(() => CalibrationFailInstruction);
            NotifyOfPropertyChange(() => RequiredTypeShow);
            NotifyOfPropertyChange(() => IsRollDownTimeValid);
            NotifyOfPropertyChange(() => RollDownTime);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, so closing goes through the view's
        /// Dispatcher; it does nothing if the view is not a CalibrationDialogView.
        /// </summary>
        void CloseDialogTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var view = GetView() as CalibrationDialogView;
            if (view == null)
                return;

            view.Dispatcher.Invoke(() =>
            {
                view.CloseWithResult(true);
            });

        }
        #endregion

        #region CALIBRATION_RESULT

        /// <summary>
        /// In the failed step exactly one of this and ShowFinishInstruction is true, depending on
        /// whether the controller supplied instruction text.
        /// </summary>
        public bool ShowFailInstruction
        {
            get
            {
                return !string.IsNullOrEmpty(CalibrationFailInstruction) && Step == STEP_FAILED;
            }
        }

        public bool ShowFinishInstruction
        {
            get 
            {
                return string.IsNullOrEmpty(CalibrationFailInstruction) && Step == STEP_FAILED;
            }
        }

        string _calibrationFailInstruction;
        public string CalibrationFailInstruction
        {
            get { return _calibrationFailInstruction; }
            // Does not notify by itself; OnCalibrationChanged raises the change after the status
            // mapping that assigns it.
            private set
            {
                _calibrationFailInstruction = value;
            }
        }
        #endregion


        /// <summary>
        /// Not a pure mapping: a failed status also copies the controller's fail instruction, and a
        /// success status becomes the hot-success step whenever a training user is attached.
        /// </summary>
        int StatusToStep(dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus status)
        {
            switch (status)
            {
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_NotSupported:
                    return STEP_NOTSUPPORTED;

                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_CapabilityTest:
                    return STEP_CHECK;

                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Not_Calibrated:
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init:
                    return STEP_START;

                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress:
                    return STEP_PROGRESS;

                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast:
                    return STEP_STOP;

                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success:
                    if (user != null)
                        return STEP_HOT_CALIBRATION_SUCCESS;
                    return STEP_SUCESS;

                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed:
                    {
                        CalibrationFailInstruction = _controller.CalibrationFailInstruction;
                        return STEP_FAILED;
                    }

                default:
                    {
                        // Any status outside the listed cases raises here instead of falling back
                        // to some step.
                        throw new ArgumentException("Unknown status " + status);
                    }
            }
        }

    }
}
