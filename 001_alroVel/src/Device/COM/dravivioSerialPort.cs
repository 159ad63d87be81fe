/*
 * Wraps a SerialPort with an owner lock and a BLE mode. A device claims the port with Lock, checks
 * ownership with CheckAccess and gives it up with Unlock, all under a private lock object. BLE
 * mode is on whenever BLEAddress is non-empty. In that mode open attempts are rate-limited and
 * Close leaves the port open.
 */
using System;
using System.IO.Ports;

namespace alroVel.Device.COM
{
    public class dravivioSerialPort : IDisposable
    {
        public SerialPort internalPort { get; private set; }

        private object lockObject;

        public string BLEAddress { get; set; }

        /// <summary>
        /// An empty or null BLEAddress means plain serial mode.
        /// </summary>
        public bool BLEMode { get{return !string.IsNullOrEmpty(BLEAddress);} }
        public string PortName { get; set; }

        public dravivioSerialPort(string portName)
        {
            lockObject = new object();
            PortName = portName;
            internalPort = new SerialPort(PortName);
        }
        private DateTime lastOpen = DateTime.MinValue;        
        public dravivioDevice LockDevice { get; private set; }

        /// <summary>
        /// In BLE mode, open attempts happen at most once every 5 seconds and exceptions are
        /// swallowed. For example, a failed attempt at t=0 makes a call at t=3 return the current
        /// state (false) without retrying, and the next real attempt happens at t=6. In plain mode,
        /// failures throw and success returns true.
        /// </summary>
        public bool Open()
        {
            if (BLEMode)
            {
                if(DateTime.Now.Subtract(lastOpen).TotalSeconds < 5)
                {
                    return internalPort.IsOpen;
                }

                if (internalPort.IsOpen)
                {
                    return true;
                }
                try
                {
                    // lastOpen is updated before the attempt, so a failing open still starts the
                    // 5-second wait.
                    lastOpen = DateTime.Now;
                    internalPort.Open();
                }
                catch
                {
                }
                return internalPort.IsOpen;
            }
            internalPort.Open();
            return true;
        }
        /// <summary>
        /// In BLE mode this returns without closing, so the underlying port stays open.
        /// </summary>
        public void Close()
        {
            if (BLEMode)
            {
                return;
            }
            internalPort.Close();
        }

        public void Dispose()
        {
            if (internalPort.IsOpen)
            {
                internalPort.Close();
            }
            internalPort.Dispose();
        }
        public bool CheckAccess(dravivioDevice device)
        {
            lock (lockObject)
            {
                return LockDevice == device;
            }
        }
        /// <summary>
        /// Succeeds when the port is unowned or already owned by the caller, so repeated calls by
        /// the owner are harmless. Returns false for any other device.
        /// </summary>
        public bool Lock(dravivioDevice caller)
        {
            lock (lockObject)
            {
                if (LockDevice != null && caller != LockDevice)
                {
                    return false;
                }
                LockDevice = caller;
                return true;
            }
        }
        /// <summary>
        /// Only the current owner can release the port; calls from other devices are ignored.
        /// </summary>
        public void Unlock(dravivioDevice caller)
        {
            lock (lockObject)
            {
                if (LockDevice == caller)
                {
                    LockDevice = null;
                }
            }
        }
    }
}
