// Stand-in of a Cyclus2 ergometer (not the maker's firmware): one connection at a time on 127.0.0.1,
// written from what the backend's Cyclus2 driver sends and reads. Every command line is answered
// "ok", "vers?" with the firmware version. After "data=7" it sends a data record every 250 ms whose
// power follows the load it was given ("load=5,W" watts, "load=6,P" slope percent) while running
// ("ctrl=1"); PressKey sends a key line.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Cyclus2
{
    public class Cyclus2Trainer : IDisposable
    {
        public const int PORT = 25000;
        public const string FIRMWARE = "4.3.4300.1";

        private readonly TcpListener listener;
        private StreamWriter writer;
        private Timer dataTimer;
        private double distance;

        public Cyclus2Trainer(int port = PORT)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>Watts of the last "load=5"; -1 before any.</summary>
        public int TargetPower { get; private set; } = -1;

        /// <summary>Slope percent of the last "load=6".</summary>
        public double TargetSlope { get; private set; }

        /// <summary>Last "ctrl=" value: 0 stopped, 1 running, 2 paused.</summary>
        public int Control { get; private set; }

        public int Cadence { get; set; } = 90;

        public int HeartRate { get; set; } = 130;

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "Cyclus2" }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                using (client)
                using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                {
                    writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                    try
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            Answer(line.Trim());
                    }
                    catch (IOException) { }
                    dataTimer?.Dispose();
                    dataTimer = null;
                    writer = null;
                }
            }
        }

        private void Answer(string command)
        {
            if (command.Length == 0)
                return;
            if (command == "vers?")
            {
                Send("vers: version " + FIRMWARE);
                return;
            }
            var parts = command.Split('=');
            var args = parts.Length > 1 ? parts[1].Split(',') : new string[0];
            switch (parts[0])
            {
                case "ctrl":
                    Control = int.Parse(args[0], CultureInfo.InvariantCulture);
                    break;
                case "data":
                    if (args[0] == "7" && dataTimer == null)
                        dataTimer = new Timer(SendData, null, 250, 250);
                    break;
                case "load":
                    if (args[0] == "5")
                        TargetPower = (int)double.Parse(args[1], CultureInfo.InvariantCulture);
                    else
                        TargetSlope = double.Parse(args[1], CultureInfo.InvariantCulture);
                    break;
            }
            Send("ok");
        }

        /// <summary>
        /// 15 fields: [2] distance m, [5] cadence, [6] heart rate, [7] km/h, [10] watts, [13]/[14]
        /// chainring and sprocket.
        /// </summary>
        private void SendData(object state)
        {
            double power = Control != 1 ? 0 : TargetPower >= 0 ? TargetPower : 100 + 20 * TargetSlope;
            double kmh = Control != 1 ? 0 : 25 + power / 20;
            distance += kmh / 3.6 / 4;
            Send(string.Format(CultureInfo.InvariantCulture, "data,0,{0:0.0},0,0,{1},{2},{3:0.0},0,0,{4:0},0,0,50,15", distance, Cadence, HeartRate, kmh, power));
        }

        /// <summary>A key of the trainer's handlebar, e.g. 0x25 left, 0x27 right, 0x0d OK.</summary>
        public void PressKey(int code)
        {
            Send(string.Format(CultureInfo.InvariantCulture, "key=001,{0:00}", code));
        }

        private void Send(string line)
        {
            try { writer?.WriteLine(line); }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            listener.Stop();
            dataTimer?.Dispose();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var trainer = new Cyclus2Trainer(args.Length > 0 ? int.Parse(args[0]) : Cyclus2Trainer.PORT))
            {
                trainer.Start();
                Console.WriteLine("Cyclus2 stand-in on 127.0.0.1; Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
