/*
 * Presents a Bluetooth LE device as a dravivioDevice by keeping one
 * dravivioDeviceWinBLEServiceController per supported service and a dravivioDeviceBLEController
 * for commands. Each Connect call refreshes the device info from the hardware list and disposes
 * controllers for services no longer listed. It then creates missing controllers and calls
 * ConnectionRefresh on each, which advances their background work. Data from any service
 * controller updates lastMessageRecieve, is re-raised through OnBleDataRecieved and is passed to
 * the command controller. Commands write back through WriteData to the matching service
 * controller.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;
using alroVel.Device.PageReader;
using alroVel.Device.ValueReader;
using alroVel.Message;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace alroVel.Device.WinBLE
{
  public class dravivioDeviceWinBle : dravivioDevice, dravivioIBleDevice, dravivioIDevice, dravivioIDeviceValuesProvider
  {
    public event CharacteristicDataEvent OnBleDataRecieved
    {
      add { _OnDataRecieved += value; }
      remove { _OnDataRecieved -= value; }
    }

    private WinBleDeviceRePairStatus _rePairStatus = WinBleDeviceRePairStatus.Normal;
    public WinBleDeviceRePairStatus RePairStatus { get { return _rePairStatus; }set { _rePairStatus = value; OnPropertyChanged("RePairStatus"); } }
    protected dravivioWeakEvent<BLE.CharacteristicDataEvent> _OnDataRecieved = new dravivioWeakEvent<BLE.CharacteristicDataEvent>();

    protected dravivioDeviceBLEController _controller = null;
    /// <summary>
    /// _controller is created in both constructors, so the forwarding setter can assume it exists.
    /// </summary>
    internal override dravivioIDeviceEnvironment Settings { get { return base.Settings; }set { base.Settings = value; _controller.Settings = value; } }

    protected override void SetSupportedCommands()
    {
      if (_controller != null)
        supportedCommands = _controller.GetSupportedCommands();
    }

    /// <summary>
    /// Hands the command controller the WriteData, FinishCommandWithResult and RecordValue
    /// callbacks. Being virtual, a derived class can install another controller.
    /// </summary>
    protected virtual void SetupController()
    {
      _controller = new dravivioDeviceBLEController(WriteData, FinishCommandWithResult, this, RecordValue, null);
    }

    /// <summary>
    /// The base checks run first; a rejected command never reaches the BLE controller.
    /// </summary>
    public override bool StartCommand(dravivioDeviceCommand cmd)
    {
      if (!base.StartCommand(cmd))
        return false;

      return _controller.StartCommand(cmd);
    }

    

    protected Dictionary<dravivioDeviceWinBLEService, dravivioDeviceWinBLEServiceController> serviceControlers = new Dictionary<dravivioDeviceWinBLEService, dravivioDeviceWinBLEServiceController>();

    protected Dictionary<Guid, dravivioDevicePageReader> readers = new Dictionary<Guid, dravivioDevicePageReader>();

    

    public dravivioDeviceWinBle()
      : base()
    {  
      SetupController();
      SetSupportedCommands();
    }

    public override dravivioDeviceMainType MainType { get { return dravivioDeviceMainType.WinBLE; } }


    /// <summary>
    /// wasConnected is read before the controllers are cleared, since status derives from them and
    /// reads Disconnected afterwards. Handlers are detached before Dispose so disposed controllers
    /// raise nothing into this device.
    /// </summary>
    public override void Disconnect()
    {
      Boolean wasConnected = (this.ConnectionStatus == dravivioDeviceConnectionStatus.Connected);
      var controlers = serviceControlers.Values.ToArray();
      serviceControlers.Clear();
      foreach (var ctrl in controlers) {
        ctrl.dataRecieve -= serviceController_dataRecieve;
        ctrl.RepairRequired -= serviceController_RepairRequired;
        ctrl.Dispose();
      }
      base.Disconnect();
      if (wasConnected) {
        OnPropertyChanged("ConnectionStatus");
        CallEvent(_ConnectionStatusChanged, this);
      }
    }

    protected DateTime lastMessageRecieve = DateTime.MinValue;

    public dravivioDeviceWinBle(dravivioDeviceWinBleInfo bleInfo)
      : base()
    {
      if (bleInfo == null)
        throw new InvalidOperationException("cannot create device without info");
      if (bleInfo.DeviceID == null)
        throw new InvalidOperationException("cannot create device without ID");
      
      devInfo = bleInfo;
      SetupController();
      SetSupportedCommands();
    }

    /// <summary>
    /// Looks up fresh info by DeviceID.IDValue and keeps the stored info if none is found.
    /// Snapshots with ToArray because the dictionary changes during the loop.
    /// </summary>
    public override void Connect()
    {
      base.Connect();
      var dv = dravivioDeviceWinBleHWController.Instance.BLEDevices.Where(i => i.DeviceID.IDValue == devInfo.DeviceID.IDValue).FirstOrDefault();
      if (dv != null)
        devInfo = dv;

      var cast = (dravivioDeviceWinBleInfo)(devInfo);
      foreach (var c in serviceControlers.Values.ToArray())
      {
        if (!cast.SupportedServices.Contains(c.Service))
        {
          c.dataRecieve -= serviceController_dataRecieve;
          c.RepairRequired -= serviceController_RepairRequired;
          c.Dispose();
          serviceControlers.Remove(c.Service);
        }
      }
      foreach(var serv in cast.SupportedServices.ToArray())
      {
        if (!serviceControlers.ContainsKey(serv))
        {
          var controller = new dravivioDeviceWinBLEServiceController(serv);
          controller.dataRecieve += serviceController_dataRecieve;
          controller.RepairRequired += serviceController_RepairRequired;
          serviceControlers.Add(serv, controller);              
        }
        serviceControlers[serv].ConnectionRefresh();
      }
    }

    /// <summary>
    /// Only the Normal-to-Required transition publishes the warning, so repeated requests from
    /// several service controllers produce one message.
    /// </summary>
    private void serviceController_RepairRequired(dravivioDeviceWinBLEServiceController value)
    {
      if (_rePairStatus == WinBleDeviceRePairStatus.Normal)
      {
        RePairStatus = WinBleDeviceRePairStatus.Required;
        dravivioApplicationBackend.PublishMessage(alroVelMessage.CreateWithLink(alroVelMessageLevel.Warn, string.Format(alroVel.Properties.Resources.DeviceWinBleNeedRePair, this.ToString()), "http://support.example/ble-winble"));
      }
    }

    /// <summary>
    /// Connected needs an initialised controller and a message within the last 5 seconds. For
    /// example, one initialised controller with data 2 s ago gives Connected, and 7 s ago gives
    /// Connecting. With no initialised controller the status is Disconnected. A non-positive
    /// elapsed time counts as Connecting.
    /// </summary>
    public override dravivioDeviceConnectionStatus ConnectionStatus
    {
      get
      {
        if (serviceControlers.Values.ToArray().Where(obj => obj.IsInited).ToArray().Length > 0)
        {
        double tscon = DateTime.Now.Subtract(lastMessageRecieve).TotalSeconds;
        if (tscon > 0 && tscon < 5)
          return dravivioDeviceConnectionStatus.Connected;
        else
          return dravivioDeviceConnectionStatus.Connecting;
        }
        else
          return dravivioDeviceConnectionStatus.Disconnected;
      }
    }

    /// <summary>
    /// The service is matched by comparing its ServiceGUID string with serviceID.ToString(). The
    /// default wait=true makes BeginWriteData block up to 2 seconds.
    /// </summary>
    protected bool WriteData(Guid serviceID, Guid characteristicID, byte[] data, bool withResponse = false, bool wait = true)
    {
      var srvs = ((dravivioDeviceWinBleInfo)devInfo).SupportedServices.Where(obj => obj.ServiceGUID.CompareTo(serviceID.ToString()) == 0).ToArray();
      if (srvs.Length == 0)
        return false;

      var srv = srvs[0];

      if (!serviceControlers.ContainsKey(srv))
        return false;

      return serviceControlers[srv].BeginWriteData(characteristicID, data, withResponse, wait);
    }

    /// <summary>
    /// Updating lastMessageRecieve first keeps ConnectionStatus current before subscribers and the
    /// command controller react.
    /// </summary>
    protected virtual void serviceController_dataRecieve(dravivioDeviceWinBLEServiceController controller, Guid characteristic, byte[] data)
    {
      lastMessageRecieve = DateTime.Now;
      CallEvent(_OnDataRecieved, this, characteristic, data);
      _controller.RecieveData(characteristic, data);
      return;

    }

    public override string ToString()
    {
      if (devInfo.RepresentedTrainerInfo != null)
        return String.Format("BLE {0} [{1}]", devInfo.RepresentedTrainerInfo.GetFullName(true), ((dravivioDeviceWinBleInfo)devInfo).DeviceName);
      else
        return String.Format("BLE [{0}]", ((dravivioDeviceWinBleInfo)devInfo).DeviceName);
    }
    #region dravivioIBleDevice Members

    /// <summary>
    /// Before a controller's Init fills its characteristics its list is empty, so this returns null
    /// until then.
    /// </summary>
    private dravivioDeviceWinBLEServiceController GetServiceControllerForCharacteristic(Guid characteristic)
    {
      return serviceControlers.Values.FirstOrDefault(s => s.GetCharacteristics().Contains(characteristic));
    }

    public void ReadCharacteristicData(Guid characteristic)
    {
      var serviceController = GetServiceControllerForCharacteristic(characteristic);

      if (serviceController != null)
        serviceController.BeginReadData(characteristic);
    }

    /// <summary>
    /// Queues the write with response requested and returns without waiting; true only means it was
    /// queued.
    /// </summary>
    public bool WriteCharacteristicData(Guid characteristic, byte[] data, bool withResponse = false, bool wait = true)
    {
      var serviceController = GetServiceControllerForCharacteristic(characteristic);

      if (serviceController != null)
        return serviceController.BeginWriteData(characteristic, data, true, false);
      else
        return false;
    }

    public bool SupportCharacterictic(Guid characteristic)
    {
      var serviceController = GetServiceControllerForCharacteristic(characteristic);

      return (serviceController != null);
    }

    /// <summary>
    /// Locks serviceControlers while searching, matching by the same string comparison that
    /// WriteData uses.
    /// </summary>
    public bool SupportService(Guid service)
    {
      lock (serviceControlers)
        return serviceControlers.Values.FirstOrDefault(s => s.Service.ServiceGUID.CompareTo(service.ToString()) == 0) != null;
    }

    #endregion
  }
}
