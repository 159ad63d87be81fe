/*
 * Drives a device's roll-down calibration through device commands and exposes its progress. The
 * constructor reads the current calibration values synchronously; if any read fails, it drops the
 * device so ValidDevice turns false. BeginStartCalibration either resumes monitoring of a run
 * already under way or sends a start command, and that command's completion starts a 250 ms
 * polling timer. Monitor refreshes the status, required speed and time to finish until a Failed or
 * Success status ends the run. The calibration speed is read separately whenever the device
 * reports a power or speed value. Dispose sends a stop command, detaches from the device and stops
 * polling.
 */
using alroVel.Device.Command;
using System;
using System.Threading;

namespace alroVel.Device.Contoller
{
    /// <summary>
    /// 滚下校准控制器
    /// </summary>
    public class dravivioDeviceRollDownCalibrationController : dravivioDeviceController
    {
        /// <summary>
        /// 滚下校准状态
        /// </summary>
        public enum dravivioDeviceRollDownCalibrationStatus
        {
            /// <summary>
            /// Status replies are cast straight to this enum, so member order defines the numeric
            /// codes, from Not_Calibrated at 0 to Calibration_NotSupported at 7.
            /// </summary>
            Not_Calibrated,
            Calibration_Failed,
            Calibration_Success,
            Calibration_Init,
            Calibration_Coast,
            Calibration_Progress,
            Calibration_CapabilityTest,
            Calibration_NotSupported,
        }

        /// <summary>
        /// 滚下校准类型
        /// </summary>
        public enum dravivioDeviceRollDownCalibrationType
        {
            /// <summary>
            /// Compared with the calibration-type reply in the constructor; only HitSpeed (0) sets
            /// the HitSpeed property to true.
            /// </summary>
            HitSpeed = 0,
            KeepSpeed = 1
        }

        /// <summary>
        /// Non-null while a start command is outstanding. It blocks a second start until
        /// cmdStartCalibration_onFinish clears it.
        /// </summary>
        private dravivioDeviceCommand cmdStartCalibration;

        /// <summary>
        /// Raised when Monitor sees a changed status, required speed or time to finish, when a
        /// start command fails, and when a polling read fails and ends monitoring.
        /// </summary>
        private dravivioWeakEvent<dravivioDevice.dravivioDeviceAction> _onCalibrationChanged;
        /// <summary>
        /// 校准状态改变事件
        /// </summary>
        public event dravivioDevice.dravivioDeviceAction onCalibrationChanged
        {
            add
            {
                this._onCalibrationChanged += value;
            }
            remove
            {
                this._onCalibrationChanged -= value;
            }
        }

        /// <summary>
        /// Raised when the calibration speed read after a power or speed value differs from the
        /// stored one.
        /// </summary>
        private dravivioWeakEvent<dravivioDevice.dravivioDeviceAction> _onCalibrationDeviceSpeedChanged;
        /// <summary>
        /// 校准设备速度改变事件
        /// </summary>
        public event dravivioDevice.dravivioDeviceAction onCalibrationDeviceSpeedChanged
        {
            add
            {
                this._onCalibrationDeviceSpeedChanged += value;
            }
            remove
            {
                this._onCalibrationDeviceSpeedChanged -= value;
            }
        }


        /// <summary>
        /// 要求的速度最小值
        /// </summary>
        public double RequiredSpeedMin
        {
            get
            {
                return this.requiredSpeed;
            }
        }

        /// <summary>
        /// 是否撞速
        /// </summary>
        public bool HitSpeed
        {
            get;
            private set;
        }


        /// <summary>
        /// 滚下时间
        /// </summary>
        public float RollDownTime { get; private set; }

        /// <summary>
        /// 滚下时间是否有效
        /// </summary>
        public bool IsRollDownValid
        {
            get
            {
                // RollDownTime is reset to 0 on each start and set only when a Success status is
                // seen and the follow-up read succeeds.
                return this.RollDownTime > 0;
            }
        }


        /// <summary>
        /// 要求的速度最大值
        /// </summary>
        public double RequiredSpeedMax
        {
            get
            {
                // 25% above the minimum. For example, with a required speed of 30 the maximum is
                // 30 + 7.5 = 37.5.
                return this.requiredSpeed + this.requiredSpeed * 0.25f;
            }
        }

        /// <summary>
        /// 当前状态
        /// </summary>
        public dravivioDeviceRollDownCalibrationStatus Status
        {
            get
            {
                return this.status;
            }
        }

        /// <summary>
        /// 完成遗留时间
        /// </summary>
        public double TimeToFinish
        {
            get
            {
                return this.timeToFinish;
            }
        }

        /// <summary>
        /// 要求的完成时间
        /// </summary>
        public double RequiredTimeToFinish
        {
            get
            {
                // Read once in the constructor; Monitor does not refresh it.
                return this.requiredTime;
            }
        }

        /// <summary>
        /// 校准速度
        /// </summary>
        public double CalibrationSpeed { get { return this.calibrationSpeed; } }

        /// <summary>
        /// 校准正在进行
        /// </summary>
        public bool CalibrationInProgress
        {
            get
            {
                // Init, Coast and Progress count as running; every other status, CapabilityTest
                // included, does not.
                return this.status == dravivioDeviceRollDownCalibrationStatus.Calibration_Coast ||
                      this.status == dravivioDeviceRollDownCalibrationStatus.Calibration_Init ||
                     this.status == dravivioDeviceRollDownCalibrationStatus.Calibration_Progress;
            }
        }

        /// <summary>
        /// 开始进行校准
        /// </summary>
        /// <returns></returns>
        public bool BeginStartCalibration()
        {
            // Returns true when monitoring was resumed or a start command was sent. It returns
            // false when monitoring already runs, a start is pending, the status read fails or the
            // command cannot be sent. The outcome of the start itself arrives later in
            // cmdStartCalibration_onFinish.
            this.RollDownTime = 0;
            // The cached status, last set by the constructor or a Monitor tick, is checked first;
            // if it says running, only the monitor is restarted and no command is sent.
            if (this.CalibrationInProgress)
            {
                if (this.tmrChecker == null)
                {
                    this.BeginMonitoring();
                }
                else
                {
                    return false;
                }
                return true;
            }

            if (this.cmdStartCalibration != null)
            {
                return false;
            }

            dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationStatus);
            // The status is read from the device before deciding, so a run already under way on
            // the device is resumed rather than started again.
            var res = cmd.StartOnDeviceSynchronously(this.device, TimeSpan.Zero);
            if (res == null || !res.Success)
            {
                return false;
            }
            this.status = (dravivioDeviceRollDownCalibrationStatus)res.ReturnedValue;

            if (this.CalibrationInProgress)
            {
                if (this.tmrChecker == null)
                {
                    this.BeginMonitoring();
                }
                else
                {
                    return false;
                }
                return true;
            }

            this.cmdStartCalibration = new dravivioDeviceCommand(dravivioDeviceCommandType.StartRollDownCalibration);
            // The handler is attached before StartOnDevice, so it is in place for the completion.
            this.cmdStartCalibration.onFinish += this.cmdStartCalibration_onFinish;

            if (!this.cmdStartCalibration.StartOnDevice(this.device))
            {
                // Clearing the field lets a later call try again.
                this.cmdStartCalibration = null;
                return false;
            }

            return true;

        }

        /// <summary>
        /// 停止校准
        /// </summary>
        /// <returns></returns>
        public bool BeginStopCalibration()
        {
            // Only sends the stop command; the resulting status change is picked up by the next
            // Monitor tick. Returns false if the cached status is not a running one or the command
            // cannot be sent.
            if (!this.CalibrationInProgress)
            {
                return false;
            }

            dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.StopRollDownCalibration);

            if (!cmd.StartOnDevice(this.device))
            {
                return false;
            }

            return true;
        }


        private void cmdStartCalibration_onFinish(dravivioDevice dev, dravivioDeviceCommand cmd)
        {
            // Cleared first, so a new start is allowed whatever the outcome. A failed start raises
            // the change event without starting the monitor.
            this.cmdStartCalibration = null;
            if (cmd.Result == null || !cmd.Result.Success)
            {
                CallEvent(this._onCalibrationChanged, dev);
                return;
            }

            this.BeginMonitoring();
            CallEvent(this._onCalibrationChanged, dev);
        }

        private Timer tmrChecker;
        private double requiredSpeed;
        private double requiredTime;
        private double timeToFinish;
        private double calibrationSpeed;
        private dravivioDeviceRollDownCalibrationStatus status;

        private void BeginMonitoring()
        {
            // Polls every 250 ms starting at once. Each call creates a new timer and overwrites
            // the field, which is why callers check tmrChecker for null first.
            this.tmrChecker = new Timer(this.Monitor, null, 0, 250);
        }

        /// <summary>
        /// Timer callback that reads the time to finish, required speed and status under a lock on
        /// the device object, then compares them with the stored values. Any failed read raises
        /// onCalibrationChanged and stops polling.
        /// </summary>
        private void Monitor(object state)
        {
            double newTimeToFinish = 0;
            double newRequiredSpeed = 0;
            // The local copy keeps the lock target fixed even if the field is cleared. Dispose
            // nulls the field while holding the same lock, so the null check inside the lock sees
            // that change.
            dravivioDevice dev = this.device;
            if (dev == null)
            {
                return;
            }

            dravivioDeviceRollDownCalibrationStatus newStatus;

            lock (dev)
            {
                if (this.device == null)
                {
                    return;
                }
                dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish);
                var res = cmd.StartOnDeviceSynchronously(this.device, TimeSpan.Zero);
                if (res == null || !res.Success)
                {
                    CallEvent(this._onCalibrationChanged, this.device);
                    this.EndMonitoring();
                    return;
                }
                // ReturnedValue is unboxed as float and widened to double.
                newTimeToFinish = (float)res.ReturnedValue;

                cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed);
                res = cmd.StartOnDeviceSynchronously(this.device, TimeSpan.Zero);
                if (res == null || !res.Success)
                {
                    CallEvent(this._onCalibrationChanged, this.device);
                    this.EndMonitoring();
                    return;
                }
                newRequiredSpeed = (float)res.ReturnedValue;

                cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationStatus);
                res = cmd.StartOnDeviceSynchronously(this.device, TimeSpan.Zero);
                if (res == null || !res.Success)
                {
                    CallEvent(this._onCalibrationChanged, this.device);
                    this.EndMonitoring();
                    return;
                }
                newStatus = (dravivioDeviceRollDownCalibrationStatus)res.ReturnedValue;
            }


            // Any difference in the three values updates all of them together and raises the
            // change event once; an unchanged tick raises nothing. For example, the time to finish
            // going from 12 to 11.75 with the same status raises one event.
            if (newStatus != this.status || newRequiredSpeed != this.requiredSpeed || newTimeToFinish != this.timeToFinish)
            {
                this.timeToFinish = newTimeToFinish;
                this.requiredSpeed = newRequiredSpeed;
                this.status = newStatus;
                // Failed and Success both end the run: each fetches its extra result, raises the
                // event and stops the timer. If the extra read fails, monitoring still stops,
                // leaving the earlier instruction or a RollDownTime of 0.
                if (newStatus == dravivioDeviceRollDownCalibrationStatus.Calibration_Failed)
                {
                    dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationFailInstruction);
                    var res = cmd.StartOnDeviceSynchronously(this.device, TimeSpan.Zero);
                    if (res != null && res.Success)
                    {
                        this.CalibrationFailInstruction = (string)cmd.Result.ReturnedValue;
                    }


                    CallEvent(this._onCalibrationChanged, this.device);
                    this.EndMonitoring();
                    return;
                }
                else if (newStatus == dravivioDeviceRollDownCalibrationStatus.Calibration_Success)
                {
                    dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime);
                    var res = cmd.StartOnDeviceSynchronously(this.device, TimeSpan.Zero);
                    if (res != null && res.Success)
                    {
                        this.RollDownTime = (float)cmd.Result.ReturnedValue;
                    }



                    CallEvent(this._onCalibrationChanged, this.device);
                    this.EndMonitoring();
                    return;
                }
                else
                {
                    CallEvent(this._onCalibrationChanged, this.device);
                }
            }
        }

        /// <summary>
        /// 校准失败说明
        /// </summary>
        public string CalibrationFailInstruction
        {
            // Set only when a Failed status is seen and the instruction read succeeds; it is not
            // cleared when a new run starts.
            get;
            private set;
        }


        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="device"></param>
        public dravivioDeviceRollDownCalibrationController(dravivioDevice device)
            : base(device)
        {
            // Reads six values in order. The first failed read nulls device and returns, so
            // ValidDevice is false, no NewValue handler is attached and no monitoring starts.
            dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish);
            var res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
            if (res == null || !res.Success)
            {
                this.device = null;
                return;
            }
            this.timeToFinish = (float)res.ReturnedValue;

            cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed);
            res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
            if (res == null || !res.Success)
            {
                this.device = null;
                return;
            }
            this.requiredSpeed = (float)res.ReturnedValue;

            cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime);
            res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
            if (res == null || !res.Success)
            {
                this.device = null;
                return;
            }
            this.requiredTime = (float)res.ReturnedValue;

            cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationStatus);
            res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
            if (res == null || !res.Success)
            {
                this.device = null;
                return;
            }
            this.status = (dravivioDeviceRollDownCalibrationStatus)res.ReturnedValue;

            cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationSpeed);
            res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
            // This reply is only checked for success; calibrationSpeed stays 0 until
            // device_NewValue updates it.
            if (res == null || !res.Success)
            {
                this.device = null;
                return;
            }

            cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationType);
            res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
            if (res == null || !res.Success)
            {
                this.device = null;
                return;
            }

            // A type reply of 0 means HitSpeed; any other value leaves the property false.
            this.HitSpeed = (dravivioDeviceRollDownCalibrationType)res.ReturnedValue == dravivioDeviceRollDownCalibrationType.HitSpeed;

            // Attached only after every read succeeded, so a controller whose device was dropped
            // never receives values.
            this.device.NewValue += device_NewValue;


            // A calibration already under way when the controller is built is picked up by
            // starting the monitor at once.
            if (this.CalibrationInProgress)
            {
                this.BeginMonitoring();
            }
        }

        void device_NewValue(dravivioDeviceAttributeValue val)
        {
            // Each power or speed value triggers a synchronous calibration-speed read on the
            // thread that raised NewValue. Other attributes are ignored, and a failed read keeps
            // the old speed.
            if (val.Attribute == dravivioAttribute.Power || val.Attribute == dravivioAttribute.Speed)
            {
                dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationSpeed);
                var res = cmd.StartOnDeviceSynchronously(this.device, TimeSpan.Zero);
                if (res == null || !res.Success)
                {
                    return;
                }
                if (this.calibrationSpeed != (float)res.ReturnedValue)
                {
                    this.calibrationSpeed = (float)res.ReturnedValue;
                    CallEvent(this._onCalibrationDeviceSpeedChanged, this.device);
                }
            }
        }

        public override void Dispose()
        {
            // The stop command is sent without waiting for its result. Then, under the same lock
            // Monitor takes, the value handler is detached and device is cleared, so a running
            // tick stops at its null check.
            if (this.device != null)
            {
                dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.StopRollDownCalibration);
                cmd.StartOnDevice(this.device);
                lock (this.device)
                {
                    this.device.NewValue -= this.device_NewValue;
                    this.device = null;
                }
            }
            base.Dispose();
            // The timer is stopped after the base call has cleared the field.
            this.EndMonitoring();
        }

        private void EndMonitoring()
        {
            // Nulling the field lets BeginStartCalibration start monitoring again; with no timer
            // present the call does nothing.
            if (this.tmrChecker != null)
            {
                this.tmrChecker.Dispose();
                this.tmrChecker = null;
            }

        }
    }
}
