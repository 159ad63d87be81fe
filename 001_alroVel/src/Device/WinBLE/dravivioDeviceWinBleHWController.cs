/*
 * Finds the Bluetooth LE devices Windows has paired. It lists the present GATT service device
 * interfaces through SetupAPI and reads the service GUID and device address out of each interface
 * path. ScanAll runs that search on a thread-pool task and groups the paths by address into one
 * info per device, with one service entry per path. It then replaces the stored result array and
 * raises the weak events. The single Instance holds the last result and the IsTurnedON flag, both
 * shared between scans; IsTurnedON means only that the last scan found at least one device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace alroVel.Device.WinBLE
{
    /// <summary>
    /// The devices Windows has paired over Bluetooth LE, found through the GATT service device
    /// interfaces. A scan runs in the background and always ends with ScanFinished; where Windows
    /// Bluetooth is not available it finds nothing.
    /// </summary>
    public class dravivioDeviceWinBleHWController : dravivioEventRaiser
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
        /// <summary>
        /// Takes the 36-character GUID in braces and the 12 hex digits before '#' as the address;
        /// e.g. a path "{...}_x_a1b2c3d4e5f6#..." gives a1b2c3d4e5f6, which FindDevices upper-cases
        /// to A1B2C3D4E5F6. Paths not of this shape are skipped.
        /// </summary>
        private static readonly Regex ServicePath = new Regex(@"\{(?<service>[0-9a-fA-F-]{36})\}_.*_(?<address>[0-9a-fA-F]{12})#", RegexOptions.Compiled);

        /// <summary>
        /// A scan lasts at least this long, so scans started together on other managers are under
        /// way before this one reports.
        /// </summary>
        public static readonly TimeSpan MIN_SCAN_TIME = TimeSpan.FromSeconds(1);

        /// <summary>
        /// The constructor is private, so every caller shares this one result and these events.
        /// </summary>
        public static dravivioDeviceWinBleHWController Instance { get; } = new dravivioDeviceWinBleHWController();

        public delegate void dravivioDeviceWinBleHWControllerAction(dravivioDeviceWinBleHWController controller);

        /// <summary>
        /// Weak events hold subscribers weakly, so a listener that is never removed does not keep
        /// its object alive.
        /// </summary>
        private dravivioWeakEvent<dravivioDeviceWinBleHWControllerAction> _ScanFinished = new dravivioWeakEvent<dravivioDeviceWinBleHWControllerAction>();
        public event dravivioDeviceWinBleHWControllerAction ScanFinished
        {
            add { _ScanFinished += value; }
            remove { _ScanFinished -= value; }
        }

        private dravivioWeakEvent<Action> _WinBLETurnedON = new dravivioWeakEvent<Action>();
        public event Action WinBLETurnedON
        {
            add { _WinBLETurnedON += value; }
            remove { _WinBLETurnedON -= value; }
        }

        /// <summary>
        /// Starts empty and is only ever replaced by a whole new array, so BLEDevices is never null
        /// and a reader keeps a consistent result while a scan runs.
        /// </summary>
        private dravivioDeviceWinBleInfo[] bleDevices = new dravivioDeviceWinBleInfo[0];

        private dravivioDeviceWinBleHWController()
        {
        }

        public bool IsTurnedON { get; private set; }

        /// <summary>
        /// Result of the last scan.
        /// </summary>
        public dravivioDeviceWinBleInfo[] BLEDevices => bleDevices;

        /// <summary>
        /// Returns at once; the result arrives through ScanFinished on a thread-pool thread, not on
        /// the caller's thread.
        /// </summary>
        public void ScanAll()
        {
            Task.Run(async () =>
            {
                // The delay starts before the search, so the scan takes the longer of the search
                // and MIN_SCAN_TIME: a 300 ms search still reports after 1 s, and a 3 s search
                // reports after 3 s.
                var scanTime = Task.Delay(MIN_SCAN_TIME);
                try
                {
                    // On platforms other than Windows NT the SetupAPI calls are never made and the
                    // result is empty.
                    bleDevices = Environment.OSVersion.Platform == PlatformID.Win32NT ? FindDevices() : new dravivioDeviceWinBleInfo[0];
                }
                catch (Exception ex)
                {
                    log.Warn("Windows BLE scan failed", ex);
                    // A failure of the native calls ends as an empty result, so the events below
                    // still run.
                    bleDevices = new dravivioDeviceWinBleInfo[0];
                }
                await scanTime;
                bool wasOn = IsTurnedON;
                IsTurnedON = bleDevices.Length > 0;
                // WinBLETurnedON fires only on the change from no devices to some; a later scan
                // that finds devices again raises nothing.
                if (IsTurnedON && !wasOn)
                    CallEvent(_WinBLETurnedON);
                // Raised after every scan, even a failed or empty one.
                CallEvent(_ScanFinished, this);
            });
        }

        private static dravivioDeviceWinBleInfo[] FindDevices()
        {
            // Keyed by the upper-cased address, so all service paths of one device end up in one
            // info.
            var devices = new Dictionary<string, dravivioDeviceWinBleInfo>();
            foreach (var path in ServiceInterfacePaths())
            {
                var m = ServicePath.Match(path);
                if (!m.Success)
                    continue;
                string address = m.Groups["address"].Value.ToUpperInvariant();
                dravivioDeviceWinBleInfo info;
                if (!devices.TryGetValue(address, out info))
                {
                    // The first path seen for an address creates its info, named after the
                    // address.
                    info = new dravivioDeviceWinBleInfo { DeviceID = new dravivioDeviceID { IDValue = address }, DeviceName = "BLE " + address };
                    devices.Add(address, info);
                }
                // new Guid(...).ToString() gives the service GUID in lower-case hyphenated form,
                // whatever case the path used.
                info.SupportedServices.Add(new dravivioDeviceWinBLEService { ServiceGUID = new Guid(m.Groups["service"].Value).ToString(), DeviceServicePath = path });
            }
            return devices.Values.ToArray();
        }

        /// <summary>
        /// Lazy iterator: the device info set is opened on the first MoveNext. It is destroyed in
        /// the finally when enumeration ends or the enumerator is disposed, which foreach in
        /// FindDevices also does when an exception leaves the loop.
        /// </summary>
        private static IEnumerable<string> ServiceInterfacePaths()
        {
            var guid = API.GUID_BLUETOOTH_GATT_SERVICE_DEVICE_INTERFACE;
            IntPtr set = API.SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, API.DIGCF_PRESENT | API.DIGCF_DEVICEINTERFACE);
            // Both null and INVALID_HANDLE_VALUE (-1) mean the set could not be made; then no
            // paths are yielded.
            if (set == IntPtr.Zero || set == new IntPtr(-1))
                yield break;
            try
            {
                var data = new API.SP_DEVICE_INTERFACE_DATA { cbSize = Marshal.SizeOf(typeof(API.SP_DEVICE_INTERFACE_DATA)) };
                // Indices run from 0 until SetupDiEnumDeviceInterfaces reports that there are no
                // more interfaces.
                for (uint i = 0; API.SetupDiEnumDeviceInterfaces(set, IntPtr.Zero, ref guid, i, ref data); i++)
                {
                    uint size;
                    // This first call, with no buffer, only reports the required size in size; its
                    // failure result is expected and ignored.
                    API.SetupDiGetDeviceInterfaceDetail(set, ref data, IntPtr.Zero, 0, out size, IntPtr.Zero);
                    IntPtr detail = Marshal.AllocHGlobal((int)size);
                    try
                    {
                        // SP_DEVICE_INTERFACE_DETAIL_DATA_W: cbSize, then the path.
                        Marshal.WriteInt32(detail, IntPtr.Size == 8 ? 8 : 6);
                        // Succeeds only when cbSize matches the structure size SetupAPI expects
                        // for the process's pointer width (8 on 64-bit, 6 on 32-bit), which is not
                        // the buffer size. The path is then read as a null-terminated UTF-16
                        // string.
                        if (API.SetupDiGetDeviceInterfaceDetail(set, ref data, detail, size, out size, IntPtr.Zero))
                            yield return Marshal.PtrToStringUni(detail + 4);
                    }
                    finally
                    {
                        // Freed after each path, also when the consumer stops enumerating at the
                        // yield.
                        Marshal.FreeHGlobal(detail);
                    }
                }
            }
            finally
            {
                API.SetupDiDestroyDeviceInfoList(set);
            }
        }
    }
}
