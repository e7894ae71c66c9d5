using System;
using System.IO;
using UnityEngine.StandIn;

namespace GameHostProgram
{
    /// <summary>dotnet run --project host -- [SCENE] [--input FILE] [--variant NAME]   (FILE "-" reads standard input; NAME
    /// Product, Trial or Review: the build variant to start with instead of the shipped one)</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = "Splash";
            string input = null;
            string variant = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--input" && i + 1 < args.Length) input = args[++i];
                else if (args[i] == "--variant" && i + 1 < args.Length) variant = args[++i];
                else scene = args[i];
            }
            string[] lines = input == null ? Array.Empty<string>()
                : input == "-" ? Console.In.ReadToEnd().Split('\n')
                : File.ReadAllLines(input);
            GameHost host = GameHost.Boot(scene, variant == null ? null : () =>
                AssetData.Load<BuildVariantActiveConfig>("BuildVariant/BuildVariantActiveConfig")
                    .SetActiveConfig(AssetData.Load<BuildVariantConfig>("BuildVariant/BuildVariantConfig_" + variant)));
            host.Run(lines);
            return 0;
        }
    }
}
