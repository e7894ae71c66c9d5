using System;
using System.IO;

namespace GameHostProgram
{
    /// <summary>dotnet run --project host -- [SCENE] [--input FILE]   (FILE "-" reads standard input)</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = "Splash";
            string input = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--input" && i + 1 < args.Length) input = args[++i];
                else scene = args[i];
            }
            string[] lines = input == null ? Array.Empty<string>()
                : input == "-" ? Console.In.ReadToEnd().Split('\n')
                : File.ReadAllLines(input);
            GameHost host = GameHost.Boot(scene);
            host.Run(lines);
            return 0;
        }
    }
}
