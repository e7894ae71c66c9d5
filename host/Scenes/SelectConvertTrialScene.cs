using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using UnityEngine.Video;
using static GameHostProgram.SceneBuilder;

namespace GameHostProgram
{
    /// <summary>
    /// SelectConvertTrial.unity (the trial build's convert-shot select): the 3D drum with a face per shot type, a button and
    /// an explanation text per shot type (the manager hides and locks the four boss ones), the explanation video with its
    /// raw image, the up/down arrows, the background, the fade, the scroll bands, the SoundManager prefab, LoadingScene,
    /// the EventSystem with its input module, the manager with its PlayerInput, and the SceneToggleManager of the test mode.
    /// </summary>
    public static class SelectConvertTrialScene
    {
        /// <summary>The shot types in SHOT_TYPE order: object-name stem and button label.</summary>
        public static readonly (string Name, string Label)[] Shots =
        {
            ("Douji", "ドウジ"), ("Tsukumo", "ツクモ"), ("Kuchinawa", "クチナワ"),
            ("Kurama", "クラマ"), ("Wadatsumi", "ワダツミ"), ("Hakumen", "ハクメン"),
        };

        public const float DrumDegreesPerSlot = 60f;

        public static void Setup()
        {
            // The SoundManager prefab: the manager instantiates it when no "SoundManager" object exists (started here directly).
            Transform prefabs = Object("Prefabs", null, active: false).transform;
            GameObject soundManagerPrefab = SoundManager().gameObject;
            soundManagerPrefab.transform.SetParent(prefabs, false);
            Object("LoadingScene").AddComponent<LoadingScene>();

            // Made before the manager so the module's Navigate/Submit run first in a frame (see the report on the double move).
            var actions = InputBindings.Create();
            EventSystem eventSystem = EventSystem();
            eventSystem.gameObject.AddComponent<InputSystemUIInputModule>().actionsAsset = actions;

            // The drum: one face per shot type, face i turned +i·60° about X so SetSlotIndex(i) brings it to the front.
            Transform drum = Object("Menu3D").transform;
            drum.position = new Vector3(-4f, 0f, 0f);
            drum.gameObject.AddComponent<Rotate3DMenu>();
            for (int i = 0; i < Shots.Length; i++)
            {
                GameObject face = Object(Shots[i].Name + "Canvas", drum);
                face.transform.localRotation = Quaternion.AngleAxis(i * DrumDegreesPerSlot, Vector3.right);
                GameObject icon = UiObject("Icon", face.transform, size: new Vector2(400f, 400f));
                icon.AddComponent<Image>().sprite = Sprite("convert_" + Shots[i].Name.ToLowerInvariant());
            }

            Transform canvas = UiObject("Canvas", null, size: new Vector2(1920f, 1080f)).transform;
            Image background = UiObject("Background", canvas, size: new Vector2(1920f, 1080f)).AddComponent<Image>();

            // Buttons in a column; the trial two wrap into each other (the manager sets their navigation).
            Transform buttons = UiObject("Buttons", canvas, new Vector2(-500f, 0f)).transform;
            var shotButtons = new Button[Shots.Length];
            for (int i = 0; i < Shots.Length; i++)
                shotButtons[i] = ShotButton(Shots[i].Name, Shots[i].Label, buttons, new Vector2(0f, 100f - 200f * i));
            Image upArrow = UiObject("UpArrow", buttons, new Vector2(0f, 220f)).AddComponent<Image>();
            upArrow.sprite = Sprite("arrow_up");
            Image downArrow = UiObject("DownArrow", buttons, new Vector2(0f, -320f)).AddComponent<Image>();
            downArrow.sprite = Sprite("arrow_down");

            // Explanation texts (placeholder wording; the real text is scene data), the first one showing.
            Transform explanation = UiObject("Explanation", canvas, new Vector2(400f, -300f)).transform;
            var texts = new GameObject[Shots.Length];
            for (int i = 0; i < Shots.Length; i++)
                texts[i] = Text(Shots[i].Name + "Text", explanation, Shots[i].Label + "の説明").gameObject;
            for (int i = 1; i < Shots.Length; i++) texts[i].SetActive(false);

            // The explanation video: the player renders into a texture the raw image shows; the frame shows once playing.
            var movieTexture = new RenderTexture { name = "explanation-video" };
            VideoPlayer videoPlayer = Object("VideoPlayer").AddComponent<VideoPlayer>();
            videoPlayer.targetTexture = movieTexture;
            GameObject movieBack = UiObject("ExplanationMovieBack", canvas, new Vector2(400f, 150f), new Vector2(960f, 540f), active: false);
            movieBack.AddComponent<Image>().sprite = Sprite("movie_frame");
            UiObject("Movie", movieBack.transform, size: new Vector2(912f, 513f)).AddComponent<RawImage>().texture = movieTexture;

            Image fadeImage = UiObject("Fade", canvas, size: new Vector2(1920f, 1080f)).AddComponent<Image>();
            fadeImage.color = Color.black;
            FadeIO fade = fadeImage.gameObject.AddComponent<FadeIO>();

            // The bands start closed (covering the screen) and open at the start.
            GameObject scrollObject = UiObject("Scroll", canvas);
            RectTransform upperBand = (RectTransform)UiObject("UpperBand", scrollObject.transform, new Vector2(0f, 270f), new Vector2(1920f, 540f)).transform;
            upperBand.gameObject.AddComponent<Image>().sprite = Sprite("scroll_band");
            RectTransform lowerBand = (RectTransform)UiObject("LowerBand", scrollObject.transform, new Vector2(0f, -270f), new Vector2(1920f, 540f)).transform;
            lowerBand.gameObject.AddComponent<Image>().sprite = Sprite("scroll_band");
            var scroll = scrollObject.AddComponent<ScrollAnimation>();
            Set(scroll, "upperBand", upperBand);
            Set(scroll, "lowerBand", lowerBand);

            GameObject managerObject = Object("SelectConvertTrialManager");
            var input = managerObject.AddComponent<PlayerInput>();
            input.actions = actions;
            input.defaultActionMap = "Title_UI";
            var manager = managerObject.AddComponent<SelectConvertTrialManager>();
            Set(manager, "doujiButton", shotButtons[0]);
            Set(manager, "tsukumoButton", shotButtons[1]);
            Set(manager, "explanationTextObj", new[] { texts[0], texts[1] });
            Set(manager, "explanationMovieBack", movieBack);
            Set(manager, "fade", fade);
            Set(manager, "scroll", scroll);
            Set(manager, "soundManager", soundManagerPrefab);
            Set(manager, "videoPlayer", videoPlayer);
            Set(manager, "videoClip", new[] { VideoClip("douji_explanation"), VideoClip("tsukumo_explanation") });
            Set(manager, "backgroundImage", background);
            Set(manager, "bgDefault", Sprite("select_convert_bg"));
            Set(manager, "upArrow", upArrow);
            Set(manager, "downArrow", downArrow);

            // The buttons' OnClick wiring, as in the scene file (the manager replaces the boss buttons' listeners in Awake).
            shotButtons[0].onClick.AddListener(manager.OnDoujiButtonDown);
            shotButtons[1].onClick.AddListener(manager.OnTsukumoButtonDown);
            for (int i = 2; i < Shots.Length; i++) shotButtons[i].onClick.AddListener(manager.OnLockedBossButtonDown);

            // The toggle to the test mode: it loads TestMode additively and hidden, and Pause (of the select's UI map) shows it.
            var toggle = Object("SceneToggleManager").AddComponent<SceneToggleManager>();
            Set(toggle, "playerInput", input);
            Set(toggle, "selectPauseAction", new InputActionProperty(actions.FindAction("Title_UI/Pause")));
            // Coming back from test mode activates every root object, so the inactive prefab holder sits under an active root.
            prefabs.SetParent(Object("Inactive").transform, true);
        }

        private static Button ShotButton(string name, string label, Transform parent, Vector2 position)
        {
            GameObject go = UiObject(name + "Button", parent, position, new Vector2(360f, 120f));
            go.AddComponent<Image>().sprite = Sprite("convert_button");
            Text("Label", go.transform, label);
            return go.AddComponent<Button>();
        }

        private static VideoClip VideoClip(string name) => (VideoClip)UnityEngine.StandIn.Placeholders.Get(typeof(VideoClip), name);
    }
}
