/*
 * Controls a Cyclus2 trainer over an IP connection using space-terminated text commands. DoRoutine
 * runs a two-phase state machine. While Connecting it steps through a handshake (slave mode,
 * version check, control, data mode, cycle set, display text, user, rings, cassette, load mode).
 * Once Connected it repeatedly sends slope or power load values. Each send sets waitResponse, and
 * DataRecieve advances subState when an "ok" or version reply arrives. Either reply or a
 * one-second timeout lets the next step go out. DataRecieve also parses telemetry lines into
 * recorded values and the selected gear, and turns key reports into remote-control events.
 */
using alroVel.Device.Command;
using alroVel.Device.Trainer;
using alroVel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using alroVel.User;
using alroVel.User.Bike;
using System.Reflection;
using System.Globalization;

namespace alroVel.Device.IP.Cyclus2
{
    public class dravivioDeviceCyclus2 : dravivioDeviceIP, dravivioIDeviceRemoteControl,dravivioIDeviceTrainingController
    {
        /// <summary>
        /// Fixed TCP port returned by GetPort.
        /// </summary>
        private const int CYCLUS2_PORT = 25000;
        /// <summary>
        /// Compared part by part against the version the device reports. A device version below
        /// this marks the device as old firmware.
        /// </summary>
        public const string MINIMUM_FIRMWARE = "4.2.4262.17043";
        protected dravivioWeakEvent<RemoteControlAction> _onRemoteControlAction;
        public event RemoteControlAction onRemoteControlAction
        {
            add { _onRemoteControlAction += value; }
            remove { _onRemoteControlAction -= value; }
        }

        /// <summary>
        /// Real trainer settings copied from the device info on every tick and sent in the
        /// cycle-set message.
        /// </summary>
        private dravivioCyclus2RealSet realset = new dravivioCyclus2RealSet();
        /// <summary>
        /// Handshake state of this class. It is separate from the base ConnectionStatus, which the
        /// Send methods check before writing anything.
        /// </summary>
        private dravivioDeviceConnectionStatus internalStatus = dravivioDeviceConnectionStatus.Disconnected;
        private DateTime waitResponseStart = DateTime.MinValue;

        private dravivioUser lastUser = null;
        private dravivioBike lastBike = null;
        /// <summary>
        /// Step index within the current internalStatus phase. It is incremented by
        /// acknowledgements, by skipped steps, or set directly.
        /// </summary>
        private int subState = 0;
        /// <summary>
        /// Identifies the last message sent: 0 plain command, 1 user data, 2 rings, 3 cassette, 4
        /// cycle set, 5 version request. It decides what an "ok" does.
        /// </summary>
        private int pacType = 0;
        /// <summary>
        /// True while a reply is awaited. DoRoutine sends nothing in that state until the reply
        /// arrives or one second passes.
        /// </summary>
        private bool waitResponse = false;
        private bool oldFirmware = false;
        private string firwareVersion = null;

        private bool paused = false;
        /// <summary>
        /// Set when pause state changes, so the next Connected tick sends ctrl=2 or ctrl=1 once.
        /// </summary>
        private bool setPause = false;

        /// <summary>
        /// Target slope as a fraction; a SetSlope parameter of 5 is stored as 0.05.
        /// </summary>
        private float resistanceSlope = 0;
        private DateTime lastSlopeChange = DateTime.MinValue;
        /// <summary>
        /// Slope actually sent, which moves toward resistanceSlope in steps of 0.01.
        /// </summary>
        private float lastSlopeSet = 0;

        private double devDistNow = 0;

        protected dravivioDeviceTrainerControlMode resistanceMode;

        public dravivioDeviceCyclus2(dravivioDeviceInfoCyclus2 devInfo)
            : base(devInfo)
        {

        }
        /// <summary>
        /// Clearing waitResponse and its start time lets the next tick send the pause command
        /// without waiting.
        /// </summary>
        private void Pause()
        {
            if (paused)
            {
                return;
            }
            setPause = true;
            paused = true;
            waitResponse = false;
            waitResponseStart = DateTime.MinValue;
        }
        private void Resume()
        {
            if (!paused)
            {
                return;
            }
            setPause = true;
            paused = false;
            waitResponse = false;
            waitResponseStart = DateTime.MinValue;
        }
        public string TrainingDisplayText { get; set; }
        /// <summary>
        /// Sends the bike geometry together with the real trainer settings. Without a bike the step
        /// is skipped by advancing subState.
        /// </summary>
        private void SendCycleSet()
        {
            if (ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
            {
                return;
            }

            if (lastBike == null)
            {
                subState++;
                return;
            }

            List<int> rear = new List<int>();
            foreach (var gear in lastBike.Gears)
            {
                if (!rear.Contains(gear.RearCount))
                {
                    rear.Add(gear.RearCount);
                }
            }

            List<int> front = new List<int>();
            foreach (var gear in lastBike.Gears)
            {
                if (!front.Contains(gear.FrontCount))
                {
                    front.Add(gear.FrontCount);
                }
            }

            // After reversing, the last element is the first distinct count met in Gears order.
            // For example, fronts met as 34, 50 give [50, 34], and 34 is sent.
            front.Reverse();
            rear.Reverse();

            // An empty gear list falls back to 44 front and 12 rear.
            if (front.Count == 0)
            {
                front.Add(44);
            }
            if (rear.Count == 0)
            {
                rear.Add(12);
            }

            waitResponse = true;
            waitResponseStart = DateTime.Now;
            pacType = 4;
            // Field order on the wire: perimeter, crank, weight, real front, real rear, then the
            // bike's front and rear counts chosen above.
            WriteData(string.Format(CultureInfo.InvariantCulture,
                "cycle1=0,{0:0.000},{4:0.0000},{1:0},{5},{6},{2},{3} " + Environment.NewLine
                , lastBike.Perimeter, lastBike.Weight,
                front[front.Count - 1], rear[rear.Count - 1]
                , realset.Crank, realset.FrontCount, realset.RearCount));
        }
        public string ResistanceText { get; set; }
        /// <summary>
        /// Each supported command is finished immediately. Set commands only store the value, and
        /// DoRoutine sends it on later ticks. A null parameter returns false without finishing the
        /// command.
        /// </summary>
        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
            {
                return false;
            }
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SupportGearing:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<bool>(true, true));
                    break;
                case dravivioDeviceCommandType.SetPower:
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }
                    if (resistancePower != (int)cmd.Parameter)
                    {
                        resistancePower = (int)cmd.Parameter;
                    }
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.SetSlope:
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }
                    // The parameter is divided by 100, so 5 becomes 0.05. DoRoutine later
                    // multiplies by 100 again when it formats the load command.
                    resistanceSlope = (float)cmd.Parameter / 100f;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.GetResistanceControlType:
                    {
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, resistanceMode));
                    }
                    break;
                case dravivioDeviceCommandType.SetResistanceControlType:
                    {
                        if (cmd.Parameter == null)
                        {
                            return false;
                        }
                        // A mode change restarts the handshake from step 0 so that step 9 selects
                        // the load type for the new mode.
                        if (resistanceMode != (dravivioDeviceTrainerControlMode)cmd.Parameter)
                        {
                            waitResponse = false;
                            resistanceMode = (dravivioDeviceTrainerControlMode)cmd.Parameter;
                            waitResponseStart = DateTime.MinValue;
                            SendData("ctrl=0 ");
                            internalStatus = dravivioDeviceConnectionStatus.Connecting;
                            subState = 0;
                        }
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    }
                    break;
                default:
                    break;
            }
            return true;
        }
        /// <summary>
        /// Sends the user's names, birth date and weight; the remaining fields are fixed values.
        /// Without a user the step is skipped.
        /// </summary>
        private void SendUserData()
        {
            if (ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
            {
                return;
            }

            if (lastUser == null)
            {
                subState++;
                return;
            }

            waitResponse = true;
            waitResponseStart = DateTime.Now;
            pacType = 1;
            WriteData(string.Format(CultureInfo.InvariantCulture, "user1=0,{0},{1},{2:dd.MM.yyyy},1,{3},1.805,0.44,0.715 " + Environment.NewLine, lastUser.FirstName, lastUser.LastName, lastUser.BirthDate, lastUser.Weight));
        }

        /// <summary>
        /// Sets pacType to 0, so the "ok" that follows only advances subState. Nothing is written
        /// unless the base connection reports Connected.
        /// </summary>
        private void SendData(string data)
        {
            if (ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
            {
                return;
            }

            pacType = 0;

            waitResponse = true;
            waitResponseStart = DateTime.Now;
            WriteData(data + Environment.NewLine);
        }

        /// <summary>
        /// Sends distinct chainring counts in the order they first appear in Gears, for example
        /// "rings=50,34 ".
        /// </summary>
        private void SendBikeRings()
        {
            if (ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
            {
                return;
            }

            if (lastBike == null)
            {
                subState++;
                return;
            }

            List<int> rings = new List<int>();
            foreach (var gear in lastBike.Gears)
            {
                if (!rings.Contains(gear.FrontCount))
                {
                    rings.Add(gear.FrontCount);
                }
            }
            string str = "";
            foreach (var r in rings)
            {
                str += r + ",";
            }
            // Removes the trailing comma. If Gears is empty, there are no rings to send and the
            // step is skipped.
            if (str.Length == 0)
            {
                subState++;
                return;
            }
            str = str.Substring(0, str.Length - 1);

            waitResponse = true;
            waitResponseStart = DateTime.Now;
            pacType = 2;

            WriteData("rings=" + str + " " + Environment.NewLine);
        }

        /// <summary>
        /// Unlike the rings, the distinct cog counts are sent in reverse order of first appearance.
        /// Cogs met as 11, 28 are sent as "cassette=28,11 ".
        /// </summary>
        private void SendBikeCassette()
        {
            if (ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
            {
                return;
            }

            if (lastBike == null)
            {
                subState++;
                return;
            }

            List<int> cassette = new List<int>();
            foreach (var gear in lastBike.Gears)
            {
                if (!cassette.Contains(gear.RearCount))
                {
                    cassette.Add(gear.RearCount);
                }
            }
            cassette.Reverse();
            string str = "";
            foreach (var r in cassette)
            {
                str += r + ",";
            }
            // Skips the step on an empty gear list in the same way as SendBikeRings.
            if (str.Length == 0)
            {
                subState++;
                return;
            }
            str = str.Substring(0, str.Length - 1);

            waitResponse = true;
            waitResponseStart = DateTime.Now;
            pacType = 3;

            WriteData("cassette=" + str + " " + Environment.NewLine);
        }
        /// <summary>
        /// The "ok" for pacType 5 does not advance the handshake. Only the "vers:" reply parsed in
        /// DataRecieve moves subState on.
        /// </summary>
        private void SendVersionRequest()
        {
            if (ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
            {
                return;
            }

            pacType = 5;

            waitResponse = true;
            waitResponseStart = DateTime.Now;
            WriteData("vers? " + Environment.NewLine);
        }
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());
        private int resistancePower = 100;
        /// <summary>
        /// Copies the real trainer values from the device info and picks up the user and bike from
        /// a user-defined environment. When the bike changes, its gear list is rebuilt in place as
        /// every pairing of its distinct front and rear counts. For example, gears (50,11) and
        /// (34,28) become (50,11), (50,28), (34,11), (34,28), and the first becomes selected.
        /// </summary>
        private void CheckSettings()
        {
            if (settings == null)
            {
                return;
            }
            dravivioDeviceInfoCyclus2 di = (dravivioDeviceInfoCyclus2)DeviceInfo;
            realset.Crank = di.Crank;
            realset.FrontCount = di.RealFrontCount;
            realset.RearCount = di.RealRearCount;

            dravivioDeviceUserDefinedEnvironment udr = settings as dravivioDeviceUserDefinedEnvironment;
            if (udr == null)
            {
                return;
            }
            if (lastUser != udr.User)
            {
                lastUser = udr.User;
            }
            if (lastBike != udr.Bike)
            {
                lastBike = udr.Bike;

                List<int> rear = new List<int>();
                foreach (var gear in lastBike.Gears)
                {
                    if (!rear.Contains(gear.RearCount))
                    {
                        rear.Add(gear.RearCount);
                    }
                }

                List<int> front = new List<int>();
                foreach (var gear in lastBike.Gears)
                {
                    if (!front.Contains(gear.FrontCount))
                    {
                        front.Add(gear.FrontCount);
                    }
                }

                var rearP = rear.ToArray();
                var frontP = front.ToArray();

                lastBike.Gears.Clear();
                foreach (var f in frontP)
                {
                    foreach (var r in rearP)
                    {
                        lastBike.Gears.Add(new dravivioGear(f, r));
                    }
                }
                // A bike with no gears keeps no selected gear.
                if (lastBike.Gears.Count > 0)
                    lastBike.Gears.SelectedGear = lastBike.Gears[0];
            }
        }
        /// <summary>
        /// Turns device control off and waits 100 ms, but only after the handshake has completed.
        /// </summary>
        protected override void CloseConnectionWithDevice()
        {
            if (internalStatus != dravivioDeviceConnectionStatus.Connected)
            {
                return;
            }
            SendData("ctrl=0 ");
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Called periodically. It first refreshes settings, then honours the reply wait and a
        /// minimum gap, and only then sends at most the message or messages for the current step.
        /// </summary>
        protected override void DoRoutine()
        {
            CheckSettings();
            if (waitResponse)
            {
                TimeSpan ts = DateTime.Now.Subtract(waitResponseStart);
                // A wait older than one second is dropped and the next tick sends again. A
                // negative span, which can happen if the clock moves back, also ends the wait.
                if(ts.TotalSeconds > 1 || ts.TotalSeconds < 0)
                {
                    waitResponse = false;
                }
                return;
            }
            else
            {
                TimeSpan ts = DateTime.Now.Subtract(waitResponseStart);
                // Enforces at least 250 ms between the last send and the next one. After Pause,
                // Resume or a restart the start time is MinValue, so the next tick sends at once.
                if (ts.TotalMilliseconds < 250 && ts.TotalMilliseconds >= 0)
                {
                    return;
                }
            }

            lock (this)
            {
                // While Connecting, each step runs again on every tick until its reply advances
                // subState, or until the one-second timeout lets it be sent again.
                switch (internalStatus)
                {
                    case dravivioDeviceConnectionStatus.Connecting:
                        {
                            switch (subState)
                            {
                                case 0:
                                    SendData("slave=6 ");
                                    break;
                                case 1:
                                    SendVersionRequest();
                                    break;
                                case 2:
                                    SendData("ctrl=0 ");
                                    break;
                                case 3:
                                    SendData("data=5 ");
                                    break;
                                case 4:
                                    SendCycleSet();
                                    break;
                                case 5:
                                    SendData(string.Format("text={0} ", TrainingDisplayText));
                                    break;
                                case 6:
                                    SendUserData();
                                    break;
                                case 7:
                                    SendBikeRings();
                                    break;
                                case 8:
                                    SendBikeCassette();
                                    break;
                                case 9:
                                    if (resistanceMode == dravivioDeviceTrainerControlMode.SlopeControl)
                                    {
                                        SendData("load=6,0 ");
                                    }
                                    else
                                    {
                                        SendData("load=5,0 ");
                                    }
                                    break;
                                case 10:
                                    // Handshake finished. Step 0 of the Connected phase starts on
                                    // the next tick.
                                    internalStatus = dravivioDeviceConnectionStatus.Connected;
                                    subState = 0;
                                    break;
                                default:

                                    break;
                            }
                        }
                        break;
                    case dravivioDeviceConnectionStatus.Connected:
                        {
                            // With old firmware, or after EndTraining, the trainer is only kept
                            // out of control mode, and ctrl=0 is re-sent on every eligible tick.
                            if (oldFirmware || !trainingRunning)
                            {
                                SendData("ctrl=0 ");
                                return;
                            }
                            if (resistanceMode == dravivioDeviceTrainerControlMode.SlopeControl)
                            {
                                switch (subState)
                                {
                                    // Step 0 selects the data mode and waits for both bike and
                                    // user, step 1 sends the pause or run state, and the default
                                    // step sends the load each tick while staying at 2.
                                    case 0:
                                        if (lastBike == null || lastUser == null)
                                        {
                                            return;
                                        }
                                        SendData("data=7 ");
                                        break;
                                    case 1:
                                        if (paused)
                                        {
                                            SendData("ctrl=2 ");
                                            setPause = false;
                                        }
                                        else
                                        {
                                            SendData("ctrl=1 ");
                                        }
                                        break;
                                    default:
                                        {
                                            if (setPause)
                                            {
                                                if (paused)
                                                {
                                                    SendData("ctrl=2 ");
                                                }
                                                else
                                                {
                                                    SendData("ctrl=1 ");
                                                }
                                                setPause = false;
                                            }
                                            // If the clock moved back, the timestamp is reset and
                                            // this tick makes no slope change.
                                            TimeSpan tspanC = DateTime.Now.Subtract(lastSlopeChange);
                                            if (tspanC.TotalSeconds < 0)
                                            {
                                                lastSlopeChange = DateTime.Now;
                                            }
                                            // At most one 0.01 step every half second. For
                                            // example, going from 0 to 0.05 takes five steps,
                                            // about 2.5 s, and the final snap copies the exact
                                            // target once it is within 0.01.
                                            if (tspanC.TotalSeconds > 0.5)
                                            {
                                                if (resistanceSlope > lastSlopeSet + 0.01f)
                                                {
                                                    lastSlopeSet += 0.01f;
                                                }
                                                else if (resistanceSlope < lastSlopeSet - 0.01f)
                                                {
                                                    lastSlopeSet -= 0.01f;
                                                }
                                                else
                                                {
                                                    lastSlopeSet = resistanceSlope;
                                                }
                                                lastSlopeChange = DateTime.Now;
                                            }
                                            // Sent as a percentage with two decimals. A slope of
                                            // 0.03 is sent as "load=6,3.00 ".
                                            SendData(string.Format(CultureInfo.InvariantCulture, "load=6,{0:0.00} ", lastSlopeSet * 100));
                                            // Holding subState at 2 keeps later ticks in the
                                            // default branch, even after "ok" increments it.
                                            subState = 2;
                                        }
                                        break;
                                }
                            }
                            else if (resistanceMode == dravivioDeviceTrainerControlMode.PowerControl)
                            {
                                // Same steps as slope mode, except that step 0 needs only a user
                                // and the load value is the power setting, sent as a whole number.
                                switch (subState)
                                {
                                    case 0:
                                        if (lastUser == null)
                                        {
                                            return;
                                        }
                                        SendData("data=7 ");
                                        break;
                                    case 1:
                                        if (paused)
                                        {
                                            SendData("ctrl=2 ");
                                            setPause = false;
                                        }
                                        else
                                        {
                                            SendData("ctrl=1 ");
                                        }
                                        break;
                                    default:
                                        {
                                            if (setPause)
                                            {
                                                if (paused)
                                                {
                                                    SendData("ctrl=2 ");
                                                }
                                                else
                                                {
                                                    SendData("ctrl=1 ");
                                                }
                                                setPause = false;
                                            }
                                            SendData(string.Format(CultureInfo.InvariantCulture, "load=5,{0:0} ", resistancePower));
                                            subState = 2;
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        protected override void SetSupportedCommands()
        {
            supportedCommands = new dravivioDeviceCommandType[]{
                dravivioDeviceCommandType.SetPower,
                dravivioDeviceCommandType.SetSlope,
                dravivioDeviceCommandType.GetResistanceControlType,
                dravivioDeviceCommandType.SetResistanceControlType,
                dravivioDeviceCommandType.SupportGearing
            };
        }
        /// <summary>
        /// Handles one received line under the same lock as DoRoutine. The text is lowercased
        /// first, so all matching below uses lowercase keywords. A key report does not end
        /// processing, but the other branches, telemetry, version and "ok", return after handling.
        /// </summary>
        protected override void DataRecieve(string data)
        {
            lock (this)
            {
                data = data.ToLower();
                System.Console.Out.WriteLine(data.Trim());
                if (data.Contains("key"))
                {
                    string sd = data.Substring(data.IndexOf("key"));
                    int key;
                    // The two characters at offset 8 after "key" are parsed as a decimal number.
                    // The hex case labels therefore match their decimal text; for example, 0x25
                    // matches "37". Text that is too short throws and is not caught here.
                    if (int.TryParse(sd.Substring(8, 2), out key))
                    {
                        switch (key)
                        {
                            case 0x25:
                                CallEvent(_onRemoteControlAction, this, RemoteControlActionType.CyclusLeft);
                                break;
                            case 0x26:
                                CallEvent(_onRemoteControlAction, this, RemoteControlActionType.CyclusGearUp);
                                break;
                            case 0x27:
                                CallEvent(_onRemoteControlAction, this, RemoteControlActionType.CyclusRight);
                                break;
                            case 0x22:
                            case 0x28:
                                CallEvent(_onRemoteControlAction, this, RemoteControlActionType.CyclusGearDown);
                                break;
                            case 0x21:
                                CallEvent(_onRemoteControlAction, this, RemoteControlActionType.CyclusGearUp);
                                break;
                            case 0x1b:
                                CallEvent(_onRemoteControlAction, this, RemoteControlActionType.CyclusESC);
                                break;
                            case 0x0d:
                                CallEvent(_onRemoteControlAction, this, RemoteControlActionType.CyclusOK);
                                break;
                        }
                    }
                }

                if (data.Contains("\r"))
                {
                    // Everything from the first carriage return on is dropped before the remaining
                    // branches look at the line.
                    data = data.Substring(0, data.IndexOf("\r"));
                }
                if (data.Contains("data"))
                {
                    try
                    {
                        string[] ss = data.Split(new char[] { ',' });
                        // Only lines with exactly 15 comma-separated fields count as telemetry.
                        // Parse errors are logged and the line is discarded.
                        if (ss.Length != 15)
                        {
                            return;
                        }
                        int front = int.Parse(ss[13]);
                        int rear = int.Parse(ss[14]);
                        devDistNow = double.Parse(ss[2], CultureInfo.InvariantCulture);
                        RecordValue(dravivioAttribute.Cadence, float.Parse(ss[5], CultureInfo.InvariantCulture), ReaderSource.Cyclus2);
                        RecordValue(dravivioAttribute.HeartRate, float.Parse(ss[6], CultureInfo.InvariantCulture), ReaderSource.Cyclus2);
                        // The device value is divided by 3.6 before recording; for example, 36 is
                        // recorded as 10.
                        RecordValue(dravivioAttribute.Speed, float.Parse(ss[7], CultureInfo.InvariantCulture) / 3.6f, ReaderSource.Cyclus2);
                        RecordValue(dravivioAttribute.Power, float.Parse(ss[10], CultureInfo.InvariantCulture), ReaderSource.Cyclus2);
                        // Selects the gear matching the reported front and rear counts. If no gear
                        // matches, the selection is unchanged.
                        if (lastBike != null)
                        {
                            foreach (var gear in lastBike.Gears)
                            {
                                if (gear.FrontCount == front && gear.RearCount == rear)
                                {
                                    lastBike.Gears.SelectedGear = gear;
                                    break;
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        log.Error("Cyclus2 parsing data error", ex);
                    }

                    return;
                }
                // The text after "version" in the first dot-separated part becomes the major
                // number. The assembled string is kept in firwareVersion.
                if (data.Contains("vers:"))
                {
                    waitResponse = false;
                    string[] vs = data.Split(new char[] { '.' });
                    vs[0] = vs[0].Substring(vs[0].IndexOf("version") + 7).Trim();
                    string[] address = MINIMUM_FIRMWARE.Split(new char[]{'.'}); 
                    firwareVersion = "";
                    foreach (var f in vs)
                    {
                        firwareVersion +=  f + ".";
                    }
                    firwareVersion = firwareVersion.Substring(0,firwareVersion.Length-1);
                    // A version with a different number of parts, or with any part that is not
                    // numeric, is treated as old firmware. The handshake then jumps straight to
                    // Connected and skips the remaining setup steps.
                    if (vs.Length != address.Length)
                    {
                        oldFirmware = true;
                        internalStatus = dravivioDeviceConnectionStatus.Connected;
                        subState = 0;
                        return;
                    }
                    for (int i = 0; i < address.Length; i++)
                    {
                        int a1 = 0, a2 = 0;
                        if (!int.TryParse(vs[i], out a1))
                        {
                            oldFirmware = true;
                            internalStatus = dravivioDeviceConnectionStatus.Connected;
                            subState = 0;
                            return;
                        }
                        if (!int.TryParse(address[i], out a2))
                        {
                            oldFirmware = true;
                            internalStatus = dravivioDeviceConnectionStatus.Connected;
                            subState = 0;
                            return;
                        }
                        if (a1 < a2)
                        {
                            oldFirmware = true;
                            internalStatus = dravivioDeviceConnectionStatus.Connected;
                            subState = 0;
                            return;
                        }
                        if (a1 > a2)
                        {
                            break;
                        }
                    }
                    subState++;
                    return;
                }
                // An "ok" counts only while a reply is awaited; unexpected ones are ignored.
                if (data.Contains("ok"))
                {
                    if (!waitResponse)
                    {
                        return;
                    }
                    waitResponse = false;
                    switch (internalStatus)
                    {
                        case dravivioDeviceConnectionStatus.Connecting:
                            switch (pacType)
                            {
                                case 0:

                                    break;
                                case 1:

                                    break;
                                case 2:

                                    break;
                                case 3:

                                    break;
                                case 4:
                                    realset.SetAsConfigurated();
                                    break;
                                // The version request is acknowledged only by its "vers:" reply,
                                // so this "ok" does not advance subState.
                                case 5:
                                    return;
                            }
                            subState++;
                            break;
                        case dravivioDeviceConnectionStatus.Connected:
                            switch (pacType)
                            {
                                case 0:

                                    break;
                                case 1:

                                    break;
                                case 2:

                                    break;
                                case 3:

                                    break;
                                case 4:
                                    realset.SetAsConfigurated();
                                    break;
                            }
                            subState++;
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Each new connection restarts the handshake at step 0 with no pending wait.
        /// </summary>
        protected override void DeviceConnected()
        {
            internalStatus = dravivioDeviceConnectionStatus.Connecting;
            waitResponse = false;
            waitResponseStart = DateTime.MinValue;
            subState = 0;
        }
        protected override void DeviceDisconnected()
        {
            internalStatus = dravivioDeviceConnectionStatus.Disconnected;
        }
        protected override int GetPort()
        {
            return CYCLUS2_PORT;
        }

        private bool trainingRunning = true;
        /// <summary>
        /// Stops control, resets pause and restarts the full handshake, so user, bike and load mode
        /// are sent again before the Connected steps run.
        /// </summary>
        public void StartTraining()
        {
            waitResponse = false;
            waitResponseStart = DateTime.MinValue;
            SendData("ctrl=0 ");
            internalStatus = dravivioDeviceConnectionStatus.Connecting;
            subState = 0;
            paused = false;
            subState = 0;
            trainingRunning = true;
        }

        public void PauseTraining()
        {
            Pause();
        }

        public void ResumeTraining()
        {
            Resume();
        }

        /// <summary>
        /// The next Connected ticks only send ctrl=0, until StartTraining restarts the handshake.
        /// </summary>
        public void EndTraining()
        {
            subState = 0;
            trainingRunning = false;
        }
        /// <summary>
        /// Distance from field 2 of the most recent telemetry line.
        /// </summary>
        public float Distance
        {
            get { return (float)devDistNow; }
        }

        public bool ControlTrainingDistance
        {
            get { return true; }
        }

        /// <summary>
        /// Last recorded speed, already divided by 3.6 in DataRecieve, or 0 when none is valid.
        /// </summary>
        public float Speed
        {
            get
            {
                dravivioDeviceAttributeValue av = GetCurrectValueByAttribute(dravivioAttribute.Speed);
                if (av != null && av.IsValid)
                {
                    return (float)av.Value;
                }
                return 0;
            }
        }

        public bool ControlTrainingSpeed
        {
            get { return true; }
        }
    }
}
