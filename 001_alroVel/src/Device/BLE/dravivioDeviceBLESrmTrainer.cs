/*
 * Drives an SRM trainer over BLE in power-control mode and relays its readings. RecieveData
 * records power, cadence and heart rate, caches mode, meter ID and offset, and turns key events
 * into remote-control button actions. When more than two seconds have passed since the last send,
 * it calls SendData. SendData issues at most one write per call, in a fixed order: auto-slope,
 * auto-offset, work mode, then the target power stored by SetPower. Writes are therefore paced by
 * incoming notifications; with none arriving, nothing is sent.
 */
using static Kinetic.InRide;
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Device.Command;
using alroVel.Device.Contoller;

namespace alroVel.Device.BLE
{
    public class dravivioDeviceBLESrmTrainer : dravivioDeviceBLEController, dravivioIDeviceRemoteControl
    {
        protected DateTime lastSend = DateTime.MinValue;
        protected int resistanceWat = 25;
        /// <summary>
        /// resistanceWat is the target set by SetPower, and sendWat is the last target written.
        /// sendWat starts at -1, so the first target (25 by default) differs and gets sent.
        /// </summary>
        protected int sendWat = -1;

        private bool slopeSet = false;
        private bool offsetSet = false;
        private int offset = 0;
        private ushort powerMeterID = 0;
        private byte confirmedMode = 0;

        public dravivioDeviceBLESrmTrainer(writeAction writeMethod, FinishCommandWithResultDelegate commandMethod, dravivioIBleDevice controlledDevice, recordAction recMthod) : base(writeMethod, commandMethod, controlledDevice, recMthod)
        {

        }

        /// <summary>
        /// MinValue makes SendData see a huge gap on its first check, so work mode is written right
        /// after the two setup writes.
        /// </summary>
        DateTime lastModeSet = DateTime.MinValue;
        protected void trainerSetErgMode()
        {
            
        }

        protected virtual void SendData()
        {
            lastSend = DateTime.Now;

            lock (this)
            {
                // Each branch writes one command and returns. Auto-slope, auto-offset, work mode
                // and power therefore go out on successive calls, at least two seconds apart when
                // driven by RecieveData.
                if (!slopeSet)
                {
                    slopeSet = true;
                    var dat2 = new byte[] { 1};
                    writeMethod(BleApi.GUID_SRM_TRAINER, BleApi.GUID_CHAR_SRM_AUTOSLOPE, dat2, true);
                    return;
                }

                if (!offsetSet)
                {
                    offsetSet = true;
                    var dat2 = new byte[] { 1 };
                    writeMethod(BleApi.GUID_SRM_TRAINER, BleApi.GUID_CHAR_SRM_AUTOOFFSET, dat2, true);
                    return;
                }
                   
               
                var ago = DateTime.Now.Subtract(lastModeSet).TotalSeconds;
                // Work mode 2 is rewritten after more than an hour, or when the clock went
                // backwards and the gap is negative. It is not checked against confirmedMode.
                if (ago < 0 || ago > 3600)
                {
                    lastModeSet = DateTime.Now;
                    var dat = new byte[] { 2 };
                    writeMethod(BleApi.GUID_SRM_TRAINER, BleApi.GUID_CHAR_SRM_WORKMODE, dat, true);
                    return;
                }

                
                if (resistanceWat != sendWat)
                {
                    // bike does want watts
                    sendWat = resistanceWat;
                    // Target power is offset by 15000 and sent big-endian in two bytes. For
                    // example, 200 gives 15200 = 0x3B60, sent as 0x3B, 0x60. Only the low 16 bits
                    // are sent.
                    int watcalc = resistanceWat + 15000;
                    var dat = new byte[] { (byte)((watcalc & 0xFF00) / 256), (byte)(watcalc & 0xFF) };
                    writeMethod(BleApi.GUID_SRM_TRAINER, BleApi.GUID_CHAR_SRM_MOTORPOS, dat, true);
                    return;
                }



            }
        }

        /// <summary>
        /// Adds three commands this trainer answers itself to the base list.
        /// </summary>
        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            List<dravivioDeviceCommandType> list = new List<dravivioDeviceCommandType>();

            list.AddRange(base.GetSupportedCommands());
            list.AddRange(new dravivioDeviceCommandType[]
            {
                dravivioDeviceCommandType.SetPower,
                dravivioDeviceCommandType.GetResistanceControlType,
                dravivioDeviceCommandType.SupportGearing
            });
            return list.ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (base.StartCommand(cmd) == false)
                return false;
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    // A null parameter returns false without finishing the command. Otherwise the
                    // parameter is cast to int, and the new value is only written by a later
                    // SendData.
                    if (cmd.Parameter == null)
                        return false;
                    resistanceWat = (int)cmd.Parameter;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));

                    break;
                case dravivioDeviceCommandType.SetSlope:
                    return false;
                case dravivioDeviceCommandType.GetResistanceControlType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, dravivioDeviceTrainerControlMode.PowerControl));
                    break;
                case dravivioDeviceCommandType.SetResistanceControlType:
                    if (cmd.Parameter == null)
                        return false;
                    // Switching control type succeeds only when PowerControl is requested. Any
                    // other mode finishes with a false result.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(((dravivioDeviceTrainerControlMode)cmd.Parameter) == dravivioDeviceTrainerControlMode.PowerControl));
                    break;
                case dravivioDeviceCommandType.SupportGearing:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<bool>(true, true));
                    break;
            }
            return true;
        }
        public override void RecieveData(Guid characteristic, byte[] data)
        {
            base.RecieveData(characteristic, data);

            //Power
            //Cadence
            //HR

            if (characteristic == BleApi.GUID_CHAR_SRM_POWER)
            {
                // Power and cadence are two-byte big-endian values, so bytes 0x01, 0x2C give 300.
                // The data needs at least two bytes.
                recordMethod(new dravivioAttributeValue(dravivioAttribute.Power, (data[0]) * 256 + (data[1] )), ReaderSource.SRM_trainer);
            }
            if (characteristic == BleApi.GUID_CHAR_SRM_CADENCE)
            {
                recordMethod(new dravivioAttributeValue(dravivioAttribute.Cadence, (data[0]) * 256 + data[1]), ReaderSource.SRM_trainer);
            }
            if (characteristic == BleApi.GUID_CHAR_SRM_HRM)
            {
                recordMethod(new dravivioAttributeValue(dravivioAttribute.HeartRate, data[0]), ReaderSource.SRM_trainer);
            }

            if (characteristic == BleApi.GUID_CHAR_SRM_WORKMODE)
            {
                confirmedMode = data[0];
            }

            if(characteristic == BleApi.GUID_CHAR_SRM_POWERMETERID)
            {
                powerMeterID = (ushort)(data[0] * 256 + (data[1]));
            }

            if (characteristic == BleApi.GUID_CHAR_SRM_OFFSET)
            {
                offset = (int)(data[0] * 256 + (data[1]));
            }
            

            // Key value 1 maps to Button_Kettler_Minus and 2 to Button_Ketller_Plus. Other values
            // are ignored, and so is any event with no subscriber.
            if (characteristic == BleApi.GUID_CHAR_SRM_KEYEVENT)
            {
                if (data[0] == 1)
                {
                    if (onRemoteControlAction != null)
                        onRemoteControlAction(this, RemoteControlActionType.Button_Kettler_Minus); 
                }
                else
                {
                    if (data[0] == 2)
                    {
                        if (onRemoteControlAction != null)
                            onRemoteControlAction(this, RemoteControlActionType.Button_Ketller_Plus);
                    }
                }
            }

 

            // Sending piggybacks on incoming data: after any characteristic, one SendData step
            // runs if over two seconds have passed since lastSend or the clock went backwards.
            double ago = DateTime.Now.Subtract(lastSend).TotalSeconds;
            if (ago > 2 || ago < 0)
            {
                SendData();
            }
        }

        public event RemoteControlAction onRemoteControlAction;
            
    }
}
