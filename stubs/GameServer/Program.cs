// Stand-in for the game's server, as a program: listens on 127.0.0.1 at the port given by --port N
// (or GAME_SERVER_PORT; 0 or none = any free port) with the seed given by --seed PATH (or
// GAME_SERVER_SEED; default seed.json beside the program), prints its API address on the first line
// of its output, and runs until Ctrl+C or SIGTERM.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string seed = Environment.GetEnvironmentVariable("GAME_SERVER_SEED");
            string portSetting = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--port")
                {
                    portSetting = args[i + 1];
                }
                else if (args[i] == "--seed")
                {
                    seed = args[i + 1];
                }
            }
            int port = 0;
            if (!string.IsNullOrEmpty(portSetting) && !int.TryParse(portSetting, out port))
            {
                Console.Error.WriteLine("port must be a number: " + portSetting);
                return 2;
            }

            using (GameServer server = string.IsNullOrEmpty(seed) ? new GameServer() : new GameServer(seed))
            using (ManualResetEvent stop = new ManualResetEvent(false))
            {
                server.Start(port);
                Console.WriteLine(server.ApiUrl);
                Console.Out.Flush();

                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
                {
                    context.Cancel = true;
                    stop.Set();
                }))
                {
                    stop.WaitOne();
                }
            }
            return 0;
        }
    }
}
