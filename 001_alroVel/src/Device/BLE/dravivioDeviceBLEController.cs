/*
 * Connects one BLE device to the rest of the program. Incoming characteristic values arrive
 * through RecieveData, are cached per characteristic, and go to a page reader chosen by
 * characteristic; the reader's decoded values leave through the record delegate. Commands enter
 * through StartCommand and either answer at once or issue a read or control-point write, then poll
 * the same cache until a reply appears or a timeout passes. Outcomes are delivered through the
 * command delegate, not through StartCommand's return value. The cache, reader map and wait set
 * are locked because notifications and waiting command threads touch them concurrently.
 */
using alroVel.Device.Command;
using alroVel.Device.Contoller.DeviceInformation;
using alroVel.Device.PageReader;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// Subclasses extend GetSupportedCommands and StartCommand by calling the base version first
    /// and then adding their own command types.
    /// </summary>
    public class dravivioDeviceBLEController
    {
        protected static ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        /// <summary>
        /// Receives each finished command with its result; FinishCommandWithResult and
        /// FinishCommandWithFailResult both end here.
        /// </summary>
        public delegate void FinishCommandWithResultDelegate(dravivioDeviceCommand cmd, dravivioDeviceCommandResult result);
        /// <summary>
        /// WaitForCharacteristicData calls this with Guid.Empty as the service and leaves
        /// withResponse and wait at their defaults.
        /// </summary>
        public delegate bool writeAction(Guid service, Guid characterictic, byte[] dataToWrite, bool withResponse = false, bool wait = true);
        public delegate void recordAction(dravivioAttributeValue value, ReaderSource source);
        public delegate void settingsChangeDelagate(dravivioDeviceCommandType[] commnadsList);

        protected dravivioIBleDevice controlledDevice;
        protected FinishCommandWithResultDelegate commandMethod;
        protected writeAction writeMethod;
        protected recordAction recordMethod;
        protected settingsChangeDelagate settingsChangeMethod;

        //internal Dictionary to map reaader charing what characteristic are for what data
        protected Dictionary<Guid, PageReader.dravivioDevicePageReader> readers = new Dictionary<Guid, dravivioDevicePageReader>();
        /// <summary>
        /// Latest payload per characteristic. RecieveData writes it and WaitForCharacteristicData
        /// polls it, so a command reply is detected only by its appearance in this map.
        /// </summary>
        private Dictionary<Guid, byte[]> lastReadedCharValues = new Dictionary<Guid, byte[]>();
        /// <summary>
        /// Characteristics that currently have a WaitForCharacteristicData call in progress; at
        /// most one wait per characteristic is allowed.
        /// </summary>
        private List<Guid> charWriteLock = new List<Guid>();

        /// <summary>
        /// Filled from the one-byte sensor location characteristic and used in RecieveData to
        /// refine the reported source of every later reading.
        /// </summary>
        protected dravivioDevInfoSensorLocation.SensorLocationType sensorLocation;

       /// <summary>
       /// Passed to each reader once, when that reader is created; a reader keeps whatever value
       /// this held at that moment.
       /// </summary>
       public dravivioIDeviceEnvironment Settings { get; set; }


        public dravivioDeviceBLEController(writeAction writeMethod, FinishCommandWithResultDelegate commandMethod, dravivioIBleDevice controlledDevice,
                recordAction recMethod, settingsChangeDelagate settingChange=null)
        {

            this.writeMethod = writeMethod;
            this.commandMethod = commandMethod;
            this.controlledDevice = controlledDevice;
            this.recordMethod = recMethod;
            this.settingsChangeMethod = settingChange;
        }

        //on device disconnect
        public virtual void DeviceDisconnected()
        {
        }

        /// <summary>
        /// A null array is ignored; otherwise each value is forwarded in order, all tagged with the
        /// same source.
        /// </summary>
        protected virtual void RecordData(dravivioAttributeValue[] values, ReaderSource source)
        {
            if (values == null)
            {
                return;
            }

            foreach (dravivioAttributeValue val in values)
            {
                recordMethod(val, source);
            }
        }

        /// <summary>
        /// Only a payload of exactly one byte is accepted, and 0xff is skipped; any other byte is
        /// cast directly to the location enum.
        /// </summary>
        private void SetupSensorLocation(byte[] data)
        {
            if (data == null || data.Length != 1)
                return;
            if (data[0] != 0xff)//ignore invalid location
            {
               sensorLocation = (dravivioDevInfoSensorLocation.SensorLocationType)data[0];
            }
        }
        //handle incoming data
        //send to reader
        public virtual void RecieveData(Guid characteristic, byte[] data)
        {
            // The payload is cached before any reader dispatch, so a waiting command sees it even
            // when no reader exists for this characteristic. An older value is replaced, not
            // queued.
            lock (lastReadedCharValues)
            {
                if (lastReadedCharValues.ContainsKey(characteristic))
                { lastReadedCharValues.Remove(characteristic); }
                lastReadedCharValues.Add(characteristic, data);
                if (characteristic == BleApi.GUID_CHAR_SensorLocation)
                {
                     SetupSensorLocation(data);
                }

            }

            dravivioDevicePageReader reader=null;
            ReaderSource source = ReaderSource.OtherSource;
            // The first packet on a known data characteristic creates and stores its reader; later
            // packets reuse it.
            lock (readers)
            {
                if (!readers.ContainsKey(characteristic))//checks if we already have a reader pre-initialized for this characteristic
                {
                    //not connected preinitialize reader

                    if (characteristic == BleApi.GUID_CHAR_HRM)
                    {
                        reader = new PageReader.BLE.dravivioDeviceBleHeartRateReader();
                        source = ReaderSource.HeartRateSensor;
                    }
                    if (characteristic == BleApi.GUID_CHAR_COMBO)
                    {
                        reader = new PageReader.BLE.dravivioDeviceBleComboReader();
                        source = ReaderSource.ComboSensor;
                    }
                    if (characteristic == BleApi.GUID_CHAR_POWER)
                    {
                        reader = new PageReader.BLE.dravivioDeviceBLEPowerReader();
                        source = ReaderSource.PowerMeter_general;
                    }


                    // Temperature readings keep ReaderSource.OtherSource unless a sensor location
                    // overrides it below.
                    if (characteristic == BleApi.GUID_CHAR_TEMPERATURE)
                    {
                        reader = new PageReader.BLE.dravivioDeviceBLETemperatureReader();
                    }
                    // Characteristics with no reader stop here after being cached; control-point
                    // replies and device information values reach their waiting commands this way.
                    if (reader == null)
                        return;
                    reader.ApplyEnnvironmentSettings(Settings);
                    readers.Add(characteristic, reader);
                }else
                {
                    reader = readers[characteristic];
                    if (characteristic == BleApi.GUID_CHAR_HRM)
                        source = ReaderSource.HeartRateSensor;
                    if (characteristic == BleApi.GUID_CHAR_COMBO)
                        source = ReaderSource.ComboSensor;
                    if (characteristic == BleApi.GUID_CHAR_POWER)
                        source = ReaderSource.PowerMeter_general;
                }
            }


            // Once a location has been read, it replaces the characteristic-based source for every
            // reading. For example, LeftPedal turns a power reading into PowerMeter_Pedal and
            // Chest gives PowerMeter_PowerCal; locations not listed keep the source chosen above.
            if (sensorLocation != dravivioDevInfoSensorLocation.SensorLocationType.Other)
            {
                switch (sensorLocation)
                {
                    case dravivioDevInfoSensorLocation.SensorLocationType.LeftPedal:
                    case dravivioDevInfoSensorLocation.SensorLocationType.RightPedal:
                        {
                            source = ReaderSource.PowerMeter_Pedal;
                            break;
                        }
                    case dravivioDevInfoSensorLocation.SensorLocationType.RearWheel:
                    case dravivioDevInfoSensorLocation.SensorLocationType.RearHub:
                        {
                            source = ReaderSource.PowerMeter_RearHub;
                            break;
                        }
                    case dravivioDevInfoSensorLocation.SensorLocationType.LeftCrank:
                    case dravivioDevInfoSensorLocation.SensorLocationType.RightCrank:
                    case dravivioDevInfoSensorLocation.SensorLocationType.ChainRing:

                            source = ReaderSource.PowerMeter_Crank;
                            break;
                    case dravivioDevInfoSensorLocation.SensorLocationType.Chest:
                        {
                            source = ReaderSource.PowerMeter_PowerCal;
                            break;
                        }
                    default:
                        break;
                }
            }



            // Readers stored earlier are reused, and source is recomputed from the characteristic
            // on each call unless a location applies.
            RecordData(reader.RecieveData(data), source);
        }


        //handle commands
        public virtual dravivioDeviceCommandType[] GetSupportedCommands()
        {
            // Subclasses append their own types to this list.
            return new dravivioDeviceCommandType[] { dravivioDeviceCommandType.GetBatteryStatus,
                dravivioDeviceCommandType.GetManufacturerName,
                dravivioDeviceCommandType.GetModelNumber,
                dravivioDeviceCommandType.GetSerialNumber,
                dravivioDeviceCommandType.GetHardwareRevision,
                dravivioDeviceCommandType.GetSoftwareRevision,
                dravivioDeviceCommandType.GetFirmwareRevision,
                dravivioDeviceCommandType.GetPnP_ID,
                dravivioDeviceCommandType.GetBDA ,
dravivioDeviceCommandType.SetManualZeroSupport ,
            dravivioDeviceCommandType.SetManualZero  ,
            dravivioDeviceCommandType.GetCrankLength ,
             dravivioDeviceCommandType.SetCrankLength ,
             dravivioDeviceCommandType.GetSensorLocation
            };
        }

        /// <summary>
        /// Because it is async void, StartCommand returns before the zero finishes; the blocking
        /// wait runs on a pool thread and the outcome arrives later through the command delegate.
        /// </summary>
        private async void SetManualZero(dravivioDeviceCommand cmd)
        {
            byte[] ret = null;
            if (!controlledDevice.SupportCharacterictic(BleApi.GUID_CHAR_POWERPOINT))
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.AutoZeroNotSupported);
                return;
            }

            await Task.Run(new Action(() =>
                   {
                       // Clearing the cached value first means only a reply that arrives after
                       // this 0x0c write counts, with up to 5 seconds allowed.
                       ret = WaitForCharacteristicData(BleApi.GUID_CHAR_POWERPOINT, true, new byte[] { 0x0c }, 5);

                   }));




            // Null means the wait timed out or another wait on the control point was already
            // running.
            if (ret == null || ret.Length == 0)
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.AutoZeroFail);
            }
            else
            {
                
                // A reply counts as success when it starts with 0x20 and its status byte is 1.
                if (  ret[0] == 0x20 && ret.Length >= 3 && ret[2] == 0x1 )                    
                {
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                }
                else
                {
                    FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.AutoZeroFail);

                }

            }
        }
        private async void SetCrankLength(dravivioDeviceCommand cmd)
        {
            byte[] ret = null;
            if (!controlledDevice.SupportCharacterictic(BleApi.GUID_CHAR_POWERPOINT))
            {

                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthNotSupported);
                return;
            }
            await Task.Run(new Action(() =>
            {
                // The length is sent in half-millimetre units, little-endian. For example, 172.5
                // gives s = 345 (0x159), so the message is 0x04, 0x59, 0x01. Parameter must be a
                // boxed float for the unboxing cast to succeed.
                var s = (int)((float)cmd.Parameter * 2);
                byte[] data = new byte[] { 0x04, (byte)(s & 0xFF), (byte)((s & 0xFF00) >> 8) };
                ret = WaitForCharacteristicData(BleApi.GUID_CHAR_POWERPOINT, true, data, 5);

            }));




            // Only a three-byte reply is accepted: response marker, echoed opcode, status.
            if (ret == null || ret.Length != 3)
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthFail);
            }
            else
            {

                // A status of 2 means not supported and 1 means success; any other status fails.
                if (ret[0] == 0x20 && ret[1] == 0x04 )                    
                {
                    if (ret[2] == 0x2)//not supported
                    {
                        FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthNotSupported);
                        return;
                    }
                    if (ret[2] != 0x1)//fail
                    {
                        FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthFail);
                        return;
                    }
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                }
                else
                {
                    FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthFail);

                }

            }
        }

        private async void RequestCrankLength(dravivioDeviceCommand cmd)
        {
            byte[] ret = null;
            if (!controlledDevice.SupportCharacterictic(BleApi.GUID_CHAR_POWERPOINT))

            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthNotSupported);
                return;
            }
            

            // Tries up to three times, each with a 2-second wait, pausing 2 seconds between
            // attempts, so a silent device takes roughly 10 seconds to fail.
            await Task.Run(new Action(() =>
            {

                ret = WaitForCharacteristicData(BleApi.GUID_CHAR_POWERPOINT, true, new byte[] { 0x05 }, 2);
                if (ret == null)
                {
                    Thread.Sleep(2000);
                    ret = WaitForCharacteristicData(BleApi.GUID_CHAR_POWERPOINT, true, new byte[] { 0x05 }, 2);
                }
                if (ret == null)
                {
                    Thread.Sleep(2000);
                    ret = WaitForCharacteristicData(BleApi.GUID_CHAR_POWERPOINT, true, new byte[] { 0x05 }, 2);
                }

            }));




            if (ret == null || ret.Length < 3)
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthFail);
            }
            else
            {

                if (ret[0] == 0x20 && ret[1] == 0x05 )                   
                {
                    if (ret[2] == 0x2)//not supported
                    {
                        FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthNotSupported);
                        return;
                    }
                    // A success status still needs two more bytes that carry the length.
                    if (ret[2] != 0x1 || ret.Length < 5)//fail
                    {
                        FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthFail);
                        return;
                    }
                    // The value is little-endian in half millimetres. For example, ret[3] = 0x59
                    // and ret[4] = 0x01 give 345 / 2 = 172.5.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, ((ret[4] * 256 + ret[3]) / 2f)));
                }
                else
                {
                    FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthFail);

                }

            }
        }
        /// <summary>
        /// Unrecognized types return true without finishing, so subclasses go on to handle them;
        /// only GetBDA can return false here. The read commands below block the caller for up to 5
        /// seconds, while crank and zero commands return at once.
        /// </summary>
        public virtual bool StartCommand(dravivioDeviceCommand cmd)
        {

            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetManualZeroSupport :
                    {
                        // Answered immediately with whether the device exposes the control-point
                        // characteristic.
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<bool>(true, controlledDevice.SupportCharacterictic(BleApi.GUID_CHAR_POWERPOINT)));
                        return true;
                    }

                case dravivioDeviceCommandType.SetManualZero:
                    {
                        SetManualZero(cmd);
                        return true;
                    }
                case dravivioDeviceCommandType.GetCrankLength:
                    {
                        RequestCrankLength(cmd);
                        return true;
                    }
                case dravivioDeviceCommandType.SetCrankLength:
                    {
                        SetCrankLength(cmd);
                        return true;
                    }
                case dravivioDeviceCommandType.GetFirmwareRevision:
                    {
                        ReadStringCharacetristicCommand(BleApi.GUID_CHAR_FIRMWARE_REVISION, cmd);
                        return true;
                    }
                case dravivioDeviceCommandType.GetPnP_ID:
                    {
                        ReadRawCharacetristicCommand(BleApi.GUID_CHAR_PnP_ID, cmd);
                        return true;
                    }
                case dravivioDeviceCommandType.GetSoftwareRevision:
                    {
                        ReadStringCharacetristicCommand(BleApi.GUID_CHAR_SOFTWARE_REVISION, cmd);
                        return true;
                    }
                case dravivioDeviceCommandType.GetManufacturerName:
                    {
                        ReadStringCharacetristicCommand(BleApi.GUID_CHAR_MANUFACTURER_NAME, cmd);
                        return true;
                    }
                case dravivioDeviceCommandType.GetHardwareRevision:
                    {
                        ReadStringCharacetristicCommand(BleApi.GUID_CHAR_HARDWARE_REVISION, cmd);
                        return true;
                    }
                case dravivioDeviceCommandType.GetBatteryStatus:
                    {
                        ReadByteCharacetristicCommand(BleApi.GUID_CHAR_BATERRY_STATUS, cmd);
                        return true;
                    }
                case dravivioDeviceCommandType.GetBDA:
                    return GetBDA(cmd);
                case dravivioDeviceCommandType.GetSerialNumber:
                    {
                        ReadStringCharacetristicCommand(BleApi.GUID_CHAR_SERIAL_NUMBER, cmd);
                        return true;
                    }
                case dravivioDeviceCommandType.GetModelNumber:
                    {
                        ReadStringCharacetristicCommand(BleApi.GUID_CHAR_MODEL_NUMBER, cmd);
                        return true;
                    }
                case dravivioDeviceCommandType.GetSensorLocation:
                    {
                        ReadByteCharacetristicCommand(BleApi.GUID_CHAR_SensorLocation, cmd);
                        return true;
                    }
            }
            return true;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. Each failure is reported as a normal result
        /// with success false and a null array, not as a fail result.
        /// </summary>
        protected bool GetBDA(dravivioDeviceCommand cmd)
        {
            if (!controlledDevice.SupportCharacterictic(BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT))
            {
                FinishCommandWithResult(cmd,
                    new dravivioDeviceCommandResult<byte[]>(false, null));
                return false;
            }
            Device.BLE.BrinedexUpdateFW.Service.ControlPointMessage command = Device.BLE.BrinedexUpdateFW.Service.TalroDorControlPoint.controlPointCommand(BLE.BrinedexUpdateFW.Service.CommandEnum.GetBDA, null);
            byte[] data = WaitForCharacteristicData(BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT, true, command.packet, 5);
            if (data == null || data.Length < 10)
            {
                FinishCommandWithResult(cmd,
                    new dravivioDeviceCommandResult<byte[]>(false, null));
                return false;
            }
            // Bytes 2 and 3 form a little-endian code that must equal 0xF9 before the address is
            // accepted.
            if ((data[3] * 256) + data[2] != 0xF9)
            {//fail addr fail                    
                FinishCommandWithResult(cmd,
                    new dravivioDeviceCommandResult<byte[]>(false, null));
                return false;

            }
            // The six address bytes at offsets 4 to 9 are returned in reverse order.
            FinishCommandWithResult(cmd,
                    new dravivioDeviceCommandResult<byte[]>(true, data.Skip(4).Take(6).Reverse().ToArray()));
            return true;
        }

        protected void ReadRawCharacetristicCommand(Guid characteristics, dravivioDeviceCommand cmd)
        {
            // Without clearing, a previously cached value is returned immediately and the device
            // is not read again.
            byte[] name = WaitForCharacteristicData(characteristics, false, null, 5);
            if (name == null)
            {
                FinishCommandWithResult(cmd,
                    new dravivioDeviceCommandResult<byte[]>(false, null));
                return;
            }
            FinishCommandWithResult(cmd,
                    new dravivioDeviceCommandResult<byte[]>(true, name));

        }
        protected void ReadStringCharacetristicCommand(Guid characteristics, dravivioDeviceCommand cmd)
        {
            byte[] name = WaitForCharacteristicData(characteristics, false, null, 5);
            if (name == null)
            {
                FinishCommandWithResult(cmd,
                    new dravivioDeviceCommandResult<string>(false, null));
                return;
            }
            FinishCommandWithResult(cmd,
                    new dravivioDeviceCommandResult<String>(true, Encoding.UTF8.GetString(name)));

        }
        protected void ReadByteCharacetristicCommand(Guid characteristics, dravivioDeviceCommand cmd)
        {
            byte[] level = WaitForCharacteristicData(characteristics, false, null, 5);
            if (level == null)
            {
                // A failed read reports 255 as the value, along with success false.
                FinishCommandWithResult(cmd,
                    new dravivioDeviceCommandResult<byte>(false, 255));
                return;
            }
            // Only the first byte of the payload is used.
            FinishCommandWithResult(cmd,
                    new dravivioDeviceCommandResult<byte>(true, level[0]));

        }

        /// <summary>
        /// Returns false when a wait on this characteristic is already running;
        /// WaitForCharacteristicData then returns null at once instead of waiting.
        /// </summary>
        private bool LockCharacteristicWriting(Guid characteristics)
        {
            lock (charWriteLock)
            {
                if (charWriteLock.Contains(characteristics))
                {
                    return false;
                }
                else
                {
                    charWriteLock.Add(characteristics);
                    return true;
                }
            }
        }
        private void UnlockCharacteristicWriting(Guid characteristics)
        {
            lock (charWriteLock)
            {
                charWriteLock.Remove(characteristics);
            }
        }

        /// <summary>
        /// Returns the cached or newly arrived payload for the characteristic, or null on timeout
        /// or when another wait holds it. When dataSend is null it requests a read; otherwise it
        /// writes dataSend. The timeout is in seconds.
        /// </summary>
        protected byte[] WaitForCharacteristicData(Guid characteristics, bool clearLastData = false, byte[] dataSend = null, double timeout = 5)
        {
            bool locked = LockCharacteristicWriting(characteristics);
            if (!locked)
                return null;
            byte[] ret;
            try
            {
                lock (lastReadedCharValues)
                {
                    // With clearLastData false, a cached value ends the call here without touching
                    // the device.
                    if (lastReadedCharValues.ContainsKey(characteristics))
                    {
                        if (clearLastData)
                            lastReadedCharValues.Remove(characteristics);
                        else
                        {
                            ret = lastReadedCharValues[characteristics];
                            return ret;
                        }
                    }
                }
                if (dataSend == null)
                    controlledDevice.ReadCharacteristicData(characteristics);
                else
                    writeMethod(Guid.Empty, characteristics, dataSend);
                DateTime start = DateTime.Now;
                bool exists = false;
                lock (lastReadedCharValues)
                {
                    exists = lastReadedCharValues.ContainsKey(characteristics);
                }
                // Polls every 50 ms. A timeout of zero or less skips the loop, leaving only the
                // single check above.
                while (!exists && timeout > 0)
                {
                    Thread.Sleep(50);

                    lock (lastReadedCharValues)
                    {
                        exists = lastReadedCharValues.ContainsKey(characteristics);
                    }
                    //wait
                    var span = DateTime.Now.Subtract(start);
                    if (span.TotalSeconds > timeout)
                        break;
                }
                if (exists)
                {
                    lock (lastReadedCharValues)
                    {
                        ret = lastReadedCharValues[characteristics];

                    }
                    //return
                    return ret;
                }
                else
                {

                    return null;
                }
            }
            finally
            {
                // The wait slot is released on every exit path, including the early cached return.
                if (locked)
                    UnlockCharacteristicWriting(characteristics);
            }

        }

        /// <summary>
        /// Wraps the message in a fail result and sends it through the same command delegate.
        /// </summary>
        protected void FinishCommandWithFailResult(dravivioDeviceCommand cmd, string errMessage)
        {
            commandMethod(cmd, new dravivioDeviceCommandFailResult(errMessage));
        }
        protected void FinishCommandWithResult(dravivioDeviceCommand cmd, dravivioDeviceCommandResult result)
        {
            commandMethod(cmd, result);
        }

    }
}
