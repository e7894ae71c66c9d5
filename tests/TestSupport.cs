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
        public static GameHost Boot(string scene = "Splash", System.Action beforeStart = null) => GameHost.Boot(scene, beforeStart, TextWriter.Null);

        public static bool Logged(string fragment) => Engine.LogLines.Any(l => l.Contains(fragment));

        /// <summary>The one-shots channel ch of the SoundManager has started and is still sounding.</summary>
        public static AudioSource.OneShot[] OneShots(int channel) => SoundManager.Instance.GetAudioSource(channel).oneShots.ToArray();

        public static T Find<T>(string name) where T : Component =>
            Object.FindObjectsOfType<T>(true).First(c => c.gameObject.name == name);
    }
}
