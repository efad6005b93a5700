// The player program: starts the game against the game server stand-in (see Boot.cs).
//   --server URL      API address of a running server stand-in (or GAME_SERVER_URL); without one, the
//                     stand-in is started in this process (--port N, --seed PATH as for the server)
//   --timeout SEC     time limit to reach city mode (default 120)
// Exit code 0 once the game is in city mode, 1 otherwise, 2 for bad options.
using System;

namespace GamePlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            BootOptions options = new BootOptions();
            options.ServerUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--server":
                        options.ServerUrl = value;
                        break;
                    case "--port":
                        if (!int.TryParse(value, out options.Port))
                        {
                            return Usage("--port takes a number");
                        }
                        break;
                    case "--seed":
                        options.SeedPath = value;
                        break;
                    case "--timeout":
                        double seconds;
                        if (!double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
                        {
                            return Usage("--timeout takes seconds");
                        }
                        options.TimeLimit = TimeSpan.FromSeconds(seconds);
                        break;
                    default:
                        return Usage("unknown option " + args[i]);
                }
                i++;
            }
            BootResult result = Boot.Run(options);
            return result.ReachedCity ? 0 : 1;
        }

        private static int Usage(string problem)
        {
            Console.Error.WriteLine(problem);
            Console.Error.WriteLine("usage: Player [--server URL] [--port N] [--seed PATH] [--timeout SECONDS]");
            return 2;
        }
    }
}
