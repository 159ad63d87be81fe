/*
 * Checks a Bluetooth sensor for newer firmware and installs it. The constructor starts Check on a
 * background task. Check reads the revision, PnP product id, address and serial number through
 * synchronous device commands, asks FirmwareService for the latest version and sets Status.
 * StartUpdateFirmware then runs Update on another task, but only while Status is
 * NewVersionAvailable. Both tasks report through onStatusChanged, which Update also raises when
 * progress changes, and Dispose sets the abort flag that Update polls before each data write.
 */
using alroVel.Device.BLE.BrinedexUpdateFW.FWService;
using alroVel.Device.BLE.BrinedexUpdateFW.IntelHex;
using alroVel.Device.BlueGiga;
using alroVel.Device.Command;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace alroVel.Device.BLE.BrinedexUpdateFW
{
    /// <summary>
    /// Firmware update of a Brinedex (TalroDor) Bluetooth sensor. On creation it reads the
    /// device's firmware revision, product id and address and asks the firmware service for the
    /// latest version. An update downloads the image and writes it block by block to the device's
    /// bootloader characteristic (block address, then the data in 20-byte writes), then logs the
    /// result with the service. Only devices on the BlueGiga dongle can be updated; for others a
    /// newer version is reported as not possible.
    /// </summary>
    public class BrinedexDeviceUpdateController : dravivioEventRaiser, IDisposable
    {
        /// <summary>
        /// Status starts at Checking, the enum's zero value, until the background check sets it.
        /// </summary>
        public enum UpdateStatus
        {
            Checking,
            NoUpdateAvailable,
            NewVersionAvailable,
            NoUpdatePossible,
            DownloadFirmware,
            SendFirmware,
            UpdateCompleted,
            UpdateError,
            UpdateAborted
        }

        /// <summary>
        /// Bootloader: the device answers only on its bootloader service, as after an update that
        /// did not finish.
        /// </summary>
        public enum RecoveryModeType
        {
            None,
            Bootloader
        }

        /// <summary>
        /// Bytes per bootloader data write; the last write of a block carries only the remainder.
        /// </summary>
        private const int WRITE_SIZE = 20;
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        private readonly dravivioDevice device;
        private readonly FirmwareService service = new FirmwareService();
        /// <summary>
        /// devFamily, bda and serialNumber are filled by Check and used by Update and by the result
        /// log.
        /// </summary>
        private int devFamily;
        private byte[] bda;
        private string serialNumber;
        /// <summary>
        /// volatile because Dispose sets it on the caller's thread while Update reads it on a pool
        /// thread.
        /// </summary>
        private volatile bool aborted;

        /// <summary>
        /// Handlers are kept by dravivioWeakEvent; the event's add and remove only forward to it.
        /// </summary>
        private dravivioWeakEvent<GenericValueAction<BrinedexDeviceUpdateController>> _onStatusChanged;
        public event GenericValueAction<BrinedexDeviceUpdateController> onStatusChanged
        {
            add { _onStatusChanged += value; }
            remove { _onStatusChanged -= value; }
        }

        public BrinedexDeviceUpdateController(dravivioDevice device, string email, string appVersion)
        {
            this.device = device;
            // Not awaited: the constructor returns at once, and the result arrives through
            // onStatusChanged.
            Task.Run(() => Check(email, appVersion));
        }

        public UpdateStatus Status { get; private set; }

        public RecoveryModeType RecoveryMode { get; private set; }

        public double CurrentVersion { get; private set; }

        public VersionInfo NewVersion { get; private set; }

        /// <summary>
        /// Percent of the image written.
        /// </summary>
        public int Progress { get; private set; }

        private void SetStatus(UpdateStatus status)
        {
            Status = status;
            CallEvent(_onStatusChanged, this);
        }

        /// <summary>
        /// Runs the command synchronously with a zero TimeSpan. It yields default(T), which is null
        /// for strings and arrays, when the command fails or its result has another type.
        /// </summary>
        private T Read<T>(dravivioDeviceCommandType type)
        {
            var res = new dravivioDeviceCommand(type).StartOnDeviceSynchronously(device, TimeSpan.Zero) as dravivioDeviceCommandResult<T>;
            return res != null && res.Success ? res.ReturnedValue : default(T);
        }

        private void Check(string email, string appVersion)
        {
            try
            {
                var ble = device as dravivioIBleDevice;
                // Without the bootloader characteristic the device cannot be written to, so no
                // update is offered.
                if (ble == null || !ble.SupportCharacterictic(BleApi.GUID_CHAR_TALRODOR_BOOTLOADER))
                {
                    SetStatus(UpdateStatus.NoUpdateAvailable);
                    return;
                }
                // A bootloader with no control point marks the device as answering only on its
                // bootloader service.
                if (!ble.SupportCharacterictic(BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT))
                    RecoveryMode = RecoveryModeType.Bootloader;
                double version;
                // A missing or unparsable revision leaves version at 0, so any published version
                // counts as newer.
                double.TryParse(Read<string>(dravivioDeviceCommandType.GetFirmwareRevision), NumberStyles.Float, CultureInfo.InvariantCulture, out version);
                CurrentVersion = version;
                var pnp = Read<byte[]>(dravivioDeviceCommandType.GetPnP_ID);
                // Product id from PnP bytes 3 and 4, low byte first: 0x34, 0x12 gives 0x1234; a
                // short or missing answer gives 0.
                devFamily = pnp != null && pnp.Length >= 5 ? pnp[3] | pnp[4] << 8 : 0;
                bda = Read<byte[]>(dravivioDeviceCommandType.GetBDA);
                serialNumber = Read<string>(dravivioDeviceCommandType.GetSerialNumber);
                if (!service.Initialize(email, appVersion))
                {
                    SetStatus(UpdateStatus.NoUpdateAvailable);
                    return;
                }
                double latest = service.GetLatestVersionNumber(devFamily, FirmwareType.MCU);
                // In bootloader recovery the latest version is offered even when it is not newer.
                if (latest <= CurrentVersion && RecoveryMode == RecoveryModeType.None)
                {
                    SetStatus(UpdateStatus.NoUpdateAvailable);
                    return;
                }
                NewVersion = new VersionInfo(FirmwareType.MCU, latest) { CurrentVersion = CurrentVersion };
                // Only a BlueGiga device gets NewVersionAvailable, the one status
                // StartUpdateFirmware accepts.
                SetStatus(device is dravivioDeviceBlueGiga ? UpdateStatus.NewVersionAvailable : UpdateStatus.NoUpdatePossible);
            }
            catch (Exception ex)
            {
                // Any failure during the check ends as NoUpdateAvailable after a warning.
                log.Warn("firmware check failed", ex);
                SetStatus(UpdateStatus.NoUpdateAvailable);
            }
        }

        /// <summary>
        /// Runs in the background; false when there is nothing that can be installed.
        /// </summary>
        public bool StartUpdateFirmware(dravivioDeviceMainManager manager)
        {
            // Until Check finishes, Status is still Checking, and the call returns false.
            if (Status != UpdateStatus.NewVersionAvailable)
                return false;
            Task.Run(() => Update());
            return true;
        }

        private void Update()
        {
            // Stays Failed unless the loop finishes or is aborted; the finally block logs
            // whichever value it holds.
            var status = LogUpdateStatus.Failed;
            try
            {
                SetStatus(UpdateStatus.DownloadFirmware);
                IntelHexData image = service.GetFirmwareImage(devFamily, NewVersion);
                if (image == null)
                    throw new FirmwareUpdateException("no image for version " + NewVersion.Version);
                SetStatus(UpdateStatus.SendFirmware);
                var ble = (dravivioIBleDevice)device;
                int total = image.Size, sent = 0;
                foreach (var block in image.Blocks)
                {
                    // The block address is 4 bytes in the machine's byte order from BitConverter,
                    // prefixed with 0x01 and sent before the block's data.
                    var address = BitConverter.GetBytes((uint)block.Address);
                    if (!ble.WriteCharacteristicData(BleApi.GUID_CHAR_TALRODOR_BOOTLOADER, new byte[] { 0x01 }.Concat(address).ToArray(), true))
                        throw new FirmwareUpdateException("bootloader refused block address");
                    var data = block.Data;
                    for (int pos = 0; pos < data.Length; pos += WRITE_SIZE)
                    {
                        // Abort is checked before every data write, so the update stops within one
                        // 20-byte write; the finally block still logs Aborted.
                        if (aborted)
                        {
                            status = LogUpdateStatus.Aborted;
                            SetStatus(UpdateStatus.UpdateAborted);
                            return;
                        }
                        if (!ble.WriteCharacteristicData(BleApi.GUID_CHAR_TALRODOR_BOOTLOADER, data.Skip(pos).Take(WRITE_SIZE).ToArray(), true))
                            throw new FirmwareUpdateException("bootloader write failed");
                        // Counts the bytes actually written, so a short final write adds only the
                        // remainder.
                        sent += Math.Min(WRITE_SIZE, data.Length - pos);
                        // Integer percent: with a total of 1000, sent 60 gives 6; an image of size
                        // 0 reads as 100.
                        int progress = total == 0 ? 100 : sent * 100 / total;
                        // The event fires only when the whole percent changes, not on every write.
                        if (progress == Progress) continue;
                        Progress = progress;
                        // The update window reads Progress when told through this event.
                        CallEvent(_onStatusChanged, this);
                    }
                }
                status = LogUpdateStatus.Success;
                // A completed write takes the device out of recovery mode.
                RecoveryMode = RecoveryModeType.None;
                SetStatus(UpdateStatus.UpdateCompleted);
            }
            catch (Exception ex)
            {
                log.Error("firmware update failed", ex);
                // A missing image, refused writes and other failures all end as UpdateError, with
                // status still Failed.
                SetStatus(UpdateStatus.UpdateError);
            }
            finally
            {
                // Logging runs on every exit, including abort and error; a logging failure is only
                // warned about and leaves Status unchanged.
                try { service.LogUpdateResult(serialNumber, devFamily, NewVersion, bda, status); }
                catch (Exception ex) { log.Warn("update result not logged", ex); }
            }
        }

        public void Dispose()
        {
            // Only stops a running Update; Check is not affected.
            aborted = true;
        }
    }
}
