/*
 * Base for controllers bound to a single device: derived classes use the protected device field,
 * ValidDevice reports whether it is still set, and Dispose clears it.
 */
using System;

namespace alroVel.Device.Contoller
{
    /// <summary>
    /// 设备控制器抽象类
    /// </summary>
    public abstract class dravivioDeviceController : dravivioEventRaiser, IDisposable
    {
        protected dravivioDevice device;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="device"></param>
        public dravivioDeviceController(dravivioDevice device)
        {
            this.device = device;
        }
        /// <summary>
        /// 有效设备
        /// </summary>
        public bool ValidDevice
        {
            get
            {
                return this.device != null;
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public virtual void Dispose()
        {
            // Once the field is null, ValidDevice returns false; a derived class can also null the
            // field itself to mark its device as unusable.
            this.device = null;
        }
    }
}
