/*
 * Simulates a remote control that always reports Connected and, from construction onward, raises a
 * randomly chosen button action every 1.5 s. The info-taking constructor stores the given info as
 * devInfo, while the parameterless one leaves it unset.
 */
using System;
using System.Threading;

namespace alroVel.Device.Mock
{
  class dravivioDeviceMockRemoteControl : dravivioDevice, dravivioIDeviceRemoteControl
  {

    protected dravivioWeakEvent<RemoteControlAction> _onRemoteControlAction;

    public event RemoteControlAction onRemoteControlAction
    {
      add { _onRemoteControlAction += value; }
      remove { _onRemoteControlAction -= value; }
    }
    private Timer tmrClick;

    public override dravivioDeviceConnectionStatus ConnectionStatus
    {
      get
      {
        return dravivioDeviceConnectionStatus.Connected;
      }
    }

    public override void Disconnect()
    {
      base.Disconnect();
    }

    /// <summary>
    /// Default-seeded, unlike dravivioDeviceMock, which seeds from its hash code.
    /// </summary>
    Random random = new Random();

    public dravivioDeviceMockRemoteControl(dravivioDeviceInfo info)
    {
      this.devInfo = info;
      // The due time is 0, so the first click fires right away on a timer thread.
      tmrClick = new Timer(RenderClick, null, 0, 1500);
    }
    public dravivioDeviceMockRemoteControl()
    {
      tmrClick = new Timer(RenderClick, null, 0, 1500);
    }

    protected void RenderClick(object state)
    {
      // Next(0, 5) draws 0 through 4, and each of those values maps to one action below.
      var rndval = random.Next(0, 5);
      switch (rndval)
      {
        case 0: CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Button_Right_Click); break;
        case 1: CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Button_Right_LongClick); break;
        case 2: CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Button_Left_LongClick); break;
        case 3: CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Button_Left_Click); break;
        case 4: CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Button_Middle_Click); break;
        case 5: CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Button_Middle_LongClick); break;
        default: break;
      }
    }

    public override string ToString()
    {
      return "Test RemoteControl";
    }

  }
}
