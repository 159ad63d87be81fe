/*
 * Drives a trainer's resistance through the trainer control characteristic. SetPower, SetSlope and
 * SetResistanceControlType only store values in fields and write nothing. RecieveData uses each
 * incoming notification as a clock: when more than two seconds have passed since the last send,
 * SendData writes either an ERG power message or a slope message built from the stored fields.
 */
using alroVel.Device.Command;
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device.BLE
{
    public class dravivioDeviceBLETalrodorTrainer: dravivioDeviceBLEController
    {
        /// <summary>
        /// Any mode other than PowerControl makes SendData send the slope message.
        /// </summary>
        protected dravivioDeviceTrainerControlMode resistanceMode;
        protected float resistanceSlope;
        protected DateTime lastSend = DateTime.MinValue;


        /// <summary>
        /// Target power in watts used by the ERG message.
        /// </summary>
        protected int resistanceWat=25;



        public dravivioDeviceBLETalrodorTrainer(writeAction writeMethod, FinishCommandWithResultDelegate commandMethod, dravivioIBleDevice controlledDevice, 
                recordAction recMethod, settingsChangeDelagate settingChange = null)
                            : base(writeMethod, commandMethod, controlledDevice, recMethod, settingChange)
        { 
            
        }


        protected void trainerSetErgMode()
        {

           // Power is sent little-endian in bytes 3 and 4. For example, 250 W gives 0xFA, 0x00.
           byte[] trainerControl = new byte[]{
               0x00,
               0x10,
               0x01,
               (byte)(resistanceWat&0xFF),
               (byte)((resistanceWat&0xFF00)>>8),
               0x00, 0x00, 0x00,0x00,0x00};               
           writeMethod(BleApi.GUID_POWERBEAM, BleApi.GUID_CHAR_POWERBEAM, trainerControl);
        }
        protected void trainerSetSlopeMode()        
        {
            byte[] trainerControl = new byte[]
                { 0x00,
                  0x10,
                  0x02,
                  0x00, 0x00, 0x00,0x00,0x00,0x00,0x00
                };               
            // Weight is sent in hundredths, little-endian in bytes 3 and 4. For example, 75.5
            // gives 7550 (0x1D7E), so byte 3 is 0x7E and byte 4 is 0x1D.
            uint userWeight = (uint)(Settings.Weight * 100);
            trainerControl[4] = (byte)((userWeight & 0xff00) >> 8);
            trainerControl[3] = (byte)(userWeight & 0xff);

            float rleSlope = resistanceSlope; 

            // Negative slopes are sent as flat.
            if (rleSlope < 0)
            {
                rleSlope = 0;
            }

            // The grade is sent in tenths. For example, 4.5 gives 45, so byte 5 is 0x2D and byte 6
            // is 0.
            uint gradeScale = (uint)(rleSlope * 10);

            trainerControl[6] = (byte)((gradeScale & 0xff00) >> 8);
            trainerControl[5] = (byte)(gradeScale & 0xff);
                                   
            writeMethod(BleApi.GUID_POWERBEAM, BleApi.GUID_CHAR_POWERBEAM, trainerControl);

        }

         /// <summary>
         /// lastSend is stamped before writing, which throttles the calls from RecieveData. The
         /// lock on this is the same one the gear-checking override takes.
         /// </summary>
         protected virtual void SendData()
        {
            lastSend = DateTime.Now;
            lock (this)
            {
                switch (resistanceMode)
                {
                    case dravivioDeviceTrainerControlMode.PowerControl:
                        trainerSetErgMode();                        
                        break;
                    default:
                        trainerSetSlopeMode();
                        break;
                }
            }
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            List<dravivioDeviceCommandType> types = new List<dravivioDeviceCommandType>();
            types.AddRange(base.GetSupportedCommands());

            types.AddRange(new dravivioDeviceCommandType[]{ 
                dravivioDeviceCommandType.SetPower, 
                dravivioDeviceCommandType.SetSlope, 
                dravivioDeviceCommandType.GetResistanceControlType, 
            dravivioDeviceCommandType.SetResistanceControlType});
            return types.ToArray();
        }
        /// <summary>
        /// Parameter must hold the exact boxed type each cast expects: int for power, float for
        /// slope, and the mode enum for control type. A null parameter returns false without
        /// finishing the command.
        /// </summary>
        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
            {
                return false;
            }

            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    {
                        if (cmd.Parameter == null)
                            return false;
                        resistanceWat = (int)cmd.Parameter;
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                        break;
                    }
                case dravivioDeviceCommandType.SetSlope:
                    {
                        if (cmd.Parameter == null)
                            return false;
                        resistanceSlope = (float)cmd.Parameter;
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                        break;
                    }
                case dravivioDeviceCommandType.GetResistanceControlType:
                    {
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, resistanceMode));
                        break;
                    }
                case dravivioDeviceCommandType.SetResistanceControlType:
                    {
                        if (cmd.Parameter == null)
                            return false;
                        resistanceMode =(dravivioDeviceTrainerControlMode)cmd.Parameter;
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                        break;
                    }
            }
            return true;
        }

        public override void RecieveData(Guid characteristic, byte[] data)
        {
                
            //take non used readed data a send to reader 
            base.RecieveData(characteristic,data);

            //when we have time we need to send the new data to device 
            var span = DateTime.Now.Subtract(lastSend).TotalSeconds;
            // A negative span, such as after a clock change, also triggers a send, so a stale
            // lastSend never blocks sending.
            if (span > 2 || span <0 )
            {
                SendData();
            }
        }
    }
}
