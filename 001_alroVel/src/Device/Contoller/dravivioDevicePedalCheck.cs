/*
 * Sorts incoming devices into left and right pedals and forwards their advanced pedal data.
 * CheckDevice returns true at once except for a BLE device not yet checked that has a
 * sensor-location characteristic. For such a device it issues a read and returns false until
 * BleDev_OnBleDataRecieved has recorded the reply. Left or right locations, and mock devices with
 * pedal data, go through RegisterPedal. Packets from registered pedals are cached per device and
 * raised through OnAdvanceDataRecieved with a left/right flag, and InvalidationCheck repeats a
 * pedal's last packet when the validity helper reports it. Dispose detaches from the two
 * registered pedals.
 */
using alroVel.Collections;
using alroVel.Device.BLE;
using alroVel.Device.Contoller.DeviceInformation;
using alroVel.Device.Mock;
using alroVel.Device.PedalData;
using System;
using System.Collections.Generic;

namespace alroVel.Device.Contoller
{
    /// <summary>
    /// 踏板检查器
    /// </summary>
    public class dravivioDevicePedalCheck : dravivioEventRaiser, IDisposable
    {
        /// <summary>
        /// 踏板高级数据推送
        /// </summary>
        /// <param name="device"></param>
        /// <param name="isLeft"></param>
        /// <param name="packet"></param>
        public delegate void PedalAdvanceDataAction(dravivioDevice device, bool isLeft, dravivioPedalDataPacket packet);

        /// <summary>
        /// Backing store for OnAdvanceDataRecieved, raised through the base class's CallEvent.
        /// </summary>
        private dravivioWeakEvent<PedalAdvanceDataAction> _OnAdvanceDataRecieved;
        /// <summary>
        /// 踏板高级数据推送事件
        /// </summary>
        public event PedalAdvanceDataAction OnAdvanceDataRecieved
        {
            add { _OnAdvanceDataRecieved += value; }
            remove { _OnAdvanceDataRecieved -= value; }
        }

        /// <summary>
        /// 检查设备, 是否设备能够被用作最终设备, 对于踏板设备，会注册左右踏板设备
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        private object _checkDeviceLock = new object();
        /// <summary>
        /// BLE devices whose sensor location is settled, either because they lack the
        /// characteristic or because their reply has been handled. Later CheckDevice calls return
        /// true at once for these.
        /// </summary>
        private HashSet<dravivioIBleDevice> checkedBleDevices = new HashSet<dravivioIBleDevice>();
        /// <summary>
        /// Latest packet per pedal device. It is written by the pedal-data callback and read by the
        /// invalidation check, and both lock on the dictionary itself.
        /// </summary>
        private Dictionary<dravivioDevice, dravivioPedalDataPacket> lastPedalDataValues = new Dictionary<dravivioDevice, dravivioPedalDataPacket>();
        public bool CheckDevice(dravivioDevice dev)
        {
            lock (_checkDeviceLock)
            {
                // Mock devices with pedal data skip the BLE query. The first one fills the left
                // slot and the next one the right, and any further ones are accepted without being
                // registered.
                var mockDevice = dev as dravivioDeviceMock;
                if (mockDevice != null && mockDevice.SupportPedalData)
                {
                    if (this.LeftPedal == mockDevice || this.RightPedal == mockDevice)
                    {
                        return true;
                    }

                    if (this.LeftPedal != null && this.RightPedal != null)
                    {
                        return true;
                    }

                    // LeftPedal == null picks the side: with both slots empty the device goes
                    // left; with only the right slot filled it also goes left.
                    RegisterPedal(dev, LeftPedal == null);
                    return true;
                }

                // A device that is not BLE has no sensor location to ask about and is accepted as
                // it is.
                var bleDev = dev as dravivioIBleDevice;
                if (bleDev == null)
                {
                    return true;
                }

                if (checkedBleDevices.Contains(bleDev))
                {
                    return true;
                }

                if (!bleDev.SupportCharacterictic(BleApi.GUID_CHAR_SensorLocation))
                {
                    checkedBleDevices.Add(bleDev);
                    return true;
                }

                // The handler is attached before the read is issued, so it is in place when the
                // reply comes. Returning false means the device is not usable yet; once the reply
                // puts it in checkedBleDevices, a later call returns true.
                bleDev.OnBleDataRecieved += BleDev_OnBleDataRecieved;
                bleDev.ReadCharacteristicData(BleApi.GUID_CHAR_SensorLocation);
                return false;
            }
        }

        /// <summary>
        /// 失效检查
        /// </summary>
        public void InvalidationCheck()
        {
            // Each call checks both sides; an empty slot is skipped inside the helper.
            InvalidationCheckAdvancedPedal(LeftPedal);
            InvalidationCheckAdvancedPedal(RightPedal);
        }

        /// <summary>
        /// 最终使用的那个Pedal设备
        /// </summary>
        public dravivioDevice FinalDevice { get; private set; }
        /// <summary>
        /// 左踏板
        /// </summary>
        public dravivioDevice LeftPedal { get; private set; }
        /// <summary>
        /// 右踏板
        /// </summary>
        public dravivioDevice RightPedal { get; private set; }

        /// <summary>
        /// Stores the device in the chosen slot. FinalDevice is set once, to LeftPedal at that
        /// moment. If the right pedal registers first, LeftPedal is still null, so FinalDevice
        /// stays null until the left pedal registers and becomes FinalDevice.
        /// </summary>
        private void RegisterPedal(dravivioDevice device, bool left)
        {
            if (left)
            {
                this.LeftPedal = device;
            }
            else
            {
                this.RightPedal = device;
            }

            if (FinalDevice == null)
            {
                FinalDevice = this.LeftPedal;
            }

            var pedalCtrl = device as dravivioIPedalDataProvider;
            if (pedalCtrl != null && pedalCtrl.SupportPedalData)
            {
                // From now on this device's packets flow through Pedal_PedalDataRecieved until
                // UnregisterDevice removes the handler.
                pedalCtrl.PedalDataRecieved += Pedal_PedalDataRecieved;
            }
        }

        private void Pedal_PedalDataRecieved(object senderDevice, dravivioPedalDataPacket data)
        {
            // The cast throws if the sender is not a dravivioDevice. The packet is cached before
            // the event is raised, so InvalidationCheck can later re-send the latest value.
            var dev = (dravivioDevice)senderDevice;
            lock (this.lastPedalDataValues)
            {
                this.lastPedalDataValues[dev] = data;
            }

            CallAdvanceDataRecieved(dev, data);
        }

        /// <summary>
        /// Per-device state used by InvalidationCheckAdvancedPedal; a false result from
        /// CheckNewInvalid suppresses the re-send.
        /// </summary>
        private dravivioValidCheckHelper<dravivioDevice> pedalDataValidCheckHelper = new dravivioValidCheckHelper<dravivioDevice>();
        private void InvalidationCheckAdvancedPedal(dravivioDevice pedalDevice)
        {
            if (pedalDevice == null)
            {
                return;
            }

            dravivioPedalDataPacket packet = null;
            lock (this.lastPedalDataValues)
            {
                packet = this.lastPedalDataValues.GetValueOrDefault(pedalDevice);
                // A pedal that has never sent a packet has nothing to re-send.
                if (packet == null)
                {
                    return;
                }

                if (!this.pedalDataValidCheckHelper.CheckNewInvalid(pedalDevice, packet.IsValid))
                {
                    return;
                }
            }

            // Raised after the lock is released, so handlers do not run while the dictionary is
            // held.
            this.CallAdvanceDataRecieved(pedalDevice, packet);
        }

        private void CallAdvanceDataRecieved(dravivioDevice pedalDevice, dravivioPedalDataPacket data)
        {
            // isLeft comes from comparing with LeftPedal, so a device in the right slot reports
            // false, and so does any other device.
            CallEvent(_OnAdvanceDataRecieved, pedalDevice, this.LeftPedal == pedalDevice, data);
        }

        /// <summary>
        /// 接收低功耗数据
        /// </summary>
        /// <param name="device"></param>
        /// <param name="characteristic"></param>
        /// <param name="data"></param>
        private void BleDev_OnBleDataRecieved(dravivioIBleDevice device, Guid characteristic, byte[] data)
        {
            if (characteristic != BleApi.GUID_CHAR_SensorLocation)
            {
                return;
            }

            // Only a one-byte reply is handled. Anything else leaves the handler attached and
            // waits for another notification.
            if (data == null || data.Length != 1)
            {
                return;
            }

            // Detached once a usable reply arrives, so later BLE data from this device is no
            // longer inspected.
            device.OnBleDataRecieved -= BleDev_OnBleDataRecieved;
            dravivioDevInfoSensorLocation.SensorLocationType type = (dravivioDevInfoSensorLocation.SensorLocationType)data[0];
            if (type == dravivioDevInfoSensorLocation.SensorLocationType.LeftPedal)
            {
                RegisterPedal((dravivioDevice)device, true);
            }
            else if (type == dravivioDevInfoSensorLocation.SensorLocationType.RightPedal)
            {
                RegisterPedal((dravivioDevice)device, false);
            }

            // Marking the device as checked makes the next CheckDevice return true. For locations
            // other than the two pedals, the device is accepted without taking a pedal slot.
            checkedBleDevices.Add(device);
        }

        /// <summary>
        /// Detaches both handlers this class may have attached; a null device is ignored.
        /// </summary>
        private void UnregisterDevice(dravivioDevice device)
        {
            if (device != null)
            {
                dravivioIPedalDataProvider pedalCtrl = device as dravivioIPedalDataProvider;
                if (pedalCtrl != null && pedalCtrl.SupportPedalData)
                {
                    pedalCtrl.PedalDataRecieved -= Pedal_PedalDataRecieved;
                }

                dravivioIBleDevice bleDev = device as dravivioIBleDevice;
                if (bleDev != null)
                {
                    bleDev.OnBleDataRecieved -= this.BleDev_OnBleDataRecieved;
                }
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Only the two registered pedals are detached; BLE devices still waiting for a
            // sensor-location reply are not touched here.
            UnregisterDevice(LeftPedal);
            UnregisterDevice(RightPedal);
        }
    }
}
