// Not part of the library: a BlueGiga dongle for tests (not the maker's firmware), written from the
// commands the backend sends through this stand-in's BGLib and speaking its packet format. socat makes
// a pty pair: one end is the dongle's serial port (a link in the temp folder), the other is served
// here. The dongle sees a Kettler trainer on Bluetooth LE (the Kettler and cycling power services; its
// power follows the watts written to its target power characteristic), a Kinetic inRide (its power
// service and system id; it runs a roll-down when told: the rider passes 33 km/h, then stops
// pedalling, and the wheel coasts down in 2.5 s) or a TalroDor power sensor: a pair of pedals, left and
// right, each a device of its own (cycling power with its control point and sensor location, the
// advanced pedal data, the TalroDor control point, device information, and a bootloader that writes
// what it is sent into its memory). A pedal's gauge reads the force the rider puts on it (set by the
// test) plus a drift, less the zero that offset compensation takes; its power is that force times its
// crank length (read and set through the control point) at 90 rpm, and each turn it notifies the force
// over the turn. The dongle takes a connection per device, answers service and attribute discovery,
// reads and writes, asks for a passkey when encryption starts unpaired, and notifies what a client
// enabled four times a second. The Kettler, which asks for a passkey, keeps its characteristics from
// an unencrypted link: a read or an acknowledged write of one, its client configuration too, is refused
// (insufficient authentication) and a write command is dropped, until the right passkey encrypts it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace alroVel.Device.BlueGiga.BLE.Simulation
{
    public class Dongle : IDisposable
    {
        public enum Kind { Kettler, Kinetic, PowerSensor }

        public static readonly byte[] Address = { 0x0C, 0x1D, 0x2E, 0x3F, 0x40, 0x51 };
        public const uint Passkey = 246810;
        public const string FirmwareRevision = "1.2", SerialNumber = "SN42";

        // The measurement, the control characteristic (Kettler: target power, Kinetic: control point,
        // power sensor: TalroDor control point), and the power sensor's cycling power control point,
        // sensor location, advanced pedal data and bootloader. A client configuration follows each
        // characteristic that notifies or indicates.
        private const ushort MEASUREMENT = 1, CONTROL = 3, POWER_CONTROL = 5, LOCATION = 7, PEDALS = 8, BOOTLOADER = 13;
        private const double Cadence = 90, Drift = 5;
        private static readonly byte[] ClientConfiguration = Uuid("2902");
        private const string KETTLER_SERVICE = "638AF000-7BDE-3E25-FFC5-9DE9B2A0197A", KINETIC_SERVICE = "E9410100-B434-446B-B5CC-36592FC4C724";
        private static readonly byte[] systemId = { 0x5A, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77 };

        private readonly Kind kind;
        // (first handle, last handle, service UUID), (handle, attribute type) and the values read, UUIDs little-endian as on air.
        private readonly List<Tuple<ushort, ushort, byte[]>> services = new List<Tuple<ushort, ushort, byte[]>>();
        private readonly Dictionary<ushort, byte[]> attributes = new Dictionary<ushort, byte[]>(), values = new Dictionary<ushort, byte[]>();
        private readonly byte[] advertised;
        private readonly string[] names;
        // Per connection (a connection for each device, numbered as the devices): the client
        // configuration written to each handle, and each pedal's crank length (half millimetres) and zero.
        private readonly byte[,] configured = new byte[2, 16];
        private readonly bool[] connected = new bool[2], encrypted = new bool[2];
        private readonly int[] crankLength = { 340, 340 };
        private readonly double[] zero = new double[2];
        private readonly MemoryStream flash = new MemoryStream();
        private byte kineticState, kineticResult;
        private readonly string serverEnd = Path.Combine(Path.GetTempPath(), "bluegiga-" + Guid.NewGuid().ToString("N"));
        private Process socat;
        private FileStream input, output;
        private Timer notifier;

        public Dongle(Kind kind = Kind.Kettler)
        {
            this.kind = kind;
            switch (kind)
            {
                case Kind.Kettler:
                    Name = "KETTLER RACER S";
                    Gatt(new[] { "1818", "2A63", "2902" }, new[] { KETTLER_SERVICE, "638A100E-7BDE-3E25-FFC5-9DE9B2A0197A" });
                    advertised = Advertisement("1818", KETTLER_SERVICE);
                    break;
                case Kind.Kinetic:
                    Name = "Kinetic inRide 2";
                    Gatt(new[] { KINETIC_SERVICE, "E9410101-B434-446B-B5CC-36592FC4C724", "2902", "E9410102-B434-446B-B5CC-36592FC4C724" }, new[] { "180A", "2A23" });
                    values[4] = systemId;
                    advertised = Advertisement(KINETIC_SERVICE);
                    break;
                default:
                    Name = "POWERTAP P2";
                    Gatt(new[] { "1818", "2A63", "2902", "CA31A533-A858-4DC7-A650-FDEB6DAD4C14", "2902", "2A66", "2902", "2A5D", "FF638A5C-3261-4113-A05F-0D260A9D3D45", "2902" },
                        new[] { "180A", "2A26", "2A50", "2A25" }, new[] { "B86A722B-D89E-44FB-B9D8-F4C5C7861A22", "B86A722C-D89E-44FB-B9D8-F4C5C7861A22", "2902" });
                    values[10] = FirmwareRevision.Select(c => (byte)c).ToArray();
                    values[11] = new byte[] { 0x01, 0xBB, 0x22, 0x01, 0x00, 0x01, 0x00 }; // PnP id: Brinedex, product (family) 1
                    values[12] = SerialNumber.Select(c => (byte)c).ToArray();
                    // The pedals name the cycling power service by its 32-bit id.
                    advertised = Advertisement("00001818");
                    names = new[] { Name + " L", Name + " R" };
                    return;
            }
            names = new[] { Name };
        }

        /// <summary>Services, each its UUID then its attributes' types, handles counted from 1.</summary>
        private void Gatt(params string[][] table)
        {
            ushort handle = 1;
            foreach (var service in table)
            {
                var first = handle;
                foreach (var type in service.Skip(1))
                    attributes.Add(handle++, Uuid(type));
                services.Add(Tuple.Create(first, (ushort)(handle - 1), Uuid(service[0])));
            }
        }

        /// <summary>Flags, then the complete lists of 16-, 32- and 128-bit services.</summary>
        private static byte[] Advertisement(params string[] uuids)
        {
            return new byte[] { 2, 0x01, 0x06 }.Concat(uuids.Select(Uuid).SelectMany(u => new[] { (byte)(u.Length + 1), (byte)(u.Length == 2 ? 0x03 : u.Length == 4 ? 0x05 : 0x07) }.Concat(u))).ToArray();
        }

        public string Name { get; }

        /// <summary>Speed of the Kinetic's wheel, as the rider drives it.</summary>
        public double SpeedKph { get; set; } = 25;

        /// <summary>The power sensor's memory, as its bootloader was written.</summary>
        public byte[] Flash => flash.ToArray();

        /// <summary>The dongle's serial port, as the program would open it.</summary>
        public string PortName { get; } = Path.Combine(Path.GetTempPath(), "bluegiga-port-" + Guid.NewGuid().ToString("N"));

        /// <summary>Watts the trainer brakes at and measures.</summary>
        public int Power { get; private set; } = 100;

        /// <summary>The rider's force on the left and the right pedal, in newtons, averaged over a turn.</summary>
        public double[] PedalForce { get; } = new double[2];

        public bool Bonded { get; private set; }

        /// <summary>A device's address: the dongle's first device has Address, the next one the address after it.</summary>
        private static ArraySegment<byte> AddressOf(int conn)
        {
            return new ArraySegment<byte>(Address.Take(5).Concat(new[] { (byte)(Address[5] + conn) }).ToArray());
        }

        private static byte[] Uuid(string text)
        {
            var hex = text.Replace("-", "");
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).Reverse().ToArray();
        }

        public void Start()
        {
            socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", PortName, serverEnd)) { UseShellExecute = false });
            for (int wait = 0; wait < 100 && !File.Exists(serverEnd); wait++)
                Thread.Sleep(50);
            input = new FileStream(serverEnd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            output = new FileStream(serverEnd, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            new Thread(Serve) { IsBackground = true, Name = "BlueGigaDongle" }.Start();
            notifier = new Timer(Tick, null, 250, 250);
        }

        private void Tick(object state)
        {
            if (kineticState == 1 && SpeedKph >= 33)
                kineticState = 2;
            else if (kineticState == 2 && SpeedKph == 0)
            {
                kineticState = 0;
                kineticResult = 1;
            }
            for (byte conn = 0; conn < names.Length; conn++)
            {
                if (Enabled(conn, MEASUREMENT, 1))
                    Event(4, 5, conn, MEASUREMENT, (byte)1, Measurement(conn));
                if (kind == Kind.PowerSensor && Enabled(conn, PEDALS, 1))
                    foreach (var frame in Turn(conn))
                        Event(4, 5, conn, PEDALS, (byte)1, frame);
            }
        }

        /// <summary>Whether a connected client enabled notifications (1) or indications (2) of the characteristic.</summary>
        private bool Enabled(byte conn, ushort handle, int bit)
        {
            return connected[conn] && (configured[conn, handle + 1] & bit) != 0;
        }

        /// <summary>What a pedal's gauge reads: the rider's force and the drift, less its zero.</summary>
        private double Force(int conn)
        {
            return PedalForce[conn] + Drift - zero[conn];
        }

        /// <summary>
        /// A pedal's turn as the advanced pedal data carries it: the info frame (the turn starts at
        /// crank angle 0), then the tangential force (type 2: its mean, twice that in the middle of the
        /// down stroke and none in the middle of the up stroke) and the radial force (type 3: a quarter
        /// of it, even over the turn), and a third frame of a type the program does not read, empty, as
        /// a turn has three; a frame holds the mean and harmonics, 12-bit values in newtons, in pairs
        /// of three bytes.
        /// </summary>
        private IEnumerable<byte[]> Turn(int conn)
        {
            int force = (int)Math.Round(Force(conn));
            var info = new byte[13];
            info[0] = 1;
            yield return info;
            foreach (var coefficients in new[] { new[] { 2, force, 0, 0, -force / 2 }, new[] { 3, force / 4 }, new[] { 4 } })
            {
                var frame = new byte[20];
                frame[0] = (byte)coefficients[0];
                for (int i = 1; i < coefficients.Length; i += 2)
                {
                    int a = coefficients[i], b = i + 1 < coefficients.Length ? coefficients[i + 1] : 0, at = 2 + 3 * (i / 2);
                    frame[at] = (byte)a;
                    frame[at + 1] = (byte)((a >> 8) & 0x0F | b << 4);
                    frame[at + 2] = (byte)(b >> 4);
                }
                yield return frame;
            }
        }

        /// <summary>
        /// Kettler: cycling power measurement. Power sensor: the same, the pedal's force times its
        /// crank length at the cadence. Kinetic: power, speed, cadence, state, result, last roll-down
        /// (ms), XOR-ed with the system id.
        /// </summary>
        private byte[] Measurement(int conn)
        {
            if (kind != Kind.Kinetic)
            {
                int watts = kind == Kind.PowerSensor ? (int)Math.Round(Force(conn) * crankLength[conn] / 2000.0 * Cadence * 2 * Math.PI / 60) : Power;
                return new byte[] { 0, 0, (byte)watts, (byte)(watts >> 8) };
            }
            int speed = (int)(SpeedKph * 100), rollDown = kineticResult == 1 ? 2500 : 0;
            return new[] { Power, Power >> 8, speed, speed >> 8, 90, kineticState, kineticResult, rollDown, rollDown >> 8, 0 }.Select((b, i) => (byte)(b ^ systemId[i % systemId.Length])).ToArray();
        }

        private void Serve()
        {
            var packet = new List<byte>();
            var buffer = new byte[256];
            try
            {
                int n;
                while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    for (int i = 0; i < n; i++)
                    {
                        packet.Add(buffer[i]);
                        if (packet.Count >= 4 && packet.Count == 4 + packet[1])
                        {
                            Answer(packet[2], packet[3], packet.Skip(4).ToArray());
                            packet.Clear();
                        }
                    }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        private static ushort U16(byte[] p, int at)
        {
            return (ushort)(p[at] | p[at + 1] << 8);
        }

        /// <summary>Answers a command (class, id as this stand-in's BGLib numbers them) and raises what follows it.</summary>
        private void Answer(byte cls, byte id, byte[] p)
        {
            Send(0x00, cls, id, cls == 0 && id == 6 ? new object[] { (byte)1 } : new object[] { (ushort)0 });
            // A command names its connection first, except the GAP commands.
            byte conn = cls != 6 && p.Length > 0 && p[0] < names.Length ? p[0] : (byte)0;
            switch (cls * 256 + id)
            {
                case 6 * 256 + 2: // gap discover: for each device an advertisement with the services, then a scan response with the name
                    for (int i = 0; i < names.Length && p[0] == 1; i++)
                    {
                        Event(6, 0, (byte)0xC4, (byte)0, AddressOf(i), (byte)0, (byte)0xFF, advertised);
                        Event(6, 0, (byte)0xC4, (byte)4, AddressOf(i), (byte)0, (byte)0xFF, new[] { (byte)(names[i].Length + 1), (byte)0x09 }.Concat(names[i].Select(c => (byte)c)).ToArray());
                    }
                    break;
                case 6 * 256 + 3: // connect direct: the device at the address gets the connection of its number
                    conn = (byte)(p[5] - Address[5]);
                    if (conn < names.Length)
                    {
                        connected[conn] = true;
                        Status(conn, 0x05);
                    }
                    break;
                case 3 * 256 + 0: // disconnect: the device forgets what the client configured
                    if (connected[conn])
                        Event(3, 4, conn, (ushort)0x0216);
                    connected[conn] = false;
                    for (int h = 0; h < configured.GetLength(1); h++)
                        configured[conn, h] = 0;
                    break;
                case 4 * 256 + 1: // read by group type: the primary services
                    foreach (var s in services)
                        Event(4, 2, conn, s.Item1, s.Item2, s.Item3);
                    Event(4, 1, conn, (ushort)0, services.Last().Item2);
                    break;
                case 4 * 256 + 3: // find information
                    foreach (var a in attributes.Where(a => a.Key >= U16(p, 1) && a.Key <= U16(p, 3)))
                        Event(4, 4, conn, a.Key, a.Value);
                    Event(4, 1, conn, (ushort)0, U16(p, 1));
                    break;
                case 4 * 256 + 4: // read by handle; a pedal's sensor location is the left (7) or the right pedal (8)
                    ushort read = U16(p, 1);
                    if (attributes.ContainsKey(read) && Refused(conn))
                    {
                        Event(4, 1, conn, (ushort)0x0405, read);
                        break;
                    }
                    var value = read == MEASUREMENT ? Measurement(conn) : read == LOCATION && kind == Kind.PowerSensor ? new[] { (byte)(7 + conn) } : values.ContainsKey(read) ? values[read] : null;
                    if (value != null)
                        Event(4, 5, conn, read, (byte)0, value);
                    else
                        Event(4, 1, conn, (ushort)0x0401, read);
                    break;
                case 4 * 256 + 5: // attribute write, acknowledged
                case 4 * 256 + 6: // write command
                    ushort handle = U16(p, 1);
                    if (attributes.ContainsKey(handle) && Refused(conn))
                    {
                        if (id == 5)
                            Event(4, 1, conn, (ushort)0x0405, handle);
                        break;
                    }
                    if (attributes.ContainsKey(handle) && attributes[handle].SequenceEqual(ClientConfiguration))
                        configured[conn, handle] = p[4];
                    else if (handle == CONTROL && kind == Kind.Kettler)
                        Power = U16(p, 4);
                    else if (handle == CONTROL && kind == Kind.Kinetic)
                        kineticState = (byte)((p[4] ^ systemId[0]) == 1 ? 1 : 0); // start or stop the roll-down
                    else if (handle == CONTROL && U16(p, 4) == 0xF9) // get BDA: status, the code, the address reversed
                        Event(4, 5, conn, CONTROL, (byte)2, new byte[] { 1, 0, 0xF9, 0 }.Concat(AddressOf(conn).Reverse()).ToArray());
                    else if (handle == POWER_CONTROL && Enabled(conn, POWER_CONTROL, 2))
                        Event(4, 5, conn, POWER_CONTROL, (byte)2, PowerControl(conn, p));
                    else if (handle == BOOTLOADER && p[3] == 5 && p[4] == 1) // block address
                        flash.Position = BitConverter.ToUInt32(p, 5);
                    else if (handle == BOOTLOADER)
                        flash.Write(p, 4, p[3]);
                    if (id == 5)
                        Event(4, 1, conn, (ushort)(attributes.ContainsKey(handle) ? 0 : 0x0401), handle);
                    break;
                case 5 * 256 + 0: // encrypt start: a bonded link is encrypted at once, else the passkey is asked
                    if (Bonded)
                        Status(conn, 0x03);
                    else
                        Event(5, 2, conn);
                    break;
                case 5 * 256 + 2: // delete bonding
                    Bonded = false;
                    break;
                case 5 * 256 + 4: // passkey entry
                    Bonded = BitConverter.ToUInt32(p, 1) == Passkey;
                    if (Bonded)
                        Status(conn, 0x03);
                    else
                        Event(5, 1, conn, (ushort)0x0305);
                    break;
            }
        }

        /// <summary>
        /// The cycling power control point, written op code first: set (04) or request (05) the
        /// crank length in half millimetres, or start offset compensation (0C), where what the
        /// gauge reads now becomes its zero (a rider pressing the pedal meanwhile is zeroed too).
        /// The answer: 20, the op code, the result (1 done, 2 not supported) and what was asked.
        /// </summary>
        private byte[] PowerControl(byte conn, byte[] p)
        {
            switch (p[4])
            {
                case 0x04:
                    crankLength[conn] = U16(p, 5);
                    return new byte[] { 0x20, 0x04, 1 };
                case 0x05:
                    return new byte[] { 0x20, 0x05, 1, (byte)crankLength[conn], (byte)(crankLength[conn] >> 8) };
                case 0x0C:
                    zero[conn] = PedalForce[conn] + Drift;
                    var offset = (short)Math.Round(zero[conn]);
                    return new byte[] { 0x20, 0x0C, 1, (byte)offset, (byte)(offset >> 8) };
                default:
                    return new byte[] { 0x20, p[4], 2 };
            }
        }

        /// <summary>Whether the device refuses its characteristics on the connection: the Kettler's before its link is encrypted.</summary>
        private bool Refused(byte conn)
        {
            return kind == Kind.Kettler && !encrypted[conn];
        }

        /// <summary>Connection status; flags 0x05: connected, 0x03: connected and encrypted.</summary>
        private void Status(byte conn, byte flags)
        {
            encrypted[conn] = (flags & 0x02) != 0;
            Event(3, 0, conn, flags, AddressOf(conn), (byte)0, (ushort)0x30, (ushort)0x100, (ushort)0, (byte)(Bonded ? 0 : 0xFF));
        }

        private void Event(byte cls, byte id, params object[] fields)
        {
            Send(0x80, cls, id, fields);
        }

        private void Send(byte type, byte cls, byte id, object[] fields)
        {
            var packet = Events.BGLib.Packet(type, cls, id, fields);
            lock (this)
                try
                {
                    output.Write(packet, 0, packet.Length);
                    output.Flush();
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            notifier?.Dispose();
            if (socat != null && !socat.HasExited)
            {
                socat.Kill();
                socat.WaitForExit();
            }
            // With socat gone, Mono may find the pty's handles already invalid.
            try
            {
                input?.Dispose();
                lock (this)
                    output?.Dispose();
            }
            catch (IOException) { }
            File.Delete(PortName);
            File.Delete(serverEnd);
        }
    }
}
