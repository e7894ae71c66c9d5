using System.IO;
using System.Linq;
using GameHostProgram;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameTests
{
    /// <summary>Boots the game through the host, silently, and reads what the player loop left behind.</summary>
    public static class TestSupport
    {
        private static readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Environment.ProcessId);

        /// <summary>Each boot starts with an empty save folder, so saved progress never leaks from one test into another.</summary>
        public static GameHost Boot(string scene = "Splash", System.Action beforeStart = null)
        {
            if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
            Directory.CreateDirectory(SaveFolder);
            Engine.PersistentDataPath = SaveFolder;
            return GameHost.Boot(scene, beforeStart, TextWriter.Null);
        }

        public static bool Logged(string fragment) => Engine.LogLines.Any(l => l.Contains(fragment));

        /// <summary>The one-shots channel ch of the SoundManager has started and is still sounding.</summary>
        public static AudioSource.OneShot[] OneShots(int channel) => SoundManager.Instance.GetAudioSource(channel).oneShots.ToArray();

        public static T Find<T>(string name) where T : Component =>
            Object.FindObjectsOfType<T>(true).First(c => c.gameObject.name == name);
    }
}
