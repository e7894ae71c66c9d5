using System;
using System.IO;
using UnityEngine.StandIn;

namespace GameHostProgram
{
    /// <summary>dotnet run --project host -- [SCENE] [--input FILE] [--trial]   (FILE "-" reads standard input; --trial runs
    /// the trial build: its build-variant config in place of the shipped one)</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = "Splash";
            string input = null;
            bool trial = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--input" && i + 1 < args.Length) input = args[++i];
                else if (args[i] == "--trial") trial = true;
                else scene = args[i];
            }
            string[] lines = input == null ? Array.Empty<string>()
                : input == "-" ? Console.In.ReadToEnd().Split('\n')
                : File.ReadAllLines(input);
            GameHost host = GameHost.Boot(scene, !trial ? null : () =>
                AssetData.Load<BuildVariantActiveConfig>("BuildVariant/BuildVariantActiveConfig")
                    .SetActiveConfig(AssetData.Load<BuildVariantConfig>("BuildVariant/BuildVariantConfig_Trial")));
            host.Run(lines);
            return 0;
        }
    }
}
