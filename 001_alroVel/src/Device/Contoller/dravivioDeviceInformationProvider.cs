/*
 * Keeps a fixed set of device-information items up to date by polling the device. A thread-pool
 * timer fires every two seconds, starting at once. On each tick, if no earlier pass is still
 * running and the device is connected, every item is refreshed from the device one after another,
 * and then ItemsRefreshed is raised. Callers read the items through AccessibleItems, and Dispose
 * stops the polling.
 */
using alroVel.Device.Contoller.DeviceInformation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace alroVel.Device.Contoller
{
    /// <summary>
    /// 设备信息提供器
    /// </summary>
    public class dravivioDeviceInformationProvider : dravivioEventRaiser, IDisposable
    {
        /// <summary>
        /// Filled once in the constructor; the order of this list is the order in which each
        /// refresh pass reads the items.
        /// </summary>
        private List<dravivioDeviceInformationItem> items = new List<dravivioDeviceInformationItem>();
        protected dravivioWeakEvent<GenericValueAction<dravivioDeviceInformationProvider>> _ItemsRefreshed;
        public dravivioDeviceInformationProvider(dravivioDevice device)
        {
            items.Add(new dravivioDeviceInformationItem(dravivioDeviceInformationType.Firmware_Revision));
            items.Add(new dravivioDeviceInformationItem(dravivioDeviceInformationType.Manufacturer_Name));

            items.Add(new dravivioDevInfoItemPnP());

            items.Add(new dravivioDeviceInformationItem(dravivioDeviceInformationType.Software_Revision));
            items.Add(new dravivioDeviceInformationItem(dravivioDeviceInformationType.Hardware_Revision));

            items.Add(new dravivioDevInfoBattery());
            items.Add(new dravivioDevInfoBDA());
            items.Add(new dravivioDeviceInformationItem(dravivioDeviceInformationType.Serial_Number));
            items.Add(new dravivioDeviceInformationItem(dravivioDeviceInformationType.Model_Number));
            items.Add(new dravivioDevInfoSensorLocation());

            // Device is set before the timer is created because the first tick fires immediately
            // (due time 0) and Refresh reads Device.
            this.Device = device;

            // Ticks every 2000 ms on a pool thread until Dispose disposes the timer.
            tmrRefresher = new Timer(Refresh, null, 0, 2000);

        }

        private Timer tmrRefresher;
        private bool refreshing;
        private void Refresh(object state)
        {
            if (this.refreshing)
            {
                return;
            }

            if (this.Device.ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
            {
                return;
            }

            // The flag makes overlapping ticks return early while this pass is still waiting on
            // items.
            this.refreshing = true;
            foreach (var item in this.items)
            {
                var task = item.RefreshFromDevice(this.Device);
                // RefreshFromDevice hands back a task that has not been started yet, and it is
                // started here. Each item is waited on for at most one second, so a pass over the
                // ten items can block for up to about ten seconds. If the wait times out, Wait
                // returns false and the loop moves on while that task keeps running.
                task.Start();
                if (!task.IsCompleted)
                {
                    try
                    {
                        task.Wait(TimeSpan.FromSeconds(1));
                    }
                    catch (AggregateException)
                    {
                        // A failed read leaves that item as it was; the pass goes on.
                    }
                }
            }
            this.refreshing = false;
            // Raised after every finished pass, whether or not any item changed or its read
            // failed.
            CallEvent(_ItemsRefreshed, this);
        }

        /// <summary>
        /// 数据刷新事件
        /// </summary>
        public event GenericValueAction<dravivioDeviceInformationProvider> ItemsRefreshed
        {
            add { _ItemsRefreshed += value; }
            remove { _ItemsRefreshed -= value; }
        }

        /// <summary>
        /// 对应设备
        /// </summary>
        public dravivioDevice Device { get; private set; }

        /// <summary>
        /// 可用的数据元
        /// </summary>
        public dravivioDeviceInformationItem[] AccessibleItems
        {
            get
            {
                // Evaluates each item's Accessible flag at the moment of the call and returns a
                // new array, which is empty if no item is accessible.
                return items.Where(a => a.Accessible).ToArray();
            }
        }

        /// <summary>
        /// Only stops the timer; the items and Device are kept. A second call does nothing because
        /// the field has been nulled.
        /// </summary>
        public void Dispose()
        {
            if (tmrRefresher != null)
            {
                tmrRefresher.Dispose();
                tmrRefresher = null;
            }
        }
    }
}
