/*
 * Builds the splash scene in code: sound and loading objects, an event system, and a canvas
 * holding three pages, each with a video player drawn into its own render texture and shown
 * through a RawImage. It then adds a loading slider, skip text, right arrow and admin debug panel.
 * Last, a manager object gets a PlayerInput starting on the "Title_UI" map and a SplashManager,
 * which is handed each object made above through Set under its field name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;
using static GameHostProgram.SceneBuilder;

namespace GameHostProgram
{
    /// <summary>Splash.unity: the pages with their videos, the loading gauge, the skip hint, the arrow, the admin panel.</summary>
    public static class SplashScene
    {
        public const int PageCount = 3;

        public static void Setup()
        {
            SoundManager();
            Object("LoadingScene").AddComponent<LoadingScene>();
            EventSystem();

            Transform canvas = UiObject("Canvas", null).transform;
            // The same array goes to SplashManager's _pages, so PageCount alone decides how many
            // pages it receives.
            var pages = new GameObject[PageCount];
            for (int i = 0; i < PageCount; i++)
            {
                pages[i] = UiObject($"Page{i + 1}", canvas);
                GameObject media = UiObject("Video", pages[i].transform);
                // Names count from 1 while i counts from 0: page 0 gets "page1-video".
                media.AddComponent<VideoPlayer>().targetTexture = new RenderTexture { name = $"page{i + 1}-video" };
                media.AddComponent<RawImage>();
            }

            Slider slider = UiObject("LoadingGauge", canvas, new Vector2(0f, -300f)).AddComponent<Slider>();
            TextMeshProUGUI skip = Text("SkipText", canvas, "Skip", new Vector2(700f, -300f));
            GameObject arrow = UiObject("RightArrow", canvas, new Vector2(850f, 0f));
            Image arrowImage = arrow.AddComponent<Image>();
            arrowImage.sprite = Sprite("arrow_right");

            GameObject panelObject = UiObject("AdminDebugMessagePanel", canvas);
            var panel = panelObject.AddComponent<AdminDebugMessagePanel>();
            // The message text starts empty.
            Set(panel, "messageText", Text("Message", panelObject.transform, ""));

            GameObject managerObject = Object("SplashManager");
            var input = managerObject.AddComponent<PlayerInput>();
            input.actions = InputBindings.Create();
            input.defaultActionMap = "Title_UI";
            var splash = managerObject.AddComponent<SplashManager>();
            Set(splash, "playerInput", input);
            Set(splash, "_pages", pages);
            Set(splash, "_loadingSlider", slider);
            Set(splash, "_skipText", skip);
            Set(splash, "_rightArrowRoot", arrow);
            Set(splash, "_rightArrowImage", arrowImage);
            Set(splash, "_adminDebugMessagePanel", panel);
        }
    }
}
