using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using static GameHostProgram.SceneBuilder;

namespace GameHostProgram
{
    /// <summary>
    /// TestMode.unity, loaded additively and kept hidden by the select scene's SceneToggleManager, shown by its Pause: a SoundManager
    /// (beside the select scene's it is a duplicate and removes itself; it serves when the scene is opened alone), the bullet pool,
    /// Stage01's playfield and player (no game manager: test mode runs without one), the enemy manager without stage waves, the
    /// test waves' enemies as prefabs (the mid-bosses Kame, Maid, Nuigurumi, TO天狗くん, WeakKuchinawa with their bullets, and
    /// Wadatsumi with its water-dragon spawner), the fade, and the TestModeManager with the wave database and the Pause action.
    /// </summary>
    public static class TestModeScene
    {
        public static void Setup()
        {
            SoundManager();
            Stage01Scene.Pooler();
            Stage01Scene.Field field = Stage01Scene.Playfield(null);
            var setting = AssetData.Load<EnemySetting>("Enemy/EnemySetting");
            Stage01Scene.Enemies(setting, field.Canvas);
            EnemyPrefabs(setting);

            var manager = Object("TestModeManager").AddComponent<TestModeManager>();
            Set(manager, "pauseAction", new InputActionProperty(field.Player.GetComponent<PlayerInput>().actions.FindAction("Player/Pause")));
            Set(manager, "player", field.Player);
            Set(manager, "fade", Fade(field.Canvas));
            Set(manager, "stageWaveDatabase", AssetData.Load<StageWaveDatabase>("Enemy/StageWaveDatabase"));

            // Showing the scene activates every root object, so what waits inactive (the prefabs, Wadatsumi's slot) sits under one
            // root instead (the bomb and Konburst areas stay roots: SceneToggleManager keeps those two off by name).
            Transform waiting = Object("Inactive").transform;
            foreach (GameObject root in SceneManager.GetSceneByName("TestMode").GetRootGameObjects())
                if (!root.activeSelf && root.name != "BombCollision" && root.name != "KonburstCollision")
                    root.transform.SetParent(waiting, true);
        }

        /// <summary>The test waves' enemies and their bullets (pooled), set onto EnemySetting's entries of their types.</summary>
        private static void EnemyPrefabs(EnemySetting setting)
        {
            Transform prefabs = Object("EnemyPrefabs", null, active: false).transform;
            GameObject wildly = Stage01Scene.EnemyBullet("WildlyNormal", prefabs);
            GameObject wildBar = Stage01Scene.EnemyBullet("WildBar", prefabs);
            GameObject snipeBar = Stage01Scene.EnemyBullet("SnipeBar", prefabs);
            GameObject kameFire = Stage01Scene.EnemyBullet("KameFire", prefabs);
            GameObject[] penLights = { Stage01Scene.EnemyBullet("PenLightA", prefabs), Stage01Scene.TurnBullet("PenLightB", prefabs) };
            // The small enemies the maid's dishes and the plush toy's dolls summon.
            Stage01Scene.SetPrefab(setting, EnemyBase.ENEMY_TYPE.小鬼, Stage01Scene.Zako("Kooni", prefabs, EnemyBase.ENEMY_TYPE.小鬼));

            // Kame spins (animator speed) and is dizzy for a while (a temporary controller).
            var kame = Stage01Scene.MidBoss<Kame>("Kame", prefabs, "kame", EnemyBase.ENEMY_TYPE.カメ);
            kame.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "kame" };
            Set(kame.gameObject.AddComponent<TemporaryAnimatorSwapper>(), "tempController", new RuntimeAnimatorController { name = "kame_dizzy" });
            Set(kame, "kameFireBulletPrefab", kameFire);
            Set(kame, "wildlyNormalBulletPrefab", wildly);
            Stage01Scene.SetPrefab(setting, EnemyBase.ENEMY_TYPE.カメ, kame.gameObject);

            // The maid's hands (children 0 and 1) serve the dishes: the omurice and curry waves.
            var maid = Stage01Scene.MidBoss<Maid>("Maid", prefabs, "maid", EnemyBase.ENEMY_TYPE.メイド);
            Object("HandL", maid.transform).transform.localPosition = new Vector3(-1f, 0f, 0f);
            Object("HandR", maid.transform).transform.localPosition = new Vector3(1f, 0f, 0f);
            Set(maid, "omuriceWave", AssetData.Load<WaveData>("Enemy/Waves/MaidOmurice"));
            Set(maid, "curryWave", AssetData.Load<WaveData>("Enemy/Waves/MaidCurry"));
            Set(maid, "wildlyNormalBulletPrefab", wildly);
            Set(maid, "snipeBarBulletPrefab", snipeBar);
            Stage01Scene.SetPrefab(setting, EnemyBase.ENEMY_TYPE.メイド, maid.gameObject);

            var nuigurumi = Stage01Scene.MidBoss<Nuigurumi>("Nuigurumi", prefabs, "nuigurumi", EnemyBase.ENEMY_TYPE.ぬいぐるみ);
            nuigurumi.gameObject.AddComponent<Animator>();
            Set(nuigurumi, "dollMissileWave", AssetData.Load<WaveData>("Enemy/Waves/NuigurumiDollMissile"));
            Set(nuigurumi, "dollGroupWave", AssetData.Load<WaveData>("Enemy/Waves/NuigurumiDollGroup"));
            Set(nuigurumi, "wildlyNormalBulletPrefab", wildly);
            Stage01Scene.SetPrefab(setting, EnemyBase.ENEMY_TYPE.ぬいぐるみ, nuigurumi.gameObject);

            Stage01Scene.SetPrefab(setting, EnemyBase.ENEMY_TYPE.TO天狗くん, Stage01Scene.Tengu(prefabs, penLights, snipeBar));

            var kuchinawa = Stage01Scene.MidBoss<WeakKuchinawa>("WeakKuchinawa", prefabs, "weak_kuchinawa", EnemyBase.ENEMY_TYPE.クチナワ);
            Set(kuchinawa, "snipeBarBulletPrefab", snipeBar);
            Set(kuchinawa, "wildlyNormalBulletPrefab", wildly);
            Set(kuchinawa, "wildBarBulletPrefab", wildBar);
            Stage01Scene.SetPrefab(setting, EnemyBase.ENEMY_TYPE.クチナワ, kuchinawa.gameObject);

            Stage01Scene.SetPrefab(setting, EnemyBase.ENEMY_TYPE.ボス_ワダツミ, Wadatsumi(prefabs, wildly));
        }

        /// <summary>
        /// Wadatsumi (tag Boss, which the dragon's head-kill chain finds; a trigger box on the Enemy layer that the player's shots hit)
        /// and its water-dragon spawner; the dragon's head, body and tail segments (tag WadatsumiDragonBullet, a trigger circle)
        /// shoot a 4-way counter shot of the given bullet when they die.
        /// </summary>
        private static GameObject Wadatsumi(Transform prefabs, GameObject counterShot)
        {
            GameObject wadatsumi = Object("Wadatsumi", prefabs);
            wadatsumi.tag = "Boss";
            wadatsumi.AddComponent<SpriteRenderer>().sprite = Sprite("wadatsumi");
            wadatsumi.layer = LayerMask.NameToLayer("Enemy");
            wadatsumi.AddComponent<BoxCollider2D>().isTrigger = true;
            wadatsumi.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var boss = wadatsumi.AddComponent<BossWadatsumi>();
            boss.enemyType = EnemyBase.ENEMY_TYPE.ボス_ワダツミ;
            GameObject spawner = Object("DragonSpawner", wadatsumi.transform);
            var train = spawner.AddComponent<DragonBulletTrain>();
            foreach (string part in new[] { "head", "body", "tail" })
            {
                GameObject segment = Object("Dragon" + char.ToUpperInvariant(part[0]) + part.Substring(1), prefabs);
                segment.tag = "WadatsumiDragonBullet";
                segment.AddComponent<SpriteRenderer>().sprite = Sprite("dragon_" + part);
                segment.AddComponent<CircleCollider2D>().radius = 0.3f;
                segment.GetComponent<CircleCollider2D>().isTrigger = true;
                segment.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                Set(segment.AddComponent<DragonBulletHealth>(), "counterShotPrefab", counterShot);
                Set(train, part + "Prefab", segment);
            }
            Set(boss, "dragonSpawner", spawner);
            return wadatsumi;
        }
    }
}
