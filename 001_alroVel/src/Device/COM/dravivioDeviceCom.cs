/*
 * Drives a device that talks over a serial port wrapped in dravivioSerialPort. AllocatePort claims
 * the port, subscribes to its DataReceived event and starts a timer. On each tick ComTimeCallback
 * opens the port if it is not yet open, and on later ticks calls DoRoutine. Incoming bytes are
 * read under a lock on the port object and passed to RecieveData, which subclasses override along
 * with DoRoutine and OpenCom. DeallocPort undoes the setup on a background task, and the lock on
 * mainPort keeps reads, routine ticks and teardown from overlapping.
 */
using alroVel.Device.Trainer;
using alroVel.Threading;
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;

namespace alroVel.Device.COM
{
    public abstract class dravivioDeviceCom : dravivioDevice
    {
        protected dravivioSerialPort mainPort;
        /// <summary>
        /// Set once OpenCom succeeds or ApplyConnectionStatus runs. While false, each tick tries to
        /// open the port instead of running DoRoutine.
        /// </summary>
        private bool opened;
        /// <summary>
        /// Guard against overlapping timer ticks: a tick that starts while another is still running
        /// returns at once.
        /// </summary>
        private bool routineInProgress;
        /// <summary>
        /// Default period in milliseconds. The timer never runs slower than 2000 ms, because every
        /// place that sets the timer period caps it with Math.Min(..., 2000).
        /// </summary>
        protected int _routinePeriod = 2000;

        private OneTickTimer _timer;
        protected dravivioWeakEvent<dravivioDevice.dravivioDeviceAction> _DeviceScanSuccess;

        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());
        public event dravivioDevice.dravivioDeviceAction DeviceScanSuccess
        {
            add { _DeviceScanSuccess += value; }
            remove { _DeviceScanSuccess -= value; }
        }
        public dravivioDeviceCom()
            : base()
        {
            // The timer is built before any port exists, so a port passed to the three-argument
            // constructor can start it straight away in AllocatePort.
            _timer = new OneTickTimer(ComTimeCallback, Math.Min(RoutinePeriod, 2000));
        }
        public dravivioDeviceCom(dravivioDeviceComInfo info) : this()
        {
            devInfo = info;
        }
        /// <summary>
        /// The chain runs (info, port) → (info) → (), so the timer and devInfo are both set before
        /// AllocatePort runs.
        /// </summary>
        public dravivioDeviceCom(dravivioDeviceComInfo info, dravivioSerialPort port)
            : this(info)
        {
            AllocatePort(port);
        }
        /// <summary>
        /// Marks the port as already open, so the next tick skips OpenCom and goes straight to
        /// DoRoutine.
        /// </summary>
        public virtual void ApplyConnectionStatus(dravivioDevice dev, dravivioSerialPort portFuture)
        {
            opened = true;
        }

        /// <summary>
        /// Checks run in order: no port gives Disconnected, the helper flag gives Connecting even
        /// when the port is open, and only then does the real open state of the SerialPort decide
        /// between Connected and Disconnected.
        /// </summary>
        public override dravivioDeviceConnectionStatus ConnectionStatus
        {
            get
            {
                if (mainPort == null)
                {
                    return dravivioDeviceConnectionStatus.Disconnected;
                }
                if (externalConnectionInProgress)
                {
                    return dravivioDeviceConnectionStatus.Connecting;
                }
                if (mainPort.internalPort.IsOpen)
                {
                    return dravivioDeviceConnectionStatus.Connected;
                }
                return dravivioDeviceConnectionStatus.Disconnected;
            }
        }
        protected bool externalConnectionInProgress;
        /// <summary>
        /// Setting this raises a change notification for ConnectionStatus, because the flag changes
        /// what that property returns.
        /// </summary>
        internal bool HelperConnectionInProgress
        {
            get
            {
                return externalConnectionInProgress;
            }
            set
            {
                externalConnectionInProgress = value;
                OnPropertyChanged(() => ConnectionStatus);
            }
        }
        /// <summary>
        /// Setting a new value also updates a running timer, capped at 2000 ms. For example, 5000
        /// gives a 2000 ms period and 500 gives 500 ms. Setting the current value does nothing.
        /// </summary>
        protected virtual int RoutinePeriod
        {
            get
            {
                return _routinePeriod;
            }
            set
            {
                if (_routinePeriod == value)
                {
                    return;
                }
                _routinePeriod = value;
                if (_timer != null)
                {
                    _timer.Period = Math.Min(RoutinePeriod, 2000);
                }
            }
        }

        /// <summary>
        /// The base class returns null, so no helper device exists unless a subclass overrides
        /// this.
        /// </summary>
        public virtual dravivioDeviceCom CreateConnectHelperDevice(dravivioSerialPort port)
        {
            return null;
        }

        public override void Connect()
        {
            base.Connect();
        }

        /// <summary>
        /// Only the first port is accepted; later calls return without effect while mainPort is
        /// set. The timer is recreated here if a previous DeallocPort disposed it.
        /// </summary>
        public void AllocatePort(dravivioSerialPort port)
        {
            if (mainPort != null)
            {
                return;
            }
            mainPort = port;
            // The handler itself ignores data unless CheckAccess confirms that this device holds
            // the port lock taken on the next line.
            mainPort.internalPort.DataReceived += mainPort_DataReceived;
            mainPort.Lock(this);
            if (_timer == null)
            {
                _timer = new OneTickTimer(ComTimeCallback, Math.Min(RoutinePeriod, 2000));
            }
            // Starts the timer that drives ComTimeCallback, which performs the first open attempt.
            _timer.Start(0);
            OnPropertyChanged(() => ConnectionStatus);

            log.Debug("COM device port allocated");
        }

        public dravivioSerialPort MainPort { get { return mainPort; } }

        protected virtual void RecieveData(byte[] data)
        {

        }
        /// <summary>
        /// Runs on the serial port's event thread. Bytes reach RecieveData only when this device
        /// owns the port.
        /// </summary>
        void mainPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (mainPort == null || !mainPort.CheckAccess(this))
            {
                return;
            }
            try
            {
                byte[] data = null;
                lock (mainPort)
                {
                    // mainPort may have been set to null by DeallocPort between the earlier check
                    // and taking the lock.
                    if (mainPort == null)
                    {
                        return;
                    }
                    // Reads everything buffered at this moment in one chunk. A message may
                    // therefore arrive split across several calls, and the subclass must
                    // reassemble it.
                    data = new byte[mainPort.internalPort.BytesToRead];
                    mainPort.internalPort.Read(data, 0, data.Length);

                }
                if (data == null || data.Length == 0)
                {
                    return;
                }
                // Called outside the port lock, so a slow handler does not block the timer routine
                // or teardown.
                RecieveData(data);
            }
            catch (Exception ex)
            {
                log.Error("COM data recieve and incomming routine error", ex);
            }
        }

        /// <summary>
        /// By default opens the wrapped port. For a non-BLE port a failure surfaces as an
        /// exception, which ComTimeCallback logs before retrying on the next tick.
        /// </summary>
        protected virtual bool OpenCom()
        {
            return mainPort.Open();
        }
        protected virtual void DoRoutine()
        {

        }

        public override dravivioDeviceMainType MainType
        {
            get
            {
                return dravivioDeviceMainType.COM;
            }
        }

        /// <summary>
        /// On each tick the callback first claims the port lock. The first successful tick only
        /// opens the port and returns; later ticks call DoRoutine. If OpenCom returns false, opened
        /// stays false and the open is retried on the next tick. Exceptions are logged and never
        /// stop the timer.
        /// </summary>
        private void ComTimeCallback(object state)
        {
            if (routineInProgress)
            {
                return;
            }
            try
            {
                routineInProgress = true;
                if (log.IsDebugEnabled)
                {
                    log.Debug("COM time callback instance:" + GetHashCode() + "mainport=" + mainPort);
                }
                // Another device owns the port, so this tick does nothing. The finally block still
                // clears routineInProgress.
                if (!mainPort.Lock(this))
                {
                    return;
                }
                lock (mainPort)
                {
                    if (!opened)
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("opening COM port: " + mainPort.PortName);
                        }
                        opened = OpenCom();
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("opening COM port: " + mainPort.PortName + " result:" + opened);
                        }

                        // Returning here keeps the open attempt and the first DoRoutine call on
                        // separate ticks.
                        return;
                    }
                    DoRoutine();
                }                
            }
            catch (Exception ex)
            {
                log.Error("COM device routine error", ex);
            }
            finally
            {
                routineInProgress = false;
            }
        }

        /// <summary>
        /// Returns before the port is actually closed, because DeallocPort does its work on a
        /// background task. Does nothing when no port is allocated.
        /// </summary>
        public override void Disconnect()
        {
            log.Debug("COM device disconnecting");
            if (mainPort != null)
            {
                DeallocPort(mainPort);
            }
        }
        /// <summary>
        /// Clears opened even if the port was already closed, so a later AllocatePort starts with a
        /// fresh open attempt. Close errors are logged, not thrown.
        /// </summary>
        protected virtual void ClosePort()
        {
            log.Debug("COM device port closing");

            try
            {
                if (mainPort.internalPort.IsOpen)
                {
                    mainPort.Close();
                }
                opened = false;

            }
            catch (Exception ex)
            {
                log.Error("COM close failed", ex);
            }

        }
        /// <summary>
        /// Acts only when p is the current port and this device holds its lock; otherwise the call
        /// is ignored. Teardown runs on a new Task under the same lock used by ticks and reads, so
        /// it waits for any running routine to finish.
        /// </summary>
        public void DeallocPort(dravivioSerialPort p)
        {
            if (mainPort != null && mainPort == p && mainPort.CheckAccess(this))
            {
                Task task = new Task(() =>
                {
                    lock (mainPort)
                    {
                        if (mainPort == null)
                        {
                            return;
                        }
                        try
                        {
                            if (_timer != null)
                            {
                                // The timer is disposed first so no new tick starts against a port
                                // that is being closed.
                                _timer.Dispose();
                                _timer = null;
                            }
                            mainPort.internalPort.DataReceived -= mainPort_DataReceived;

                            ClosePort();
                        }
                        catch (Exception ex)
                        {
                            log.Error("COM dealloc failed", ex);
                        }
                        finally
                        {
                            // Unlocking happens in finally so the port becomes available to other
                            // devices even if closing failed.
                            if (mainPort != null)
                            {
                                mainPort.Unlock(this);
                            }
                            mainPort = null;
                        }
                        // Raised after mainPort is null, so listeners read Disconnected.
                        OnPropertyChanged(() => ConnectionStatus);
                    }
               });
                task.Start();
            }
        }

    }
}
