/*
 * Turns notifications from the remote's receive characteristic into button events, after the base
 * controller has processed every packet.
 */
using alroVel.Device.Command;
using System;

namespace alroVel.Device.BLE
{
    public class dravivioDeviceBLERemoteControl : dravivioDeviceBLEController, dravivioIDeviceRemoteControl
    {
        public dravivioDeviceBLERemoteControl(dravivioDeviceBLEController.writeAction writeMethod, dravivioDeviceBLEController.FinishCommandWithResultDelegate commandMethod, dravivioIBleDevice controlledDevice, dravivioDeviceBLEController.recordAction recMethod, dravivioDeviceBLEController.settingsChangeDelagate settingChange = null) : base(writeMethod, commandMethod, controlledDevice, recMethod, settingChange)
        {


        }

        public event RemoteControlAction onRemoteControlAction;

        /// <summary>
        /// Each set bit in data[0] raises its own event, in the order right, middle, left clicks,
        /// then right, middle, left long clicks. For example, 0x21 raises Button_Right_Click and
        /// then Button_Middle_LongClick. Bits 0x8 and 0x80 raise nothing.
        /// </summary>
        public override void RecieveData(Guid characteristic, byte[] data)
        {
            base.RecieveData(characteristic, data);
            if (characteristic == BleApi.GUID_CHAR_REMOTECONTROL_RX) //read
            {
                if ((data[0] & 0x1) > 0)
                    onRemoteControlAction(this, RemoteControlActionType.Button_Right_Click);
                if ((data[0] & 0x2) > 0)
                    onRemoteControlAction(this, RemoteControlActionType.Button_Middle_Click);
                if ((data[0] & 0x4) > 0)
                    onRemoteControlAction(this, RemoteControlActionType.Button_Left_Click);

                if ((data[0] & 0x10) > 0)
                    onRemoteControlAction(this, RemoteControlActionType.Button_Right_LongClick);
                if ((data[0] & 0x20) > 0)
                    onRemoteControlAction(this, RemoteControlActionType.Button_Middle_LongClick);
                if ((data[0] & 0x40) > 0)
                    onRemoteControlAction(this, RemoteControlActionType.Button_Left_LongClick);

            }
        }
    }
}
