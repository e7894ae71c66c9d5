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
    /// Stage01.unity: the playfield walls and dead walls, the player prefab with its components and scene bindings,
    /// the game manager, the bullet pool, the money counter, the HUD (hearts, speed/shot icons, bombs, konburst gauge),
    /// the continue prompt, a heal pickup and soul pickups.
    /// </summary>
    public static class Stage01Scene
    {
        public const float WallX = 6f, WallY = 5f;

        public static void Setup()
        {
            SoundManager();
            Object("LoadingScene").AddComponent<LoadingScene>();
            Object("ObjectPooler").AddComponent<ObjectPooler>();
            EventSystem eventSystem = EventSystem();

            GameObject wallLeft = Wall("WallLeft", new Vector2(-WallX, 0f), new Vector2(1f, 2f * WallY), "Wall");
            GameObject wallRight = Wall("WallRight", new Vector2(WallX, 0f), new Vector2(1f, 2f * WallY), "Wall");
            GameObject wallTop = Wall("WallTop", new Vector2(0f, WallY), new Vector2(2f * WallX, 1f), "Wall");
            GameObject wallBottom = Wall("WallBottom", new Vector2(0f, -WallY), new Vector2(2f * WallX, 1f), "Wall");
            Wall("DeadWallLeft", new Vector2(-WallX - 4f, 0f), new Vector2(1f, 40f), "DeadWall");
            Wall("DeadWallRight", new Vector2(WallX + 4f, 0f), new Vector2(1f, 40f), "DeadWall");
            Wall("DeadWallTop", new Vector2(0f, WallY + 4f), new Vector2(40f, 1f), "DeadWall");
            Wall("DeadWallBottom", new Vector2(0f, -WallY - 4f), new Vector2(40f, 1f), "DeadWall");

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
            var money = Object("MoneyManager").AddComponent<MoneyManager>();
            Set(money, "moneyText", moneyText);

            ContinueUIManager continueUI = ContinuePrompt(canvas);
            GameObject player = Player(wallLeft, wallRight, wallTop, wallBottom, heartRoot, speedRoot, shotRoot, bombRoot, face, gauge, lamp, gaugeFill, canvas, gameOver);

            var gameManagerInput = Object("GameManager").AddComponent<PlayerInput>();
            gameManagerInput.actions = InputBindings.Create();
            gameManagerInput.defaultActionMap = "Player";
            var gameManager = gameManagerInput.gameObject.AddComponent<GameManager>();
            Set(gameManager, "playerInput", gameManagerInput);
            Set(gameManager, "continueUIManager", continueUI);
            Set(player.GetComponent<PlayerSceneBindings>(), "gameManager", gameManager);
            eventSystem.gameObject.AddComponent<InputSystemUIInputModule>().actionsAsset = player.GetComponent<PlayerInput>().actions;

            EnemyManager enemyManager = Object("EnemyManager").AddComponent<EnemyManager>();
            Set(enemyManager, "enemySetting", AssetData.Load<EnemySetting>("Enemy/EnemySetting"));
            Set(enemyManager, "controlPoints", ControlPoints());
            Set(enemyManager, "bossCanvasTransform", canvas);
            Shooter();
            Zako("Kooni1", new Vector2(0f, 1f), ePowerupItems.ショット強化);
            Zako("Kooni2", new Vector2(0f, 0f), ePowerupItems.スピード強化);

            Pickup("HealItem", new Vector2(-3f, 0f)).AddComponent<HealItem>();
            Pickup("LargeKon", new Vector2(3f, 0f)).AddComponent<LargeKon>();
            Pickup("SmallKon", new Vector2(4f, 0f)).AddComponent<SmallKon>();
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

        /// <summary>The mid-boss TO天狗くん, which snipes pen-light fans at the player (Stage01's shooter).</summary>
        private static void Shooter()
        {
            Transform prefabs = Object("EnemyPrefabs", null, active: false).transform;
            GameObject penLightA = EnemyBulletPrefab("PenLightA", prefabs).gameObject;
            penLightA.AddComponent<EnemyBullet>();
            GameObject penLightB = EnemyBulletPrefab("PenLightB", prefabs).gameObject;
            penLightB.AddComponent<TurnBullet>();

            GameObject go = Object("TOTengukun");
            go.tag = "Enemy";
            go.layer = LayerMask.NameToLayer("Enemy");
            go.transform.position = new Vector3(0f, -4f, 0f);
            go.AddComponent<SpriteRenderer>().sprite = Sprite("totengukun");
            go.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.AddComponent<Pauser>();
            var enemy = go.AddComponent<TOTengukun>();
            enemy.enemyType = EnemyBase.ENEMY_TYPE.TO天狗くん;
            enemy.isMidBoss = EnemyBase.IS_MID_BOSS.Yes;
            Set(enemy, "penLightBulletAPrefab", penLightA);
            Set(enemy, "penLightBulletBPrefab", penLightB);
        }

        /// <summary>A small enemy (小鬼) that drops a power-up when shot down.</summary>
        private static void Zako(string name, Vector2 position, ePowerupItems item)
        {
            GameObject go = Object(name);
            go.tag = "Enemy";
            go.layer = LayerMask.NameToLayer("Enemy");
            go.transform.position = position;
            go.AddComponent<SpriteRenderer>().sprite = Sprite("kooni");
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.AddComponent<Pauser>();
            var enemy = go.AddComponent<EnemyBase>();
            enemy.enemyType = EnemyBase.ENEMY_TYPE.小鬼_ドロップ;
            Set(enemy, "powerupItems", item);
        }

        private static Transform EnemyBulletPrefab(string name, Transform parent)
        {
            GameObject bullet = Object(name, parent);
            bullet.tag = "EnemyBullet";
            bullet.layer = LayerMask.NameToLayer("EnemyBullet");
            bullet.AddComponent<SpriteRenderer>().sprite = Sprite(name);
            bullet.AddComponent<CircleCollider2D>().radius = 0.15f;
            bullet.GetComponent<CircleCollider2D>().isTrigger = true;
            bullet.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            bullet.AddComponent<Pauser>();
            return bullet.transform;
        }

        private static GameObject Wall(string name, Vector2 position, Vector2 size, string tag)
        {
            GameObject go = Object(name);
            go.tag = tag;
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

        /// <summary>The player prefab: root, input, bindings, the four facades with their logic and view components.</summary>
        private static GameObject Player(GameObject wallLeft, GameObject wallRight, GameObject wallTop, GameObject wallBottom,
            GameObject heartRoot, GameObject speedRoot, GameObject shotRoot, GameObject bombRoot, GameObject face,
            Slider gauge, GameObject lamp, GameObject gaugeFill, Transform canvas, GameObject gameOver)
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
            var shot = player.AddComponent<PlayerShotManager>();
            Set(shot, "normalBulletPrefab", NormalBulletPrefab(prefabs));
            Set(shot, "firePoint", firePoint.transform);
            Set(shot, "shotView", player.AddComponent<PlayerShotView>());
            Set(shot, "shotPowerIconPrefab", icon);
            Set(shot, "normalShotLevelUpEffectPrefab", levelUpEffect);
            Set(shot, "konFieldObject", konField);

            var bomb = player.AddComponent<PlayerBombManager>();
            Set(bomb, "bombKonburstView", player.AddComponent<BombKonburstView>());
            Set(bomb, "bombIconPrefab", bombIcon);
            Set(bomb, "gaugeDefaultSprite", Sprite("gauge_fill"));

            var root = player.AddComponent<PlayerRoot>();
            Set(root, "config", ScriptableObject.CreateInstance<PlayerConfig>());
            return player;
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
