/*
 * Drives an Elite trainer over BLE in power mode only. StartCommand stores the target watts and
 * clears watSet. RecieveData then tunes the combo speed reader, passes the packet to the base
 * controller, and retries SendData until a brake write is accepted. Writes happen only when data
 * arrives.
 */
using alroVel.Device.Command;
using alroVel.Device.PageReader.BLE;
using alroVel.Device.Trainer;
using System;
using System.Collections.Generic;

namespace alroVel.Device.BLE
{
    public class dravivioDeviceBLEElite : dravivioDeviceBLEController
    {
        /// <summary>
        /// Set true once a brake write is accepted; SetPower clears it when the target changes,
        /// which lets RecieveData send again.
        /// </summary>
        bool watSet = false;
        protected DateTime lastSend = DateTime.MinValue;
        /// <summary>
        /// Target watts written to the brake; it stays 25 until a SetPower command arrives.
        /// </summary>
        protected int resistanceWat = 25;
        DateTime lastModeSet = DateTime.MinValue;

        public double Diameter { get; private set; }
        public int EventsPerTurn { get; private set; }

        public dravivioDeviceBLEElite(dravivioTrainerType trainerType, writeAction writeMethod, FinishCommandWithResultDelegate commandMethod, dravivioIBleDevice controlledDevice, recordAction recMthod) : base(writeMethod, commandMethod, controlledDevice, recMthod, null)
        {
            if (trainerType.TrainerClass == dravivioTrainerTypeClass.ELITE_SMART1)
            {
                // Read only for ELITE_SMART1 trainers, using invariant culture; the diameter text
                // is divided by 1000, so "50" gives 0.05.
                this.Diameter = double.Parse(trainerType.GetParameter("diameter"), System.Globalization.CultureInfo.InvariantCulture) / 1000;
                this.EventsPerTurn = int.Parse(trainerType.GetParameter("eventsperturn"), System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        protected void trainerSetErgMode()
        {
        }

        protected virtual void SendData()
        {
            lastSend = DateTime.Now;

            // Three-byte payload, with a leading zero byte and then the watts low byte first: 300
            // becomes 00 2C 01. Bits above 16 are dropped.
            byte[] arr = new byte[3];
            arr[0] = 0x00;
            arr[1] = (byte)(resistanceWat & 0xFF);
            arr[2] = (byte)((resistanceWat & 0xFF00) >> 8);

            // try in Non blocking mode, if fails try later
            if (writeMethod(BleApi.GUID_ELITE_TRAINER, BleApi.GUID_CHAR_ELITE_BRAKE, arr, false))
                watSet = true;
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            List<dravivioDeviceCommandType> list = new List<dravivioDeviceCommandType>();

            list.AddRange(base.GetSupportedCommands());

            list.AddRange(new dravivioDeviceCommandType[] { dravivioDeviceCommandType.SetPower, dravivioDeviceCommandType.GetResistanceControlType });

            return list.ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
                return false;

            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    if (cmd.Parameter == null)
                        return false;

                    // The flag is reset only when the value changes, so repeating the same target
                    // sends nothing new.
                    if (this.resistanceWat != (int)cmd.Parameter)
                    {
                        this.resistanceWat = (int)cmd.Parameter;

                        this.watSet = false;
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                // Slope control isn't offered, so the command is refused.
                case dravivioDeviceCommandType.SetSlope:
                    return false;

                case dravivioDeviceCommandType.GetResistanceControlType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, dravivioDeviceTrainerControlMode.PowerControl));

                    break;
                case dravivioDeviceCommandType.SetResistanceControlType:

                    if (cmd.Parameter == null)
                        return false;

                    // The mode isn't stored; the result just reports success when PowerControl is
                    // asked for.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(((dravivioDeviceTrainerControlMode)cmd.Parameter) == dravivioDeviceTrainerControlMode.PowerControl));

                    break;

            }

            return true;
        }

        protected virtual void SetUpEliteSpeedReader(dravivioDeviceBleComboReader reader)
        {
            // Configure speed reading for smart control trainer
            reader.Circumference = Math.PI * Diameter * (1d / EventsPerTurn);
        }

        public override void RecieveData(Guid characteristic, byte[] data)
        {
            // Reapplied on every combo packet, before the base parses it, so the reader always
            // uses this circumference.
            if (characteristic == BleApi.GUID_CHAR_COMBO && readers.ContainsKey(characteristic))
            {
                SetUpEliteSpeedReader((dravivioDeviceBleComboReader)readers[characteristic]);
            }

            base.RecieveData(characteristic, data);

            // Resends at most once every 2 seconds while the last write wasn't accepted, paced by
            // incoming packets.
            if (DateTime.Now.Subtract(lastSend).TotalSeconds > 2 && !watSet)
                SendData();
        }
    }
}
