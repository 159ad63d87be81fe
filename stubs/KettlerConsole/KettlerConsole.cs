// Stand-in of a Kettler training console on a serial cable (not the maker's firmware), written from
// what the backend's Kettler driver sends and reads. socat makes a pty pair: one end appears as a
// serial port, /dev/ttyUSB<n> (where Mono's SerialPort.GetPortNames looks; needs root), the other is
// served here. Commands are ASCII lines ending CR LF: RS and CM are answered ACK, CA with the model
// code, ID with the console's id, KI with its model name, ST and ES1 with a status record, and
// "PW nnn" sets the power and is answered with a status record; anything else gets ERROR. A record
// is tab-separated: heart rate, cadence, km/h x10, distance (100 m), power, kJ, mm:ss, actual power.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace KettlerConsole
{
    public class KettlerTrainer : IDisposable
    {
        public const string MODEL_CODE = "330";
        public const string MODEL_NAME = "E5";
        public const string ID = "KE5-081547";

        private readonly string consoleEnd = Path.Combine(Path.GetTempPath(), "kettler-" + Guid.NewGuid().ToString("N"));
        private Process socat;
        private FileStream input, output;
        private DateTime started, lastRecord;
        private double distance, energy;

        public KettlerTrainer(string portName = null)
        {
            PortName = portName ?? FreePortName();
        }

        /// <summary>The serial port the program sees, e.g. /dev/ttyUSB0.</summary>
        public string PortName { get; private set; }

        /// <summary>Watts the console brakes at: the last "PW", moved by its own keys; 25..400.</summary>
        public int Power { get; private set; } = 25;

        public int Cadence { get; set; } = 90;

        public int HeartRate { get; set; } = 130;

        private static string FreePortName()
        {
            for (int n = 0; ; n++)
                if (!File.Exists("/dev/ttyUSB" + n))
                    return "/dev/ttyUSB" + n;
        }

        public void Start()
        {
            socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", PortName, consoleEnd)) { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(PortName) && File.Exists(consoleEnd)); i++)
                Thread.Sleep(50);
            input = new FileStream(consoleEnd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            output = new FileStream(consoleEnd, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            started = lastRecord = DateTime.Now;
            new Thread(Serve) { IsBackground = true, Name = "KettlerConsole" }.Start();
        }

        private void Serve()
        {
            var line = new StringBuilder();
            var buffer = new byte[256];
            try
            {
                int n;
                while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    foreach (char c in Encoding.ASCII.GetString(buffer, 0, n))
                        if (c == '\n')
                        {
                            Answer(line.ToString().Trim());
                            line.Clear();
                        }
                        else
                            line.Append(c);
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        private void Answer(string command)
        {
            if (command.Length == 0)
                return;
            int watts;
            if (command.StartsWith("PW") && int.TryParse(command.Substring(2).Trim(), out watts))
            {
                Power = Math.Min(400, Math.Max(25, watts));
                command = "ST";
            }
            switch (command)
            {
                case "RS":
                case "CM":
                    Send("ACK");
                    break;
                case "CA":
                    Send(MODEL_CODE);
                    break;
                case "ID":
                    Send(ID);
                    break;
                case "KI":
                    Send(MODEL_NAME);
                    break;
                case "ST":
                case "ES1":
                    Send(Record());
                    break;
                default:
                    Send("ERROR");
                    break;
            }
        }

        private string Record()
        {
            var now = DateTime.Now;
            double kmh = Cadence > 0 ? 25 + Power / 20.0 : 0, seconds = (now - lastRecord).TotalSeconds;
            lastRecord = now;
            distance += kmh * seconds / 3.6;
            energy += (Cadence > 0 ? Power : 0) * seconds;
            var time = now - started;
            return string.Format(CultureInfo.InvariantCulture, "{0:000}\t{1:000}\t{2:000}\t{3:000}\t{4:000}\t{5:0000}\t{6:00}:{7:00}\t{8:000}",
                HeartRate, Cadence, kmh * 10, distance / 100, Power, energy / 1000, (int)time.TotalMinutes, time.Seconds, Cadence > 0 ? Power : 0);
        }

        /// <summary>The console's own + or - key: 5 W up or down, shown in the next record.</summary>
        public void PressPowerKey(bool up)
        {
            Power = Math.Min(400, Math.Max(25, Power + (up ? 5 : -5)));
        }

        private void Send(string line)
        {
            var bytes = Encoding.ASCII.GetBytes(line + "\r\n");
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }

        public void Dispose()
        {
            // socat would remove its links on SIGTERM; Kill is SIGKILL, so they are removed here.
            if (socat != null && !socat.HasExited)
            {
                socat.Kill();
                socat.WaitForExit();
            }
            input?.Dispose();
            output?.Dispose();
            File.Delete(PortName);
            File.Delete(consoleEnd);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var console = new KettlerTrainer(args.Length > 0 ? args[0] : null))
            {
                console.Start();
                Console.WriteLine("Kettler console stand-in on " + console.PortName + "; Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
