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

        /// <summary>Stage01 with a new run's state, without the shooter and the small enemies unless asked for.</summary>
        public static GameHost Stage(bool quiet = true, System.Action beforeStart = null)
        {
            GameHost host = Boot("Stage01", () =>
            {
                PlayerInfoManager.ResetInfo();
                PlayerInfoManager.g_gameMode = PlayerInfoManager.GameMode.Normal;
                beforeStart?.Invoke();
            });
            if (quiet)
            {
                foreach (string name in new[] { "TOTengukun", "Kooni1", "Kooni2" }) Object.Destroy(GameObject.Find(name));
            }
            host.Step(2);
            return host;
        }

        /// <summary>The shipped build-variant config of the variant given (Product, Trial, Review) made the active one.</summary>
        public static void SetShippedVariant(string variant) => AssetData.Load<BuildVariantActiveConfig>("BuildVariant/BuildVariantActiveConfig")
            .SetActiveConfig(AssetData.Load<BuildVariantConfig>("BuildVariant/BuildVariantConfig_" + variant));

        /// <summary>The trial build, as the host's --trial sets it.</summary>
        public static void TrialBuild() => SetShippedVariant("Trial");

        public static Transform PlayerTransform => PlayerAccess.GetGameObject().transform;

        /// <summary>An enemy bullet from the pool, laid on the given point.</summary>
        public static EnemyBullet Bullet(Vector3 position, int power)
        {
            GameObject prefab = Find<Transform>("PenLightA").gameObject;
            var bullet = ObjectPooler.Instance.SpawnFromPool(prefab, position, Quaternion.identity).GetComponent<EnemyBullet>();
            bullet.SetPoolPrefab(prefab);
            bullet.SetPower(power);
            return bullet;
        }

        public static bool Logged(string fragment) => Engine.LogLines.Any(l => l.Contains(fragment));

        /// <summary>The one-shots channel ch of the SoundManager has started and is still sounding.</summary>
        public static AudioSource.OneShot[] OneShots(int channel) => SoundManager.Instance.GetAudioSource(channel).oneShots.ToArray();

        public static T Find<T>(string name) where T : Component =>
            Object.FindObjectsOfType<T>(true).First(c => c.gameObject.name == name);
    }
}
