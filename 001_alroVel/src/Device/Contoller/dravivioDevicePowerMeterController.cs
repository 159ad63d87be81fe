/*
 * Power meter set-up actions run as asynchronous device commands, except the manual-zero support
 * check, which blocks. Each Begin or Start method builds a command and hands it to Start. Start
 * attaches a finish handler, applies any side effect on success and then raises the matching event
 * with the outcome. CrankLength only changes in those success callbacks, and SupportCrankLength
 * stays false until a read has succeeded.
 */
using alroVel.Device.Command;
using System;

namespace alroVel.Device.Contoller
{
    /// <summary>
    /// Power meter set-up: crank length read and written, manual zero (offset) calibration. Each
    /// action runs as a device command and reports through its event.
    /// </summary>
    public class dravivioDevicePowerMeterController : dravivioDeviceController
    {
        public delegate void dravivioDevicePowerMeterAction(dravivioDevice dev, bool success, string resultMessage);

        /// <summary>
        /// Each event stores its subscribers in a weak-event field like this one, and the accessors
        /// add and remove them there; Start raises it through CallEvent.
        /// </summary>
        private dravivioWeakEvent<dravivioDevicePowerMeterAction> _onManualZeroSetupFinished;
        public event dravivioDevicePowerMeterAction onManualZeroSetupFinished
        {
            add { _onManualZeroSetupFinished += value; }
            remove { _onManualZeroSetupFinished -= value; }
        }

        private dravivioWeakEvent<dravivioDevicePowerMeterAction> _OnCrankLengthGetFinished;
        public event dravivioDevicePowerMeterAction OnCrankLengthGetFinished
        {
            add { _OnCrankLengthGetFinished += value; }
            remove { _OnCrankLengthGetFinished -= value; }
        }

        private dravivioWeakEvent<dravivioDevicePowerMeterAction> _OnCrankLengthSetFinished;
        public event dravivioDevicePowerMeterAction OnCrankLengthSetFinished
        {
            add { _OnCrankLengthSetFinished += value; }
            remove { _OnCrankLengthSetFinished -= value; }
        }

        /// <summary>
        /// Set only by a successful GetCrankLength; a successful set does not set it, so
        /// SupportCrankLength needs at least one read.
        /// </summary>
        private bool crankLengthRead;

        public dravivioDevicePowerMeterController(dravivioDevice device)
            : base(device)
        {
        }

        /// <summary>
        /// Millimetres, as last read from or written to the device.
        /// </summary>
        public float CrankLength { get; private set; }

        /// <summary>
        /// True once the device has told its crank length.
        /// </summary>
        public bool SupportCrankLength => ValidDevice && crankLengthRead && device.SupportCommandType(dravivioDeviceCommandType.SetCrankLength);

        public bool SupportManualZero
        {
            get
            {
                // Without SetManualZero support the device is not queried at all, which avoids the
                // blocking call below.
                if (!ValidDevice || !device.SupportCommandType(dravivioDeviceCommandType.SetManualZero))
                    return false;
                // TimeSpan.Zero means the default five-second wait, so each read of this property
                // sends a fresh command and may block the calling thread that long. A null result
                // or one of another type leaves res null and gives false.
                var res = new dravivioDeviceCommand(dravivioDeviceCommandType.SetManualZeroSupport).StartOnDeviceSynchronously(device, TimeSpan.Zero) as dravivioDeviceCommandResult<bool>;
                return res != null && res.Success && res.ReturnedValue;
            }
        }

        public void StartCrankLegthRequest()
        {
            // The event is passed as a getter, so the field is read when the command finishes and
            // subscribers added after the start are still called.
            Start(new dravivioDeviceCommand(dravivioDeviceCommandType.GetCrankLength), () => _OnCrankLengthGetFinished, r =>
            {
                // The returned value is taken as the crank length in millimetres.
                CrankLength = (float)r.ReturnedValue;
                crankLengthRead = true;
            });
        }

        public bool BeginSetCrankLength(float crankLength)
        {
            // On success the requested value is stored; it is not read back from the device.
            return Start(new dravivioDeviceCommand<float>(dravivioDeviceCommandType.SetCrankLength, crankLength), () => _OnCrankLengthSetFinished, r => CrankLength = crankLength);
        }

        public bool BeginSetManualZero()
        {
            return Start(new dravivioDeviceCommand(dravivioDeviceCommandType.SetManualZero), () => _onManualZeroSetupFinished, null);
        }

        /// <summary>
        /// False when the device is gone or refuses the command; otherwise the event follows.
        /// </summary>
        private bool Start(dravivioDeviceCommand cmd, Func<dravivioWeakEvent<dravivioDevicePowerMeterAction>> finished, Action<dravivioDeviceCommandResult> onSuccess)
        {
            // Returns false before attaching a handler, so no event is raised in this case.
            if (!ValidDevice)
                return false;
            // Attached before the command starts, because a device may finish the command inside
            // StartCommand itself, and a handler added afterwards would miss that result.
            cmd.onFinish += (dev, c) =>
            {
                // A missing result counts as a failure.
                bool success = c.Result != null && c.Result.Success;
                if (success)
                    onSuccess?.Invoke(c.Result);
                // The event fires on both success and failure; the message is set only for a fail
                // result and is null otherwise.
                CallEvent(finished(), dev, success, (c.Result as dravivioDeviceCommandFailResult)?.ErrorMessage);
            };
            return cmd.StartOnDevice(device);
        }
    }
}
