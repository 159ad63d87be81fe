/*
 * Simulates discovery: each scan starts a background task that builds fresh mock device infos,
 * stores them as the scan result, then raises a discovered event per info with 500 ms pauses and
 * finally a finished event. The task fields double as the in-progress flag, and each task clears
 * its field before raising the finished event. Device and trainer scans share one scan result, so
 * a later scan replaces the earlier list. Once Initialized is true, CreateDevice and CreateTrainer
 * only build devices for infos in that latest list.
 */
using alroVel.Device;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using alroVel.Device.Trainer;

namespace alroVel.Device.Mock
{
  [XmlRoot("DeviceManager")]
  public class dravivioDeviceMockManager : dravivioDeviceManager
  {
    private Task taskScanDevices;

    private Task taskScanTrainers;

    /// <summary>
    /// Holds the latest scan's infos; DiscoveredDevices and DiscoveredTrainers both return this
    /// array.
    /// </summary>
    private dravivioDeviceInfo[] scanresult;

    public override dravivioDevice CreateDevice(dravivioDeviceInfo DeviceInfo)
    {
      // Before Initialized is true, infos outside the scan result are still accepted. After that,
      // they yield null.
      if (scanresult == null || !scanresult.Contains(DeviceInfo))
      {
        if (Initialized)
        {
          return null;
        }
      }
      if (!(DeviceInfo is dravivioDeviceMockInfo))
      {
        return null;
      }
      dravivioDevice dravivioDevice = null;

      // An info with no supported attributes becomes a remote control, as with the "Test
      // RemoteControl" entry from ScanForNewDevices. Other infos become simulated sensors.
      if (DeviceInfo.SupportedAttributes.Count == 0)
      {
        dravivioDevice = new dravivioDeviceMockRemoteControl(DeviceInfo);
      }
      else
      {
        dravivioDevice = new dravivioDeviceMock((dravivioDeviceMockInfo)DeviceInfo);
      }
      internalDeviceList.Add(dravivioDevice);
      return dravivioDevice;
    }

    public override dravivioDevice CreateTrainer(dravivioDeviceInfo DeviceInfo)
    {
      if (scanresult == null || !scanresult.Contains(DeviceInfo))
      {
        if (Initialized)
        {
          return null;
        }
      }
      dravivioDeviceMockInfo info = DeviceInfo as dravivioDeviceMockInfo;
      if (info == null)
      {
        return null;
      }
      // Stamps the info with the trainer type from the last ScanForNewTrainers before the device
      // is built. The same type is passed with the added event.
      info.RepresentedTrainerInfo = discoverTrainerType;
      dravivioDevice dravivioDevice = new dravivioDeviceMock((dravivioDeviceMockInfo)DeviceInfo);
      internalDeviceList.Add(dravivioDevice);
      CallEvent(_TrainerAdded, new object[3]
      {
        this,
        dravivioDevice,
        discoverTrainerType
      });
      return dravivioDevice;
    }

    public override bool ScanForNewTrainers(dravivioTrainerType trainerInfo)
    {
      if (ScanInProgress)
      {
        return false;
      }
      // Only the MOCK trainer class is simulated. Other classes return false and start no task.
      if (trainerInfo.TrainerClass == dravivioTrainerTypeClass.MOCK)
      {
        discoverTrainerType = trainerInfo;
        taskScanTrainers = new Task((Action)delegate
        {
          // Trainer infos get power, cadence, speed and balance but no heart rate, and an ID built
          // from the current tick count.
          dravivioDeviceMockInfo dravivioDeviceMockInfo = new dravivioDeviceMockInfo(dravivioDeviceConnectionInterface.WinBLE);
          dravivioDeviceMockInfo.DeviceID = new dravivioDeviceID
          {
            IDValue = "trdev_" + DateTime.Now.Ticks.ToString()
          };
          dravivioDeviceMockInfo.UserDefinedName = "Trainer Simulator";
          dravivioDeviceMockInfo.SupportedAttributes.Add(dravivioAttribute.Power);
          dravivioDeviceMockInfo.SupportedAttributes.Add(dravivioAttribute.Cadence);
          dravivioDeviceMockInfo.SupportedAttributes.Add(dravivioAttribute.Speed);
          dravivioDeviceMockInfo.SupportedAttributes.Add(dravivioAttribute.PowerBalance);
          dravivioDeviceMockInfo.RepresentedTrainerInfo = discoverTrainerType;
          scanresult = new dravivioDeviceInfo[1]
          {
            dravivioDeviceMockInfo
          };
          Thread.Sleep(500);
          CallEvent(_NewTrainerDiscovered, dravivioDeviceMockInfo);
          // Cleared before the finished event, so ScanInProgress is already false inside its
          // handlers.
          taskScanTrainers = null;
          CallEvent(_TrainerDiscoverFinished, this);
        });
        taskScanTrainers.Start();
        return true;
      }
      return false;
    }

    public override bool ScanInProgress
    {
      get
      {
        // True while either scan task is still referenced.
        if (taskScanDevices == null)
        {
          return taskScanTrainers != null;
        }
        return true;
      }
    }

    public override dravivioDeviceInfo[] DiscoveredTrainers
    {
      get
      {
        if (scanresult != null)
        {
          return scanresult;
        }
        return new dravivioDeviceInfo[0];
      }
    }

    public override dravivioDeviceInfo[] DiscoveredDevices
    {
      get
      {
        if (scanresult != null)
        {
          return scanresult;
        }
        return new dravivioDeviceInfo[0];
      }
    }

    public override bool ScanForNewDevices()
    {
      // Unless MockDeviceAsReal is set, device scans return false and start nothing.
      if (!dravivioApplicationBackendConfig.MockDeviceAsReal)
      {
        return false;
      }
      if (ScanInProgress)
      {
        return false;
      }

      taskScanDevices = new Task((Action)delegate
      {
        // Sensor 1 has power, cadence and speed, and sensor 2 has heart rate only. The
        // remote-control info gets no attributes, which is what routes it to
        // dravivioDeviceMockRemoteControl in CreateDevice.
        dravivioDeviceInfo dravivioDeviceMockInfo = new dravivioDeviceMockInfo
        {
          DeviceID = new dravivioDeviceID
          {
            IDValue = "dev1_" + DateTime.Now.Ticks.ToString()
          },
          UserDefinedName = "Test Sensor 1"
        };
        dravivioDeviceMockInfo.SupportedAttributes.Add(dravivioAttribute.Power);
        dravivioDeviceMockInfo.SupportedAttributes.Add(dravivioAttribute.Cadence);
        dravivioDeviceMockInfo.SupportedAttributes.Add(dravivioAttribute.Speed);

        dravivioDeviceInfo dravivioDeviceMockInfo2 = new dravivioDeviceMockInfo
        {
          DeviceID = new dravivioDeviceID
          {
            IDValue = "dev2" + DateTime.Now.Ticks.ToString()
          },
          UserDefinedName = "Test Sensor 2"
        };
        dravivioDeviceMockInfo2.SupportedAttributes.Add(dravivioAttribute.HeartRate);

        dravivioDeviceInfo dravivioDeviceMockInfo3 = new dravivioDeviceMockInfo
        {
          DeviceID = new dravivioDeviceID
          {
            IDValue = "dev3" + DateTime.Now.Ticks.ToString()
          },
          UserDefinedName = "Test RemoteControl",
          IsRemoteControl = true
        };

        // The result is stored before any event, so DiscoveredDevices already lists all three
        // infos when the first discovered event fires. The whole scan takes about 2 s.
        scanresult = new dravivioDeviceInfo[3]
        {
          dravivioDeviceMockInfo,
          dravivioDeviceMockInfo2,
          dravivioDeviceMockInfo3
        };
        Thread.Sleep(500);
        CallEvent(_NewDeviceDiscovered, dravivioDeviceMockInfo);
        Thread.Sleep(500);
        CallEvent(_NewDeviceDiscovered, dravivioDeviceMockInfo2);
        Thread.Sleep(500);
        CallEvent(_NewDeviceDiscovered, dravivioDeviceMockInfo3);
        Thread.Sleep(500);
        taskScanDevices = null;
        CallEvent(_DeviceDiscoverFinished, this);
      });
      taskScanDevices.Start();
      return true;
    }

    public override bool DestroyDevice(dravivioDevice dev)
    {
      // Only removes the device from the manager's list.
      return internalDeviceList.Remove(dev);
    }
  }
}
