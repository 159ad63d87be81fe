/*
 * Drives one BLE peripheral through a shared adapter controller. Connect sends a direct connection
 * request, and the controller then calls the internal event handlers below as the adapter reports
 * progress. Once connected, a primary-service read fills services, and each completed ATT
 * procedure triggers the next step: find-information for each unfinished service, then one CCCD
 * write per characteristic that has a client configuration descriptor, then the connected state.
 * The services and attrs tables, the current_search_service and current_attr cursors and
 * connection_handle are the shared state this chain reads and advances. Incoming values are routed
 * by handle to raw-data subscribers, a pedal-data assembler and the BLE command controller, while
 * writes go out through WriteData. Bonding runs through StartBonding, EnterPairingPasskey and the
 * security-manager events, which raise PairingPasskeyRequest and BondingFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace alroVel.Device.BlueGiga
{
   public class dravivioDeviceBlueGiga : dravivioDevice, Device.BLE.dravivioIBleDevice, Device.ValueReader.dravivioIDeviceValuesProvider, Device.BLE.dravivioIBleBondableDevice, Device.PedalData.dravivioIPedalDataProvider
   {
      private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

      public const int MAXIMUM_BLEUGIGA_CONNECTIONS = 3;

      protected dravivioWeakEvent<Device.BLE.CharacteristicDataEvent> _OnDataRecieved;
      /// <summary>
      /// Subscribers receive every characteristic value accepted on this connection, with its
      /// characteristic UUID; RecieveData raises this before any other processing.
      /// </summary>
      public event Device.BLE.CharacteristicDataEvent OnBleDataRecieved
      {
         add
         {
            _OnDataRecieved += value;
         }

         remove
         {
            _OnDataRecieved -= value;
         }
      }

      /// <summary>
      /// Raised by BLEEventSMPasskeyRequest so that a caller can answer with EnterPairingPasskey.
      /// </summary>
      protected dravivioWeakEvent<Action<Device.BLE.dravivioIBleBondableDevice>> _PairingPasskeyRequest;
      public event Action<Device.BLE.dravivioIBleBondableDevice> PairingPasskeyRequest
      {
         add
         {
            _PairingPasskeyRequest += value;
         }

         remove
         {
            _PairingPasskeyRequest -= value;
         }
      }

      /// <summary>
      /// Raised with true the first time an encrypted-link status arrives while not yet bonded, and
      /// with false on every bonding failure.
      /// </summary>
      protected dravivioWeakEvent<Action<Device.BLE.dravivioIBleBondableDevice, bool>> _BondingFinished;
      public event Action<Device.BLE.dravivioIBleBondableDevice, bool> BondingFinished
      {
         add
         {
            _BondingFinished += value;
         }

         remove
         {
            _BondingFinished -= value;
         }
      }


      /// <summary>
      /// Discovered primary services keyed by service UUID; repeated group reports for the same
      /// UUID are ignored.
      /// </summary>
      protected Dictionary<Guid, service_settings> services = new Dictionary<Guid, service_settings>();
      /// <summary>
      /// Discovered characteristics keyed by their value handle, which is how incoming values and
      /// write completions are matched back; cleared on every Connect and Disconnect.
      /// </summary>
      protected Dictionary<ushort, charactreistic_settings> attrs = new Dictionary<ushort, charactreistic_settings>();

      /// <summary>
      /// Per-characteristic discovery and write state. ClientConfig is the handle of its 0x2902
      /// descriptor, with 0 meaning none was found, and only entries with a nonzero ClientConfig
      /// get a CCCD write during discovery.
      /// </summary>
      public class charactreistic_settings
      {
         public Guid UUID { get; set; }
         public ushort MainHandle { get; set; }
         public ushort ClientConfig { get; set; }
         public ushort ClientWriteConfig { get; set; }
         public bool Subscribed { get; set; }

         /// <summary>
         /// Set to WAITING by WriteData and resolved to SUCCESS or ERROR by the matching
         /// procedure-completed event; starts as ERROR.
         /// </summary>
         public charactreistic_Write_Status WriteConfirmed { get; set; }

         /// <summary>
         /// Raw result code of the last confirmed write; 0 is success.
         /// </summary>
         public UInt16 WriteResponse { get; set; }

         public service_settings Service { get; set; }

         public charactreistic_settings()
         {
            Subscribed = false;
            MainHandle = ClientConfig = 0;
            WriteConfirmed = charactreistic_Write_Status.ERROR;
         }
      }

      public enum charactreistic_Write_Status
      {
         ERROR, SUCCESS, WAITING
      }

      /// <summary>
      /// A primary service and the inclusive handle range searched for its attributes;
      /// att_handlesearch_finished is set once its find-information procedure completes.
      /// </summary>
      public class service_settings
      {
         public UInt16 att_handlesearch_start { get; private set; }
         public UInt16 att_handlesearch_end { get; private set; }
         public bool att_handlesearch_finished { get; set; }

         public Guid UUID { get; private set; }

         public List<charactreistic_settings> attrs = new List<charactreistic_settings>();

         public service_settings(UInt16 start, UInt16 end, Guid uuid)
         {
            UUID = uuid;
            att_handlesearch_end = end;
            att_handlesearch_start = start;
            att_handlesearch_finished = false;
         }
      }

      /// <summary>
      /// Connect compares these values numerically, so declaration order matters: none is 0 and
      /// connecting is 1.
      /// </summary>
      enum BleuGigaDeviceState
      {
         none, connecting, services_enum, connected
      }
      private BleuGigaDeviceState status;

      /// <summary>
      /// Process-wide adapter controller shared by all device instances; this device registers with
      /// it in Connect and unregisters in Disconnect.
      /// </summary>
      protected dravivioBlueGigaHWController hw = dravivioBlueGigaHWController.Instance;

      /// <summary>
      /// Service whose find-information procedure is running; non-null means the next procedure
      /// completion ends that search.
      /// </summary>
      private service_settings current_search_service;
      /// <summary>
      /// During find-information this is the last characteristic seen, and any descriptors that
      /// follow attach to it; during subscription it is the characteristic whose CCCD write is
      /// pending.
      /// </summary>
      private charactreistic_settings current_attr;

      /// <summary>
      /// Used to throttle Connect; MinValue lets the first attempt through.
      /// </summary>
      private DateTime lastConnectAtemp = DateTime.MinValue;

      /// <summary>
      /// Time of the last passkey request, written by the event handler and read by the bonding
      /// wait task, hence bondingLock.
      /// </summary>
      private DateTime lastBondKeyRequest = DateTime.MinValue;
      private Object bondingLock = new Object();

      private bool _isBonded = false;

      /// <summary>
      /// Adapter connection handle, -1 while not connected; it is cast to byte for commands, so -1
      /// becomes 255.
      /// </summary>
      protected int connection_handle = -1;

      protected Device.BLE.dravivioDeviceBLEController _controller;

      protected DateTime lastMessageRecieve = DateTime.MinValue;

      public dravivioDeviceBlueGiga()
      {
         SetupController();
         SetSupportedCommands();
      }

      public dravivioDeviceBlueGiga(dravivioDeviceInfoBlueGiga info)
      {
         devInfo = info;
         SetupController();
         SetSupportedCommands();
      }

      public int ConnectionHandle
      {
         get { return connection_handle; }
      }

      public override dravivioDeviceMainType MainType
      {
         get
         {
            return dravivioDeviceMainType.BlueGiga;
         }
      }

      public bool IsBonded
      {
         get { return _isBonded; }
      }

      public bool SupportPedalData
      {
         get { return SupportCharacterictic(Device.BLE.BleApi.GUID_CHAR_AdvancePedalData); }
      }

      /// <summary>
      /// Finds the first discovered characteristic with that UUID and writes to its value handle.
      /// Without response it sends a write command and returns true at once. With response and
      /// wait, it marks the characteristic WAITING and polls every 10 ms until
      /// ATTClientProcedureCompletedEvent resolves it or 5 seconds pass. A timeout returns false
      /// because the status is still WAITING. With response but no wait it returns true right after
      /// sending.
      /// </summary>
      protected bool WriteData(Guid serviceID, Guid characteristicID, byte[] data, bool withResponse = false, bool wait = true)
      {
         charactreistic_settings desc = attrs.Values.FirstOrDefault(ch => ch.UUID.CompareTo(characteristicID) == 0);

         if (desc == null) return false;

         byte[] msg = null;

         if (withResponse)
         {
            desc.WriteConfirmed = charactreistic_Write_Status.WAITING;
            msg = hw.BGLib.BLECommandATTClientAttributeWrite((byte)connection_handle, desc.MainHandle, data);
            hw.SendCommand(msg);

            DateTime start = DateTime.Now;

            if (wait)
            {
               while (desc.WriteConfirmed == charactreistic_Write_Status.WAITING && DateTime.Now.Subtract(start).TotalSeconds < 5)
               {
                  Thread.Sleep(10);
               }
               return desc.WriteConfirmed == charactreistic_Write_Status.SUCCESS;
            }
            else
               return true;
         }
         else
         {
            msg = hw.BGLib.BLECommandATTClientWriteCommand((byte)connection_handle, desc.MainHandle, data);
            hw.SendCommand(msg);
         }
         return true;
      }

      /// <summary>
      /// The controller receives this device's write and completion callbacks, so its commands
      /// travel through WriteData; SetSupportedCommands reads from it, which is why constructors
      /// call this first.
      /// </summary>
      protected virtual void SetupController()
      {
         _controller = new Device.BLE.dravivioDeviceBLEController(WriteData,
            FinishCommandWithResult, this, RecordValue, null);
      }

      protected override void SetSupportedCommands()
      {
         if (_controller != null) supportedCommands = _controller.GetSupportedCommands();
      }

      /// <summary>
      /// Both connecting and services_enum map to Connecting; the device reports Connected only
      /// after discovery has found no unsubscribed CCCD left.
      /// </summary>
      public override dravivioDeviceConnectionStatus ConnectionStatus
      {
         get
         {
            if (status == BleuGigaDeviceState.none)
               return dravivioDeviceConnectionStatus.Disconnected;
            else if (status == BleuGigaDeviceState.connected)
               return dravivioDeviceConnectionStatus.Connected;
            else
               return dravivioDeviceConnectionStatus.Connecting;
         }
      }

      public override void Connect()
      {
         base.Connect();
         //Check if non connected stata.
         if ((int)status > 1) return;

         //HW Controller have to be available and connection opened
         if (!hw.IsAccessible) return;

         //Deny attemps to connect twice during 10 seconds
         TimeSpan diff = DateTime.Now.Subtract(lastConnectAtemp);
         // A negative diff, from a clock moved back, lets the attempt through. Example: a call 4 s
         // after the last attempt returns here, while one 11 s after proceeds.
         if (diff.TotalSeconds >= 0 && diff.TotalSeconds < 10) return;
         lastConnectAtemp = DateTime.Now;
         //Reset forwards and backwards variables before connecting
         connection_handle = -1;
         // Discovery state is emptied so the event chain starts fresh; the new handle is assigned
         // in ConnectionStatusEvent.
         current_attr = null;
         current_search_service = null;
         attrs.Clear();
         services.Clear();

         //Connect directly to the device address
         dravivioDeviceBlueGigaID id = (dravivioDeviceBlueGigaID)devInfo.DeviceID;

         // Registered with the adapter before the connect command goes out.
         hw.RegisterDevice(this);
         byte[] msg = hw.BGLib.BLECommandGAPConnectDirect(id.Address, id.AddressType, 0x20, 0x30, 0x100, 0);
         hw.SendCommand(msg);
         // ConnectionStatusEvent advances the state from here.
         status = BleuGigaDeviceState.connecting;
      }

      public override void Disconnect()
      {
         //connect state restore
         current_attr = null;
         current_search_service = null;
         status = BleuGigaDeviceState.none;
         // The controller is notified before the attribute tables are emptied.
         if (_controller != null) _controller.DeviceDisconnected();
         //delete all attributes & services
         attrs.Clear();
         services.Clear();

         // A disconnect command is sent only when a handle was assigned; any exception from
         // building or sending it is swallowed, so the local teardown always completes.
         if (connection_handle >= 0)
         {
            try
            {
               byte[] msg = hw.BGLib.BLECommandConnectionDisconnect((byte)connection_handle);
               hw.SendCommand(msg);
            }
            catch { }
         }
         connection_handle = -1;
         // After this, adapter events no longer reach this instance until the next Connect.
         hw.UnregisterDevice(this);
         base.Disconnect();
      }

      public void Destroy()
      {
         // Bonding is deleted first because DeleteBonding uses connection_handle, which Disconnect
         // resets to -1.
         DeleteBonding();
         Disconnect();
      }

      internal void ConnectionStatusEvent(object sender, Device.BlueGiga.BLE.Events.Connection.StatusEventArgs e)
      {
         if (log.IsDebugEnabled)
            log.Debug(String.Format("ble_evt_connection_status: connection={0}, flags={1}, address=[ {2}], address_type={3}, conn_interval={4}, timeout={5}, latency={6}, bonding={7}",
             // binary values will be represented as hex
             e.connection, e.flags, BitConverter.ToString(e.address), e.address_type, e.conn_interval, e.timeout, e.latency, e.bonding));
         // Discovery starts only when flag bits 0x01 and 0x04 are both set; other bits may also be
         // present.
         if ((e.flags & 0x05) == 0x05)
         {
            // connected, now perform service discovery
            connection_handle = e.connection;

            byte[] msg = null;
            if (log.IsDebugEnabled) log.Debug(String.Format("Connected to {0}", BitConverter.ToString(e.address)));
            // Read-by-group-type over the whole handle range for UUID 0x2800 (little-endian
            // bytes), the primary service declaration. It yields one ATTClientGroupFoundEvent per
            // service, then a procedure completion that starts the per-service search.
            msg = hw.BGLib.BLECommandATTClientReadByGroupType(e.connection, 0x0001, 0xFFFF, new byte[] { 0x00, 0x28 });
            hw.SendCommand(msg);

            status = BleuGigaDeviceState.services_enum;
         }
         else if (e.flags == 0x03)
         {
            byte[] msg = null;

            // Flags exactly 0x03 are handled as the encrypted-link status. Every characteristic
            // with a CCCD gets its subscription value written again, 100 ms apart on this thread,
            // whether or not it was already subscribed.
            foreach (charactreistic_settings c in attrs.Values)
            {
               if (c.ClientConfig > 0)
               {
                  msg = hw.BGLib.BLECommandATTClientAttributeWrite(e.connection, (UInt16)c.ClientConfig, new byte[] { GetDescriptorRequiredValue(c.UUID), 0x00 });
                  hw.SendCommand(msg);
                  Thread.Sleep(100);
               }
            }

            // BondingFinished(true) is raised only on the transition, so repeated status events do
            // not raise it again.
            if (!_isBonded)
            {
               _isBonded = true;
               CallEvent(_BondingFinished, this, true);
            }
         }



      }

      /// <summary>
      /// A passkey request clears any bonded flag. The timestamp set here is what StartBonding
      /// checks to tell that a passkey exchange is under way.
      /// </summary>
      internal void BLEEventSMPasskeyRequest(object sender, Device.BlueGiga.BLE.Events.SM.PasskeyRequestEventArgs e)
      {
         log.Info(String.Format("Pairing passkey device: {0}", this));

         if (_isBonded)
         {
            log.Error(String.Format("BLEEventSMPasskeyRequest for bonded device: {0}", this));
            _isBonded = false;
         }

         SetLastBondRequest();
         CallEvent(_PairingPasskeyRequest, this);
      }

      /// <summary>
      /// Clears the bonded flag and raises BondingFinished(false); the result code is logged in
      /// hex.
      /// </summary>
      internal void BLEEventSMBondingFail(object sender, Device.BlueGiga.BLE.Events.SM.BondingFailEventArgs e)
      {
         log.Info(String.Format("Bonding failed device: {0}, code: {1}", this, e.result.ToString("X")));

         if (_isBonded)
         {
            log.Error(String.Format("BLEEventSMBondingFail for bonded device: {0}", this));
            _isBonded = false;
         }

         CallEvent(_BondingFinished, this, false);
      }

      internal void ATTClientGroupFoundEvent(object sender, Device.BlueGiga.BLE.Events.ATTClient.GroupFoundEventArgs e)
      {
         if (log.IsDebugEnabled)
            log.Debug(String.Format("ble_evt_attclient_group_found: connection={0}, start={1}, end={2}, uuid=[{3}]",
             // binary values will be represented as hex
             e.connection, e.start, e.end, BitConverter.ToString(e.uuid)));

         // A repeated report of the same service UUID keeps the first handle range.
         Guid guid = hw.CreateGuidFromBLEID(e.uuid, false);
         if (services.ContainsKey(guid)) return;

         services.Add(guid, new service_settings(e.start, e.end, guid));

         // Encryption is started as soon as one particular service constant is found, before its
         // characteristics are searched.
         if (guid == Device.BLE.BleApi.GUID_KETTLER_Service)
         {
            // start encryption between client and server
            byte[] msg = hw.BGLib.BLECommandSMEncryptStart((byte)connection_handle, (byte)1);
            hw.SendCommand(msg);
         }

         if (log.IsDebugEnabled)
         {
            log.Debug(String.Format("Found attribute group for service w/UUID=0x1816: start={0}, end={1}",
                                     e.start, e.end));
         }
      }


      internal void BLEEventConnectionDisconnected(object sender, Device.BlueGiga.BLE.Events.Connection.DisconnectedEventArgs e)
      {
         // Disconnects of other connections on the shared adapter are ignored.
         if (e.connection != connection_handle) return;
         Disconnect();
         status = BleuGigaDeviceState.none;
      }

      /// <summary>
      /// Advances discovery by one step for each completed ATT procedure. Example with services A
      /// and B, each with one CCCD: completion of the group read starts find-information on A. A's
      /// completion marks A finished and starts B. B's completion finds no unfinished service, so
      /// the first unsubscribed CCCD is written. Each successful write completion marks that
      /// characteristic subscribed and writes the next one. When none remain, status becomes
      /// connected.
      /// </summary>
      internal void ATTClientProcedureCompletedEvent(object sender, Device.BlueGiga.BLE.Events.ATTClient.ProcedureCompletedEventArgs e)
      {
         if (log.IsDebugEnabled)
            log.Debug(String.Format("ble_evt_attclient_procedure_completed: connection={0}, result={1}, chrhandle={2}",
                                   e.connection, e.result, e.chrhandle));

         // check if we just finished searching for services
         if (current_search_service != null)
         {
            // Ending a service search also clears current_attr, so the subscription check below
            // does not act on the last characteristic found during the search.
            current_search_service.att_handlesearch_finished = true;
            current_search_service = null;
            current_attr = null;
         }

         // current_attr is the characteristic whose CCCD write was sent last, so this completion
         // is taken as its acknowledgement when it succeeded.
         if (current_attr != null && e.result == 0)
         {
            current_attr.Subscribed = true;
         }

         // A completion for a pending WriteData write returns before the discovery steps, so a
         // data write never triggers another discovery step.
         charactreistic_settings desc = attrs.Values.FirstOrDefault(ch => ch.MainHandle == e.chrhandle);

         if (desc != null && desc.WriteConfirmed == charactreistic_Write_Status.WAITING)
         {
            desc.WriteConfirmed = e.result == 0 ? charactreistic_Write_Status.SUCCESS : charactreistic_Write_Status.ERROR;
            desc.WriteResponse = e.result;
            return;
         }

         // A refused CCCD write (a device that asks for a passkey refuses an unencrypted link)
         // leaves discovery waiting: the encrypted link's status event writes the CCCDs again.
         if (current_attr != null && !current_attr.Subscribed) return;

         byte[] msg;

         // find new service to search
         service_settings to_search_service = services.Values.FirstOrDefault(s => !s.att_handlesearch_finished);

         // Each service is searched once, in dictionary order, because finished ones are skipped.
         if (to_search_service != null)
         {
            msg = hw.BGLib.BLECommandATTClientFindInformation(e.connection, to_search_service.att_handlesearch_start, to_search_service.att_handlesearch_end);
            current_search_service = to_search_service;
            hw.SendCommand(msg);
         }
         else
         {
            // check if search is over
            charactreistic_settings find_descr = services.Values.Select(s => s.attrs.FirstOrDefault(a => a.ClientConfig > 0 && !a.Subscribed)).FirstOrDefault(v => v != null);
            // Takes the first unsubscribed CCCD of each service, in service order. Only one CCCD
            // write is in flight at a time, because the next is sent from the previous one's
            // completion.
            if (find_descr != null)
            {
               // found some descriptor handle, let's continue with search
               current_attr = find_descr;
               msg = hw.BGLib.BLECommandATTClientAttributeWrite(e.connection, find_descr.ClientConfig, new Byte[] { GetDescriptorRequiredValue(find_descr.UUID), 0x00 });
               hw.SendCommand(msg);
            }
            else
            {
               // device is connected. 
               status = BleuGigaDeviceState.connected;

               // Sensor location is read once on reaching connected, if the device offers it; the
               // value comes back through ATTClientAttributeValueEvent.
               if (SupportCharacterictic(Device.BLE.BleApi.GUID_CHAR_SensorLocation))
               {
                  ReadCharacteristicData(Device.BLE.BleApi.GUID_CHAR_SensorLocation);
               }
            }
         }
      }

      internal override dravivioIDeviceEnvironment Settings
      {
         get
         {
            return base.Settings;
         }
         set
         {
            // Forwarded so the controller works with the same environment as the device.
            base.Settings = value;
            if (_controller != null) _controller.Settings = value;
         }
      }

      /// <summary>
      /// Returns the low byte written to a characteristic's CCCD: 0x01 enables notifications, 0x02
      /// indications and 0x03 both, per the Bluetooth client characteristic configuration format.
      /// Any characteristic not listed gets 0x00, so its write leaves both disabled, yet it still
      /// counts as subscribed once that write succeeds.
      /// </summary>
      private byte GetDescriptorRequiredValue(Guid charactreistic)
      {
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_COMBO) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_HRM) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_KICKER) == 0)
            return 0x02;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_POWER) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_AdvancePedalData) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_POWERBEAM) == 0)
            return 0x02;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_POWERPOINT) == 0)
            return 0x02;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_REMOTECONTROL_RX) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_REMOTECONTROL_TX) == 0)
            return 0x02;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_TEMPERATURE) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_SRM_CADENCE) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_SRM_HRM) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_SRM_POWER) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_SRM_KEYEVENT) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_SRM_WORKMODE) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_SRM_AUTOOFFSET) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_SRM_AUTOSLOPE) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_SRM_OFFSET) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_SRM_POWERMETERID) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_BRARELIO_FEC_READ) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT) == 0)
            return 0x03;
         // For this characteristic the value depends on whether the lowercased device name
         // contains a given substring.
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_TALRODOR_BOOTLOADER) == 0)
         {
            if (DeviceInfo.Name.ToLower().Contains("joule"))
               return 0x03;
            return 0x02;
         }
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_KINETIC_PowerUuid) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_KINETIC_SMART_PowerUuid) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_KINETIC_SMART_ConfigUuid) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_JouleGPSRx) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_JouleGPSTx) == 0)
            return 0x02;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint) == 0)
            return 0x03;

         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_KETTLER_Gear) == 0)
            return 0x01;
         if (charactreistic.CompareTo(Device.BLE.BleApi.GUID_CHAR_KETTLER_Buttons) == 0)
            return 0x01;

         return 0x00;
      }

      /// <summary>
      /// The base class may refuse the command; only when it accepts does the BLE controller run
      /// it.
      /// </summary>
      public override bool StartCommand(Device.Command.dravivioDeviceCommand cmd)
      {
         if (!base.StartCommand(cmd)) return false;

         return _controller.StartCommand(cmd);
      }

      /// <summary>
      /// Holds one info fragment followed by coefficient fragments; set to null after each parse
      /// attempt and recreated by the next fragment.
      /// </summary>
      private List<byte[]> pedalDataBuffer;

      private DateTime pedalDataReceivedTime;

      protected dravivioWeakEvent<EventHandler<Device.PedalData.dravivioPedalDataPacket>> _PedalDataRecieved;
      public event EventHandler<Device.PedalData.dravivioPedalDataPacket> PedalDataRecieved
      {
         add
         {
            _PedalDataRecieved += value;
         }

         remove
         {
            _PedalDataRecieved -= value;
         }
      }

      /// <summary>
      /// Reassembles pedal data from fragments chosen by length. An info-length fragment restarts
      /// the buffer and stamps the time. Coefficient-length fragments are appended, and once the
      /// buffered bytes total at least 73 the whole list is parsed and PedalDataRecieved is raised.
      /// Fragments of any other length are dropped.
      /// </summary>
      private void ReceivePedalData(byte[] data)
      {
         if (pedalDataBuffer == null) pedalDataBuffer = new List<byte[]>();

         int len = data.Length;

         if (len == PedalData.dravivioPedalDataPacket.INFO_LENGTH)
         {
            pedalDataReceivedTime = DateTime.Now;
            pedalDataBuffer.Clear();
            pedalDataBuffer.Add(data);
         }
         else if (len == PedalData.dravivioPedalDataPacket.COEFFICIENTS_LENGTH)
         {
            // A coefficients fragment with no preceding info fragment is still buffered; parsing
            // then decides whether the set is usable.
            if (pedalDataBuffer.Count() == 0 && log.IsDebugEnabled)
               log.Debug("ReceivePedalData no info packet prior coefficients packet");

            pedalDataBuffer.Add(data);

            int total = pedalDataBuffer.Sum(x => x.Length);

            // Below 73 buffered bytes, more fragments are awaited.
            if (total < 73) return;

            try
            {
               Device.PedalData.dravivioPedalDataPacket packet = new Device.PedalData.dravivioPedalDataPacket(new Device.PedalData.dravivioBlePedalDataPacket(pedalDataBuffer, pedalDataReceivedTime));
               CallEvent(_PedalDataRecieved, this, packet);
            }
            catch (Device.PedalData.dravivioPedalDataParseException exp)
            {
               log.Warn(String.Format("ReceivePedalData wrong data packet: {0}", exp.Message));
            }
            catch (Exception exp)
            {
               log.Error("ReceivePedalData packet parse failed", exp);
            }
            finally
            {
               // The buffer is dropped whether parsing succeeded or threw, so a rejected set never
               // mixes into the next one.
               pedalDataBuffer = null;
            }
         }
         else if (log.IsDebugEnabled)
            log.Debug(String.Format("ReceivePedalData unknown packet lenght {0}", len));
      }

      /// <summary>
      /// Every value goes to raw subscribers first, then to the pedal assembler when it is the
      /// pedal-data characteristic, and finally to the controller.
      /// </summary>
      protected virtual void RecieveData(Guid Characterictics, byte[] data)
      {
         lastMessageRecieve = DateTime.Now;
         CallEvent(_OnDataRecieved, this, Characterictics, data);

         if (Characterictics == Device.BLE.BleApi.GUID_CHAR_AdvancePedalData)
         {
            ReceivePedalData(data);
         }

         _controller.RecieveData(Characterictics, data);
      }

      internal void ATTClientAttributeValueEvent(object sender, Device.BlueGiga.BLE.Events.ATTClient.AttributeValueEventArgs e)
      {
         if (log.IsDebugEnabled)
            log.Debug(String.Format("ble_evt_attclient_attribute_value: connection={0}, atthandle={1}, type={2}, value=[ {3}]",
             e.connection, e.atthandle, e.type, BitConverter.ToString(e.value)));

         // Values for handles not in attrs are ignored, including descriptor handles, which are
         // never added there. Values from other connections are ignored too.
         if (!attrs.ContainsKey(e.atthandle)) return;

         if (e.connection == connection_handle)
         {
            if (log.IsDebugEnabled) log.Debug(String.Format("Data: {0}", BitConverter.ToString(e.value)));
            RecieveData(attrs[e.atthandle].UUID, e.value);
         }
      }

      internal void ATTClientFindInformationFoundEvent(object sender, Device.BlueGiga.BLE.Events.ATTClient.FindInformationFoundEventArgs e)
      {
         // Results that arrive while no service search is active are ignored.
         if (current_search_service == null) return;

         if (log.IsDebugEnabled)
            log.Debug(String.Format("ble_evt_attclient_find_information_found: connection={0}, chrhandle={1}, uuid=[ {2}]",
              e.connection, e.chrhandle, BitConverter.ToString(e.uuid)));

         // UUID bytes are little-endian, so these bytes are descriptor 0x2901; it is only logged.
         if (e.uuid.SequenceEqual(new byte[] { 0x01, 0x29 }))
         {
            if (current_attr != null && log.IsDebugEnabled)
               log.Debug(String.Format("Found attribute w/UUID={1}: handle={0}",
                                                    e.chrhandle, BitConverter.ToString(e.uuid)));
         }
         else if (e.uuid.SequenceEqual(new byte[] { 0x02, 0x29 }))
         {
            // client characteristic configuration
            // let's assume this is for last seen attribute of primary service (should check if that's true)
            if (current_attr != null)
            {
               if (log.IsDebugEnabled)
                  log.Debug(String.Format("Found attribute w/UUID={1}: handle={0}",
                                                       e.chrhandle, BitConverter.ToString(e.uuid)));

               // The 0x2902 descriptor is attached to the most recently found characteristic
               // entry; this is where ClientConfig gets filled.
               current_attr.ClientConfig = e.chrhandle;
            }
         }
         else if (e.uuid.SequenceEqual(new byte[] { 0x00, 0x29 }))
         {
            if (current_attr != null)
            {
               if (log.IsDebugEnabled)
                  log.Debug(String.Format("Found attribute w/UUID={1}: handle={0}",
                                                       e.chrhandle, BitConverter.ToString(e.uuid)));

               // The 0x2900 descriptor handle is stored as ClientWriteConfig on the most recent
               // entry.
               current_attr.ClientWriteConfig = e.chrhandle;
            }
         }
         else if (!(e.uuid.Length == 2 && e.uuid[1] == 0x29))
         {
            // Any UUID other than a 16-bit 0x29xx descriptor starts a new characteristic entry,
            // filed under its service and in attrs by handle; the descriptors that follow attach
            // to it.
            current_attr = new charactreistic_settings();
            current_attr.Service = current_search_service;
            current_attr.UUID = hw.CreateGuidFromBLEID(e.uuid, false);
            current_attr.MainHandle = e.chrhandle;
            current_search_service.attrs.Add(current_attr);

            attrs.Add(current_attr.MainHandle, current_attr);
         }
      }

      /// <summary>
      /// Uses the represented trainer's full name when there is one, plus the device name; devInfo
      /// is cast to dravivioDeviceInfoBlueGiga in both cases.
      /// </summary>
      public override String ToString()
      {
         if (devInfo.RepresentedTrainerInfo == null)
            return String.Format("BLE [{0}]", ((dravivioDeviceInfoBlueGiga)devInfo).Name);
         else
            return String.Format("BLE {0} [{1}]", devInfo.RepresentedTrainerInfo.GetFullName(true), ((dravivioDeviceInfoBlueGiga)devInfo).Name);
      }

      /// <summary>
      /// Sends a read by value handle for the first characteristic with that UUID; an unknown UUID
      /// sends nothing, and the value arrives later as an attribute-value event.
      /// </summary>
      public void ReadCharacteristicData(Guid characteristic)
      {
         charactreistic_settings desc = attrs.Values.FirstOrDefault(ch => ch.UUID.CompareTo(characteristic) == 0);

         if (desc == null) return;

         byte[] msg = hw.BGLib.BLECommandATTClientReadByHandle((byte)connection_handle, (UInt16)desc.MainHandle);
         hw.SendCommand(msg);
      }

      /// <summary>
      /// Answers only from discovered characteristics, so it is false before discovery reaches that
      /// service and after Disconnect.
      /// </summary>
      public bool SupportCharacterictic(Guid characteristic)
      {
         return attrs.Values.Count(o => o.UUID.CompareTo(characteristic) == 0) > 0;
      }

      public bool SupportService(Guid service)
      {
         return services.Keys.Count(o => o.CompareTo(service) == 0) > 0;
      }

      /// <summary>
      /// Returns false for an undiscovered UUID; otherwise it delegates to WriteData with the
      /// characteristic's own service.
      /// </summary>
      public bool WriteCharacteristicData(Guid characteristic, byte[] data, bool withResponse = false, bool wait = true)
      {
         charactreistic_settings ch = attrs.Values.FirstOrDefault(v => v.UUID.CompareTo(characteristic) == 0);
         if (ch == null) return false;

         return WriteData(ch.Service.UUID, characteristic, data, withResponse: withResponse, wait: wait);
      }

      /// <summary>
      /// Clears any bond and starts encryption. A worker task then waits up to about 3 s, in 60
      /// steps of 50 ms, while not bonded and with no passkey request in the last second. If a
      /// passkey request came within the last 5 s, or bonding finished, the method ends and the
      /// passkey flow continues through EnterPairingPasskey. Otherwise the bond is cleared and
      /// pairing is started once more. Callers regain control at the await and cannot await the
      /// result.
      /// </summary>
      public async void StartBonding()
      {
         DeleteBonding();

         StartPairing();

         await Task.Run(() =>
         {
            // If no passkey request has ever arrived, lastBondKeyRequest is MinValue and the diff
            // is huge, so only bonding or the 3000 ms budget ends the loop.
            for (int i = 0; !_isBonded && i < 3000 && LastBondRequestDiff() > 1; i += 50)
               Thread.Sleep(50);
            return;
         });

         if (LastBondRequestDiff() < 5) return;

         if (_isBonded) return;

         DeleteBonding();
         StartPairing();
      }

      /// <summary>
      /// Answers a PairingPasskeyRequest; the outcome arrives later as a status event or a
      /// bonding-fail event.
      /// </summary>
      public void EnterPairingPasskey(UInt32 passkey)
      {
         byte[] msg = hw.BGLib.BLECommandSMPasskeyEntry((byte)connection_handle, passkey);
         hw.SendCommand(msg);
      }

      /// <summary>
      /// Seconds since the last passkey request; the lock pairs it with SetLastBondRequest, which
      /// runs on the event side.
      /// </summary>
      private double LastBondRequestDiff()
      {
         lock (bondingLock)
         {
            DateTime now = DateTime.Now;
            TimeSpan diff = now.Subtract(lastBondKeyRequest);
            return diff.TotalSeconds;
         }
      }

      private void SetLastBondRequest()
      {
         lock (bondingLock)
         {
            lastBondKeyRequest = DateTime.Now;
         }
      }

      /// <summary>
      /// Sends delete-bonding for the current handle and clears the local flag without waiting for
      /// any reply.
      /// </summary>
      private void DeleteBonding()
      {
         byte[] msg = hw.BGLib.BLECommandSMDeleteBonding((byte)connection_handle);
         hw.SendCommand(msg);
         _isBonded = false;
      }

      /// <summary>
      /// Starts encryption on the link; passkey and bonding results come back through the
      /// security-manager events above.
      /// </summary>
      private void StartPairing()
      {
         byte[] msg = hw.BGLib.BLECommandSMEncryptStart((byte)connection_handle, (byte)1);
         hw.SendCommand(msg);
      }
   }
}
