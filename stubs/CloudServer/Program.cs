// Stand-in of the remote API (not the product's server): command-line start of CloudServer.
using System;
using System.Threading;

namespace CloudServer
{
    public static class Program
    {
        /// <summary>
        /// CloudServer.exe PORT DATAFOLDER — serves http://127.0.0.1:PORT/ until Ctrl+C.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: CloudServer.exe PORT DATAFOLDER");
                return 2;
            }
            using (var server = new CloudServer(port, args[1]) { Log = Console.Out })
            {
                server.Start();
                Console.WriteLine("CloudServer listening on " + server.ApiUrl + ", data in " + args[1]);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
