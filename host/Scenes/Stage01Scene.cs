using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static GameHostProgram.SceneBuilder;

namespace GameHostProgram
{
    /// <summary>
    /// Stage01.unity: the playfield walls, dead walls and bubble walls, the player prefab with its components and scene bindings,
    /// the game manager, the bullet pool, the money counter, the HUD (hearts, speed/shot icons, bombs, konburst gauge, difficulty badge),
    /// the continue prompt, the enemy manager with its control points, spawners and Stage01's waves, the mid-boss TO天狗くん,
    /// two small enemies carrying power-ups, the enemy prefabs the waves spawn, a heal pickup and soul pickups; the main camera,
    /// the stage cameras of the camera profile (VFX, pause, convert gauge) and the light; the bomb and Konburst stage objects
    /// (fade canvas, white-out, attack areas, Wadatsumi's slot), the player's bomb, Konburst and convert-shot prefabs; the F12
    /// debug menu.
    /// </summary>
    public static class Stage01Scene
    {
        public const float WallX = 6f, WallY = 5f;

        /// <summary>What a playfield gives the rest of its scene.</summary>
        public sealed class Field
        {
            public GameObject Player;
            public Transform Canvas;
        }

        public static void Setup()
        {
            SoundManager();
            Object("LoadingScene").AddComponent<LoadingScene>();
            Pooler();
            EventSystem eventSystem = EventSystem();
            ContinueUIManager continueUI = null;
            Field field = Playfield(canvas => continueUI = ContinuePrompt(canvas));
            GameObject player = field.Player;

            var gameManagerInput = Object("GameManager").AddComponent<PlayerInput>();
            gameManagerInput.actions = InputBindings.Create();
            gameManagerInput.defaultActionMap = "Player";
            var gameManager = gameManagerInput.gameObject.AddComponent<GameManager>();
            Set(gameManager, "playerInput", gameManagerInput);
            Set(gameManager, "continueUIManager", continueUI);
            Set(player.GetComponent<PlayerSceneBindings>(), "gameManager", gameManager);
            eventSystem.gameObject.AddComponent<InputSystemUIInputModule>().actionsAsset = player.GetComponent<PlayerInput>().actions;

            var enemySetting = AssetData.Load<EnemySetting>("Enemy/EnemySetting");
            EnemyManager enemyManager = Enemies(enemySetting, field.Canvas);
            Set(enemyManager, "stageWaves", AssetData.Load<StageWaveDatabase>("Enemy/StageWaveDatabase").stage1Waves);
            Transform prefabs = Object("EnemyPrefabs", null, active: false).transform;
            GameObject[] penLights = { EnemyBullet("PenLightA", prefabs), TurnBullet("PenLightB", prefabs) };
            // Phase 2's aimed 3-way bars (reached once a bomb or Konburst has taken half its HP).
            GameObject snipeBar = EnemyBullet("SnipeBar", prefabs);
            Tengu(null, penLights, snipeBar).transform.position = new Vector3(0f, -4f, 0f);
            // Two small enemies carrying power-ups.
            GameObject kooni1 = Zako("Kooni1", null, EnemyBase.ENEMY_TYPE.小鬼_ドロップ);
            kooni1.transform.position = new Vector2(0f, 1f);
            Set(kooni1.GetComponent<EnemyBase>(), "powerupItems", ePowerupItems.ショット強化);
            GameObject kooni2 = Zako("Kooni2", null, EnemyBase.ENEMY_TYPE.小鬼_ドロップ);
            Set(kooni2.GetComponent<EnemyBase>(), "powerupItems", ePowerupItems.スピード強化);
            // The ossan that a losing Wadatsumi slot sends in: a plain enemy.
            SetPrefab(enemySetting, EnemyBase.ENEMY_TYPE.おっさん, Zako("Ossan", Object("SlotEnemyPrefabs", null, active: false).transform, EnemyBase.ENEMY_TYPE.おっさん, "ossan"));
            // The enemies of the waves: the small ones and, last, TO天狗くん.
            SetPrefab(enemySetting, EnemyBase.ENEMY_TYPE.小鬼, Zako("Kooni", prefabs, EnemyBase.ENEMY_TYPE.小鬼));
            SetPrefab(enemySetting, EnemyBase.ENEMY_TYPE.小鬼_ドロップ, Zako("KooniDrop", prefabs, EnemyBase.ENEMY_TYPE.小鬼_ドロップ));
            SetPrefab(enemySetting, EnemyBase.ENEMY_TYPE.TO天狗くん, Tengu(prefabs, penLights, snipeBar));

            Pickup("HealItem", new Vector2(-3f, 0f)).AddComponent<HealItem>();
            Pickup("LargeKon", new Vector2(3f, 0f)).AddComponent<LargeKon>();
            Pickup("SmallKon", new Vector2(4f, 0f)).AddComponent<SmallKon>();
            Object("RuntimeDebugMenu").AddComponent<RuntimeDebugMenu>();
        }

        /// <summary>
        /// The pool. It makes its instances under itself, active for a moment: off the field, so a new convert bullet's spawn
        /// overlap check (PlayerAttack_ConvertBullet.OnEnable) meets no enemy there.
        /// </summary>
        public static void Pooler() => Object("ObjectPooler").AddComponent<ObjectPooler>().transform.position = new Vector3(0f, 50f, 0f);

        /// <summary>
        /// What a stage and the test mode share: the cameras, the walls, the HUD and money counter, what the scene adds to the
        /// canvas (onCanvas: Stage01's continue prompt), the bomb and Konburst stage objects and the player.
        /// </summary>
        public static Field Playfield(System.Action<Transform> onCanvas)
        {
            StageCamera();

            GameObject wallLeft = Wall("WallLeft", new Vector2(-WallX, 0f), new Vector2(1f, 2f * WallY), "Wall");
            GameObject wallRight = Wall("WallRight", new Vector2(WallX, 0f), new Vector2(1f, 2f * WallY), "Wall");
            GameObject wallTop = Wall("WallTop", new Vector2(0f, WallY), new Vector2(2f * WallX, 1f), "Wall");
            GameObject wallBottom = Wall("WallBottom", new Vector2(0f, -WallY), new Vector2(2f * WallX, 1f), "Wall");
            Wall("DeadWallLeft", new Vector2(-WallX - 4f, 0f), new Vector2(1f, 40f), "DeadWall");
            Wall("DeadWallRight", new Vector2(WallX + 4f, 0f), new Vector2(1f, 40f), "DeadWall");
            Wall("DeadWallTop", new Vector2(0f, WallY + 4f), new Vector2(40f, 1f), "DeadWall");
            Wall("DeadWallBottom", new Vector2(0f, -WallY - 4f), new Vector2(40f, 1f), "DeadWall");
            // The walls bubbles bounce off (BubbleMovement), on the field's edges.
            Wall("BubbleWallLeft", new Vector2(-WallX, 0f), new Vector2(1f, 2f * WallY), "BubbleWall");
            Wall("BubbleWallRight", new Vector2(WallX, 0f), new Vector2(1f, 2f * WallY), "BubbleWall");
            Wall("BubbleWallTop", new Vector2(0f, WallY), new Vector2(2f * WallX, 1f), "BubbleWall");
            Wall("BubbleWallBottom", new Vector2(0f, -WallY), new Vector2(2f * WallX, 1f), "BubbleWall");

            Transform canvas = UiObject("Canvas", null, size: new Vector2(1920f, 1080f)).transform;
            GameObject heartRoot = UiObject("Hearts", canvas, new Vector2(-800f, 450f));
            GameObject speedRoot = UiObject("SpeedLevel", canvas, new Vector2(-800f, 350f));
            GameObject shotRoot = UiObject("ShotLevel", canvas, new Vector2(-800f, 250f));
            GameObject bombRoot = UiObject("Bombs", canvas, new Vector2(-800f, 150f));
            GameObject face = UiObject("Face", canvas, new Vector2(-800f, -300f));
            face.AddComponent<Image>().sprite = Sprite("face_normal");
            Slider gauge = UiObject("KonburstGauge", canvas, new Vector2(-800f, 50f)).AddComponent<Slider>();
            GameObject lamp = UiObject("KonburstLamp", gauge.transform, active: false);
            GameObject gaugeFill = UiObject("Fill", gauge.transform);
            gaugeFill.AddComponent<Image>().sprite = Sprite("gauge_fill");
            TextMeshProUGUI moneyText = Text("Money", canvas, "0", new Vector2(800f, 450f));
            GameObject gameOver = UiObject("GameOver", canvas, active: false);
            Text("Label", gameOver.transform, "GAME OVER");
            GameObject badge = UiObject("DifficultyBadge", canvas, new Vector2(800f, 350f), new Vector2(240f, 80f));
            badge.AddComponent<Image>();
            DifficultyDisplay difficulty = badge.AddComponent<DifficultyDisplay>();
            Set(difficulty, "sweetSprite", Sprite("difficulty_sweet"));
            Set(difficulty, "mildSprite", Sprite("difficulty_mild"));
            Set(difficulty, "gekikaraSprite", Sprite("difficulty_gekikara"));
            Set(difficulty, "gekikaraOffset", new Vector2(0f, -20f));
            var money = Object("MoneyManager").AddComponent<MoneyManager>();
            Set(money, "moneyText", moneyText);

            onCanvas?.Invoke(canvas);
            BombStage bombStage = BombStageObjects();
            GameObject player = Player(wallLeft, wallRight, wallTop, wallBottom, heartRoot, speedRoot, shotRoot, bombRoot, face, gauge, lamp, gaugeFill, canvas, gameOver, bombStage);
            return new Field { Player = player, Canvas = canvas };
        }

        /// <summary>The enemy manager with the setting, the control points, the spawners and the canvas for boss scores.</summary>
        public static EnemyManager Enemies(EnemySetting setting, Transform canvas)
        {
            EnemyManager enemyManager = Object("EnemyManager").AddComponent<EnemyManager>();
            Set(enemyManager, "enemySetting", setting);
            Set(enemyManager, "controlPoints", ControlPoints());
            Set(enemyManager, "spawnPoints", SpawnPoints());
            Set(enemyManager, "bossCanvasTransform", canvas);
            return enemyManager;
        }

        /// <summary>The control points: 0 right, 1 upper centre, 2 left, 3 lower centre, 4 the centre of the field.</summary>
        private static Transform[] ControlPoints()
        {
            Vector2[] positions = { new Vector2(4f, -1f), new Vector2(0f, -0.5f), new Vector2(-4f, -1f), new Vector2(0f, -3.5f), new Vector2(0f, -2f) };
            var points = new Transform[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                points[i] = Object("ControlPoint" + i).transform;
                points[i].position = positions[i];
            }
            return points;
        }

        /// <summary>The spawners 0-11, one unit apart in a row below the field (the player sits at the top and shoots down).</summary>
        private static Transform[] SpawnPoints()
        {
            var points = new Transform[12];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = Object("Spawner" + i).transform;
                points[i].position = new Vector2(-5.5f + i, -6.5f);
            }
            return points;
        }

        /// <summary>The mid-boss TO天狗くん, which snipes pen-light fans (A, and the turning B in phase 2) at the player, then aimed bars in phase 2.</summary>
        public static GameObject Tengu(Transform parent, GameObject[] penLights, GameObject snipeBar)
        {
            var enemy = MidBoss<TOTengukun>("TOTengukun", parent, "totengukun", EnemyBase.ENEMY_TYPE.TO天狗くん);
            Set(enemy, "penLightBulletAPrefab", penLights[0]);
            Set(enemy, "penLightBulletBPrefab", penLights[1]);
            Set(enemy, "snipeBarBulletPrefab", snipeBar);
            return enemy.gameObject;
        }

        /// <summary>A mid-boss: an enemy body with a larger box and the mid-boss's script, of its type.</summary>
        public static T MidBoss<T>(string name, Transform parent, string sprite, EnemyBase.ENEMY_TYPE type) where T : EnemyBase
        {
            var enemy = EnemyBody(name, parent, sprite, new Vector2(1.5f, 1.5f)).AddComponent<T>();
            enemy.enemyType = type;
            enemy.isMidBoss = EnemyBase.IS_MID_BOSS.Yes;
            return enemy;
        }

        /// <summary>A small enemy: a plain EnemyBase of the type (小鬼 by default).</summary>
        public static GameObject Zako(string name, Transform parent, EnemyBase.ENEMY_TYPE type, string sprite = "kooni")
        {
            GameObject go = EnemyBody(name, parent, sprite, Vector2.one);
            go.AddComponent<EnemyBase>().enemyType = type;
            return go;
        }

        /// <summary>An enemy's body: tag and layer Enemy, a sprite, a trigger box, a kinematic Rigidbody2D (so triggers fire), Pauser.</summary>
        private static GameObject EnemyBody(string name, Transform parent, string sprite, Vector2 size)
        {
            GameObject go = Object(name, parent);
            go.tag = "Enemy";
            go.layer = LayerMask.NameToLayer("Enemy");
            go.AddComponent<SpriteRenderer>().sprite = Sprite(sprite);
            go.AddComponent<BoxCollider2D>().size = size;
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.AddComponent<Pauser>();
            return go;
        }

        /// <summary>
        /// Points every EnemySetting entry of the type at the prefab (a data file cannot hold a prefab, so the reference is set here,
        /// as the asset would hold it).
        /// </summary>
        public static void SetPrefab(EnemySetting setting, EnemyBase.ENEMY_TYPE type, GameObject prefab)
        {
            foreach (StageData stage in setting.allStageData)
                foreach (EnemyData data in stage.enemyDartaList)
                    if (data.enemyType == type) data.prefab = prefab;
        }

        /// <summary>A pooled enemy bullet (EnemyBullet): tag and layer EnemyBullet, a sprite named after it, a trigger circle, Pauser.</summary>
        public static GameObject EnemyBullet(string name, Transform parent)
        {
            GameObject bullet = BulletBody(name, parent);
            bullet.AddComponent<EnemyBullet>();
            return bullet;
        }

        /// <summary>A pooled bullet that turns as it flies (TurnBullet).</summary>
        public static GameObject TurnBullet(string name, Transform parent)
        {
            GameObject bullet = BulletBody(name, parent);
            bullet.AddComponent<TurnBullet>();
            return bullet;
        }

        private static GameObject BulletBody(string name, Transform parent)
        {
            GameObject bullet = Object(name, parent);
            bullet.tag = "EnemyBullet";
            bullet.layer = LayerMask.NameToLayer("EnemyBullet");
            bullet.AddComponent<SpriteRenderer>().sprite = Sprite(name);
            bullet.AddComponent<CircleCollider2D>().radius = 0.15f;
            bullet.GetComponent<CircleCollider2D>().isTrigger = true;
            bullet.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            bullet.AddComponent<Pauser>();
            return bullet;
        }

        /// <summary>A trigger box with the tag; the playfield walls are on the Wall layer too (the mid-bosses' charges raycast for it).</summary>
        private static GameObject Wall(string name, Vector2 position, Vector2 size, string tag)
        {
            GameObject go = Object(name);
            go.tag = tag;
            if (tag == "Wall") go.layer = LayerMask.NameToLayer("Wall");
            go.transform.position = position;
            go.AddComponent<BoxCollider2D>().size = size;
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            return go;
        }

        private static GameObject Pickup(string name, Vector2 position)
        {
            GameObject go = Object(name);
            go.tag = "Item";
            go.transform.position = position;
            go.AddComponent<SpriteRenderer>().sprite = Sprite(name);
            go.AddComponent<CircleCollider2D>().isTrigger = true;
            return go;
        }

        /// <summary>
        /// The player prefab: root, input, bindings (the bomb section from the bomb stage), the four facades with their logic and
        /// view components, the snake-bit manager and the Konburst orchestrator, and the convert-shot, bomb and Konburst prefabs.
        /// </summary>
        private static GameObject Player(GameObject wallLeft, GameObject wallRight, GameObject wallTop, GameObject wallBottom,
            GameObject heartRoot, GameObject speedRoot, GameObject shotRoot, GameObject bombRoot, GameObject face,
            Slider gauge, GameObject lamp, GameObject gaugeFill, Transform canvas, GameObject gameOver, BombStage bombStage)
        {
            GameObject player = Object("Player");
            player.tag = "Player";
            player.layer = LayerMask.NameToLayer("Player");
            player.transform.position = new Vector3(0f, 3f, 0f);
            player.AddComponent<SpriteRenderer>().sprite = Sprite("player");
            Animator animator = player.AddComponent<Animator>();
            player.AddComponent<CircleCollider2D>().radius = 0.2f;
            var body = player.AddComponent<Rigidbody2D>();
            body.bodyType = RigidbodyType2D.Kinematic;
            player.AddComponent<Pauser>();

            var input = player.AddComponent<PlayerInput>();
            input.actions = InputBindings.Create();
            input.defaultActionMap = "Player";
            player.AddComponent<PlayerInputHandler>();

            var bindings = player.AddComponent<PlayerSceneBindings>();
            Set(bindings, "wallLeft", wallLeft);
            Set(bindings, "wallRight", wallRight);
            Set(bindings, "wallTop", wallTop);
            Set(bindings, "wallBottom", wallBottom);
            Set(bindings, "speedLevelIconRoot", speedRoot);
            Set(bindings, "shotPowerIconRoot", shotRoot);
            Set(bindings, "heartRoot", heartRoot);
            Set(bindings, "faceObject", face);
            Set(bindings, "bombIconRoot", bombRoot);
            Set(bindings, "konburstSlider", gauge);
            Set(bindings, "konburstLamp", lamp);
            Set(bindings, "konburstGaugeFill", gaugeFill);
            Set(bindings, "mainCanvas", canvas.gameObject);
            Set(bindings, "gameOverObject", gameOver);
            Set(bindings, "bombFadeCanvas", bombStage.FadeCanvas);
            Set(bindings, "bombFadeObject", bombStage.FadePanel);
            Set(bindings, "bombFade", bombStage.Fade);
            Set(bindings, "bombCollision", bombStage.BombCollision);
            Set(bindings, "konBurstCollision", bombStage.KonburstCollision);
            Set(bindings, "directionalLight", bombStage.DirectionalLight);

            Transform prefabs = Object("PlayerPrefabs", null, active: false).transform;
            GameObject icon = UiObject("LevelIcon", prefabs);
            icon.AddComponent<Image>().sprite = Sprite("level_icon");
            GameObject heart = UiObject("Heart", prefabs);
            heart.AddComponent<Image>();
            GameObject bombIcon = UiObject("BombIcon", prefabs);
            bombIcon.AddComponent<Image>().sprite = Sprite("bomb_icon");
            GameObject levelUpEffect = Object("LevelUpEffect", prefabs);
            levelUpEffect.AddComponent<SpriteRenderer>().sprite = Sprite("level_up");
            levelUpEffect.AddComponent<PowerupEffect>();
            GameObject deathEffect = Object("DeathEffect", prefabs);
            deathEffect.AddComponent<EffectPlayerDeath>();

            var health = player.AddComponent<PlayerHealth>();
            Set(health, "healthLogic", player.AddComponent<PlayerHealthLogic>());
            Set(health, "graceBombController", player.AddComponent<GraceBombController>());
            Set(health, "spriteRenderer", player.GetComponent<SpriteRenderer>());
            // The bubble trap and the icon over the player that asks for left/right struggling while trapped.
            Set(health, "bubbleTrapController", player.AddComponent<BubbleTrapController>());
            GameObject struggleIcon = Object("StruggleIcon", player.transform);
            struggleIcon.transform.localPosition = new Vector3(0f, 0.8f, 0f);
            struggleIcon.AddComponent<SpriteRenderer>().sprite = Sprite("struggle_icon");
            Set(health, "struggleIcon", struggleIcon);
            Set(health, "heartPrefab", heart);
            Set(health, "heartSprites", new[] { Sprite("heart_half"), Sprite("heart_full"), Sprite("shield_none"), Sprite("shield_half"), Sprite("shield_full") });
            Set(health, "deathEffectPrefab", deathEffect);

            var movement = player.AddComponent<PlayerMovement>();
            Set(movement, "animator", animator);
            Set(movement, "movementView", player.AddComponent<PlayerMovementView>());
            Set(movement, "animatorView", player.AddComponent<PlayerAnimatorView>());
            Set(movement, "speedLevelIconPrefab", icon);
            Set(movement, "speedLevelUpEffectPrefab", levelUpEffect);
            foreach (string field in new[] { "Front", "FrontLeft", "FrontRight", "FrontDamage", "Back", "BackLeft", "BackRight", "BackDamage",
                "Death1", "Death2", "ShieldFront", "ShieldFrontLeft", "ShieldFrontRight", "ShieldBack", "ShieldBackLeft", "ShieldBackRight" })
                Set(movement, "animPlayer" + field, Controller("player_" + field));

            GameObject firePoint = Object("FirePoint", player.transform);
            firePoint.transform.localPosition = new Vector3(0f, -0.5f, 0f);
            GameObject konField = Object("KonField", player.transform);
            konField.AddComponent<SpriteRenderer>().sprite = Sprite("kon_field");
            konField.AddComponent<CircleCollider2D>().isTrigger = true;
            // Its own body: a trigger on the player's body would pass its contacts (up to 3 units away while charging) to
            // PlayerHealthLogic as hits on the player.
            konField.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var shot = player.AddComponent<PlayerShotManager>();
            Set(shot, "normalBulletPrefab", NormalBulletPrefab(prefabs));
            Set(shot, "firePoint", firePoint.transform);
            Set(shot, "shotView", player.AddComponent<PlayerShotView>());
            Set(shot, "shotPowerIconPrefab", icon);
            Set(shot, "normalShotLevelUpEffectPrefab", levelUpEffect);
            Set(shot, "konFieldObject", konField);
            var convertShotData = AssetData.Load<ConvertShotData>("Player/ConvertShotData");
            var snakeBitManager = player.AddComponent<KuchinawaSnakeBitManager>();
            ConvertShots(player, shot, snakeBitManager, convertShotData, prefabs, canvas);

            var bomb = player.AddComponent<PlayerBombManager>();
            Set(bomb, "bombKonburstView", player.AddComponent<BombKonburstView>());
            Set(bomb, "bombIconPrefab", bombIcon);
            Set(bomb, "gaugeDefaultSprite", Sprite("gauge_fill"));
            Set(bomb, "bombKonburstOrchestrator", player.AddComponent<BombKonburstOrchestrator>());
            Set(bomb, "snakeBitManager", snakeBitManager);
            Set(bomb, "convertShotData", convertShotData);
            Set(bomb, "whiteOutImage", bombStage.WhiteOut);
            Set(bomb, "wadatsumiReelManager", bombStage.Reel);
            BombEffects(bomb, prefabs);
            KonburstEffects(bomb, prefabs);

            var root = player.AddComponent<PlayerRoot>();
            Set(root, "config", ScriptableObject.CreateInstance<PlayerConfig>());
            return player;
        }

        /// <summary>
        /// The main camera: orthographic, 10 units high, looking at the field (Wadatsumi's bounce bounds, the slot's ossans and the
        /// charge indicator read it); then the stage cameras the camera profile switches (StageCameraQualityController): the VFX
        /// camera with post-processing, the pause camera (off until a pause) and the convert-gauge camera.
        /// </summary>
        private static void StageCamera()
        {
            GameObject camera = Object("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            camera.AddComponent<Camera>().orthographicSize = 5f;
            foreach (string name in new[] { "VFXCamera", "PauseCamera", "ConvertGaugeCamera" })
                Object(name).AddComponent<Camera>().enabled = name != "PauseCamera";
        }

        /// <summary>The scene-root objects that PlayerSceneBindings' bomb section and the bomb manager point at.</summary>
        private sealed class BombStage
        {
            public GameObject FadeCanvas, FadePanel, WhiteOut, BombCollision, KonburstCollision, DirectionalLight;
            public BombFade Fade;
            public ReelManager Reel;
        }

        /// <summary>
        /// The bomb and Konburst stage objects: the bomb-fade canvas with its black fade panel (Image + BombFade, clear until a
        /// bomb) and the white-out image waiting below the screen, the two attack areas the effects switch on, the directional
        /// light and Wadatsumi's slot.
        /// </summary>
        private static BombStage BombStageObjects()
        {
            var stage = new BombStage();
            stage.FadeCanvas = UiObject("BombFadeCanvas", null, size: new Vector2(1920f, 1080f));
            stage.FadeCanvas.AddComponent<Canvas>();
            stage.FadePanel = UiObject("BombFade", stage.FadeCanvas.transform, size: new Vector2(1920f, 1080f));
            Image black = stage.FadePanel.AddComponent<Image>();
            black.sprite = Sprite("bomb_fade");
            black.color = new Color(0f, 0f, 0f, 0f);
            stage.Fade = stage.FadePanel.AddComponent<BombFade>();
            stage.WhiteOut = UiObject("WhiteOut", stage.FadeCanvas.transform, new Vector2(0f, -360f), new Vector2(1920f, 720f), active: false);
            stage.WhiteOut.AddComponent<Image>().sprite = Sprite("white_out");

            stage.BombCollision = AttackArea("BombCollision");
            stage.BombCollision.AddComponent<PlayerAttack_Bomb>();
            stage.KonburstCollision = AttackArea("KonburstCollision");
            // One area serves every shot type; its characterType only matters for Kurama's boss rate, so it keeps the default.
            stage.KonburstCollision.AddComponent<PlayerAttack_Konburst>();
            stage.DirectionalLight = Object("Directional Light");
            stage.Reel = WadatsumiSlot();
            return stage;
        }

        /// <summary>
        /// A field-wide attack area, off until a bomb or Konburst turns it on: trigger box + kinematic Rigidbody2D, and a
        /// BulletEraser for enemy shots that come in while it is on (BombResistant objects are spared).
        /// </summary>
        private static GameObject AttackArea(string name)
        {
            GameObject area = Object(name, null, active: false);
            area.AddComponent<BoxCollider2D>().size = new Vector2(2f * WallX, 2f * WallY);
            area.GetComponent<BoxCollider2D>().isTrigger = true;
            area.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var eraser = area.AddComponent<BulletEraser>();
            Set(eraser, "erasableLayerMask", (LayerMask)LayerMask.GetMask("EnemyBullet"));
            Set(eraser, "erasableTags", new[] { "EnemyBullet" });
            return area;
        }

        /// <summary>
        /// Wadatsumi's slot: a hidden panel (the reel's grandparent, which the Konburst shows and the reel hides again) holding the
        /// frame and the reel of 7 symbol sprites; red heart, ossan and golden heart by weight. Space also spins it (SlotInputController).
        /// </summary>
        private static ReelManager WadatsumiSlot()
        {
            GameObject panel = Object("WadatsumiSlot", null, active: false);
            panel.transform.position = new Vector3(0f, 1f, 0f);
            GameObject frame = Object("Frame", panel.transform);
            frame.AddComponent<SpriteRenderer>().sprite = Sprite("slot_frame");
            GameObject reel = Object("Reel", frame.transform);
            var renderers = new List<SpriteRenderer>();
            for (int i = 0; i < 7; i++)
            {
                GameObject symbol = Object("Symbol" + i, reel.transform);
                symbol.transform.localPosition = new Vector3(0f, 3f - i, 0f);
                renderers.Add(symbol.AddComponent<SpriteRenderer>());
            }
            var manager = reel.AddComponent<ReelManager>();
            manager.symbolList = new List<SymbolData>
            {
                new SymbolData { type = SymbolType.RedHeart, sprite = Sprite("slot_red_heart"), probabilityWeight = 50 },
                new SymbolData { type = SymbolType.Ossan, sprite = Sprite("slot_ossan"), probabilityWeight = 35 },
                new SymbolData { type = SymbolType.GoldenHeart, sprite = Sprite("slot_golden_heart"), probabilityWeight = 15 },
            };
            manager.symbolRenderers = renderers;
            Set(panel.AddComponent<SlotInputController>(), "reelManager", manager);
            return manager;
        }

        /// <summary>
        /// Convert (charge) shots: the two charge gauges, the data, Hakumen's fire point and focus-charge indicator, each shot
        /// type's bullet prefabs, Wadatsumi's settings (data file; its defense effect is a prefab, so it is set here) and the
        /// Kuchinawa snake-bit manager that the shot and the bomb share.
        /// </summary>
        private static void ConvertShots(GameObject player, PlayerShotManager shot, KuchinawaSnakeBitManager snakeBitManager,
            ConvertShotData data, Transform prefabs, Transform canvas)
        {
            Set(shot, "gaugeSlider1", ChargeGauge("ConvertGauge1", canvas, new Vector2(-800f, -50f)));
            Set(shot, "gaugeSlider2", ChargeGauge("ConvertGauge2", canvas, new Vector2(-800f, -100f)));
            Set(shot, "convertShotData", data);
            Set(shot, "chargeIndicatorPrefab", ChargeIndicatorPrefab(prefabs));
            GameObject firePoint1 = Object("FirePoint1", player.transform);
            firePoint1.transform.localPosition = new Vector3(0f, -0.3f, 0f);
            Set(shot, "firePoint1", firePoint1.transform);

            GameObject douji = ConvertBullet("ConvertDoujiBullet", prefabs, SHOT_TYPE.DOUJI, false, 0.6f);
            douji.AddComponent<ConvertDoujiBullet>();
            Set(shot, "doujiBulletPrefab", douji);
            GameObject tsukumo = ConvertBullet("ConvertTsukumoBullet", prefabs, SHOT_TYPE.TSUKUMO, true, 0.4f);
            tsukumo.AddComponent<ConvertTsukumoBullet>();
            Set(shot, "tsukumoBulletPrefab", tsukumo);

            KuchinawaPrefabs(shot, snakeBitManager, prefabs);
            KuramaPrefabs(shot, prefabs);
            WadatsumiPrefabs(shot, prefabs);

            GameObject hakumenFull = ConvertBullet("ConvertHakumenFullBullet", prefabs, SHOT_TYPE.HAKUMEN, true, 0.2f);
            hakumenFull.AddComponent<ConvertHakumenBullet_Full>();
            Set(shot, "hakumenFullBulletPrefab", hakumenFull);
            GameObject hakumenHalf = ConvertBullet("ConvertHakumenHalfBullet", prefabs, SHOT_TYPE.HAKUMEN, true, 0.2f);
            hakumenHalf.AddComponent<ConvertHakumenBullet_Half>();
            Set(shot, "hakumenHalfBulletPrefab", hakumenHalf);
        }

        /// <summary>A charge gauge slider of the HUD (hidden until a charge starts) with its fill image.</summary>
        private static GameObject ChargeGauge(string name, Transform canvas, Vector2 position)
        {
            GameObject go = UiObject(name, canvas, position, new Vector2(200f, 20f));
            go.AddComponent<Slider>();
            UiObject("Fill", go.transform).AddComponent<Image>().sprite = Sprite("convert_gauge_fill");
            return go;
        }

        /// <summary>Hakumen's focus-charge wedge: a radial-filled Image with ChargeIndicator, made under the main canvas.</summary>
        private static GameObject ChargeIndicatorPrefab(Transform prefabs)
        {
            GameObject go = UiObject("ChargeIndicator", prefabs, size: new Vector2(400f, 400f));
            Image image = go.AddComponent<Image>();
            image.sprite = Sprite("charge_indicator");
            image.type = Image.Type.Filled;
            go.AddComponent<ChargeIndicator>();
            return go;
        }

        /// <summary>
        /// Kuchinawa: the snake bit (sprite, "LaunchPoint" and "LockOnCursor" children), the full-charge breath bound to the player
        /// or a snake (multi-hit, ticks its own hits), the Saber half-charge slash and the scar it leaves.
        /// </summary>
        private static void KuchinawaPrefabs(PlayerShotManager shot, KuchinawaSnakeBitManager snakeBitManager, Transform prefabs)
        {
            GameObject snake = Object("KuchinawaSnakeBit", prefabs);
            snake.AddComponent<SpriteRenderer>().sprite = Sprite("kuchinawa_snake_bit");
            GameObject launchPoint = Object("LaunchPoint", snake.transform);
            launchPoint.transform.localPosition = new Vector3(0f, 0.5f, 0f);
            GameObject cursor = Object("LockOnCursor", snake.transform);
            SpriteRenderer cursorRenderer = cursor.AddComponent<SpriteRenderer>();
            cursorRenderer.sprite = Sprite("lock_on_cursor");
            var bit = snake.AddComponent<KuchinawaSnakeBit>();
            Set(bit, "launchPoint", launchPoint.transform);
            Set(bit, "lockOnCursorRenderer", cursorRenderer);

            // The breath's sprite faces down from the mouth, so the box hangs below the origin.
            GameObject full = ConvertBullet("ConvertKuchinawaBullet", prefabs, SHOT_TYPE.KUCHINAWA, false, 0f);
            BoxCollider2D breath = full.AddComponent<BoxCollider2D>();
            breath.size = new Vector2(1f, 4f);
            breath.offset = new Vector2(0f, -2.2f);
            breath.isTrigger = true;
            full.AddComponent<ConvertKuchinawaBullet>();

            GameObject slash = ConvertBullet("KuchinawaSaberSlash", prefabs, SHOT_TYPE.KUCHINAWA, false, 0f);
            BoxCollider2D blade = slash.AddComponent<BoxCollider2D>();
            blade.size = new Vector2(1f, 3f);
            blade.offset = new Vector2(0f, 1.5f);
            blade.isTrigger = true;
            slash.AddComponent<ConvertKuchinawaBullet_Half>();
            GameObject scar = Object("KuchinawaSaberScar", prefabs);
            scar.AddComponent<SpriteRenderer>().sprite = Sprite("saber_scar");
            scar.AddComponent<SaberSlashScarEffect>();

            Set(snakeBitManager, "snakeBitPrefab", snake);
            Set(snakeBitManager, "fullChargeBulletPrefab", full);
            Set(shot, "kuchinawaSnakeBitPrefab", snake);
            Set(shot, "kuchinawaFullBulletPrefab", full);
            Set(shot, "kuchinawaSaberSlashPrefab", slash);
            Set(shot, "kuchinawaSaberScarPrefab", scar);
            Set(shot, "snakeBitManager", snakeBitManager);
        }

        /// <summary>
        /// Kurama: the half-charge fan bullet and the full-charge orbiting souls: index 0 the normal ring (one layer of 4), 1..3 the
        /// three rings of speed level MAX (index 1 carries the MAX layout).
        /// </summary>
        private static void KuramaPrefabs(PlayerShotManager shot, Transform prefabs)
        {
            GameObject half = ConvertBullet("ConvertKuramaHalfBullet", prefabs, SHOT_TYPE.KURAMA, true, 0.25f);
            half.AddComponent<HalfConvertKuramaBullet>();
            Set(shot, "kuramaHalfBulletPrefab", half);

            var full = new GameObject[4];
            for (int i = 0; i < full.Length; i++)
            {
                full[i] = ConvertBullet(i == 0 ? "ConvertKuramaOrbit" : "ConvertKuramaOrbitMax" + i, prefabs, SHOT_TYPE.KURAMA, false, 0.3f);
                full[i].AddComponent<ConvertKuramaBulletFull>();
            }
            Set(shot, "kuramaFullBulletPrefabs", full);
        }

        /// <summary>
        /// Wadatsumi: the bouncing full-charge bullet, the half-charge bubble shield that follows the player and blocks enemy
        /// shots, and the flash it leaves on a blocked shot (pooled: ReturnToPoolAfterEffect).
        /// </summary>
        private static void WadatsumiPrefabs(PlayerShotManager shot, Transform prefabs)
        {
            GameObject full = ConvertBullet("ConvertWadatsumiFullBullet", prefabs, SHOT_TYPE.WADATSUMI, false, 0.9f);
            full.AddComponent<ConvertWadatsumiBullet_Full>();
            GameObject half = ConvertBullet("ConvertWadatsumiHalfBullet", prefabs, SHOT_TYPE.WADATSUMI, false, 1f);
            half.AddComponent<ConvertWadatsumiBullet_Half>();
            GameObject flash = Object("WadatsumiDefenseEffect", prefabs);
            flash.AddComponent<SpriteRenderer>().sprite = Sprite("wadatsumi_defense");
            Set(flash.AddComponent<ReturnToPoolAfterEffect>(), "effectDuration", 0.3f);

            var settings = AssetData.Load<ConvertWadatsumiSettings>("Player/ConvertWadatsumiSettings");
            settings.halfChargeDefenseEffectPrefab = flash;
            Set(shot, "wadatsumiFullBulletPrefab", full);
            Set(shot, "wadatsumiHalfBulletPrefab", half);
            Set(shot, "wadatsumiSettings", settings);
        }

        /// <summary>
        /// A convert bullet: tagged PlayerBullet, a sprite, a trigger circle (radius 0: the caller adds its own collider), a
        /// kinematic Rigidbody2D so triggers fire, Pauser, and PlayerAttack_ConvertBullet of the shot type (power from the shot
        /// manager).
        /// </summary>
        private static GameObject ConvertBullet(string name, Transform prefabs, SHOT_TYPE type, bool singleHit, float radius)
        {
            GameObject bullet = AttackBody(name, prefabs, radius);
            bullet.AddComponent<Pauser>();
            var attack = bullet.AddComponent<PlayerAttack_ConvertBullet>();
            Set(attack, "characterType", type);
            Set(attack, "isSingleHit", singleHit);
            return bullet;
        }

        /// <summary>A player attack's body: tag PlayerBullet, a sprite named after it, a trigger circle (unless radius is 0), a kinematic Rigidbody2D.</summary>
        private static GameObject AttackBody(string name, Transform prefabs, float radius)
        {
            GameObject go = Object(name, prefabs);
            go.tag = "PlayerBullet";
            go.AddComponent<SpriteRenderer>().sprite = Sprite(name);
            if (radius > 0f)
            {
                go.AddComponent<CircleCollider2D>().radius = radius;
                go.GetComponent<CircleCollider2D>().isTrigger = true;
            }
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            return go;
        }

        /// <summary>
        /// The bomb's effect prefabs: the beam (HoneGBoom) and blast (BombBoom) sprites that grow and fade, and the particle burst
        /// (a ParticleSystem; ReturnToPoolAfterEffect stands for its stop action, which the stand-in system does not run).
        /// </summary>
        private static void BombEffects(PlayerBombManager bomb, Transform prefabs)
        {
            GameObject beam = Object("HoneGBoom", prefabs);
            beam.AddComponent<SpriteRenderer>().sprite = Sprite("hone_g_boom");
            GameObject blast = Object("BombBoom", prefabs);
            blast.AddComponent<SpriteRenderer>().sprite = Sprite("bomb_boom");
            GameObject particle = Object("BombParticle", prefabs);
            particle.AddComponent<ParticleSystem>();
            Set(particle.AddComponent<ReturnToPoolAfterEffect>(), "effectDuration", 1.5f);
            Set(bomb, "honeGBoomPrefab", beam);
            Set(bomb, "bombBoomPrefab", blast);
            Set(bomb, "bombParticlePrefab", particle);
        }

        /// <summary>
        /// The Konburst prefabs: the cut-in (RectTransform + Image + KonburstCutin, moved under the main canvas), then per shot type
        /// Douji's burst (gone after the 5 s burst), Tsukumo's dolls, Kuchinawa's snake, Kurama's soul icons, Wadatsumi's
        /// tamatebako and Hakumen's clone. The attacks carry PlayerAttack_Konburst of their type.
        /// </summary>
        private static void KonburstEffects(PlayerBombManager bomb, Transform prefabs)
        {
            GameObject cutin = UiObject("KonburstCutin", prefabs, size: new Vector2(1920f, 400f));
            cutin.AddComponent<Image>().sprite = Sprite("konburst_cutin");
            cutin.AddComponent<KonburstCutin>();
            Set(bomb, "konburstCutinPrefab", cutin);

            GameObject douji = KonburstAttack("DoujiKonburst", prefabs, SHOT_TYPE.DOUJI, 3f);
            Set(douji.AddComponent<ReturnToPoolAfterEffect>(), "effectDuration", 5f);
            Set(bomb, "doujiKonburstPrefab", douji);
            GameObject doll = KonburstAttack("TsukumoKonburst", prefabs, SHOT_TYPE.TSUKUMO, 1f);
            doll.AddComponent<KonburstTsukumoBullet>();
            Set(bomb, "tsukumoKonburstPrefab", doll);

            // The snake hangs 2 units below the player and reaches far down the field; the polygon is its hit area.
            GameObject snake = KonburstAttack("KuchinawaKonburst", prefabs, SHOT_TYPE.KUCHINAWA, 0f);
            PolygonCollider2D body = snake.AddComponent<PolygonCollider2D>();
            body.points = new[] { new Vector2(-1f, -7f), new Vector2(1f, -7f), new Vector2(1f, 1f), new Vector2(-1f, 1f) };
            body.isTrigger = true;
            snake.AddComponent<CircleCollider2D>().isTrigger = true;
            var snakeBullet = snake.AddComponent<KonburstKuchinawaBullet>();
            Set(snakeBullet, "positionStrength", new Vector3(0.2f, 0.2f, 0f));
            Set(snakeBullet, "rotationStrength", new Vector3(0f, 0f, 2f));
            Set(bomb, "kuchinawaKonburstPrefab", snake);

            // Kurama's icons: the burst disables each icon's first MonoBehaviour (its own motion) while it pulls them in.
            var icons = new GameObject[3];
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i] = AttackBody("KuramaSoulIcon" + i, prefabs, 0.3f);
                icons[i].AddComponent<KonburstKuramaBullet>();
                Set(icons[i].AddComponent<PlayerAttack_Konburst>(), "characterType", SHOT_TYPE.KURAMA);
            }
            Set(bomb, "kuramaSoulBurstIconPrefabs", icons);

            GameObject box = Object("WadatsumiTamatebako", prefabs);
            box.AddComponent<SpriteRenderer>().sprite = Sprite("wadatsumi_tamatebako");
            box.AddComponent<CircleCollider2D>().radius = 0.8f;
            box.GetComponent<CircleCollider2D>().isTrigger = true;
            box.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            box.AddComponent<KonburstWadatsumiBullet>();
            Set(bomb, "wadatsumiTamatebakoPrefab", box);

            Set(bomb, "hakumenClonePrefab", HakumenClonePrefab(prefabs));
        }

        /// <summary>A Konburst attack: a player attack body with PlayerAttack_Konburst of the type (hits each enemy once per burst).</summary>
        private static GameObject KonburstAttack(string name, Transform prefabs, SHOT_TYPE type, float radius)
        {
            GameObject go = AttackBody(name, prefabs, radius);
            Set(go.AddComponent<PlayerAttack_Konburst>(), "characterType", type);
            return go;
        }

        /// <summary>Hakumen's clone: sprite, Animator with its six facing controllers, a "FirePoint" child; it fires the player's normal bullet.</summary>
        private static GameObject HakumenClonePrefab(Transform prefabs)
        {
            GameObject clone = Object("HakumenClone", prefabs);
            clone.AddComponent<SpriteRenderer>().sprite = Sprite("hakumen_clone");
            clone.AddComponent<Animator>();
            GameObject firePoint = Object("FirePoint", clone.transform);
            firePoint.transform.localPosition = new Vector3(0f, -0.5f, 0f);
            var follower = clone.AddComponent<KonburstHakumenBullet>();
            Set(follower, "firePoint", firePoint.transform);
            foreach (string facing in new[] { "Front", "FrontLeft", "FrontRight", "Back", "BackLeft", "BackRight" })
                Set(follower, "animController" + facing, Controller("hakumen_clone_" + facing));
            return clone;
        }

        private static RuntimeAnimatorController Controller(string name) => new RuntimeAnimatorController { name = name };

        private static GameObject NormalBulletPrefab(Transform prefabs)
        {
            GameObject bullet = Object("NormalBullet", prefabs);
            bullet.tag = "PlayerBullet";
            bullet.AddComponent<SpriteRenderer>().sprite = Sprite("normal_bullet");
            bullet.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.5f);
            bullet.GetComponent<BoxCollider2D>().isTrigger = true;
            bullet.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            bullet.AddComponent<Pauser>();
            bullet.AddComponent<NormalBullet>();
            bullet.AddComponent<PlayerAttack_NormalBullet>();
            return bullet;
        }

        /// <summary>The continue prompt: root, panel, Continue / GiveUp buttons, the Easy mark, 3 stock icons, soul prefabs and count.</summary>
        private static ContinueUIManager ContinuePrompt(Transform canvas)
        {
            GameObject root = UiObject("ContinueUI", canvas, active: false);
            GameObject panel = UiObject("Panel", root.transform);
            Button continueButton = PromptButton("Continue", panel.transform, new Vector2(0f, 0f));
            Button giveUpButton = PromptButton("GiveUp", panel.transform, new Vector2(0f, -120f));
            continueButton.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = giveUpButton };
            giveUpButton.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = continueButton };
            TextMeshProUGUI easyIcon = Text("Easy", panel.transform, "EASY", new Vector2(0f, 200f));
            var stocks = new GameObject[3];
            for (int i = 0; i < stocks.Length; i++)
            {
                stocks[i] = UiObject("Stock" + (i + 1), panel.transform, new Vector2(-100f + 100f * i, 120f));
                stocks[i].AddComponent<Image>().sprite = Sprite("continue_stock");
            }
            Transform prefabs = Object("ContinuePrefabs", null, active: false).transform;
            GameObject largeSoul = Object("LargeSoul", prefabs);
            largeSoul.AddComponent<SpriteRenderer>().sprite = Sprite("large_soul");
            GameObject smallSoul = Object("SmallSoul", prefabs);
            smallSoul.AddComponent<SpriteRenderer>().sprite = Sprite("small_soul");

            var manager = canvas.gameObject.AddComponent<ContinueUIManager>();
            Set(manager, "rootObject", root);
            Set(manager, "panelObject", panel);
            Set(manager, "continueButton", continueButton);
            Set(manager, "giveUpButton", giveUpButton);
            Set(manager, "easyIcon", easyIcon);
            Set(manager, "stockIcons", stocks);
            Set(manager, "largeSoulPrefab", largeSoul);
            Set(manager, "smallSoulPrefab", smallSoul);
            Set(manager, "soulCountText", Text("SoulCount", panel.transform, "", new Vector2(0f, 300f)));
            return manager;
        }

        private static Button PromptButton(string label, Transform parent, Vector2 position)
        {
            GameObject go = UiObject(label + "Button", parent, position, new Vector2(240f, 80f));
            go.AddComponent<Image>().sprite = Sprite("button");
            Text("Label", go.transform, label);
            return go.AddComponent<Button>();
        }
    }
}
