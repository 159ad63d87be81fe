using System;
using System.Threading;

namespace alroVel.Device.Command
{
    public delegate void dravivioDeviceCommandAction(dravivioDevice dev, dravivioDeviceCommand cmd);

    /// <summary>
    /// A request to a device. The device queues it in StartCommand and answers once through
    /// FinishHandler, possibly from another thread.
    /// </summary>
    public class dravivioDeviceCommand
    {
        /// <summary>
        /// Wait used by StartOnDeviceSynchronously when it is given TimeSpan.Zero.
        /// </summary>
        public static readonly TimeSpan DEFAULT_TIMEOUT = TimeSpan.FromSeconds(5);

        protected object parameter;
        private readonly ManualResetEventSlim finished = new ManualResetEventSlim(false);

        public dravivioDeviceCommand(dravivioDeviceCommandType type)
        {
            CommandType = type;
        }

        public dravivioDeviceCommandType CommandType { get; private set; }

        public object Parameter => parameter;

        public dravivioDeviceCommandResult Result { get; private set; }

        public event dravivioDeviceCommandAction onFinish;

        internal void FinishHandler(dravivioDevice dev, dravivioDeviceCommandResult result)
        {
            Result = result;
            finished.Set();
            onFinish?.Invoke(dev, this);
        }

        /// <summary>
        /// False when there is no device or the device refuses the command.
        /// </summary>
        public bool StartOnDevice(dravivioDevice dev)
        {
            return dev != null && dev.StartCommand(this);
        }

        /// <summary>
        /// Null when the command could not be started or no result came within the timeout.
        /// </summary>
        public dravivioDeviceCommandResult StartOnDeviceSynchronously(dravivioDevice dev, TimeSpan timeout)
        {
            if (!StartOnDevice(dev))
                return null;
            finished.Wait(timeout == TimeSpan.Zero ? DEFAULT_TIMEOUT : timeout);
            return Result;
        }
    }
}
