/*
 * Controls a BlueGiga BLE dongle over a serial port. CheckHW, run by _checkHwTimer or by
 * CheckHwOneTime, finds the port through WMI and opens and initialises it. Once the port is open,
 * it sends a hello command and ends scans that have run too long. Bytes from the port are fed one
 * at a time into the BGLib parser, and its events are routed to registered devices by connection
 * handle or by address. BeginScan starts discovery; each scan response is held in a temporary list
 * until both a name and a service list are known, then moved to the results and announced through
 * DeviceDiscovered. A failed send closes the port through FreePort, which raises AccessibleChanged
 * with false, and the next check tries to reopen it.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using alroVel.ComponentModel;
using alroVel.Message;
using alroVel.Device.BlueGiga.BLE.Events;
using alroVel.Device.BlueGiga.BLE.Events.ATTClient;
using alroVel.Device.BlueGiga.BLE.Events.Connection;
using alroVel.Device.BlueGiga.BLE.Events.GAP;
using alroVel.Device.BlueGiga.BLE.Events.SM;
using alroVel.Device.BlueGiga.BLE.Responses.System;
using alroVel.Device.BLE;
using alroVel.Threading;

namespace alroVel.Device.BlueGiga
{
    /// <summary>
    /// Класс предоставляет механизм контроля BlueGiga-донгла
    /// </summary>
    public class dravivioBlueGigaHWController : dravivioEventRaiser, IDisposable
    {
        /// <summary>
        /// Backing field for Instance. It is created on first access to Instance, while HasInstance
        /// only reads it and never creates it.
        /// </summary>
        private static dravivioBlueGigaHWController instance;
        /// <summary>
        /// CheckHW compares the seconds elapsed since tmScanStart with this value and calls
        /// StopScan once it is exceeded.
        /// </summary>
        public const int SCAN_TIMEOUT_IN_SEC = 30;
        /// <summary>
        /// Builds command packets and parses incoming bytes. All its events used here are
        /// subscribed in the constructor and fire from Parse, which is called from
        /// serialAPI_DataReceived.
        /// </summary>
        private BGLib bglib = new BGLib();
        /// <summary>
        /// Null means no usable dongle. CreatePort sets it, and a failed initialisation or FreePort
        /// clears it. SendCommand, BeginScan, StopScan and IsAccessible all test it.
        /// </summary>
        private System.IO.Ports.SerialPort serialAPI;
        /// <summary>
        /// Runs CheckHW. It is created in the constructor but only starts when CheckHwEnable(true)
        /// is called.
        /// </summary>
        private alroVel.Threading.OneTickTimer _checkHwTimer;

        /// <summary>
        /// Массив всех приборов созданных на данном DLLKAMEM 
        /// </summary>
        List<dravivioDeviceBlueGiga> registred_devices = new List<dravivioDeviceBlueGiga>();

        /// <summary>
        /// Время начала сканирования
        /// </summary>
        private DateTime tmScanStart = DateTime.MinValue;

        /// <summary>
        /// Массив отсканированных устройств
        /// </summary>
        private List<dravivioDeviceInfoBlueGiga> scanResult = new List<dravivioDeviceInfoBlueGiga>();

        /// <summary>
        /// Массив временных устройств, для которых не получили имя
        /// </summary>
        private List<dravivioDeviceInfoBlueGiga> scanTempResult = new List<dravivioDeviceInfoBlueGiga>();

        /// <summary>   
        /// Создает новый экземпляр dravivioBlueGigaHWController.
        /// </summary>
        public dravivioBlueGigaHWController()
        {
            // Each handler either handles the event here or forwards it to the registered devices
            // it concerns.
            bglib.BLEEventGAPScanResponse += GAPScanResponseEvent;
            bglib.BLEEventConnectionStatus += ConnectionStatusEvent;
            bglib.BLEEventATTClientGroupFound += ATTClientGroupFoundEvent;
            bglib.BLEEventATTClientFindInformationFound += ATTClientFindInformationFoundEvent;
            bglib.BLEEventATTClientProcedureCompleted += ATTClientProcedureCompletedEvent;
            bglib.BLEEventATTClientAttributeValue += ATTClientAttributeValueEvent;
            bglib.BLEResponseSystemGetConnections += bglib_BLEResponseSystemGetConnections;
            bglib.BLEEventConnectionDisconnected += bglib_BLEEventConnectionDisconnected;
            bglib.BLEEventSMPasskeyRequest += bglib_BLEEventSMPasskeyRequest;
            bglib.BLEEventSMBondingFail += Bglib_BLEEventSMBondingFail;
            // The timer is only constructed here, so no hardware check happens until CheckHwEnable
            // or CheckHwOneTime is called.
            _checkHwTimer = new OneTickTimer(CheckHW, 2000);
        }

		/// <summary>Обработчик события изменения достуности порта</summary>
		public event GenericValueAction<bool> AccessibleChanged
		{
			add { _accessibleChanged += value; }
			remove { _accessibleChanged -= value; }
		}
		/// <summary>
		/// Backing storage for AccessibleChanged. It is raised with true when CheckHW opens the
		/// port and with false when FreePort closes it.
		/// </summary>
		private dravivioWeakEvent<GenericValueAction<bool>> _accessibleChanged;

        /// <summary>Обработчик события окончания поиска</summary>
        public event Action ScanFinished
        {
            add { _scanFinished += value; }
            remove { _scanFinished -= value; }
        }
        /// <summary>
        /// Raised by StopScan, whether the caller stops the scan or the CheckHW timeout does.
        /// </summary>
        private dravivioWeakEvent<Action> _scanFinished;

        /// <summary>Обработчик события обнаружения нового устройства</summary>
        public event alroVel.GenericValueAction<dravivioDeviceInfoBlueGiga> DeviceDiscovered
        {
            add { _deviceDiscovered += value; }
            remove { _deviceDiscovered -= value; }
        }
        /// <summary>
        /// Raised from GAPScanResponseEvent once a device has both a name and a service list.
        /// </summary>
        private dravivioWeakEvent<alroVel.GenericValueAction<dravivioDeviceInfoBlueGiga>> _deviceDiscovered;

        /// <summary>
        /// Флаг выполнения поиска
        /// </summary>
        private bool scanInProgress;

        /// <summary>
        /// True from a successful BeginScan until StopScan clears it.
        /// </summary>
        public bool ScanInProgress
        {
            get { return scanInProgress; }
        }

        /// <summary>
        /// Adding a device that is already registered does nothing. The lock is the same one the
        /// event handlers hold while they go through the list.
        /// </summary>
        public void RegisterDevice(dravivioDeviceBlueGiga dev)
        {
           lock (registred_devices)
            {
                if (registred_devices.Contains(dev))
                    return;
                registred_devices.Add(dev);
            }
        }

        /// <summary>
        /// Unregistering a device that is not in the list does nothing.
        /// </summary>
        public void UnregisterDevice(dravivioDeviceBlueGiga dev)
        {
            lock (registred_devices)
            {
                if (!registred_devices.Contains(dev))
                    return;
                registred_devices.Remove(dev);
            }
        }

        /// <summary>
        /// Exposes the parser so other code can build commands and pass them to SendCommand.
        /// </summary>
        public BGLib BGLib
        {
            get { return bglib; }
        }

        /// <summary>
        /// Создает Serial порт и проводит инициализацию устройства
        /// </summary>
        private void CreatePort()
        {
            // Receives the lower-cased port name of the first WMI serial port whose caption
            // contains "bluegiga" in any letter case.
            string dev_id = null;
            try
            {
                using (ManagementObjectDisposer mod = new ManagementObjectDisposer())
                    foreach (ManagementBaseObject manObj in mod.Search("SELECT * FROM Win32_SerialPort"))

                        try
                        {
                            // The inner try swallows errors from any single entry, such as a
                            // missing Caption, so the search continues with the next port.
                            if ((manObj["Caption"].ToString().ToLower()).Contains("bluegiga"))
                            {
                                dev_id = manObj["DeviceID"].ToString().ToLower();
                                break;
                            }
                        }
                        catch { }
            }
            catch (Exception ex)
            {
                // A failed WMI query stops the check timer, so no further automatic checks run
                // until CheckHwEnable(true) is called again. It also publishes an error message
                // for the user.
                log.Error("BlueGiga WMI Win32_SerialPort search fails", ex);
                CheckHwEnable(false);
                dravivioApplicationBackend.PublishMessage(alroVelMessage.CreateWithLink(alroVelMessageLevel.Error,
                    Properties.Resources.DeviceBlueGigaWMIScanFail, "http://help.example/wmi-broken"));
            }

            // No matching port: serialAPI stays null and CheckHW reports nothing.
            if (String.IsNullOrEmpty(dev_id))
                return;

            try
            {
                // Opens the port at 115200 baud, 8 data bits, no parity, one stop bit, with
                // RTS/CTS handshaking.
                serialAPI = new System.IO.Ports.SerialPort(dev_id);
                serialAPI.Handshake = Handshake.RequestToSend;
                serialAPI.BaudRate = 115200;
                serialAPI.DataBits = 8;
                serialAPI.StopBits = StopBits.One;
                serialAPI.Parity = Parity.None;
                // The handlers are attached before Open, so no incoming bytes arrive without a
                // handler.
                serialAPI.DataReceived += serialAPI_DataReceived;
                serialAPI.ErrorReceived += serialAPI_ErrorReceived;
                serialAPI.Open();

                // reset connections
                byte[] cmd = bglib.BLECommandSystemGetConnections();
                // The reply is handled by bglib_BLEResponseSystemGetConnections, which sends a
                // disconnect for every connection slot, clearing connections left on the dongle.
                SendCommand(cmd);

                // reset service discovery procedure
                cmd = bglib.BLECommandGAPEndProcedure();
                // Ends any GAP procedure still running on the dongle before the mode and scan
                // parameters are set.
                SendCommand(cmd);

                while (bglib.IsBusy()) ;

                // set non-discoverable, non-connectable mode
                cmd = bglib.BLECommandGAPSetMode(Constants.gap_non_discoverable, Constants.gap_non_connectable);
                SendCommand(cmd);

                // set scan parameters
                cmd = bglib.BLECommandGAPSetScanParameters(200, 200, 1);
                SendCommand(cmd);

                while (bglib.IsBusy()) ;

                SendCommand(bglib.BLECommandSMSetBondableMode(1));

                while (bglib.IsBusy()) ;

                SendCommand(bglib.BLECommandSMSetParameters(1, 6, 4));

                while (bglib.IsBusy()) ;

            }
            catch (Exception ex)
            {
                // Any exception during open or set-up leaves serialAPI null, so the next CheckHW
                // treats the dongle as absent and calls CreatePort again.
                log.Error("BlueGiga port open fail", ex);
                serialAPI = null;
            }
        }

        /// <summary>
        /// Остановка поиска. Останавливаемся, только если поиск действительно выполняется
        /// </summary>
        /// <returns></returns>
        public bool StopScan()
        {
            // Returns false without sending anything when there is no port or no scan is running.
            if (serialAPI == null)
                return false;

            if (!scanInProgress)
                return false;

            lock (this)
            {
                // The flag is cleared before the commands are sent, so a CheckHW pass that runs
                // during the stop does not start a second timeout stop.
                scanInProgress = false;
                byte[] cmd = bglib.BLECommandGAPDiscover(Constants.gap_discover_limited);
                SendCommand(cmd);

                cmd = bglib.BLECommandGAPEndProcedure();
                SendCommand(cmd);

                CallEvent(_scanFinished);

                return true;
            }
        }

        /// <summary>
        /// Отправляет команду на устройство. Если в процессе отправки возникает ошибка, то закрывает порт, чтобы 
        /// спровоцировать ошибку для юзера при оппоите выполнить что либо
        /// </summary>
        /// <param name="cmd"></param>
        public void SendCommand(byte[] cmd)
        {
            // A missing port or a null or empty command is ignored silently.
            if (serialAPI == null || cmd == null || cmd.Length == 0)
                return;
            try
            {
                if (log.IsDebugEnabled)
                    log.Debug(string.Format("=> TX ({0}) [ {1}]", cmd.Length, BitConverter.ToString(cmd)));

                // A write failure goes to FreePort. That closes the port and raises
                // AccessibleChanged(false), so later calls see IsAccessible as false until CheckHW
                // reopens the port.
                bglib.SendCommand(serialAPI, cmd);
            }
            catch (Exception ex)
            {
                log.Error("BGLIB Send command error", ex);
                FreePort();
            }
        }

        /// <summary>
        /// Returns false when there is no port or a scan is already running. Otherwise it clears
        /// both result lists, so devices found by an earlier scan are reported again.
        /// </summary>
        public bool BeginScan()
        {
            lock (this)
            {
                if (serialAPI == null)
                    return false;

                if (scanInProgress)
                    return false;

                // Reference point for the SCAN_TIMEOUT_IN_SEC check in CheckHW.
                tmScanStart = DateTime.Now;

                scanTempResult.Clear();
                scanResult.Clear();
                scanInProgress = true;

                //  завершаем все начатые ранее параедуры по поиску
                byte[] cmd = bglib.BLECommandGAPEndProcedure();
                // Any earlier procedure is ended first, and then generic discovery is started.
                SendCommand(cmd);

                // комнадо на поисак - так как мы остоавились, то начинаем заново
                cmd = bglib.BLECommandGAPDiscover(Constants.gap_discover_generic);
                SendCommand(cmd);
                return true;
            }
        }

        /// <summary>
        /// True whenever serialAPI has been created and not yet freed.
        /// </summary>
        public bool IsAccessible
        {
            get
            {
                return serialAPI != null;
            }
        }

        /// <summary>
        /// Метод обрабатываемый ошибки ВИРТУАЛЬНОГО СОМ ПОРТА
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void serialAPI_ErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the serial port's event thread, so every BGLib event handler below also runs on
        /// that thread.
        /// </summary>
        private void serialAPI_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            SerialPort p_s = (System.IO.Ports.SerialPort)sender;
            int bufferSize = p_s.BytesToRead;

            byte[] buffer = new byte[bufferSize];

            // Reads only the bytes reported as available at this moment, which may hold part of a
            // packet or several packets.
            p_s.Read(buffer, 0, buffer.Length);

            if (log.IsDebugEnabled)
                log.Debug(string.Format("<= RX ({0}) [ {1}]", buffer.Length, BitConverter.ToString(buffer)));

            // Parse takes one byte per call, so packets split across several reads are assembled
            // by the parser's own state.
            for (int x = 0; x < buffer.Length; x++)
                bglib.Parse(buffer[x]);
        }

        /// <summary>
        /// Выполняет единиократную проверку состояния устройства.
        /// </summary>
        public void CheckHwOneTime()
        {
            // Runs the same check the timer runs, with a null state.
            CheckHW(null);
        }

        /// <summary>
        /// Calling it with no argument enables the timer; false stops it. The flag is checked again
        /// inside the lock, so two concurrent calls do not both start or both stop the timer.
        /// </summary>
        public void CheckHwEnable(bool enable = true)
        {
            if (_checkHwTimer.Started == enable)
                return;

            lock (_checkHwTimer)
            {
                if (_checkHwTimer.Started == enable)
                    return;

                if (enable)
                    _checkHwTimer.Start(0);
                else
                    _checkHwTimer.Stop();
            }
        }

        /// <summary>
        /// resurseCheck makes a call that overlaps a running check return at once. When there is no
        /// port, this pass only tries to create one and returns. On success it raises
        /// AccessibleChanged(true) and publishes an inserted message.
        /// </summary>
        private void CheckHW(object state)
        {
            if (!resurseCheck)
            {

                resurseCheck = true;
                if (serialAPI == null)
                {
                    CreatePort();

                    if (serialAPI != null)
                    {
                        CallEvent(_accessibleChanged, true);
                        dravivioApplicationBackend.PublishMessage(new dravivioDeviceBlueGigaInsertedMessage());
                    }

                    resurseCheck = false;
                    return;
                }

                /* отправляем команду, чтобы узнать, что доннгл работает */
                if (serialAPI.IsOpen)
                {
                    // If writing the hello fails, SendCommand frees the port. This is how a
                    // removed dongle is noticed.
                    SendCommand(bglib.BLECommandSystemHello());
                }

                /// контрольные проверки, если ничего не возвращается во время скануривоанния, то закрываем скнаирование, чтобы дать возмонжость вернуть ошибку
                if (scanInProgress)
                {
                    // Example: a scan started 31 seconds ago gives 31 > 30, so the scan is
                    // stopped. A negative value, from the system clock moving backwards, also
                    // stops it.
                    double dseconds = DateTime.Now.Subtract(tmScanStart).TotalSeconds;
                    if (dseconds < 0 || dseconds > SCAN_TIMEOUT_IN_SEC)
                    {
                        StopScan();
                    }
                }

                resurseCheck = false;
            }// !resurseCheck
        } // проверки SensorAPI наличия


        void bglib_BLEEventConnectionDisconnected(object sender, DisconnectedEventArgs e)
        {
            // Forwarded to every registered device whose ConnectionHandle equals the event's
            // connection.
            InvokeByDeviceConnection(e.connection, (d) => d.BLEEventConnectionDisconnected(sender, e));
        }

        void bglib_BLEResponseSystemGetConnections(object sender, GetConnectionsEventArgs e)
        {
            // Sends a disconnect for each slot from 0 to maxconn - 1. When maxconn is 0, nothing
            // is sent.
            for (byte i = 0; i < e.maxconn; i++)
            {
                byte[] cmd = bglib.BLECommandConnectionDisconnect(i);
                SendCommand(cmd);
            }
        }

        void ConnectionStatusEvent(object sender, StatusEventArgs e)
        {
            // Matched by address instead of handle. IDValue must equal the dash-separated hex text
            // that BitConverter.ToString makes from the address bytes.
            lock (registred_devices)
                foreach (dravivioDeviceBlueGiga dev in registred_devices.Where(d => ((dravivioDeviceBlueGigaID)d.DeviceInfo.DeviceID).IDValue.CompareTo(BitConverter.ToString(e.address)) == 0))
                    dev.ConnectionStatusEvent(sender, e);
        }

        void ATTClientGroupFoundEvent(object sender, GroupFoundEventArgs e)
        {
            InvokeByDeviceConnection(e.connection, (d) => d.ATTClientGroupFoundEvent(sender, e));
        }

        void ATTClientFindInformationFoundEvent(object sender, FindInformationFoundEventArgs e)
        {
            InvokeByDeviceConnection(e.connection, (d) => d.ATTClientFindInformationFoundEvent(sender, e));
        }

        void ATTClientProcedureCompletedEvent(object sender, ProcedureCompletedEventArgs e)
        {
            InvokeByDeviceConnection(e.connection, (d) => d.ATTClientProcedureCompletedEvent(sender, e));
        }

        void ATTClientAttributeValueEvent(object sender, AttributeValueEventArgs e)
        {
            InvokeByDeviceConnection(e.connection, (d) => d.ATTClientAttributeValueEvent(sender, e));
        }

        void bglib_BLEEventSMPasskeyRequest(object sender, PasskeyRequestEventArgs e)
        {
            // Passkey requests and bonding failures carry the connection in handle rather than
            // connection.
            InvokeByDeviceConnection(e.handle, (d) => d.BLEEventSMPasskeyRequest(sender, e));
        }

        void Bglib_BLEEventSMBondingFail(object sender, BondingFailEventArgs e)
        {
            InvokeByDeviceConnection(e.handle, (d) => d.BLEEventSMBondingFail(sender, e));
        }

        /// <summary>
        /// The list stays locked while the callbacks run. The lock is re-entrant, so a callback on
        /// this thread can still register or unregister devices.
        /// </summary>
        private void InvokeByDeviceConnection(int connection, Action<dravivioDeviceBlueGiga> action)
        {
            lock (registred_devices)
                foreach (dravivioDeviceBlueGiga dev in GetDevicesByConnection(connection))
                    action(dev);
        }

        private IEnumerable<dravivioDeviceBlueGiga> GetDevicesByConnection(int connection)
        {
            // ToList takes a snapshot, so a change to registred_devices made by a callback does
            // not break the enumeration.
            return registred_devices.Where(d => d.ConnectionHandle == connection).ToList();
        }

        /// <summary>
        /// Ответ на запрос scan repsonse
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void GAPScanResponseEvent(object sender, ScanResponseEventArgs e)
        {
            System.Console.Out.WriteLine(string.Format("ble_evt_gap_scan_response: rssi={0}, packet_type={1}, sender=[ {2}], address_type={3}, bond={4}, data=[ {5}]",
                e.rssi.ToString(),
                e.packet_type.ToString(),
                BitConverter.ToString(e.sender),
                e.address_type.ToString(),
                e.bond.ToString(),
                BitConverter.ToString(e.data)));

            // Advertising data is a chain of entries, each a length byte followed by that many
            // bytes, the first of which is the AD type. Example: 02 01 06 gives buf [01 06] with
            // type 01, which is ignored.
            System.String name = null;
            List<byte[]> services = new List<byte[]>();
            byte[] buf = new byte[0];
            int len = 0;
            int startIndex = 0;
            for (int i = 0; i < e.data.Length; i++)
            {
                // A zero length byte produces an empty buffer and leaves len at 0, so the next
                // byte is read as a new length and empty entries are skipped.
                if (len == 0)
                {
                    len = e.data[i];
                    buf = new byte[e.data[i]];
                    startIndex = i + 1;
                    continue;
                }
                buf[i - startIndex] = (e.data[i]);
                len--;
                if (len == 0)
                {
                    // These type values follow the Bluetooth assigned numbers: 0x08/0x09 are local
                    // names, and the other pairs are incomplete or complete UUID lists.
                    if ((buf[0] == 0x09) || (buf[0] == 0x08)) // device name response
                    {
                        // NUL bytes become spaces and are then trimmed away.
                        name = System.Text.Encoding.UTF8.GetString(buf.Skip(1).Take(buf.Length - 1).ToArray()).Replace('\0', ' ').Trim();
                    }
                    else if ((buf[0] == 0x02) || (buf[0] == 0x03)) // service 16-bit  response
                    {
                        // Only the first UUID of each list is kept. Reverse turns its
                        // little-endian byte order into the order CreateGuidFromBLEID expects when
                        // service is true.
                        if (buf.Length >= 1 + 2)
                            services.Add(buf.Skip(1).Take(2).Reverse().ToArray());
                    }
                    else if ((buf[0] == 0x04) || (buf[0] == 0x05)) // service 32-bit  response
                    {
                        if (buf.Length >= 1 + 4)
                            services.Add(buf.Skip(1).Take(4).Reverse().ToArray());
                    }
                    else if ((buf[0] == 0x06) || (buf[0] == 0x07)) // service 128-bit  response
                    {
                        if (buf.Length >= 1 + 16)
                            services.Add(buf.Skip(1).Take(16).Reverse().ToArray());
                    }
                }
            }

            dravivioDeviceInfoBlueGiga info = new dravivioDeviceInfoBlueGiga();
            info.DeviceName = name;
            info.DeviceID = new dravivioDeviceBlueGigaID(e.sender, e.address_type);

            // если найден обект с таким идентификтором в отстсканном или временном результате, то игнор, так как оно уже учтено и обработано
            var scanDevInfo = scanResult.ToArray().FirstOrDefault(i => i.DeviceID.IDValue == info.DeviceID.IDValue);
            if (scanDevInfo != null)
            {
                return;
            }

            // First sighting: the entry is stored in the temporary list and not announced yet.
            // Services stay null when the packet carried no UUIDs.
            scanDevInfo = scanTempResult.ToArray().FirstOrDefault(i => i.DeviceID.IDValue == info.DeviceID.IDValue);
            if (scanDevInfo == null)
            {
                if (services.Count > 0)
                {
                    info.Services = new List<System.Guid>();
                    foreach (byte[] item in services)
                    {
                        info.Services.Add(CreateGuidFromBLEID(item, true));
                    }
                }
                scanTempResult.Add(info);
                return;
            }
            else
            {
                // A later packet supplies a missing name. Services are filled only while they are
                // still null and this packet carries no name.
                if (string.IsNullOrEmpty(scanDevInfo.Name))
                    scanDevInfo.DeviceName = name;

                if ((scanDevInfo.Services == null) && string.IsNullOrEmpty(name))
                {
                    scanDevInfo.Services = new List<Guid>();
                    foreach (byte[] item in services)
                    {
                        scanDevInfo.Services.Add(CreateGuidFromBLEID(item, true));
                    }
                }

                // Example: the first packet has the service UUIDs and the second has the name. The
                // second call completes the entry, maps it to attributes, moves it to scanResult
                // and raises DeviceDiscovered.
                if (scanDevInfo.Services != null && !string.IsNullOrEmpty(scanDevInfo.Name))
                {
                    UpdateInfoAttributes(scanDevInfo);
                    scanTempResult.Remove(scanDevInfo);
                    scanResult.Add(scanDevInfo);
                    CallEvent(_deviceDiscovered, scanDevInfo);
                }
            }
        }

        private void SafeAttrinuteAdd(dravivioDeviceInfoBlueGiga info, dravivioAttribute atr)
        {
            // Prevents duplicates when several services map to the same attribute, such as the
            // power and SRM trainer services both giving Power.
            if (!info.SupportedAttributes.Contains(atr))
                info.SupportedAttributes.Add(atr);
        }

        /// <summary>
        /// Derives SupportedAttributes from known short service IDs and sets IsRemoteControl from
        /// an exact match on the full GUID.
        /// </summary>
        private void UpdateInfoAttributes(dravivioDeviceInfoBlueGiga info)
        {
            foreach (System.Guid item in info.Services)
            {
                if (dravivioBlueGigaManager.IsShortID(item))
                {
                    ushort shortId = dravivioBlueGigaManager.GetGuidSHortID(item);
                    if (dravivioBlueGigaManager.GetGuidSHortID(BleApi.GUID_COMBO).CompareTo(shortId) == 0)
                    {
                        SafeAttrinuteAdd(info, dravivioAttribute.Speed);
                        SafeAttrinuteAdd(info, dravivioAttribute.Cadence);
                    }
                    else if (dravivioBlueGigaManager.GetGuidSHortID(BleApi.GUID_HEARTRATE).CompareTo(shortId) == 0)
                        SafeAttrinuteAdd(info, dravivioAttribute.HeartRate);
                    else if (dravivioBlueGigaManager.GetGuidSHortID(BleApi.GUID_POWER).CompareTo(shortId) == 0)
                        SafeAttrinuteAdd(info, dravivioAttribute.Power);
                    else if (dravivioBlueGigaManager.GetGuidSHortID(BleApi.GUID_SRM_TRAINER).CompareTo(shortId) == 0)
                        SafeAttrinuteAdd(info, dravivioAttribute.Power);
                }
                else if (item.CompareTo(BleApi.GUID_REMOTECONTROL) == 0)
                {
                    info.IsRemoteControl = true;
                }
            }
        }
        /// <summary>
        /// A 2- or 4-byte ID becomes hex text padded on the left to 8 digits, with zeros in all
        /// other fields. Example: bytes 18 0D with service true give
        /// "0000180D-0000-0000-0000-000000000000". With service false, the bytes are reversed
        /// first.
        /// </summary>
        public Guid CreateGuidFromBLEID(byte[] id, bool service)
        {
            string strHexId;
            if (id.Length == 2 || id.Length == 4)
            {
                strHexId = ((service) ? BitConverter.ToString(id) : BitConverter.ToString(id.Reverse().ToArray())).Replace("-", "");
                return Guid.Parse(string.Format("{0}-0000-0000-0000-000000000000", strHexId.PadLeft(8, '0')));
            }
            // 16
            List<byte> arr = new List<byte>();
            // Guid(byte[]) stores its first three fields little-endian, so the 4-, 2- and 2-byte
            // groups are reversed and the last 8 bytes are copied as they are. An ID of any other
            // length produces an array that is not 16 bytes long, and the constructor throws.
            if (service)
            {
                arr.AddRange(id.Take(4).Reverse());
                arr.AddRange(id.Skip(4).Take(2).Reverse());
                arr.AddRange(id.Skip(6).Take(2).Reverse());
                arr.AddRange(id.Skip(8).Take(2));
                arr.AddRange(id.Skip(10).Take(2));
                arr.AddRange(id.Skip(12).Take(6));
            }
            else
            {
                // With service false, the input is taken to be fully little-endian, so the whole
                // ID is reversed before the same grouping is applied.
                arr.AddRange(id.Reverse().Take(4).Reverse());
                arr.AddRange(id.Reverse().Skip(4).Take(2).Reverse());
                arr.AddRange(id.Reverse().Skip(6).Take(2).Reverse());
                arr.AddRange(id.Reverse().Skip(8).Take(2));
                arr.AddRange(id.Reverse().Skip(10).Take(2));
                arr.AddRange(id.Reverse().Skip(12).Take(6));
            }
            return new Guid(arr.ToArray());
        }

        public dravivioDeviceInfoBlueGiga[] ScanResult
        {
            get
            {
                // Returns a copy, so callers cannot change the internal list.
                return scanResult.ToArray();
            }
        }
        /// <summary>
        /// Set while CheckHW runs, so an overlapping call does nothing.
        /// </summary>
        bool resurseCheck;

        /// <summary>   
        /// Gets a value indicating whether this object has instance.
        /// </summary>
        public static bool HasInstance
        {
            get { return instance != null; }
        }

        /// <summary>   
        /// Возвращает текущий контроллер ДАТЧИКОБ
        /// </summary>
        public static dravivioBlueGigaHWController Instance
        {
            get
            {
                // Created on first access; later calls return the same object.
                if (instance == null)
                    instance = new dravivioBlueGigaHWController();

                return instance;
            }
        }


        /// <summary>
        /// Makes a nested FreePort call return at once while one is already running.
        /// </summary>
        bool closingPort;

        /// <summary> Закрывает порт устройства, если только это возможно</summary>
        private void FreePort()
        {
            if (closingPort)
                return;
            closingPort = true;
            if (serialAPI != null)
            {
                try
                {
                    // Goes through a copy of the registered devices, disconnecting each one before
                    // the port is closed.
                    foreach (dravivioDeviceBlueGiga item in registred_devices.ToArray())
                        item.Disconnect();
                    serialAPI.Close();
                }
                catch (Exception ex)
                {
                    log.Error("BlueGiga port close fail", ex);
                }

                // Cleared even when Close throws, so CheckHW will try to recreate the port.
                serialAPI = null;

                CallEvent(_accessibleChanged, false);
            }
            closingPort = false;
        }


        /// <summary>
        /// This interface stops the things.
        /// </summary>
        public void Dispose()
        {
            // The timer is disposed before FreePort, so a check cannot reopen the port after it is
            // closed.
            if (_checkHwTimer != null)
            {
                _checkHwTimer.Dispose();
                _checkHwTimer = null;
            }
            FreePort();
        }
        /// <summary>
        /// Shared logger used for the TX/RX traces and the error reports in this class.
        /// </summary>
        private static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
    }
}
