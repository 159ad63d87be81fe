/*
 * Extends the main manager so that its sub-manager list has the mock manager appended after the
 * base managers.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace alroVel.Device.Mock
{
  /// <summary>
  /// Main manager that also registers a dravivioDeviceMockManager, either created in LoadManagers or set
  /// by XML deserialisation.
  /// </summary>
  public class dravivioDeviceMockMainManager : dravivioDeviceMainManager
  {
    private dravivioDeviceMockManager mockManager;

    public dravivioDeviceMockMainManager()
    {
    }

    public dravivioDeviceMockMainManager(dravivioDeviceMainManagerConfiguration configuration)
        : base(configuration)
    {
    }

    protected override void LoadManagers()
    {
      base.LoadManagers();
      // Assigned directly, without going through the setter's already-set check.
      mockManager = new dravivioDeviceMockManager();
      RegisterManager(mockManager);
    }

    protected override void Initialize()
    {
      // Only forwards to the base.
      base.Initialize();
    }

    [XmlElement]
    public dravivioDeviceMockManager MockManager
    {
      get
      {
        return mockManager;
      }
      set
      {
        // A null value is ignored, and a second non-null assignment throws, so this setter
        // registers at most one manager.
        if (value == null)
        {
          return;
        }
        if (mockManager != null)
        {
          throw new System.InvalidOperationException("cannot reset manager");
        }
        mockManager = value;
        RegisterManager(mockManager);
      }
    }

    public override dravivioDeviceManager[] SubManagers
    {
      get
      {
        List<dravivioDeviceManager> list = new List<dravivioDeviceManager>();
        list.AddRange(base.SubManagers);
        // Left out until LoadManagers or the setter has supplied a manager.
        if (mockManager != null)
        {
          list.Add(mockManager);
        }
        return list.ToArray();
      }
    }
  }
}
