/*
 * Drives an exercise trainer over a serial or BLE-bridged port by exchanging ASCII command lines.
 * The periodic DoRoutine steps a connection state machine (Connecting, TypeSearching, IdSearching,
 * TypeNameSearching, Connected) by sending a probe for the current state. RecieveData cuts
 * incoming bytes into lines, and PacketInput reads each line according to that same status. Once
 * connected, CyclingRoutine keeps resending the target power set through StartCommand and, on BLE,
 * drives the display and button lights. CyclingInput turns status lines into cadence, heart rate,
 * a smoothed power value and remote-control events. The pacST tick counter and the power fields
 * (resistanceWat, lastSetWat, confirmedWat, waitForWatConfirm) are shared between the sending and
 * receiving paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using alroVel.Device.Command;

namespace alroVel.Device.COM.KETTLER
{
    public class dravivioDeviceComKettler : dravivioDeviceCom,dravivioIDeviceRemoteControl,dravivioIDeviceTrainingController
    {
 
        /// <summary>
        /// Smoothed power that is recorded as the Power attribute. CyclingInput moves it toward
        /// confirmedWat times the cadence factor, limited by the two ramp constants, and starts it
        /// at 25.
        /// </summary>
        private float watEffect = 25;
        /// <summary>
        /// Time of the last smoothing step. MinValue makes the first step use the full capped
        /// interval of one second.
        /// </summary>
        private DateTime watEffectLastCalc = DateTime.MinValue;
        /// <summary>
        /// CR LF terminator. KettlerWrite appends it to every command, and RecieveData splits
        /// replies on it.
        /// </summary>
        private string EndString = Encoding.ASCII.GetString(new byte[] { 13, 10 });
        /// <summary>
        /// Starts at construction time, so CyclingRoutine sends no "CM" right away. A keepalive
        /// "CM" goes out only once more than 30 seconds have passed, or when the clock has gone
        /// backwards.
        /// </summary>
        private DateTime cmLastSend = DateTime.Now;
        /// <summary>
        /// Time of the last DoRoutine tick that ran while not Connected. A tick less than one
        /// second after it is skipped.
        /// </summary>
        private DateTime conenctingSend= DateTime.MinValue;
        /// <summary>
        /// Both ramp rates are multiplied by the elapsed seconds, capped at 1, in the smoothing
        /// step of CyclingInput.
        /// </summary>
        const int WATT_EFFECT_DOWN_SPEED = 50;//in per sec
        const int WATT_EFFECT_UP_SPEED = 40;//in per sec
        /// <summary>
        /// Assigned only together with lastGearDisplay. The 3-second gear display in CyclingRoutine
        /// therefore reads it only after a gear-change event has set it.
        /// </summary>
        private alroVel.User.Bike.dravivioGear gear;
        private DateTime lastGearDisplay = DateTime.MinValue;
        /// <summary>
        /// Last ResistanceText seen on the BLE display path. A difference from the current text
        /// restarts the 2-second timer held in lastDisplayResistanceTimeStamp.
        /// </summary>
        private string lastDisplayResistanceStr = string.Empty;
        private DateTime lastDisplayResistanceTimeStamp = DateTime.MinValue;
        /// <summary>
        /// Last accepted cadence, with values below 10 stored as 0. It feeds the cadence factor for
        /// power smoothing and forces the recorded power to 0 while under 10.
        /// </summary>
        private int lastCadence = 0;
        private string resistanceText;
        /// <summary>
        /// Stays 0 until the BLE display init sequence has run once in CyclingRoutine.
        /// ApplyConnectionStatus sets it to 1 so that a taken-over connection skips the sequence.
        /// </summary>
        private int initCounter = 0;
        /// <summary>
        /// Set after a power command on a serial (non-BLE) trainer and cleared once an echoed power
        /// equals lastSetWat. While it is set, CyclingRoutine repeats the command on every tick and
        /// echoed changes are not turned into button events.
        /// </summary>
        private bool waitForWatConfirm = false;

        /// <summary>
        /// Target power in watts. StartCommand(SetPower) keeps it between 25 and maximWat in steps
        /// of 5.
        /// </summary>
        private int resistanceWat = 25;
        /// <summary>
        /// Power sent in the most recent "PW" command, compared against the echo while
        /// waitForWatConfirm is set.
        /// </summary>
        private int lastSetWat = 25;
        /// <summary>
        /// Upper clamp for SetPower. It is raised to 600 for the two racer model types and to 1000
        /// in BLE mode.
        /// </summary>
        private int maximWat = 400;
        /// <summary>
        /// int.MinValue means the trainer has not yet echoed any power value, so the first echo
        /// is taken as the starting value and replays no button presses.
        /// </summary>
        private int confirmedWat = int.MinValue;


        /// <summary>
        /// Inner handshake state. DoRoutine sends the probe for it, PacketInput advances it from
        /// the replies, and ConnectionStatus maps it onto the public status.
        /// </summary>
        private dravivioDeviceComKettlerConnectionStatus status = dravivioDeviceComKettlerConnectionStatus.Disconnected;

        /// <summary>
        /// Holds received text that has no line terminator yet.
        /// </summary>
        private string commBuffer = "";
        /// <summary>
        /// Time of the last received line. DoRoutine treats more than 5 seconds of silence as a
        /// lost connection.
        /// </summary>
        private DateTime lastInput = DateTime.MinValue;

        /// <summary>
        /// Start of the current Connecting window that DoRoutine measures its CM retries and its
        /// 20-second timeout against.
        /// </summary>
        private DateTime lastConnectAttemp = DateTime.MinValue;

        /// <summary>
        /// Chosen from the model code in TypeSearching. DoRoutine runs CyclingRoutine only for
        /// cycling, and PacketInput passes Connected lines to CyclingInput for cycling and walking.
        /// </summary>
        private dravivioDeviceComKettlerSport sport_type = dravivioDeviceComKettlerSport.cycling;
        /// <summary>
        /// Rolling list of tab-separated fields, trimmed to the newest 100. CyclingInput cuts
        /// records out of it, each ending at a field that contains ':'.
        /// </summary>
        private List<string> tmpStrs = new List<string>();

        /// <summary>
        /// LightOn is the state of the last completed light fade. LightsInProgress is set while a
        /// fade runs, and LightButtons(bool,bool) waits on it before starting another.
        /// </summary>
        private bool LightOn=false;
        private bool LightsInProgress = false;
        /// <summary>
        /// Counts lines containing ACK or RUN while Connecting or Disconnected. The fourth such
        /// line moves to TypeSearching; the lines need not be consecutive.
        /// </summary>
        private int startMsgCounter = 0;
        public dravivioDeviceComKettler()
        {
        }
        public dravivioDeviceComKettler(dravivioDeviceComInfoKettler info)
            : base(info)
        {
        }
        public dravivioDeviceComKettler(dravivioDeviceComInfoKettler info, dravivioSerialPort port)
            : base(info, port)
        {
        }


        /// <summary>
        /// Builds a second instance on another port that shares this device info. It returns null
        /// unless the info has a DeviceID with a non-empty value.
        /// </summary>
        public override dravivioDeviceCom CreateConnectHelperDevice(dravivioSerialPort port)
        {
            if (devInfo != null &&
                 devInfo.DeviceID != null &&
                 !string.IsNullOrEmpty(devInfo.DeviceID.IDValue))
            {
                return new dravivioDeviceComKettler((dravivioDeviceComInfoKettler)devInfo, port);
            }
            return null;
        }

        /// <summary>
        /// Resets the inner status before the base close, so ConnectionStatus cannot still map an
        /// old Connected state.
        /// </summary>
        protected override void ClosePort()
        {
            status = dravivioDeviceComKettlerConnectionStatus.Disconnected;
            base.ClosePort();
        }

        /// <summary>
        /// Selects the handshake method. True means 57600 baud, no "RS", and a jump from Connecting
        /// straight to TypeSearching on serial. False means 9600 baud, "RS" on open, and the CM/ACK
        /// handshake.
        /// </summary>
        private bool ergoNewStateSwitch = false;
        


        /// <summary>
        /// Tick counter for CyclingRoutine. A power check runs when it reaches 10 (serial) or 20
        /// (BLE); otherwise it is incremented. A button press sets it to 5, so on serial the next
        /// check comes on the sixth tick (5→6→7→8→9→10, then check).
        /// </summary>
        private int pacST = 10;
        /// <summary>
        /// Previous digits of the 6-character button line. Events fire only when a digit differs
        /// from its stored value.
        /// </summary>
        int[] gearstate = new int[6];
        /// <summary>
        /// Lookup table indexed by a decimal digit 0–9, giving the value sent to the display for
        /// that digit.
        /// </summary>
        byte[] pattern = new byte[] { 0xEE, 0x82, 0xDC, 0xD6, 0xB2, 0x76, 0x7E, 0xC2, 0xFE, 0xF2 };

        /// <summary>
        /// Returns a factor between 0.5 and 1 by which the confirmed power is scaled for the
        /// smoothed power. Examples: cadence 50 gives (30/60)*0.5+0.5 = 0.75, cadence 95 gives 1,
        /// and cadence 135 gives (25/50)*0.5+0.5 = 0.75.
        /// </summary>
        private float GetCadencePowerPerc(int cad)
        {
            if (cad < 20)
            {
                return 0.5f;
            }
            if (cad < 80)
            {
                return (((float)(cad - 20) / 60f) * 0.5f) + 0.5f;
            }

            // Covers 111 to 159 as a linear drop from 1 toward 0.5. Cadence 80 to 110 inclusive
            // reaches the final return 1.
            if (cad > 110 && cad < 160)
            {
                return (160f - cad) / 50f * 0.5f + 0.5f;
            }

            // Cadences 111–159 have already returned, so only 160 and above reach this branch.
            if (cad > 120)
            {
                return 0.5f;
            }
            return 1;
        }

        /// <summary>
        /// True on a BLE port unless an ERROR reply during the redirect check set bleRedirected.
        /// After that, every BLETrainer branch takes its serial path.
        /// </summary>
        private bool BLETrainer
        {
            get
            {
                return mainPort.BLEMode&&!bleRedirected;
            }
        }
        
        /// <summary>
        /// Periodic tick. It sets its own RoutinePeriod and sends the probe or routine output for
        /// the current status.
        /// </summary>
        protected override void DoRoutine()
        {
            TimeSpan ts = DateTime.Now.Subtract(lastInput);
            // Silence over 20 seconds, or a negative span after a clock change, restarts the
            // count. A dead line therefore triggers the 5-second fallback below again about every
            // 20 seconds instead of on every tick.
            if (ts.TotalSeconds > 20 || ts.TotalSeconds < 0)
            {
                lastInput = DateTime.Now;
                ts = TimeSpan.Zero;
            }
            // While not connected, ticks are throttled to at most one per second, even if
            // RoutinePeriod was shorter from a previous connected phase.
            if (status != dravivioDeviceComKettlerConnectionStatus.Connected)
            {
                var torture = DateTime.Now.Subtract(conenctingSend);
                if (torture.TotalSeconds > 0 && torture.TotalSeconds < 1)
                {
                    return;
                }
                conenctingSend = DateTime.Now;
            }
            // After 5 seconds of silence, Connected falls back to Connecting. The searching states
            // close the port only while ergoNewState is 0, that is, before this instance has
            // completed any handshake.
            if (ts.TotalSeconds > 5)
            {
                switch (status)
                {
                    case dravivioDeviceComKettlerConnectionStatus.Disconnected:
                        break;
                    case dravivioDeviceComKettlerConnectionStatus.Connected:
                        status = dravivioDeviceComKettlerConnectionStatus.Connecting;
                        break;
                    case dravivioDeviceComKettlerConnectionStatus.TypeSearching:
                    case dravivioDeviceComKettlerConnectionStatus.TypeNameSearching:
                    case dravivioDeviceComKettlerConnectionStatus.IdSearching:
                        if (ergoNewState==0)
                        {
                            ClosePort();
                        }
                        
                        break;
                    default:
                        break;
                }
            }
            // Connected BLE ticks every 20, connected serial every 200, and every other state
            // every 1000.
            if (BLETrainer)
            {
                RoutinePeriod = (status == dravivioDeviceComKettlerConnectionStatus.Connected) ? 20 : 1000;
            }
            else
            {
                RoutinePeriod = (status == dravivioDeviceComKettlerConnectionStatus.Connected) ? 200 : 1000;
            }
            
            switch (status)
            {
                default:
                    break;
                case dravivioDeviceComKettlerConnectionStatus.Connecting:
                    {
                        // A serial trainer on the new method skips the CM handshake and asks for
                        // the model at once.
                        if (ergoNewStateSwitch&&!BLETrainer)
                        {
                            status = dravivioDeviceComKettlerConnectionStatus.TypeSearching;
                            return;
                        }
                        // The window restarts when over 30 seconds or negative. The first tick
                        // after a long gap therefore sends nothing. From 2 seconds (BLE, "CM") or
                        // 5 seconds (serial, "CM " with a trailing space), every tick sends CM,
                        // and after 20 seconds the port is closed.
                        TimeSpan ts2 = DateTime.Now.Subtract(lastConnectAttemp);
                        if (ts2.TotalSeconds < 0 || ts2.TotalSeconds > 30)
                        {
                            lastConnectAttemp = DateTime.Now;
                            ts2 = TimeSpan.Zero;
                        }
                        if (ts2.TotalSeconds > 20)
                        {
                            ClosePort();
                            break;
                        }
                        if (BLETrainer)
                        {
                            if (ts2.TotalSeconds > 2)
                            {
                                KettlerWrite("CM");
                                break;
                            }
                        }
                        else if (ts2.TotalSeconds > 5)
                        {
                            KettlerWrite("CM ");
                            break;
                        }
                    }
                    break;
                // Each searching state resends its query on every tick until PacketInput moves on:
                // CA for the model code, ID for the identifier, KI for the name.
                case dravivioDeviceComKettlerConnectionStatus.TypeSearching:
                    KettlerWrite("CA");
                    break;
                case dravivioDeviceComKettlerConnectionStatus.IdSearching:
                    KettlerWrite("ID");
                    break;
                case dravivioDeviceComKettlerConnectionStatus.TypeNameSearching:
                    KettlerWrite("KI");
                    break;


                // Only cycling has periodic output. Running, walking and rowing trainers just
                // receive.
                case dravivioDeviceComKettlerConnectionStatus.Connected:

                    switch (sport_type)
                    {
                        case dravivioDeviceComKettlerSport.running:
                            break;
                        case dravivioDeviceComKettlerSport.walking:
                            break;
                        case dravivioDeviceComKettlerSport.cycling:
                            CyclingRoutine();
                            break;
                        case dravivioDeviceComKettlerSport.rowing:
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// One connected tick for a cycling trainer. It runs the keepalive, the one-time BLE init,
        /// and power resends on a pacST cycle, and on BLE it refreshes the display every fifth
        /// count. The serial path sends ST or ES1 between power checks.
        /// </summary>
        private void CyclingRoutine()
        {
            var tmpST = DateTime.Now.Subtract(cmLastSend).TotalSeconds;
            // The keepalive tick sends only "CM" and returns, so power and display work waits for
            // the next tick.
            if (tmpST < 0 || tmpST > 30)
            {
                KettlerWrite("CM");
                cmLastSend = DateTime.Now;
                return;
            }
            // Runs once per instance on BLE. It sends the fixed init list, then "TILK5" up to
            // "TILK250" in steps of 5 (50 commands with 10 ms sleeps), blocking this tick for
            // roughly half a second.
            if (BLETrainer&&initCounter==0)
            {
                InitialSeqence();
                for (int i = 5; i <= 250; i+=5)
                {
                    KettlerWrite("TILK"+i);
                    System.Threading.Thread.Sleep(10);
                }

                initCounter = 1;
            }
            // While a serial power change is unconfirmed, the command is repeated on every tick.
            // Values below 100 get a leading zero, so 25 becomes "PW 025" and 150 becomes "PW
            // 150".
            if (waitForWatConfirm)
            {
                if (resistanceWat < 100)
                {
                    KettlerWrite("PW 0" + resistanceWat.ToString());
                }
                else
                {
                    KettlerWrite("PW " + resistanceWat.ToString());
                }
                lastSetWat = resistanceWat;
                waitForWatConfirm = true;
            }
            
            
            // Every 10th serial or 20th BLE count, the target is resent if the last echoed power
            // differs from it. Only serial then waits for the echo; BLE leaves waitForWatConfirm
            // false.
            if ((BLETrainer&&pacST == 20)|| (!BLETrainer && pacST == 10))
            {
                pacST = 0;
                if (confirmedWat != resistanceWat)
                {
                    if (resistanceWat < 100)
                    {
                        KettlerWrite("PW 0" + resistanceWat.ToString());
                    }
                    else
                    {
                        KettlerWrite("PW " + resistanceWat.ToString());
                    }
                    lastSetWat = resistanceWat;
                    waitForWatConfirm = (!BLETrainer);
                }
            }
            else
            {
                pacST++;
                if (BLETrainer)
                {
                    // Every fifth count on BLE refreshes both three-digit display halves, L and R.
                    // The choice is, in order: gear counts for 3 seconds after a gear change, the
                    // resistance text for 2 seconds after it changes, otherwise power on the left
                    // and heart rate on the right.
                    if (pacST%5 == 0)
                    {
                        if (DateTime.Now.Subtract(lastGearDisplay).TotalSeconds < 3)
                        {
                            int[] gearPattern = GetNumberPattern(gear.FrontCount);
                            int[] rearPattern = GetNumberPattern(gear.RearCount);
                            KettlerWrite("TIL1" + gearPattern[0]);
                            KettlerWrite("TIL2" + gearPattern[1]);
                            KettlerWrite("TIL3" + gearPattern[2]);

                            KettlerWrite("TIR1" + rearPattern[0]);
                            KettlerWrite("TIR2" + rearPattern[1]);
                            KettlerWrite("TIR3" + rearPattern[2]);
                        }
                        else
                        {
                            // A changed ResistanceText restarts its 2-second display window.
                            if (lastDisplayResistanceStr != resistanceText)
                            {
                                lastDisplayResistanceTimeStamp = DateTime.Now;
                                lastDisplayResistanceStr = resistanceText;
                            }
                            if (DateTime.Now.Subtract(lastDisplayResistanceTimeStamp).TotalSeconds < 2)
                            {
                                int[] resPattarn = GetresistanceTextPattern();
                                KettlerWrite("TIL1" + resPattarn[0]);
                                KettlerWrite("TIL2" + resPattarn[1]);
                                KettlerWrite("TIL3" + resPattarn[2]);
                            }
                            else
                            {
                                // With no valid measured power, the display shows the target power
                                // instead; heart rate falls back to 0.
                                var watValue = GetCurrectValueByAttribute(dravivioAttribute.Power);
                                int watValueValue = 0;
                                if(watValue != null && watValue.IsValid)
                                {
                                    watValueValue = (int)watValue.Value;
                                }
                                else
                                {
                                    watValueValue = resistanceWat;
                                }
                                int[] watPattern = GetNumberPattern(watValueValue);
                                KettlerWrite("TIL1" + watPattern[0]);
                                KettlerWrite("TIL2" + watPattern[1]);
                                KettlerWrite("TIL3" + watPattern[2]);

                                var hrValue = GetCurrectValueByAttribute(dravivioAttribute.HeartRate);
                                int hrValueValue = 0;
                                if (hrValue != null && hrValue.IsValid)
                                {
                                    hrValueValue = (int)hrValue.Value;
                                }
                                int[] hrPattern = GetNumberPattern(hrValueValue);
                                KettlerWrite("TIR1" + hrPattern[0]);
                                KettlerWrite("TIR2" + hrPattern[1]);
                                KettlerWrite("TIR3" + hrPattern[2]);
                            }

                        }
                    }

                    // After the increment pacST runs from 1 to 20, so "ST" goes out at counts 9
                    // and 19 and "TIKP" on the others.
                    if (pacST % 10 < 9)
                    {
                        KettlerWrite("TIKP");
                    }
                    else
                    {
                        KettlerWrite("ST");
                    }
                }
                else
                {
                    // A serial trainer that completed the old-method handshake (ergoNewState 1) is
                    // polled with "ST"; otherwise "ES1" is sent.
                    if (ergoNewState == 1)
                    {
                        KettlerWrite("ST");
                    }
                    else
                    {
                        KettlerWrite("ES1");
                    }

                   
                }

            }
        }
        /// <summary>
        /// 0 until the first completed handshake, then 1 for the old method or 2 for the new.
        /// OpenCom alternates methods only while it is 0, and DoRoutine closes a silent searching
        /// port only while it is 0.
        /// </summary>
        int ergoNewState = 0;
        /// <summary>
        /// redirectCheck is set when the redirect bytes are written on BLE and cleared by the first
        /// 6-character status line. An ERROR in between sets bleRedirected, and nothing in this
        /// class clears it.
        /// </summary>
        bool redirectCheck = false;
        bool bleRedirected = false;
        /// <summary>
        /// Picks the handshake method and baud rate, opens through the base, raises RTS and DTR,
        /// and starts in Connecting. Without a stored device ID and with ergoNewState 0, each open
        /// flips ergoNewStateSwitch, so retries alternate: the first open flips false to true and
        /// tries 57600, the next tries 9600.
        /// </summary>
        protected override bool OpenCom()
        {
            waitForWatConfirm = false;
            if(ergoNewState == 0 )
            {
                ergoNewStateSwitch = !ergoNewStateSwitch;
            }
            else if(ergoNewState == 1)
            {
                ergoNewStateSwitch = false;
            }
            else
            {
                ergoNewStateSwitch = true;
            }
            dravivioDeviceComInfoKettler myDevInfo = null;
            if (devInfo != null)
            {
                myDevInfo = devInfo as dravivioDeviceComInfoKettler;
            }
            // BLE always uses 19200 baud, but the flipped ergoNewStateSwitch still decides which
            // ergoNewState a later handshake records.
            if (mainPort.BLEMode)
            {
                mainPort.internalPort.BaudRate = 19200;
            }
            else if (myDevInfo == null || myDevInfo.DeviceID == null || string.IsNullOrEmpty(myDevInfo.DeviceID.IDValue))
            {
                if (ergoNewStateSwitch)
                {
                    mainPort.internalPort.BaudRate = 57600;
                }
                else
                {
                    mainPort.internalPort.BaudRate = 9600;
                }

            }
            else
            {
                // A known device reuses the method stored at its last successful handshake instead
                // of alternating.
                ergoNewStateSwitch = myDevInfo.ConnectionNewMethod;
                if (myDevInfo.ConnectionNewMethod)
                {
                    mainPort.internalPort.BaudRate = 57600;
                }
                else
                {
                    mainPort.internalPort.BaudRate = 9600;
                }


            }
            if (base.OpenCom())
            {
                mainPort.internalPort.RtsEnable = true;
                mainPort.internalPort.DtrEnable = true;
                // Only the old serial method gets "RS" on open; it is written before the status
                // becomes Connecting.
                if ((!ergoNewStateSwitch) && (!BLETrainer))
                {
                    KettlerWrite("RS");
                }
                status = dravivioDeviceComKettlerConnectionStatus.Connecting;
                if (BLETrainer)
                {
                    redirectCheck = true;
                    // The byte sequence is written raw, not through KettlerWrite, so no line
                    // terminator is appended.
                    byte[] redirectCMD = new byte[] { 0x02, 0x00, 0x01, 0x01, 0x00, 0x12, 0xE5, 0x93, 0xD0, 0xB3, 0xBD, 0x93, 0x18, 0xE6, 0xEB, 0x3F, 0x29, 0x26, 0x98, 0x45, 0x3E, 0x4C, 0xFF, 0x3B, 0x03, 0x1F, 0xF0, 0x02, 0x00, 0x5A, 0x10, 0x22, 0x00, 0x00, 0x03, 0xBC, 0x00 };
                    mainPort.internalPort.Write(redirectCMD, 0, redirectCMD.Length); 
                }

                return true;
            }
            return false;
        }


        private void KettlerWrite(string s)
        {
            mainPort.internalPort.Write(s + EndString);
        }
        /// <summary>
        /// Returns the base status unless the base says Connected. The inner state then decides:
        /// the searching states report Connecting, and only a finished handshake reports Connected.
        /// </summary>
        public override dravivioDeviceConnectionStatus ConnectionStatus
        {
            get
            {
                var ret =base.ConnectionStatus;
                if (ret != dravivioDeviceConnectionStatus.Connected)
                {
                    return ret;
                }
                switch (status)
                {
                    case dravivioDeviceComKettlerConnectionStatus.Disconnected:
                        return dravivioDeviceConnectionStatus.Disconnected;
                    case dravivioDeviceComKettlerConnectionStatus.Connecting:
                    case dravivioDeviceComKettlerConnectionStatus.TypeSearching:
                    case dravivioDeviceComKettlerConnectionStatus.TypeNameSearching:
                    case dravivioDeviceComKettlerConnectionStatus.IdSearching:
                        return dravivioDeviceConnectionStatus.Connecting;
                    case dravivioDeviceComKettlerConnectionStatus.Connected:
                        return dravivioDeviceConnectionStatus.Connected;
                    default:
                        return dravivioDeviceConnectionStatus.Disconnected;
                }
            }
        }


        public string TrainingDisplayText { get; set; }

        /// <summary>
        /// Read on the BLE display path. GetresistanceTextPattern parses it as an integer after
        /// removing dots, and a null value falls back to the target power.
        /// </summary>
        public string ResistanceText
        {
            get
            {
                return resistanceText;
            }

            set
            {
                resistanceText = value;
            }
        }

        /// <summary>
        /// Uses the name from the KI reply when there is one, otherwise the stored model type, and
        /// appends the device ID in brackets when it is non-empty.
        /// </summary>
        public override string ToString()
        {
            if (devInfo == null)
            {
                return "KETTLER trainer";
            }
            if (!string.IsNullOrEmpty(nativeName))
            {
                if (devInfo.DeviceID != null && !string.IsNullOrEmpty(devInfo.DeviceID.IDValue))
                {
                    return string.Format("KETTLER {0} [{1}]", nativeName, devInfo.DeviceID.IDValue);
                }
                return string.Format("KETTLER {0}", nativeName);
            }
            var userInfo = (dravivioDeviceComInfoKettler)devInfo;
            if (devInfo.DeviceID != null && !string.IsNullOrEmpty(devInfo.DeviceID.IDValue))
            {
                return string.Format("KETTLER {0} [{1}]", userInfo.KettlerType.ToString(), devInfo.DeviceID.IDValue);
            }
            return string.Format("KETTLER {0}", userInfo.KettlerType.ToString());
        }

        /// <summary>
        /// Sends a fixed list of 14 display and light commands with a 10 ms sleep after each,
        /// blocking the caller for about 140 ms.
        /// </summary>
        private void InitialSeqence()
        {
            KettlerWrite("TIB10");
            System.Threading.Thread.Sleep(10);
            KettlerWrite("TIB20");
            System.Threading.Thread.Sleep(10);
            KettlerWrite("TIB30");
            System.Threading.Thread.Sleep(10);
            KettlerWrite("TIB40");
            System.Threading.Thread.Sleep(10);
            KettlerWrite("TIB50");
            System.Threading.Thread.Sleep(10);
            KettlerWrite("TIB60");
            System.Threading.Thread.Sleep(10);
            KettlerWrite("TIB7250");
            System.Threading.Thread.Sleep(10);
            KettlerWrite("TIB80");
            System.Threading.Thread.Sleep(10);
            KettlerWrite("TILK0");
            System.Threading.Thread.Sleep(10);
            KettlerWrite("TIDT0");
            System.Threading.Thread.Sleep(10);
            KettlerWrite("TILU0");
            System.Threading.Thread.Sleep(10);
            KettlerWrite("TILL0");
            System.Threading.Thread.Sleep(10);
            KettlerWrite("TILT0");
            System.Threading.Thread.Sleep(10);
            KettlerWrite("TILB0");
            System.Threading.Thread.Sleep(10);
        }

        /// <summary>
        /// Handles one received line. A missing device info object is created first, so the cast
        /// below always has an object. The line is read according to the current status, which it
        /// may advance.
        /// </summary>
        protected virtual void PacketInput(string p)
        {
            if (devInfo == null)
            {
                devInfo = new dravivioDeviceComInfoKettler();
            }
            var userInfo = (dravivioDeviceComInfoKettler)devInfo;
            lastInput = DateTime.Now;
            if (log.IsDebugEnabled)
            {
                log.Debug("COM incoming packet:" + p);
            }
            switch (status)
            {
                case dravivioDeviceComKettlerConnectionStatus.Connecting:
                case dravivioDeviceComKettlerConnectionStatus.Disconnected:
                    // One line can both count as a start message and contain ERROR. ERROR resets
                    // the counter and moves on to the model query at once.
                    if(p.IndexOf("ACK")>-1||p.IndexOf("RUN") > -1)
                    {
                        startMsgCounter++;
                        if (startMsgCounter == 4)
                        {
                            startMsgCounter = 0;
                            status = dravivioDeviceComKettlerConnectionStatus.TypeSearching;
                        }
                    }

                    if (p.IndexOf("ERROR") > -1)
                    {
                        startMsgCounter = 0;
                        status = dravivioDeviceComKettlerConnectionStatus.TypeSearching;
                        break;
                    }                    
                    break;

                // Any line here resets sport_type to cycling before classifying it. ERROR means
                // the OLD type. A line with '-' or one that is not an integer skips to IdSearching
                // without recording a type. A known integer code sets the type, sometimes the
                // sport and a higher power limit; an unlisted code stays UNKNOWN.
                case dravivioDeviceComKettlerConnectionStatus.TypeSearching:
                    int val = 0;
                    dravivioDeviceComKettlerType type = dravivioDeviceComKettlerType.UNKNOWN;
                    sport_type = dravivioDeviceComKettlerSport.cycling;
                    if (p.IndexOf("ERROR") > -1)
                    {
                        type = dravivioDeviceComKettlerType.OLD;
                    }
                    else
                    {
                        if (p.Contains("-"))//result with control unit name
                        {
                            status = dravivioDeviceComKettlerConnectionStatus.IdSearching;
                            break;
                        }
                        if (!int.TryParse(p, out val))
                        {
                            status = dravivioDeviceComKettlerConnectionStatus.IdSearching;
                            break;
                        }

                        switch (val)
                        {
                            case -1://XROWE 3 Rower
                                type = dravivioDeviceComKettlerType.XROWE3;
                                sport_type = dravivioDeviceComKettlerSport.rowing;
                                break;
                            case 2:
                            case 3:
                                type = dravivioDeviceComKettlerType.DX1;
                                break;
                            case 4:
                            case 5:
                            case 322:
                            case 999:
                                type = dravivioDeviceComKettlerType.RX1;
                                break;
                            case 8:
                                type = dravivioDeviceComKettlerType.XTR1;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;
                            case 10:
                            case 205:
                                type = dravivioDeviceComKettlerType.MARATHON;
                                sport_type = dravivioDeviceComKettlerSport.running;
                                break;
                            case 15:
                            case 103:
                                type = dravivioDeviceComKettlerType.BOSTON;
                                sport_type = dravivioDeviceComKettlerSport.running;
                                break;
                            case 41:
                            case 340:
                            case 341:
                            case 343:
                            case 480:
                                type = dravivioDeviceComKettlerType.ERGORACER;
                                maximWat = 600;
                                break;
                            case 53:
                            case 504:
                                type = dravivioDeviceComKettlerType.X1;
                                break;
                            case 101:
                                type = dravivioDeviceComKettlerType.MX1;
                                break;
                            case 300:
                            case 360:
                            case 363:
                                type = dravivioDeviceComKettlerType.CTR2;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;
                            case 301:
                            case 380:
                                type = dravivioDeviceComKettlerType.ErgoCoach;
                                sport_type = dravivioDeviceComKettlerSport.rowing;
                                break;
                            case 324:
                                type = dravivioDeviceComKettlerType.X5;
                                break;
                            case 326:
                                type = dravivioDeviceComKettlerType.X3;
                                break;
                            case 329:
                            case 330:
                                type = dravivioDeviceComKettlerType.E5;
                                break;
                            case 365:
                            case 366:
                                type = dravivioDeviceComKettlerType.SATURA;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;
                            case 369:
                                type = dravivioDeviceComKettlerType.ELYX5;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;
                            case 370:
                                type = dravivioDeviceComKettlerType.UNIX_E;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;
                            case 402:
                            case 403:
                                type = dravivioDeviceComKettlerType.AXIOMP2;
                                break;
                            case 421:
                            case 621:
                                type = dravivioDeviceComKettlerType.XTR2;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;
                            case 446:
                            case 623:
                            case 624:
                            case 625:
                                type = dravivioDeviceComKettlerType.SATURA_EXT;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;
                            case 460:
                            case 461:
                            case 462:
                            case 622:
                                type = dravivioDeviceComKettlerType.SynCrossV3;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;
                            case 500:
                            case 502:
                                type = dravivioDeviceComKettlerType.EX1;
                                break;
                            case 506:
                                type = dravivioDeviceComKettlerType.E3;
                                break;
                            case 600:
                            case 602:
                            case 603:
                                type = dravivioDeviceComKettlerType.X7;
                                break;
                            case 601:
                            case 604:
                                type = dravivioDeviceComKettlerType.RX7;
                                break;
                            case 650:
                                type = dravivioDeviceComKettlerType.ERGORACE;
                                maximWat = 600;
                                break;
                            case 660:
                                type = dravivioDeviceComKettlerType.EXT7;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;
                            case 720:
                                type = dravivioDeviceComKettlerType.ELYX7;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;

                            default:
                                break;
                        }
                    }

                    // For a device with a stored ID, a detected type that differs from the stored
                    // one (and is not UNKNOWN) restarts the handshake. A device without an ID
                    // simply stores whatever was detected, including UNKNOWN.
                    if (userInfo.DeviceID != null && !string.IsNullOrEmpty(userInfo.DeviceID.IDValue))
                    {
                        if (userInfo.KettlerType != type && type != dravivioDeviceComKettlerType.UNKNOWN)
                        {
                            status = dravivioDeviceComKettlerConnectionStatus.Connecting;
                            startMsgCounter = 0;
                            break;
                        }
                    }
                    else
                    {
                        userInfo.KettlerType = type;
                    }
                    status = dravivioDeviceComKettlerConnectionStatus.IdSearching;
                    break;
                // Whitespace is stripped from the identifier. An ERROR reply leaves the state
                // unchanged, so DoRoutine asks for the ID again. A different ID than the stored
                // one restarts the handshake, and a new device keeps the reply as its ID.
                case dravivioDeviceComKettlerConnectionStatus.IdSearching:
                    string devId = p.Replace(" ", "").Replace("\t","");
                    if (!devId.Contains("ERROR"))
                    {
                        if (userInfo.DeviceID != null && !string.IsNullOrEmpty(userInfo.DeviceID.IDValue))
                        {
                            if (userInfo.DeviceID.IDValue != devId)
                            {
                                status = dravivioDeviceComKettlerConnectionStatus.Connecting;
                                startMsgCounter = 0;
                                break;
                            }
                        }
                        else
                        {
                            userInfo.DeviceID = new dravivioDeviceID() { IDValue = devId };
                        }
                        status = dravivioDeviceComKettlerConnectionStatus.TypeNameSearching;
                        break;
                    }
                    break;
                case dravivioDeviceComKettlerConnectionStatus.TypeNameSearching:
                    // The name is the last tab-separated field, or the whole line. On ERROR,
                    // nativeName keeps its previous value.
                    if (!p.Contains("ERROR"))
                    {
                        if (p.Contains("\t"))
                        {
                            string[] parts = p.Split('\t');
                            nativeName = parts[parts.Length - 1];
                        }
                        else
                        {
                            nativeName = p;
                        }
                    }
                    // Only an unknown or zero type is guessed from the name text. Later checks
                    // win, so a name containing both "e3" and "race" becomes ERGORACE.
                    if (userInfo.KettlerType == dravivioDeviceComKettlerType.UNKNOWN || userInfo.KettlerType==(dravivioDeviceComKettlerType)0)
                    {
                        var newType = userInfo.KettlerType;
                        if (p.ToLower().Contains("e5"))
                        {
                            newType = dravivioDeviceComKettlerType.E5;
                        }
                        if (p.ToLower().Contains("e3"))
                        {
                            newType = dravivioDeviceComKettlerType.E3;
                        }
                        if (p.ToLower().Contains("e7"))
                        {
                            newType = dravivioDeviceComKettlerType.E7;
                        }
                        if (p.ToLower().Contains("race"))
                        {
                            newType = dravivioDeviceComKettlerType.ERGORACE;
                            maximWat = 600;
                        }
                        userInfo.KettlerType = newType;
                    }
                    // BLE trainers get a 1000 W limit and a default name when the reply gave none.
                    if(BLETrainer)
                    {
                        maximWat = 1000;
                        if (string.IsNullOrEmpty(nativeName))
                        {
                            nativeName = "KETTLER RACER S";
                        }

                    }




                    if (string.IsNullOrEmpty(devInfo.UserDefinedName) && !string.IsNullOrEmpty(nativeName))
                    {
                        devInfo.UserDefinedName = "KETTLER " + nativeName;
                    }
                    // The method that succeeded is recorded, both in ergoNewState and in
                    // ConnectionNewMethod, so the next OpenCom for this device ID uses the same
                    // baud rate.
                    if (ergoNewStateSwitch)
                    {
                        ergoNewState = 2;
                    }
                    else
                    {
                        ergoNewState = 1;
                    }
                    if (mainPort != null)
                    {
                        userInfo.ComPortName = mainPort.PortName;
                    }
                    // Guarantees a non-null DeviceID before it is logged and before the status
                    // becomes Connected.
                    if (userInfo.DeviceID == null)
                    {
                        userInfo.DeviceID = new dravivioDeviceID { IDValue = "" };
                    }
                    log.Info("KETTLER connected ID="+userInfo.DeviceID.IDValue);
                    userInfo.ConnectionNewMethod = ergoNewStateSwitch;
                    status = dravivioDeviceComKettlerConnectionStatus.Connected;
                    break;
                case dravivioDeviceComKettlerConnectionStatus.Connected:
                    // Walking and cycling share the cycling parser; lines from running and rowing
                    // trainers are ignored once connected.
                    switch (sport_type)
                    {
                        case dravivioDeviceComKettlerSport.running:
                            break;
                        case dravivioDeviceComKettlerSport.walking:
                        case dravivioDeviceComKettlerSport.cycling:
                            CyclingInput(p);
                            break;
                        case dravivioDeviceComKettlerSport.rowing:
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Converts ResistanceText into three display values. Dots are removed, the number is
        /// looked up, and then 1 is added to the middle value. Example: "2.5" becomes 25, giving
        /// [0, pattern[2]+1, pattern[5]]. Text that is not digits and dots makes int.Parse throw.
        /// </summary>
        private int[] GetresistanceTextPattern()
        {
            if(resistanceText==null)
            {
                resistanceText=this.resistanceWat.ToString();
            }
            int[] ret = null;
            if (resistanceText.Contains("."))
            {
                ret = GetNumberPattern(int.Parse(resistanceText.Replace(".", "")));
                ret[1] += 1;

            }
            else
            {
                ret = GetNumberPattern(int.Parse(resistanceText));
            }
            return ret;
        }

        /// <summary>
        /// Pads the number to three digits and maps each digit through pattern, then zeroes the
        /// unused leading positions. Examples: 7 gives [0, 0, pattern[7]] and 42 gives [0,
        /// pattern[4], pattern[2]]. Numbers of 1000 or more show only their first three digits.
        /// </summary>
        private int[] GetNumberPattern(int number)
        {
            var numbers = number.ToString();
            numbers = numbers.PadLeft(3, '0');
            int[] ret = new int[3];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = pattern[int.Parse(numbers[i].ToString())];
            }
            if(number <100)
            {
                ret[0] = 0;
            }
            if (number < 10)
            {
                ret[1] = 0;
            }
            return ret;
        }
        /// <summary>
        /// Parses a connected line. A line of exactly 6 characters is the button state; anything
        /// else is split on tabs into fields that are collected until a complete record can be
        /// read.
        /// </summary>
        private void CyclingInput(string sInput)
        {
            // An ERROR on BLE before any button line has arrived means the redirect did not take,
            // and the device is handled as serial from then on.
            if(sInput.IndexOf("ERROR") > -1 && BLETrainer&&redirectCheck)
            {
                bleRedirected = true;
            }
            // Each character is parsed as a digit, with non-digits read as 0. Digit 5 carries the
            // left and right up/down bits and digit 2 the OK, minus and plus bits. Any change of a
            // digit fires every event whose bit is set in the new value, so 1 changing to 3 fires
            // both LeftDown and LeftUp.
            if (sInput.Length == 6)
            {
                redirectCheck = false;
                var vals = new int[6];
                for (int i = 0; i < vals.Length; i++)
                {
                    int.TryParse(sInput.Substring(i, 1), out vals[i]);
                }

                if ((vals[5] & 0x01) > 0 && gearstate[5] != vals[5])
                {
                    CallEvent(_onRemoteControlAction, this, RemoteControlActionType.KETTLER_S_LeftDown);
                    pacST = 5;
                }
                if ((vals[5] & 0x02) > 0 && gearstate[5] != vals[5])
                {
                    CallEvent(_onRemoteControlAction, this, RemoteControlActionType.KETTLER_S_LeftUp);
                    pacST = 5;
                }
                if ((vals[5] & 0x04) > 0 && gearstate[5] != vals[5])
                {
                    CallEvent(_onRemoteControlAction, this, RemoteControlActionType.KETTLER_S_RightDown);
                    pacST = 5;
                }
                if ((vals[5] & 0x08) > 0 && gearstate[5] != vals[5])
                {
                    CallEvent(_onRemoteControlAction, this, RemoteControlActionType.KETTLER_S_RightUp);
                    pacST = 5;
                }


                if ((vals[2] & 0x04) > 0 && gearstate[2] != vals[2])
                {
                    CallEvent(_onRemoteControlAction, this, RemoteControlActionType.KETTLER_S_OK);
                    pacST = 5;
                }
                if ((vals[2] & 0x02) > 0 && gearstate[2] != vals[2])
                {
                    CallEvent(_onRemoteControlAction, this, RemoteControlActionType.KETTLER_S_Minus);
                    pacST = 5;
                }
                if ((vals[2] & 0x08) > 0 && gearstate[2] != vals[2])
                {
                    CallEvent(_onRemoteControlAction, this, RemoteControlActionType.KETTLER_S_Plus);
                    pacST = 5;
                }

                for (int i = 0; i < vals.Length; i++)
                {
                    gearstate[i] = vals[i];
                }
                return;
            }
            // Fields may arrive split across lines, so they are appended to the rolling list,
            // which is then trimmed to its newest 100.
            string[] strs = sInput.Split('\t');
            tmpStrs.AddRange(strs);
            while (tmpStrs.Count > 100)
            {
                tmpStrs.RemoveAt(0);
            }

            bool ContinuePacking = true;
            while (ContinuePacking)
            {
                ContinuePacking = false;
                int znc = 0;
                // For the first field containing ':' at index k, power is read at k-2, cadence at
                // k-5 and heart rate at k-6. Fields 0 to k are then dropped. Any of the three is
                // skipped when its index falls below 0 or the field is not an integer.
                foreach (var z in tmpStrs)
                {
                    if (z.Contains(":"))
                    {
                        int ii = znc;
                        znc -= 2;

                        if (znc >= 0)
                        {
                            string sval = tmpStrs[znc];
                            int cnfWat = 0;
                            if (int.TryParse(sval, out cnfWat))           
                            {
                                // On serial, echoed power changes that did not come from this code
                                // are turned into button events, one per 5 W. Example: 100 to 120
                                // gives 4 Plus events. While waiting for a confirmation, only a
                                // match with lastSetWat is looked for. The first echo
                                // (int.MinValue) produces no events.
                                if (!BLETrainer)
                                {
                                    if (waitForWatConfirm)
                                    {
                                        if (cnfWat == lastSetWat)
                                        {
                                            waitForWatConfirm = false;
                                        }
                                    }
                                    else
                                    {
                                        if (cnfWat != confirmedWat && confirmedWat != int.MinValue)
                                        {
                                            // Jumps of more than 300 W are handled by separate
                                            // formulas. Example: 395 to 30 gives ((100-95)/5 +
                                            // (30-25))/5 = (1+5)/5 = 1 Plus event, and 30 to 395
                                            // gives the same count as Minus.
                                            if (Math.Abs(cnfWat - confirmedWat) > 300)
                                            {
                                                int difVal = 0;
                                                if (confirmedWat > 300)
                                                {
                                                    difVal = (((100 - (confirmedWat % 100)) / 5) + (cnfWat - 25)) / 5;
                                                    for (int i = 0; i < difVal; i++)
                                                    {
                                                        CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Button_Ketller_Plus);
                                                    }
                                                }
                                                else
                                                {
                                                    difVal = (((100 - (cnfWat % 100)) / 5) + (confirmedWat - 25)) / 5;
                                                    for (int i = 0; i < difVal; i++)
                                                    {
                                                        CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Button_Kettler_Minus);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                int difVal = Math.Abs(cnfWat - confirmedWat) / 5;
                                                for (int i = 0; i < difVal; i++)
                                                {
                                                    if (cnfWat > confirmedWat)
                                                    {
                                                        CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Button_Ketller_Plus);
                                                    }
                                                    else
                                                    {
                                                        CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Button_Kettler_Minus);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Stored on BLE as well. The power check in CyclingRoutine and the
                                // smoothing below use it.
                                confirmedWat = cnfWat;

                            }
                        }
                        znc -= 3;
                        if (znc >= 0)
                        {
                            int cad = 0;
                            if (int.TryParse(tmpStrs[znc], out cad))
                            {
                                // Cadence outside 0–250 is ignored, and values under 10 count as
                                // stopped.
                                if (cad >= 0 && cad <= 250)
                                {
                                    if (cad < 10)
                                    {
                                        cad = 0;
                                    }
                                    lastCadence = cad;
                                    RecordValue(dravivioAttribute.Cadence, cad, ReaderSource.Kettler);
                                }

                            }
                        }
                        znc--;
                        if (znc >= 0)
                        {
                            int hr = 0;
                            if (int.TryParse(tmpStrs[znc], out hr))
                            {
                                // Heart rate is recorded only within 0–250.
                                if (hr >= 0 && hr <= 250)
                                {
                                    RecordValue(dravivioAttribute.HeartRate, hr, ReaderSource.Kettler);
                                }

                            }
                        }
                        // Drops every field up to and including the ':' field, so the next scan
                        // starts at the following record.
                        for (int i = 0; i <= ii; i++)
                        {
                            tmpStrs.RemoveAt(0);
                        }
                        // Elapsed time is capped at 1 second. Example: confirmed 200 W at cadence
                        // 50 gives a target of 150. From 100 over 0.2 seconds the up limit is 8,
                        // so the value becomes 108, then is rounded and recorded. Under 10 rpm it
                        // is forced to 0.
                        var ts = Math.Min(1, DateTime.Now.Subtract(watEffectLastCalc).TotalSeconds);
                        float effect = confirmedWat * GetCadencePowerPerc(lastCadence);
                        if (effect > watEffect)
                        {
                            if (effect - watEffect > WATT_EFFECT_UP_SPEED * ts)
                            {
                                watEffect += (float)(WATT_EFFECT_UP_SPEED * ts);
                            }
                            else
                            {
                                watEffect = effect;
                            }
                        }
                        else
                        {
                            if (watEffect - effect > WATT_EFFECT_DOWN_SPEED * ts)
                            {
                                watEffect -= (float)(WATT_EFFECT_DOWN_SPEED * ts);
                            }
                            else
                            {
                                watEffect = effect;
                            }

                        }
                        watEffectLastCalc = DateTime.Now;

                        if (lastCadence < 10)
                        {
                            watEffect = 0;
                        }
                        else
                        {
                            watEffect = (float)(Math.Round(watEffect));
                        }

                        RecordValue(dravivioAttribute.Power, watEffect, ReaderSource.Kettler);


                        // The list was modified inside the foreach, so the loop breaks before the
                        // enumerator is used again and then rescans from the start for the next
                        // record.
                        ContinuePacking = true;
                        break;
                    }
                    znc++;
                }
            }
        }
       


        /// <summary>
        /// Decodes the bytes as ASCII and appends them. Each CR LF-terminated line is handed to
        /// PacketInput, then the same is done for LF CR. A trailing partial line stays in
        /// commBuffer for the next call.
        /// </summary>
        protected override void RecieveData(byte[] data)
        {
            var str = Encoding.ASCII.GetString(data);
            commBuffer += str;
            while (commBuffer.IndexOf(EndString) > -1)
            {
                string Packet = commBuffer.Substring(0, commBuffer.IndexOf(EndString));
                // When the terminator ends the buffer, the buffer is emptied; otherwise only the
                // text after the two terminator characters is kept.
                if (commBuffer.IndexOf(EndString) + 2 >= commBuffer.Length)
                {
                    commBuffer = "";
                }
                else
                {
                    commBuffer = commBuffer.Substring(commBuffer.IndexOf(EndString) + 2);
                }
                PacketInput(Packet);
            }
            while (commBuffer.IndexOf("\n\r") > -1)
            {
                string Packet = commBuffer.Substring(0, commBuffer.IndexOf("\n\r"));
                if (commBuffer.IndexOf("\n\r") + 2 >= commBuffer.Length)
                {
                    commBuffer = "";
                }
                else
                {
                    commBuffer = commBuffer.Substring(commBuffer.IndexOf("\n\r") + 2);
                }
                PacketInput(Packet);
            }
        }


        protected override void SetSupportedCommands()
        {
            supportedCommands = new dravivioDeviceCommandType[] { dravivioDeviceCommandType.SetPower, dravivioDeviceCommandType.GetResistanceControlType, dravivioDeviceCommandType.SupportGearing };
        }


        /// <summary>
        /// SetPower needs a non-null Parameter that unboxes to int. The value is clamped to
        /// 25..maximWat and rounded down to 5 W, so 333 becomes 330 and 10 becomes 25. The command
        /// completes at once; the actual "PW" is sent later by CyclingRoutine.
        /// </summary>
        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
            {
                return false;
            }
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }
                    int intWat = Math.Min(maximWat, Math.Max((int)cmd.Parameter, 25)) / 5 * 5;
                    if (intWat != resistanceWat)
                    {
                        resistanceWat = intWat;
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.GetResistanceControlType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, dravivioDeviceTrainerControlMode.PowerControl));
                    break;
                case dravivioDeviceCommandType.SupportGearing:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<bool>(true, true));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Sends one brightness level to five light targets with 2 ms sleeps between them. The TIB7
        /// target is included only when okAlso is true.
        /// </summary>
        private void LightButtons(int val,bool okAlso)
        {
            
                KettlerWrite("TIB2" + val.ToString());
                System.Threading.Thread.Sleep(2);

                KettlerWrite("TIB5" + val.ToString());
                System.Threading.Thread.Sleep(2);

                KettlerWrite("TIB6" + val.ToString());
                System.Threading.Thread.Sleep(2);

                KettlerWrite("TIB8" + val.ToString());
                System.Threading.Thread.Sleep(2);

                KettlerWrite("TIDT" + val.ToString());
                System.Threading.Thread.Sleep(2);
               
                if (okAlso)
                {
                System.Threading.Thread.Sleep(2);
                KettlerWrite("TIB7" + val.ToString());
                }


            
        }
        /// <summary>
        /// Fades the lights on or off in steps of 5: up through 5..250, down through 245..0, 50
        /// levels either way. It waits while another fade is running and returns at once if the
        /// lights are already in the requested state.
        /// </summary>
        private void LightButtons(bool on,bool okAlso)
        {
            while (LightsInProgress)
            {
                System.Threading.Thread.Sleep(10);
            }
            if(LightOn==on)
            {
                return;
            }
            LightsInProgress = true;
            if (on)
            {
                for (var i = 5; i <= 250; i+=5)
                {
                    LightButtons(i, okAlso);
                }
            }
            else
            {
                for (var i = 245; i >= 0; i -= 5)
                {
                    LightButtons(i, okAlso);
                }
            }
            LightOn = on;
            LightsInProgress = false;
        }


        /// <summary>
        /// Takes over a connection another instance already completed. It marks it Connected,
        /// restarts the pacST cycle, skips the BLE init sequence and sets the power limit for the
        /// port type and stored model.
        /// </summary>
        public override void ApplyConnectionStatus(dravivioDevice dev, dravivioSerialPort portFuture)
        {
            base.ApplyConnectionStatus(dev, portFuture);
            status = dravivioDeviceComKettlerConnectionStatus.Connected;
            pacST = 0;
            initCounter = 1;
            var info = (dravivioDeviceComInfoKettler)DeviceInfo;

            if (portFuture.BLEMode)
            {
                maximWat = 1000;
            }
            else
            {
                if (info.KettlerType == dravivioDeviceComKettlerType.ERGORACE || info.KettlerType == dravivioDeviceComKettlerType.ERGORACER)
                {
                    maximWat = 600;
                }
            }
        }



        /// <summary>
        /// Fades the lights up on a background task, and subscribes to gear changes when the
        /// settings are a user-defined environment. EndTraining removes the same subscription.
        /// </summary>
        public void StartTraining()
        {
            System.Threading.Tasks.Task.Run(()=>
            {
                LightButtons(true,false);
            });
            dravivioDeviceUserDefinedEnvironment env = settings as dravivioDeviceUserDefinedEnvironment;
            if (env != null)
            {
                env.Bike.Gears.SelectedGearChanged += Gears_SelectedGearChanged;
            }

        }

        /// <summary>
        /// Stores the gear and starts its 3-second window on the BLE display.
        /// </summary>
        private void Gears_SelectedGearChanged(alroVel.User.Bike.dravivioGear value)
        { 

            gear = value;
            lastGearDisplay = DateTime.Now;
        }

        /// <summary>
        /// Fades the lights off on a background task; the gear subscription stays.
        /// </summary>
        public void PauseTraining()
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                LightButtons(false, false);
            });

        }

        public void ResumeTraining()
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                LightButtons(true, false);
            });
        }

        /// <summary>
        /// Fades the lights off and drops the gear-change subscription added in StartTraining.
        /// </summary>
        public void EndTraining()
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                LightButtons(false, false);
            });
            dravivioDeviceUserDefinedEnvironment env = settings as dravivioDeviceUserDefinedEnvironment;
            if (env != null)
            {
                env.Bike.Gears.SelectedGearChanged -= Gears_SelectedGearChanged;
            }

        }

        /// <summary>
        /// Raised through CallEvent for trainer button presses and for serial power changes
        /// replayed as Plus/Minus presses.
        /// </summary>
        protected dravivioWeakEvent<RemoteControlAction> _onRemoteControlAction;
        public event RemoteControlAction onRemoteControlAction
        {
            add
            {
                _onRemoteControlAction += value;
            }
            remove
            {
                _onRemoteControlAction -= value;
            }
        }

        /// <summary>
        /// Name from the KI reply. ToString uses it, and it fills the user-defined name when that
        /// is empty.
        /// </summary>
        string nativeName;

        static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
    }
}
