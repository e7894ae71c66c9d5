using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static GameHostProgram.SceneBuilder;

namespace GameHostProgram
{
    /// <summary>
    /// The boss section of a stage scene. The stage prefabs every stage holds (player, HUD, walls, managers, camera, bomb objects,
    /// debug menu) come from Stage01's setup, without Stage01's own enemies and pickups; then: the game in a boss state (the player at
    /// the bottom, shooting up), the background the bosses dim, the enemy manager's control points for the bosses (0 right, 1 upper
    /// centre, 2 left, 3 lower centre, 4 the centre) and the bullet prefabs they fire (by BULLET_TYPE number), and the boss canvas
    /// with the boss HP bar.
    /// </summary>
    public static class BossStage
    {
        public static readonly Vector2[] ControlPoints = { new Vector2(4f, 3f), new Vector2(0f, 3.5f), new Vector2(-4f, 3f), new Vector2(0f, -3f), new Vector2(0f, 0.5f) };
        private static readonly string[] Stage01Only = { "TOTengukun", "Kooni1", "Kooni2", "HealItem", "LargeKon", "SmallKon" };

        public sealed class Objects
        {
            public Transform Canvas, Prefabs;
            public Slider HpBar;
            public GameObject Warning;
            public EnemySetting EnemySetting;
        }

        public static Objects Setup(string background)
        {
            Stage01Scene.Setup();
            foreach (string name in Stage01Only)
            {
                GameObject go = GameObject.Find(name);
                if (go == null) continue;
                go.SetActive(false);
                UnityEngine.Object.Destroy(go);
            }
            GameObject.Find("Player").transform.position = new Vector3(0f, -3.5f, 0f);

            var gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
            Set(gameManager, "gameState", GameManager.GameState.BeforeBossStaging);
            GameObject back = Object("BackGround");
            back.transform.position = new Vector3(0f, 0f, 10f);
            Set(gameManager, "backGroundRenderer", back.AddComponent<SpriteRenderer>());
            back.GetComponent<SpriteRenderer>().sprite = Sprite(background);

            var objects = new Objects { Prefabs = Object("BossPrefabs", null, active: false).transform };
            objects.Canvas = UiObject("BossCanvas", null, new Vector2(960f, 540f), new Vector2(1920f, 1080f)).transform;
            objects.Canvas.gameObject.AddComponent<Canvas>();
            objects.HpBar = HpBar("BossHP", objects.Canvas, new Vector2(0f, 500f));
            objects.Warning = Text("Warning", objects.Prefabs, "WARNING", new Vector2(0f, 200f)).gameObject;

            var enemyManager = GameObject.Find("EnemyManager").GetComponent<EnemyManager>();
            objects.EnemySetting = AssetData.Load<EnemySetting>("Enemy/EnemySetting");
            Set(enemyManager, "stageWaves", new List<WaveData>());
            for (int i = 0; i < ControlPoints.Length; i++) GameObject.Find("ControlPoint" + i).transform.position = ControlPoints[i];
            Set(enemyManager, "bulletPrefabs", BulletPrefabs(objects.Prefabs));
            Set(enemyManager, "bossCanvasTransform", objects.Canvas);
            return objects;
        }

        public static Slider HpBar(string name, Transform canvas, Vector2 position)
        {
            Slider bar = UiObject(name, canvas, position, new Vector2(1200f, 30f), active: false).AddComponent<Slider>();
            bar.value = 1f;
            return bar;
        }

        /// <summary>A boss body: a sprite, a trigger box, a kinematic body, tag Boss on the enemy layer, pausable; a RectTransform if asked.</summary>
        public static GameObject Body(string name, Transform parent, Vector2 position, bool rect = false)
        {
            GameObject go = rect ? UiObject(name, parent, position) : Object(name, parent);
            go.transform.position = position;
            go.tag = "Boss";
            go.layer = LayerMask.NameToLayer("Enemy");
            go.AddComponent<SpriteRenderer>().sprite = Sprite(name.ToLowerInvariant());
            go.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.AddComponent<Pauser>();
            return go;
        }

        /// <summary>An enemy bullet: tag EnemyBullet on its layer, a sprite, a trigger circle, a kinematic body, pausable.</summary>
        public static GameObject Bullet(string name, Transform parent, float radius = 0.15f)
        {
            GameObject bullet = Object(name, parent);
            bullet.tag = "EnemyBullet";
            bullet.layer = LayerMask.NameToLayer("EnemyBullet");
            bullet.AddComponent<SpriteRenderer>().sprite = Sprite(name);
            bullet.AddComponent<CircleCollider2D>().radius = radius;
            bullet.GetComponent<CircleCollider2D>().isTrigger = true;
            bullet.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            bullet.AddComponent<Pauser>();
            return bullet;
        }

        /// <summary>The bosses' bullets, listed by BULLET_TYPE number: plain shots, the pen lights (turning, thrown, aimed) and Kurama's notes.</summary>
        private static List<GameObject> BulletPrefabs(Transform prefabs)
        {
            var list = new List<GameObject>(new GameObject[(int)BULLET_TYPE.Kame_Fire_Bullet + 1]);
            foreach (BULLET_TYPE type in new[] { BULLET_TYPE.Snipe_Normal, BULLET_TYPE.Snipe_Big, BULLET_TYPE.Wildly_Normal, BULLET_TYPE.Wildly_Long, BULLET_TYPE.Wildly_Big })
            {
                list[(int)type] = Bullet(type.ToString(), prefabs, type == BULLET_TYPE.Snipe_Big || type == BULLET_TYPE.Wildly_Big ? 0.3f : 0.15f);
                list[(int)type].AddComponent<EnemyBullet>();
            }
            GameObject turn = Bullet("Stage04_PenLightBullet_B", prefabs);
            turn.AddComponent<TurnBullet>();
            list[(int)BULLET_TYPE.Stage04_PenLightBullet_B] = turn;

            GameObject thrown = Bullet("Stage04_PenLightBullet_C", prefabs);
            thrown.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
            var throwing = thrown.AddComponent<ThrowRandomPenLight>();
            Set(throwing, "throwForce", 12f);
            Set(throwing, "ForceMultiplierMin", 0.6f);
            Set(throwing, "ForceMultiplierMax", 1f);
            Set(throwing, "throwAngle", 35f);
            list[(int)BULLET_TYPE.Stage04_PenLightBullet_C] = thrown;

            GameObject aimed = Bullet("Stage04_PenLightBullet_D", prefabs);
            Set(aimed.AddComponent<ThrowBeamPenLight>(), "speed", 8f);
            list[(int)BULLET_TYPE.Stage04_PenLightBullet_D] = aimed;

            GameObject berserk = Bullet("Kurama_Berserk_Bullet", prefabs, 0.3f);
            berserk.AddComponent<KuramaPhase3Bullet>();
            list[(int)BULLET_TYPE.Kurama_Berserk_Bullet] = berserk;
            for (BULLET_TYPE note = BULLET_TYPE.Kurama_Sound_Bullet01; note <= BULLET_TYPE.Kurama_Sound_Bullet07; note++)
            {
                list[(int)note] = Bullet(note.ToString(), prefabs);
                list[(int)note].AddComponent<EnemyBullet>();
            }
            return list;
        }
    }
}
