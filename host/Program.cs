// The host's command line: starts the game against the server at GAME_SERVER (play.sh starts the
// stand-in server first) and reads typed commands, one a line, from standard input.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string root = args.Length > 0 && !args[0].StartsWith("--") ? args[0] : Directory.GetCurrentDirectory();
            string data = Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Path.Combine(root, "data");
            if (Array.IndexOf(args, "--offline") >= 0) UnityEngine.ApplicationNetwork.Reachability = UnityEngine.NetworkReachability.NotReachable;
            var host = GameHost.Start(Path.Combine(root, "Assets"), data, Environment.GetEnvironmentVariable("GAME_SERVER"));
            host.TipOutput = Console.WriteLine;
            host.Frame();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string output;
                try { output = host.Run(line); }
                catch (Exception e) { output = "error: " + e.Message; }
                if (output == null) break;
                if (output.Length > 0) Console.Write(output.EndsWith("\n") ? output : output + "\n");
            }
            return 0;
        }
    }
}
