/*
 * Drives one GATT service of a Bluetooth LE device through a file handle, keeping a single
 * background operation thread at a time. A caller invokes ConnectionRefresh repeatedly; it reaps
 * or aborts the previous thread, then starts, in priority order, a pending write, a queued read, a
 * periodic Init or a notification re-subscription. Init opens the handle, lists characteristics,
 * registers value-changed callbacks and caches descriptors, which SetNotifiing later uses to
 * subscribe. Values from reads and callbacks lose a 4-byte prefix and are raised through
 * dataRecieve. A single write is handed between caller and worker through dataToWrite, dataInWrite
 * and lastWirteResult.
 */
using alroVel.Device.BLE;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace alroVel.Device.WinBLE
{
  public class dravivioDeviceWinBLEServiceController : dravivioEventRaiser, IDisposable
  {
    public delegate void dravivioDeviceWinBLEServiceControllerDataReciveAction(dravivioDeviceWinBLEServiceController controller, Guid characteristic, byte[] data);

    /// <summary>
    /// Handlers are held in a dravivioWeakEvent rather than a plain delegate; it is raised from
    /// worker threads and native callbacks, not from the caller's thread.
    /// </summary>
    public event dravivioDeviceWinBLEServiceControllerDataReciveAction dataRecieve
    {
      add { _dataRecieve += value; }
      remove { _dataRecieve -= value; }
    }

    public event GenericValueAction<dravivioDeviceWinBLEServiceController> RepairRequired
    {
      add { _RepairRequired += value; }
      remove { _RepairRequired -= value; }
    }

    private dravivioWeakEvent<dravivioDeviceWinBLEServiceControllerDataReciveAction> _dataRecieve = new dravivioWeakEvent<dravivioDeviceWinBLEServiceControllerDataReciveAction>();
    private dravivioWeakEvent<GenericValueAction<dravivioDeviceWinBLEServiceController>> _RepairRequired = new dravivioWeakEvent<GenericValueAction<dravivioDeviceWinBLEServiceController>>();

    /// <summary>
    /// Reflects the characteristics found by the last Init that got far enough to fill chars;
    /// before that it returns an empty array.
    /// </summary>
    public Guid[] GetCharacteristics()
    {
      if (chars == null || chars.Length == 0)
        return new Guid[0];
      return chars.Select(s => s.CharacteristicUuid.LongUuid).ToArray();
    }

    /// <summary>
    /// Only queues the first characteristic whose long UUID matches; the read runs later, when
    /// ConnectionRefresh starts ReadData. Returns false before Init or for an unknown GUID.
    /// Repeated calls queue repeated reads.
    /// </summary>
    public bool BeginReadData(Guid characterictic)
    {
      if (chars == null)
        return false;
      var chs = chars.Where(obj => obj.CharacteristicUuid.LongUuid.CompareTo(characterictic) == 0);
      if (chs.Count() == 0)
        return false;
      // Locked because ReadData removes entries from the same list on the worker thread.
      lock(dataToRead)
        dataToRead.Add(chs.First());
      return true;
    }

    /// <summary>
    /// Only one write can be pending, so this returns false while dataToWrite is still set. With
    /// wait it polls every 10 ms for up to 2 seconds. The write itself is only started by a
    /// ConnectionRefresh call made elsewhere. Without wait, true only means the data was queued.
    /// </summary>
    public bool BeginWriteData(Guid characterictic, byte[] data, bool withResponse = true, bool wait = false)
    {
      if (dataToWrite != null)
        return false;

      if (chars == null)
        return false;

      var chs = chars.Where(obj => obj.CharacteristicUuid.LongUuid.CompareTo(characterictic) == 0);
      if (chs.Count() == 0)
        return false;

      // The character and flag are set before dataToWrite because a non-null dataToWrite is what
      // ConnectionRefresh treats as a pending write.
      writeWithResponse = withResponse;
      dataToWriteChar = chs.First();
      lastWirteResult = 0;
      dataToWrite = data;

      if (wait)
      {
        var start = DateTime.Now;
        while (dataToWrite != null && DateTime.Now.Subtract(start).TotalSeconds < 2)
          Thread.Sleep(10);

        // On timeout the pending write is dropped so later writes can be queued. A worker still
        // running compares dataToWrite with dataInWrite and then leaves the fields alone.
        if (dataToWrite != null)
        {
          dataToWrite = null;
          return false;
        }

        if (lastWirteResult != 0)
          return false;
      }
      
      return true;
    }

    private enum ServiceOprationType
    {
      init,
      notifySet,
      dataWrite,
      dataRead,
    }

    /// <summary>
    /// A finished thread is simply cleared. One still alive after 10 seconds, or with a negative
    /// elapsed time after a clock change, is aborted. dataToWrite is cleared only if it is still
    /// the array the worker took, so a newer write survives. Writes outrank reads, which outrank
    /// Init and then notification setup.
    /// </summary>
    public void ConnectionRefresh()
    {
      if (operation != null)
      {
        if (!operation.IsAlive)
        {
          if (operationType == ServiceOprationType.dataWrite && dataToWrite == dataInWrite)
            dataToWrite = null;
          operation = null;
        }
        else if (DateTime.Now.Subtract(operationStart).TotalSeconds > 10 || DateTime.Now.Subtract(operationStart).TotalSeconds < 0)
        {
          operation.Abort();
          operation = null;
          if (operationType == ServiceOprationType.dataWrite && dataToWrite == dataInWrite)
            dataToWrite = null;
        }
      }


      if (operation != null)
        return;

      if (dataToWrite != null)
      {
        operation = new Thread(WriteData);
        dataInWrite = dataToWrite;
        operationStart = DateTime.Now;
        operationType = ServiceOprationType.dataWrite;
        operation.Start();
        return;
      }

      if (dataToRead.Count > 0)
      {
        operation = new Thread(ReadData);
        operationStart = DateTime.Now;
        operationType = ServiceOprationType.dataRead;
        operation.Start();
        return;
      }

      // lastInitTimeStamp starts at DateTime.MinValue, so the first idle refresh runs Init. A
      // failed Init leaves the stamp unchanged, so it is retried on every idle refresh.
      if (DateTime.Now.Subtract(lastInitTimeStamp).TotalSeconds > 600)
      {
        operation = new Thread(Init);
        operationStart = DateTime.Now;
        operationType = ServiceOprationType.init;
        operation.Start();
        return;
      }

      // Re-subscribes every 5 seconds. SetNotifiing moves lastNotifySetTimestamp even when its
      // descriptor writes fail.
      if (DateTime.Now.Subtract(lastNotifySetTimestamp).TotalSeconds > 5)
      {
        operation = new Thread(SetNotifiing);
        operationType = ServiceOprationType.notifySet;
        operationStart = DateTime.Now;
        operation.Start();
        return;
      }

    }

    public dravivioDeviceWinBLEService Service { get { return devService; } }

    /// <summary>
    /// Sends the payload with a 4-byte little-endian length prefix. For example, a 3-byte payload
    /// {A,B,C} becomes {03,00,00,00,A,B,C}. For one specific service GUID the descriptor setup is
    /// skipped and a different fixed flag is passed.
    /// </summary>
    private void WriteData()
    {
      if (devHandle == null)
        return;

      var data = new byte[dataToWrite.Length + 4];
      data[0] = (byte)(dataToWrite.Length & 0xFF);
      data[1] = (byte)((dataToWrite.Length & 0xFF00) >> 8);
      data[2] = (byte)((dataToWrite.Length & 0xFF0000) >> 16);
      data[3] = (byte)((dataToWrite.Length & 0xFF000000) >> 24);
      for (var i = 0; i < dataToWrite.Length; i++)
        data[i + 4] = dataToWrite[i];


      var handle = devHandle.DangerousGetHandle();

      if (devService.ServiceGUID.CompareTo(BLE.BleApi.GUID_KETTLER_Service.ToString()) != 0)
        MakeWritableCheck(dataToWriteChar, handle);

      uint result = 0;
      if (devService.ServiceGUID.CompareTo(BLE.BleApi.GUID_KETTLER_Service.ToString()) != 0)
        result = API.BluetoothGATTSetCharacteristicValue(handle, ref dataToWriteChar, data, 0, writeWithResponse ? API.BLUETOOTH_GATT_FLAG_NONE : 0x20);
      else
        result = API.BluetoothGATTSetCharacteristicValue(handle, ref dataToWriteChar, data, 0, 0x01);

      // The result is recorded only if the caller has not since timed out or replaced the pending
      // array, so a newer write stays pending.
      if (dataToWrite == dataInWrite)
      {
        lastWirteResult = result;
        dataToWrite = null;
      }
    }

    /// <summary>
    /// Descriptor arrays keyed by characteristic attribute handle. Init fills them and SetNotifiing
    /// reads them; an entry may be null.
    /// </summary>
    Dictionary<int, API.BTH_LE_GATT_DESCRIPTOR[]> desctiptorsByChar = new Dictionary<int, API.BTH_LE_GATT_DESCRIPTOR[]>();
    /// <summary>
    /// Time of the last successful descriptor setup per characteristic; MakeWritableCheck skips
    /// characteristics set up within the last 30 seconds.
    /// </summary>
    Dictionary<API.BTH_LE_GATT_CHARACTERISTIC, DateTime> charWriteSetup = new Dictionary<API.BTH_LE_GATT_CHARACTERISTIC, DateTime>();

    /// <summary>
    /// Uses the two-call pattern: a query with no buffer must report the ERROR_MORE_DATA HRESULT
    /// with the needed size, then the value is fetched. The first two bytes give the payload length
    /// after a 4-byte prefix. For example, {05,00,00,00,b1..b5} yields 5 bytes. Shorter buffers are
    /// dropped without raising an event.
    /// </summary>
    private void ReadData()
    {
      if (devHandle == null)
        return;
      var handle = devHandle.DangerousGetHandle();

      ushort attributeValueSize = 0;
      byte[] pAttributeValue = null;
      API.BTH_LE_GATT_CHARACTERISTIC ch;
      // Taking dataToRead[0] relies on ConnectionRefresh starting ReadData only when the queue is
      // non-empty.
      lock (dataToRead)
      {
        ch = dataToRead[0];
        dataToRead.RemoveAt(0);
      }
      var result = API.BluetoothGATTGetCharacteristicValue(handle, ref ch, 0, null, out attributeValueSize, API.BLUETOOTH_GATT_FLAG_NONE);
      if (result == API.HRESULT_FROM_WIN32(API.ERROR_MORE_DATA))
      {
        pAttributeValue = new byte[attributeValueSize];
        if (ch.CharacteristicUuid.LongUuid.CompareTo(BLE.BleApi.GUID_CHAR_KETTLER_Session_Key) == 0)
          result = API.BluetoothGATTGetCharacteristicValue(handle, ref ch, attributeValueSize, ref pAttributeValue[0], out attributeValueSize, 0x04);
        else
          result = API.BluetoothGATTGetCharacteristicValue(handle, ref ch, attributeValueSize, ref pAttributeValue[0], out attributeValueSize, API.BLUETOOTH_GATT_FLAG_NONE);
        if (result == API.ERROR_SUCCESS && attributeValueSize >= 4)
        {
          int resultSize = pAttributeValue[0] + pAttributeValue[1] * 0x100;
          if (pAttributeValue.Length >= resultSize + 4)
          {
            var result2 = pAttributeValue.Skip(4).Take(resultSize).ToArray();
            CallEvent(_dataRecieve, this, ch.CharacteristicUuid.LongUuid, result2);
          }
        }
      }
    }

    /// <summary>
    /// Registers a value-changed callback for the characteristic unless one is already recorded for
    /// its attribute handle. It then writes the first descriptor of type 0x02 it can set. The
    /// timestamp is stored only on success, so a failed setup is retried on the next write.
    /// </summary>
    private void MakeWritableCheck(API.BTH_LE_GATT_CHARACTERISTIC chSet, IntPtr tst)
    {
      if (charWriteSetup.ContainsKey(chSet))
      {
        double ts = DateTime.Now.Subtract(charWriteSetup[chSet]).TotalSeconds;
        if (ts < 30 && ts >= 0)
          return;
        else
          charWriteSetup.Remove(chSet);
      }

      API.BLUETOOTH_GATT_VALUE_CHANGED_EVENT_REGISTRATION registrationChk = new API.BLUETOOTH_GATT_VALUE_CHANGED_EVENT_REGISTRATION();
      IntPtr hChk = IntPtr.Zero;
      registrationChk.NumCharacteristics = 1;
      registrationChk.Characteristic = chSet;
      uint hrChk = 0;
      if (!registeredEvents.ContainsKey((int)chSet.AttributeHandle))
      {
        // The context is the characteristic's index in chars, which Callback uses to look up its
        // UUID. If IndexOf finds no match it passes -1, and Callback ignores that.
        hrChk = API.BluetoothGATTRegisterEvent(tst,
                                                  API.BLUETOOTH_GATT_EVENT_TYPE.ValueChangedEvent,
                                                  ref registrationChk,
                                                  cDelegate,
                                                  Array.IndexOf(chars, chSet),
                                                  out hChk,
                                                  API.BLUETOOTH_GATT_FLAG_NONE);
        if (hrChk == API.ERROR_SUCCESS)
          registeredEvents.Add((int)chSet.AttributeHandle, hChk);
      }

      API.BTH_LE_GATT_DESCRIPTOR[] desc = null;
      ushort attributeValueSizeDR = 0;

      hrChk = API.BluetoothGATTGetDescriptors(tst, ref chSet, 0, null, out attributeValueSizeDR, API.BLUETOOTH_GATT_FLAG_NONE);

      // Same size-query-then-fetch pattern as for values; without the ERROR_MORE_DATA reply no
      // descriptor is written.
      if (hrChk == API.HRESULT_FROM_WIN32(API.ERROR_MORE_DATA))
      {
        desc = new API.BTH_LE_GATT_DESCRIPTOR[attributeValueSizeDR];

        hrChk = API.BluetoothGATTGetDescriptors(tst, ref chSet, (ushort)(attributeValueSizeDR), ref desc[0], out attributeValueSizeDR, API.BLUETOOTH_GATT_FLAG_NONE);

        if (hrChk == API.ERROR_SUCCESS)
        {
          hrChk = 0xFFFF;
          foreach (API.BTH_LE_GATT_DESCRIPTOR descritptor in desc)
          {
            if (descritptor.DescriptorType == 0x02)
            {
              var descV = descritptor;
              API.BTH_LE_GATT_DESCRIPTOR_VALUE val = new API.BTH_LE_GATT_DESCRIPTOR_VALUE();
              var szVAL = Marshal.SizeOf(val);
              val.DescriptorType = descV.DescriptorType;
              val.DescriptorUuid = descV.DescriptorUuid;
              val.IsAuxiliariesWritable = 0x01;
              val.IsSubscribeToIndication = 0x01;
              hrChk = API.BluetoothGATTSetDescriptorValue(tst, ref descV, ref val, API.BLUETOOTH_GATT_FLAG_NONE);

              if (hrChk == API.ERROR_SUCCESS)
              {
                charWriteSetup.Add(chSet, DateTime.Now);
                break;
              }

            }
          }
        }
      }

    }
    /// <summary>
    /// The 700-second window is 100 seconds longer than the 600-second re-init interval in
    /// ConnectionRefresh, so a due Init has time to run before this turns false.
    /// </summary>
    public bool IsInited
    {
      get
      {
        if (DateTime.Now.Subtract(lastInitTimeStamp).TotalSeconds > 700)
          return false;
        return true;
      }
    }

    /// <summary>
    /// True if any descriptor write succeeded within 15 seconds. With the 5-second re-subscribe
    /// interval, that is about three rounds.
    /// </summary>
    public bool IsServiceNotifying
    {
      get
      {
        if (DateTime.Now.Subtract(lastNotifySuccessSetTimestamp).TotalSeconds > 15)
          return false;
        return true;
      }
    }

    /// <summary>
    /// DateTime.MinValue makes every elapsed-time check see a huge interval, so the first refreshes
    /// run Init and notification setup.
    /// </summary>
    DateTime lastInitTimeStamp = DateTime.MinValue;
    DateTime lastNotifySetTimestamp = DateTime.MinValue;
    DateTime lastNotifySuccessSetTimestamp = DateTime.MinValue;
    DateTime operationStart = DateTime.MinValue;
    /// <summary>
    /// Clears all registrations and caches first, so a partial run leaves no stale entries. The
    /// handle is reopened only when missing, closed or invalid. Only the first service entry is
    /// used. Any failing call returns before the stamp is set, so Init runs again on a later
    /// refresh.
    /// </summary>
    private void Init()
    {
      UnregisterEvents();
      desctiptorsByChar.Clear();
      charWriteSetup.Clear();
      if (devHandle == null || devHandle.IsClosed || devHandle.IsInvalid)
      {
        if (devHandle != null)
        {
          devHandle.Close();
          devHandle.Dispose();
          devHandle = null;
        }
        devHandle = API.CreateFile(devService.DeviceServicePath, FileAccess.ReadWrite, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero);
      }

      ushort serviceBufferCount = 0;
      var handle = devHandle.DangerousGetHandle();

      if (API.BluetoothGATTGetServices(handle, 0, null, out serviceBufferCount, API.BLUETOOTH_GATT_FLAG_NONE) == API.HRESULT_FROM_WIN32(API.ERROR_MORE_DATA))
      {
        services = new API.BTH_LE_GATT_SERVICE[serviceBufferCount];

        if (API.BluetoothGATTGetServices(handle, (ushort)serviceBufferCount, ref services[0], out serviceBufferCount, API.BLUETOOTH_GATT_FLAG_NONE) != API.ERROR_SUCCESS)
          return;

      }
      else
        return;

      ushort characteristicbufferCount = 0;

      if (API.BluetoothGATTGetCharacteristics(handle, ref services[0], 0, null, out characteristicbufferCount, API.BLUETOOTH_GATT_FLAG_NONE) == API.HRESULT_FROM_WIN32(API.ERROR_MORE_DATA))
      {
        chars = new API.BTH_LE_GATT_CHARACTERISTIC[characteristicbufferCount];
        var HR = API.BluetoothGATTGetCharacteristics(handle, ref services[0], (ushort)characteristicbufferCount, ref chars[0], out characteristicbufferCount, API.BLUETOOTH_GATT_FLAG_NONE);
        if (HR != API.ERROR_SUCCESS)
          return;

        for (int i = 0; i < chars.Length; i++)
        {
          API.BTH_LE_GATT_CHARACTERISTIC ch = chars[i];
          API.BTH_LE_GATT_DESCRIPTOR[] desc = null;

          if (ch.IsNotifiable != 0 || ch.CharacteristicUuid.LongUuid.CompareTo(BleApi.GUID_CHAR_KICKER) == 0)
          {
            API.BLUETOOTH_GATT_VALUE_CHANGED_EVENT_REGISTRATION registration = new API.BLUETOOTH_GATT_VALUE_CHANGED_EVENT_REGISTRATION();
            registration.NumCharacteristics = 1;
            registration.Characteristic = ch;

            // Registration context i lets Callback map the event back to chars[i]. A successful
            // registration overwrites any handle kept for the same attribute handle.
            var HRR = API.BluetoothGATTRegisterEvent(handle,
                                                  API.BLUETOOTH_GATT_EVENT_TYPE.ValueChangedEvent,
                                                  ref registration,
                                                  cDelegate,
                                                  i,
                                                  out pEvent,
                                                  API.BLUETOOTH_GATT_FLAG_NONE);
            if (HRR == API.ERROR_SUCCESS)
              registeredEvents[(int)ch.AttributeHandle] = pEvent;

            ushort attributeValueSizeD = 0;

            if (API.BluetoothGATTGetDescriptors(handle, ref ch, 0, null, out attributeValueSizeD, API.BLUETOOTH_GATT_FLAG_NONE) == API.HRESULT_FROM_WIN32(API.ERROR_MORE_DATA))
            {
              desc = new API.BTH_LE_GATT_DESCRIPTOR[attributeValueSizeD];

              var HRD = API.BluetoothGATTGetDescriptors(handle, ref ch, (ushort)attributeValueSizeD, ref desc[0], out attributeValueSizeD, API.BLUETOOTH_GATT_FLAG_NONE);
              if (HRD != API.ERROR_SUCCESS)
                return;
            }

            // A null entry means the descriptor query did not report data; SetNotifiing skips such
            // characteristics.
            desctiptorsByChar.Add((int)ch.AttributeHandle, desc);
          }
        }
      }
      lastInitTimeStamp = DateTime.Now;
    }

    /// <summary>
    /// Read queue shared by caller threads and the ReadData worker, guarded by locking the list
    /// itself.
    /// </summary>
    List<API.BTH_LE_GATT_CHARACTERISTIC> dataToRead = new List<API.BTH_LE_GATT_CHARACTERISTIC>();

    IntPtr pEvent = IntPtr.Zero;

    /// <summary>
    /// Registration handles keyed by attribute handle. They let MakeWritableCheck avoid registering
    /// twice and let UnregisterEvents release every handle.
    /// </summary>
    Dictionary<int, IntPtr> registeredEvents = new Dictionary<int, IntPtr>();

    private void UnregisterEvents()
    {
      foreach (var ev in registeredEvents.Values)
        API.BluetoothGATTUnregisterEvent(ev, API.BLUETOOTH_GATT_FLAG_NONE);
      registeredEvents.Clear();
    }

    /// <summary>
    /// The delegate is stored in a field so it stays referenced, and is not collected, while native
    /// registrations point to it.
    /// </summary>
    public dravivioDeviceWinBLEServiceController(dravivioDeviceWinBLEService service)
    {
      devService = service;
      cDelegate = Callback;
    }

    /// <summary>
    /// For each characteristic with cached descriptors, except three excluded GUIDs, writes the
    /// first descriptor, asking for notifications when the characteristic is notifiable. The first
    /// time one specific error code comes back, RepairRequired is raised. rePairRequested is never
    /// reset here, so that happens at most once per controller.
    /// </summary>
    protected void SetNotifiing()
    {
      if (chars == null)
        return;

      var handle = devHandle.DangerousGetHandle();

      foreach (API.BTH_LE_GATT_CHARACTERISTIC charSet in chars)
      {
        var chSet = charSet;
        if (!desctiptorsByChar.ContainsKey((int)chSet.AttributeHandle))
          continue;
        if (chSet.CharacteristicUuid.LongUuid.CompareTo(BLE.BleApi.GUID_CHAR_KICKER) == 0)
          continue;
        if (chSet.CharacteristicUuid.LongUuid.CompareTo(BLE.BleApi.GUID_CHAR_KETTLER_Target_Power) == 0)
          continue;
        if (chSet.CharacteristicUuid.LongUuid.CompareTo(BLE.BleApi.GUID_CHAR_POWERBEAM) == 0)
          continue;

        if (desctiptorsByChar[(int)chSet.AttributeHandle] == null)
          continue;
        var subs = desctiptorsByChar[(int)chSet.AttributeHandle][0];
        API.BTH_LE_GATT_DESCRIPTOR_VALUE subscribeValue = new API.BTH_LE_GATT_DESCRIPTOR_VALUE();
        var size = Marshal.SizeOf(subscribeValue);
        subscribeValue.DescriptorType = subs.DescriptorType;
        if (chSet.IsNotifiable == 0x01)
          subscribeValue.IsSubscribeToNotification = 0x01;
        subscribeValue.DescriptorUuid = subs.DescriptorUuid;
        subscribeValue.IsReliableWriteEnabled = 0x01;
        subscribeValue.Format = 0x01;
        var result = API.BluetoothGATTSetDescriptorValue(handle, ref subs, ref subscribeValue, API.BLUETOOTH_GATT_FLAG_NONE);

        if (result == API.ERROR_SUCCESS)
          lastNotifySuccessSetTimestamp = DateTime.Now;
        else
        if (result == 0x80070572 && rePairRequested == false)
        {
          rePairRequested = true;
          CallEvent(_RepairRequired, this);
        }
      }

      lastNotifySetTimestamp = DateTime.Now;

    }

    /// <summary>
    /// Handles only event type 0. It copies the reported size plus 4 bytes from the value pointer
    /// and drops the first 4. Empty values, and indexes outside chars (including -1), are ignored.
    /// </summary>
    private void Callback(int eventType, IntPtr eventOutPar, IntPtr context)
    {
      if (eventType != 0) //ValueChangedEvent
        return;

      var tstRes = (API.BLUETOOTH_GATT_VALUE_CHANGED_EVENT)Marshal.PtrToStructure(eventOutPar, typeof(API.BLUETOOTH_GATT_VALUE_CHANGED_EVENT));
      byte[] newValue = new byte[tstRes.CharacteristicValueDataSize + 4];
      Marshal.Copy(tstRes.CharacteristicValue, newValue, 0, newValue.Length);

      var data = new byte[newValue.Length - 4];
      for (var i = 0; i < data.Length; i++)
        data[i] = newValue[i + 4];

      if (data.Length == 0)
        return;

      var charIndex = context.ToInt32();

      if (chars.Length <= charIndex || charIndex < 0)
        return;

      CallEvent(_dataRecieve, this, chars[charIndex].CharacteristicUuid.LongUuid, data);
    }

    #region dispose_finalize_pattern

    /// <summary>
    /// The handle is detached under its lock, so WriteData, ReadData and Init see null.
    /// Unregistering and closing then run on a background task, so Dispose returns without waiting
    /// for them.
    /// </summary>
    public void Dispose()
    {
      if (devHandle == null || devHandle.IsClosed)
      {
        devHandle = null;
        return;
      }

      lock (devHandle)
      {
        devHandleToDispose = devHandle;
        devHandle = null;
      }

      if (devHandleToDispose != null)
      {
        new Task(() =>
        {
          UnregisterEvents();

          devHandleToDispose.Close();
          devHandleToDispose.Dispose();
          devHandleToDispose = null;
        }).Start();
      }
    }

    #endregion

    /// <summary>
    /// The current worker thread; ConnectionRefresh starts a new one only when this is null.
    /// </summary>
    private System.Threading.Thread operation = null;
    private ServiceOprationType operationType;

    protected API.CallbackFunc cDelegate;

    private SafeFileHandle devHandle = null, devHandleToDispose = null;

    private dravivioDeviceWinBLEService devService;



    private API.BTH_LE_GATT_SERVICE[] services;
    protected API.BTH_LE_GATT_CHARACTERISTIC[] chars;
    private API.BTH_LE_GATT_CHARACTERISTIC dataToWriteChar;
    /// <summary>
    /// Non-null means a write is pending. dataInWrite is the array the running worker took, and
    /// comparing the two tells whether the pending write was replaced.
    /// </summary>
    private byte[] dataToWrite = null;
    private bool writeWithResponse = false;
    private uint lastWirteResult = 0;
    private byte[] dataInWrite = null;

    /// <summary>
    /// Set once the repair event has fired, to stop it being raised on every notification round.
    /// </summary>
    private bool rePairRequested = false;
  }
}
