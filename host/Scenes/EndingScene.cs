using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static GameHostProgram.SceneBuilder;

namespace GameHostProgram
{
    /// <summary>
    /// Ending.unity: the main and UI cameras, the floor, the out-of-bounds areas right of and below the screen, the credit canvas
    /// (1 unit = 100 px) whose credit texts are solid boxes on the "Credit" layer, the dancing ossans and the controls hint, the fade
    /// and scroll, the player prefab (PlayerEndingController on a dynamic body, its ground check, PlayerInput) and its spawn point
    /// left of the screen, the ending manager.
    /// </summary>
    public static class EndingScene
    {
        public const float FloorTop = -4f;
        public const float CreditStartX = -9352f;
        /// <summary>Credit text i sits this far along the strip (px); the first reaches the player about 3 s after the credits start.</summary>
        public const float FirstCreditX = 8500f, CreditSpacing = 1400f;
        private static readonly string[] Credits =
        {
            "STAFF", "DIRECTOR", "PROGRAM", "GRAPHIC", "CHARACTER DESIGN", "SOUND", "MUSIC", "SCENARIO", "TEST PLAY", "SPECIAL THANKS",
            "AND YOU", "THANK YOU FOR PLAYING",
        };

        public static void Setup()
        {
            SoundManager();
            Object("LoadingScene").AddComponent<LoadingScene>();
            Camera main = CameraObject("Main Camera");
            main.tag = "MainCamera";
            Camera uiCamera = CameraObject("UICamera");

            GameObject floor = Object("Floor");
            floor.transform.position = new Vector3(0f, FloorTop - 0.5f, 0f);
            floor.AddComponent<BoxCollider2D>().size = new Vector2(40f, 1f);
            OutOfBounds("OutOfBoundsRight", new Vector2(11f, 0f), new Vector2(1f, 30f));
            OutOfBounds("OutOfBoundsBottom", new Vector2(0f, -8f), new Vector2(40f, 1f));

            GameObject creditCanvas = UiObject("CreditCanvas", null, size: new Vector2(1920f, 1080f));
            creditCanvas.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
            var container = (RectTransform)UiObject("Credits", creditCanvas.transform, new Vector2(CreditStartX, 0f)).transform;
            for (int i = 0; i < Credits.Length; i++)
            {
                GameObject credit = Text("Credit" + (i + 1), container, Credits[i], new Vector2(FirstCreditX - CreditSpacing * i, (FloorTop + 0.4f) * 100f)).gameObject;
                ((RectTransform)credit.transform).sizeDelta = new Vector2(300f, 80f);
                credit.layer = LayerMask.NameToLayer("Credit");
                credit.AddComponent<BoxCollider2D>().size = new Vector2(300f, 80f);
            }

            Transform canvas = UiObject("Canvas", null, size: new Vector2(1920f, 1080f)).transform;
            GameObject ossans = UiObject("DancingOssan", canvas, active: false);
            foreach ((string name, Vector2 position) in new[] { ("TopLeft", new Vector2(-860f, 440f)), ("TopRight", new Vector2(860f, 440f)),
                ("BottomLeft", new Vector2(-860f, -440f)), ("BottomRight", new Vector2(860f, -440f)) })
                UiObject(name, ossans.transform, position).AddComponent<Image>().sprite = Sprite("dancing_ossan");
            GameObject instruction = UiObject("OperationInstruction", canvas, new Vector2(0f, 400f), new Vector2(600f, 80f), active: false);
            instruction.AddComponent<Image>().sprite = Sprite("operation_instruction");
            FadeIO fade = Fade(canvas);
            ScrollAnimation scroll = Scroll(canvas);

            Transform spawnPoint = Object("PlayerSpawnPoint").transform;
            spawnPoint.position = new Vector3(-9.5f, FloorTop + 0.5f, 0f);

            var manager = Object("EndingManager").AddComponent<EndingManager>();
            Set(manager, "Fade", fade);
            Set(manager, "Scroll", scroll);
            Set(manager, "dancingOssanObject", ossans);
            Set(manager, "operationInstructionUI", instruction);
            Set(manager, "creditContainer", container);
            Set(manager, "playerPrefab", PlayerPrefab());
            Set(manager, "playerSpawnPoint", spawnPoint);
            Set(manager, "uiCamera", uiCamera);
        }

        private static Camera CameraObject(string name)
        {
            GameObject go = Object(name);
            go.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = go.AddComponent<Camera>();
            camera.orthographicSize = 5.4f;
            return camera;
        }

        private static void OutOfBounds(string name, Vector2 position, Vector2 size)
        {
            GameObject go = Object(name);
            go.transform.position = position;
            go.AddComponent<BoxCollider2D>().size = size;
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<OutOfBoundsDetector>();
        }

        /// <summary>The ending's player: tag and layer "Player", a 0.8 x 1 box on a dynamic body, the ground check at its feet.</summary>
        private static GameObject PlayerPrefab()
        {
            Transform prefabs = Object("Prefabs", null, active: false).transform;
            GameObject player = Object("EndingPlayer", prefabs);
            player.tag = "Player";
            player.layer = LayerMask.NameToLayer("Player");
            player.AddComponent<SpriteRenderer>().sprite = Sprite("ending_player");
            player.AddComponent<Animator>();
            player.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1f);
            player.AddComponent<Rigidbody2D>();
            var input = player.AddComponent<PlayerInput>();
            input.actions = InputBindings.Create();
            input.defaultActionMap = "Player";
            Transform groundCheck = Object("GroundCheck", player.transform).transform;
            groundCheck.localPosition = new Vector3(0f, -0.5f, 0f);
            var controller = player.AddComponent<PlayerEndingController>();
            Set(controller, "groundCheck", groundCheck);
            Set(controller, "groundLayer", (LayerMask)LayerMask.GetMask("Default"));
            Set(controller, "jumpSprite", Sprite("ending_player_jump"));
            Set(controller, "invincibleMaterial", (Material)UnityEngine.StandIn.Placeholders.Get(typeof(Material), "ending_player_see_through"));
            return player;
        }
    }
}
