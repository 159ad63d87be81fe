/*
 * Adds gear-ratio handling to the trainer controller, using the same trainer control
 * characteristic. Before any resistance message goes out, SendData first obtains a hub ID, then
 * keeps the trainer's gear matched to Settings.GearRatio by reading it when unknown or stale and
 * writing it when it differs. RecieveData parses the replies into hubID, currentGearSet and
 * lastGearRead, which SendData checks on the next notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Device.Command;
namespace alroVel.Device.BLE
{
    public class dravivioDeviceBLEIC400 : dravivioDeviceBLETalrodorTrainer
    {
        /// <summary>
        /// Zero means not yet known; SendData sends only the hub ID request until a reply sets this
        /// field.
        /// </summary>
        int hubID = 0;
        DateTime lastGearRead=DateTime.MinValue;
        DateTime lastGearCheck = DateTime.MinValue;
        /// <summary>
        /// Negative means the trainer's gear has not been read yet.
        /// </summary>
        float currentGearSet = -1f;

        public dravivioDeviceBLEIC400(writeAction writeMethod, FinishCommandWithResultDelegate commandMethod, dravivioIBleDevice controlledDevice, 
                recordAction recMethod, settingsChangeDelagate settingChange = null)
                            : base(writeMethod, commandMethod, controlledDevice, recMethod, settingChange)
        { 
        }

        /// <summary>
        /// Runs at most once every 2 seconds and returns true when it sent a message, so SendData
        /// skips the resistance message for that round. For example, with currentGearSet 1.00,
        /// GearRatio 1.25 and a read 10 seconds ago, it writes the new gear.
        /// </summary>
        bool CheckGearSet()
        {
            var span = DateTime.Now.Subtract(lastGearCheck).TotalSeconds;
            if (span >= 0 && span < 2 )
            {
                return false;
            }
            lastGearCheck = DateTime.Now;
            if (currentGearSet < 0)
            {
                trainerGetCurrentGear();
                return true;
            }
            else
            {
                span = DateTime.Now.Subtract(lastGearRead).TotalSeconds;
                // A negative span, such as after a clock change, is treated like a stale reading
                // and triggers a fresh read.
                if (span < 0 || span > 30)
                {
                    //trainer gear setup from third party application
                    trainerGetCurrentGear();
                    return true;
                }
                else
                {
                    if (Math.Abs(currentGearSet - Settings.GearRatio) > 0.1)
                    {
                        trainerSetCurrentGear();
                        return true;


                    }                    
                }
            }

            return false;
        }

        protected void trainerGetCurrentGear()
        {
            byte[] trainerControl = new byte[]{
               0x03,
               0x10,
               0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
            writeMethod(BleApi.GUID_POWERBEAM, BleApi.GUID_CHAR_POWERBEAM, trainerControl);
        }
        protected void trainerSetCurrentGear()
        {

            // The ratio is sent in hundredths, little-endian. For example, 1.25 gives 125, so
            // bytes 2 and 3 are 0x7D and 0x00.
            byte[] trainerControl = new byte[]{
                0x02,//Command Type = Set gear value
                0x10,
                (byte)((int)(Settings.GearRatio*100)&0xff),
                (byte)(((int)(Settings.GearRatio*100)&0xff00)/256),
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00
               };

            writeMethod(BleApi.GUID_POWERBEAM, BleApi.GUID_CHAR_POWERBEAM, trainerControl);
        }

       protected void trainerGetGubID()
        {
            byte[] trainerControl = new byte[]{
               0x07,
               0x10,
               0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
            writeMethod(BleApi.GUID_POWERBEAM, BleApi.GUID_CHAR_POWERBEAM, trainerControl);
        }
        /// <summary>
        /// The early returns skip base.SendData, which leaves lastSend unchanged, so the next
        /// notification calls SendData again.
        /// </summary>
        protected override void SendData()
        {
            lock (this)
            {
                //needs hub id first
                if (hubID == 0)
                {
                    trainerGetGubID();
                    return;
                }

                if (CheckGearSet())
                {
                    return;
                }
            }

            base.SendData();
        }

        /// <summary>
        /// The base call runs first and may already call SendData before this reply is parsed.
        /// Bytes 2 and 3 echo the request type, and bytes 4 and 5 carry a little-endian value; for
        /// example, 0x7D, 0x00 on a gear reply gives 1.25.
        /// </summary>
        public override void RecieveData(Guid characteristic, byte[] data)
        {
            base.RecieveData(characteristic, data);
            if (characteristic == BleApi.GUID_CHAR_POWERBEAM)
            {            
                if(data[2]==0x7 & data[3]==0x10)
                {
                    hubID=(int)data[4]+(int)data[5]*256;
                    return;
                } 
                if (data[2] == 0x2 & data[3] == 0x10)
                {
                    currentGearSet =(((int)data[4]) + ((int)data[5]) * 256) / 100.0f;
                    lastGearRead=DateTime.Now;                    
                    return;
                }
                if (data[2] == 0x3 & data[3] == 0x10)
                {
                    currentGearSet = (((int)data[4]) + ((int)data[5]) * 256) / 100.0f;
                    lastGearRead = DateTime.Now;
                    return;
                }

            }
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
         {
             List<dravivioDeviceCommandType> types = new List<dravivioDeviceCommandType>();
             types.AddRange(base.GetSupportedCommands());
            types.AddRange(new dravivioDeviceCommandType[]{ 
                dravivioDeviceCommandType.SupportGearing});
            return types.ToArray();
         }

       /// <summary>
       /// The base returns true for SupportGearing because it does not handle it, so it is answered
       /// here.
       /// </summary>
       public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
            {
                return false;
            }
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SupportGearing:
                    {
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<bool>(true, true));
                        break;
                    }
              
            }
            return true;
        }

    }
}
