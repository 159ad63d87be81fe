/*
 * Adds a roll-down calibration cycle to a BLE trainer. Commands start it, stop it and query it.
 * While it runs, the periodic send path writes mode messages to the trainer, and incoming
 * notifications move it through its states. StartCommand sets calibrationStatus to Init;
 * RecieveData moves it to Progress once speed passes 30 km/h, and later to Coast, Success or
 * Failed from the trainer's replies or a 45 second timeout. While the status is Init, Progress or
 * Coast, SendData swaps the normal trainer output for trainerSendCalibrationMessage. The status
 * and timestamps are shared state, read and written under lock(this) in the send and receive paths
 * but not in StartCommand.
 */
using alroVel.Device.Command;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace alroVel.Device.BLE
{
    public class dravivioDeviceBLEPowerBeam : dravivioDeviceBLETalrodorTrainer
    {
        public dravivioDeviceBLEPowerBeam(dravivioDeviceBLEController.writeAction writeMethod, dravivioDeviceBLEController.FinishCommandWithResultDelegate commandMethod,  dravivioIBleDevice controlledDevice, dravivioDeviceBLEController.recordAction recMethod, dravivioDeviceBLEController.settingsChangeDelagate settingChange = null) : base(writeMethod, commandMethod, controlledDevice, recMethod, settingChange)
        {

        }

        /// <summary>
        /// Seconds the speed must be held after Progress begins before mode 5 is sent;
        /// GetRollDownCalibrationRequiredTime reports the same 20 as a literal.
        /// </summary>
        private const double POWERBEAM_CALIBRATION_REQUIRED_TIME = 20; ///(sec)
        /// <summary>
        /// Divided by 3.6 wherever it is used, so comparisons and reports see about 8.33, in the
        /// unit of the Speed attribute reading.
        /// </summary>
        private const float POWERBEAM_CALIBRATION_REQUIRED_SPEED_KPH = 30f;  //8.33  m/s => 30.0Kmh

        /// <summary>
        /// Current calibration phase. Init, Progress and Coast count as active and divert both
        /// SendData and RecieveData; any other value lets the base trainer behave normally.
        /// </summary>
        alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus calibrationStatus;
        /// <summary>
        /// Roll-down time in seconds from the last successful report, kept until the next success.
        /// </summary>
        float rollDownTime = 0f;
        private DateTime lastNoneSend = DateTime.MinValue;
        private DateTime lastCalibSend = DateTime.MinValue;

        /// <summary>
        /// Set when speed first passes the threshold in Init. MinValue means the timed phase has
        /// not started, which both the 20 s countdown and the data[2] == 9 reply handling check.
        /// </summary>
        private DateTime calibrationInitTime = DateTime.MinValue;
        /// <summary>
        /// Stamped on each send of mode 5; while set, RecieveData fails the calibration once 45 s
        /// pass without a result.
        /// </summary>
        private DateTime calibrationInitSpinDownTime = DateTime.MinValue;
        /// <summary>
        /// Mode byte last chosen for dat[2]; RecieveData accepts type 0 or 10 result replies only
        /// while it is 5.
        /// </summary>
        int modeInternalStatus = 0;
        /// <summary>
        /// Counts sends of the current mode and stops sending at 5; reset to 0 whenever the mode
        /// changes.
        /// </summary>
        int modeIntrnalSendCount = 0;
        DateTime modeInternalLastSend = DateTime.MinValue;
        /// <summary>
        /// Builds a 10-byte message (0, 0x10, mode, then zeros) and writes it to the trainer's
        /// characteristic, repeating the same mode no more than once a second and at most five
        /// times. Mode 4 is chosen in Init and in the first 20 s of Progress, and mode 5 after
        /// that; in Coast it returns without writing anything.
        /// </summary>
        protected void trainerSendCalibrationMessage()
        {
            byte[] dat = new byte[10];
            dat[0] = 0;
            dat[1] = 0x10;
            int val = 0;

            switch (calibrationStatus)
            {
                case alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init:
                {
                    val = 4;
                    break;
                }
                case alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast:
                {
                    val = 5;
                    return;
                }
                case alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress:
                {
                    var now = DateTime.Now;
                    // Example: 12 s after calibrationInitTime, 20 − 12 = 8 gives mode 4; at 21 s,
                    // Max(0, −1) = 0 gives mode 5.
                    if(Math.Max(0, POWERBEAM_CALIBRATION_REQUIRED_TIME - (now.Subtract(calibrationInitTime)).TotalSeconds) == 0)
                    {
                        val = 5;
                    }
                    else
                    {
                        val = 4;
                    }
                    break;
                }
                default:
                {
                    

                    // Other statuses leave val at 0, but SendData only calls this method while the
                    // status is Init, Progress or Coast.
                    break;
                }
            }

            // A new mode resets the throttle so it goes out at once: with MinValue as the last
            // send, the elapsed time is far above 1 s.
            if(val != modeInternalStatus)
            {
                modeInternalStatus = val;
                modeIntrnalSendCount = 0;
                modeInternalLastSend = DateTime.MinValue;
            }

            // Throttle: skip if the last send was under a second ago or this mode already went out
            // five times. For example, mode 4 sent on successive SendData calls a second apart
            // goes out five times and then stops until the mode changes.
            if((DateTime.Now.Subtract(modeInternalLastSend)).TotalSeconds < 1 || modeIntrnalSendCount == 5)
            {
                return;
            }

            modeIntrnalSendCount++;
            modeInternalLastSend = DateTime.Now;
            dat[2] = (byte)modeInternalStatus;
            // Each mode-5 send restarts the 45 s spin-down timeout, so the timeout counts from the
            // last of up to five sends.
            if (val == 5)
            {
                calibrationInitSpinDownTime = DateTime.Now;
            }
            this.writeMethod(BleApi.GUID_POWERBEAM, BleApi.GUID_CHAR_POWERBEAM, dat, false, true);
        }


        /// <summary>
        /// While calibration is active, calibration messages replace the base trainer output
        /// entirely; once the status is Success, Failed or anything else, the base SendData runs
        /// again.
        /// </summary>
        protected override void SendData()
        {
            lock (this)
            {
                if (calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init
                    || calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress
                    || calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast)
                {
                    trainerSendCalibrationMessage();
                    return;
                }
            }

            base.SendData();
        }

        /// <summary>
        /// Expects POWERBEAM payloads of at least 10 bytes, since bytes 2 to 9 are read. One early
        /// return inside the active-calibration block skips base.RecieveData for that packet; every
        /// other path falls through to it.
        /// </summary>
        public override void RecieveData(Guid charactrerictic, byte[] data)
        {

            lock (this)
            {
                // Speed and timeout checks run on every incoming packet of any characteristic
                // while calibration is active, not only on calibration replies.
                if (calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init
                    || calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress
                    || calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast
                    )
                {
                    var S = this.controlledDevice.GetCurrectValueByAttribute(dravivioAttribute.Speed);
                    // Speed stays 0 when no valid reading exists, which keeps Init waiting.
                    double speed = 0f;
                    if (S != null && S.IsValid)
                    {
                        speed = S.Value;
                    }

                    // Example: a speed of 9.0 beats 30 / 3.6 ≈ 8.33, so Progress starts and the 20
                    // s countdown begins from now.
                    if (speed > POWERBEAM_CALIBRATION_REQUIRED_SPEED_KPH/3.6f && calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init)
                    {
                        calibrationInitTime = DateTime.Now;
                        calibrationStatus = alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress;
                    }

                    // Armed only after a mode-5 send, so no timeout applies before that.
                    if(calibrationInitSpinDownTime != DateTime.MinValue)
                    {
                        if(DateTime.Now.Subtract(calibrationInitSpinDownTime).TotalSeconds > 45)
                        {
                            dravivioDeviceBLEController.log.Info("Power Beam Win BLE calibration failed - timout");
                            calibrationStatus = alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                        }
                    }


                    if (charactrerictic == BleApi.GUID_CHAR_POWERBEAM)
                    {
                        if (calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init
                        || calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress
                        || calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast
                        )
                        {
                            if (log.IsDebugEnabled)
                            {
                                dravivioDeviceBLEController.log.Debug("cdata:" + BitConverter.ToString(data));
                            }
                            if (data[2] == 10 || data[2] == 0) //CYCLOPS or Power Beam
                            {
                                if (data[3] == 0x10)
                                {
                                    // Replies that arrive while mode 4 is the last mode are
                                    // ignored, and because return leaves the whole method, this
                                    // packet also never reaches base.RecieveData.
                                    if(modeInternalStatus != 5)
                                    {
                                        return;
                                    }
                                    // data[9] carries the trainer's phase: 4 moves to Coast, 5 to
                                    // Success with a result, and 6 to Failed; other values change
                                    // nothing.
                                    switch (data[9])
                                    {
                                        case 4:
                                            {
                                                dravivioDeviceBLEController.log.Info("Power Beam Win BLE calibration cost phase");
                                                calibrationStatus = alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                                                break;
                                            }
                                        case 5:
                                            {
                                                // Little-endian milliseconds in data[4..5] converted
                                                // to seconds: data[4] = 232 and data[5] = 3 give 232
                                                // + 3 × 256 = 1000 ms, so 1.0 s.
                                                this.rollDownTime = ((float)(data[4] + (data[5] * 256))) / 1000f;
                                                dravivioDeviceBLEController.log.Info("Power Beam Win BLE calibration finished successfully");
                                                calibrationStatus = alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success;

                                                break;
                                            }
                                        case 6:
                                            {
                                                dravivioDeviceBLEController.log.Info("Power Beam Win BLE calibration failed");
                                                calibrationStatus = alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                                                break;
                                            }
                                        default:
                                            {
                                                break;
                                            }
                                    }
                                }
                            }

                            // Replies with data[2] == 9 are handled only after the timed phase
                            // began. Unlike the block above, they are handled whatever mode was
                            // last sent, and they map data[9] the same way.
                            if (this.calibrationInitTime != DateTime.MinValue)
                            {
                                if(data[2] == 9 && data[3] == 16 && data[9] == 4)
                                {
                                    dravivioDeviceBLEController.log.Info("Power Beam Win BLE calibration cost phase");
                                    calibrationStatus = alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                                }
                                if (data[2] == 9 && data[3] == 16 && data[9] == 5)
                                {
                                    this.rollDownTime = ((float)(data[4] + (data[5] * 256))) / 1000f;
                                    dravivioDeviceBLEController.log.Info("Power Beam Win BLE calibration finished successfully");
                                    calibrationStatus = alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success;

                                }
                                if (data[2] == 9 && data[3] == 16 && data[9] == 6)
                                {
                                    dravivioDeviceBLEController.log.Info("Power Beam Win BLE calibration failed");
                                    calibrationStatus = alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                                }
                            }
                        }

                        
                    } //GUID_CHAR_POWERBEAM

                }

            }


            // Reached for every packet except those dropped by the mode-5 guard, so the base
            // trainer parsing still sees calibration traffic.
            base.RecieveData(charactrerictic, data);
            return;
        }

        /// <summary>
        /// The base decides first whether the command is accepted. Once it is, this method returns
        /// true for every command type and handles only the calibration ones here.
        /// </summary>
        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd)) return false;

            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.GetRollDownCalibrationType:
                    {
                        this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType>(true, alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType.KeepSpeed));
                        return true;
                    }
                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed:
                    {
                        this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, POWERBEAM_CALIBRATION_REQUIRED_SPEED_KPH/3.6f));
                        return true;
                    }
                case dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish:
                    {
                        // Reports the full 20 s until Progress sets calibrationInitTime. For
                        // example, 7 s into Progress gives 13, and past 20 s it stays at 0.
                        double timetofinish = POWERBEAM_CALIBRATION_REQUIRED_TIME;
                        if (calibrationInitTime != DateTime.MinValue)
                        {
                            var now = DateTime.Now;
                            timetofinish = Math.Max(0, POWERBEAM_CALIBRATION_REQUIRED_TIME - (now.Subtract(calibrationInitTime)).TotalSeconds);
                        }
                        this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)timetofinish));
                        return true;
                    }
                case dravivioDeviceCommandType.GetRollDownCalibrationStatus:
                    {
                        this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus>(true, calibrationStatus));
                        return true;
                    }
                case dravivioDeviceCommandType.StartRollDownCalibration:
                    {
                        if (calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast
                            || calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init
                            || calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
                        {
                            this.FinishCommandWithFailResult(cmd, "calibration is in progress already");
                        }
                        else
                        {
                            // Clearing both timestamps keeps a previous run's spin-down timeout
                            // and countdown from affecting the new one; the mode throttle fields
                            // are left as they are.
                            calibrationInitSpinDownTime = DateTime.MinValue;
                            calibrationInitTime = DateTime.MinValue;
                            this.calibrationStatus = alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init;
                            this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                        }

                        return true;
                    }
                case dravivioDeviceCommandType.StopRollDownCalibration:
                    {
                        if (calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast
                            || calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init
                            || calibrationStatus == alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
                        {
                            // Leaving the active states makes SendData and RecieveData return to
                            // base behaviour on their next call.
                            calibrationStatus = alroVel.Device.Contoller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed; //stop it by set failed
                            this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));

                        }
                        else
                        {
                            this.FinishCommandWithFailResult(cmd, "calibration is not running");
                        }
                        return true;
                    }
                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime:
                    {
                        this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 20f));
                        return true;
                    }
                case dravivioDeviceCommandType.GetRollDownCalibrationSpeed:
                    {
                        // Reports the live reading, or 0 when none is valid, for comparison with
                        // the required speed.
                        var S = this.controlledDevice.GetCurrectValueByAttribute(dravivioAttribute.Speed);
                        double speed = 0f;
                        if (S != null && S.IsValid)
                        {
                            speed = S.Value;
                        }

                        this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)speed));
                        return true;
                    }
                case dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime:
                    {
                        // 0 until a first successful run, then the last reported time in seconds.
                        this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, this.rollDownTime));
                        return true;
                    }
            }

            return true;

        }

        /// <summary>
        /// Base commands followed by the nine calibration commands that StartCommand handles here.
        /// </summary>
        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            List<dravivioDeviceCommandType> ret = new List<dravivioDeviceCommandType>();
            ret.AddRange(base.GetSupportedCommands());
            ret.Add(dravivioDeviceCommandType.StartRollDownCalibration);
            ret.Add(dravivioDeviceCommandType.StopRollDownCalibration);
            ret.Add(dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish);
            ret.Add(dravivioDeviceCommandType.GetRollDownCalibrationStatus);
            ret.Add(dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed);
            ret.Add(dravivioDeviceCommandType.GetRollDownCalibrationSpeed);
            ret.Add(dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime);
            ret.Add(dravivioDeviceCommandType.GetRollDownCalibrationType);
            ret.Add(dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime);

            return ret.ToArray();
        }


    }
}
