using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static GameHostProgram.SceneBuilder;

namespace GameHostProgram
{
    /// <summary>
    /// Conclusion.unity: the caption canvas (picture and caption), the mask canvas (iris mask, Chihime's face, the "!" text box,
    /// the title logo above the screen, the unlock message window), the fade and scroll, and the conclusion manager with its
    /// PlayerInput (Pause skips, Submit advances) and its three pictures.
    /// </summary>
    public static class ConclusionScene
    {
        public static void Setup()
        {
            SoundManager();

            GameObject captionCanvas = UiObject("Canvas", null, size: new Vector2(1920f, 1080f));
            Image sceneImage = UiObject("SceneImage", captionCanvas.transform, size: new Vector2(1920f, 1080f)).AddComponent<Image>();
            TextMeshProUGUI sceneText = Text("SceneText", captionCanvas.transform, "");

            GameObject uiCanvas = UiObject("UICanvas", null, size: new Vector2(1920f, 1080f), active: false);
            GameObject mask = UiObject("IrisMask", uiCanvas.transform, size: new Vector2(2400f, 2400f));
            mask.AddComponent<Image>().sprite = Sprite("iris_circle");
            GameObject chihime = UiObject("ChihimeFace", uiCanvas.transform, new Vector2(-1200f, -400f), new Vector2(500f, 500f), active: false);
            chihime.AddComponent<Image>().sprite = Sprite("conclusion_chihime");
            GameObject textBox = UiObject("TextBox", uiCanvas.transform, new Vector2(300f, 200f), new Vector2(200f, 200f), active: false);
            textBox.AddComponent<Image>().sprite = Sprite("exclamation");
            GameObject logo = UiObject("TitleLogo", uiCanvas.transform, new Vector2(0f, 800f), new Vector2(1200f, 400f));
            logo.AddComponent<Image>().sprite = Sprite("title_logo");
            GameObject window = UiObject("UnlockMessageWindow", uiCanvas.transform, size: new Vector2(900f, 500f));
            window.AddComponent<Image>().sprite = Sprite("message_window");
            TextMeshProUGUI message = Text("MessageText", window.transform, "");

            Transform screen = UiObject("ScreenCanvas", null, size: new Vector2(1920f, 1080f)).transform;
            FadeIO fade = Fade(screen);
            ScrollAnimation scroll = Scroll(screen);

            GameObject managerObject = Object("ConclusionManager");
            var input = managerObject.AddComponent<PlayerInput>();
            input.actions = InputBindings.Create();
            input.defaultActionMap = "Player";
            var manager = managerObject.AddComponent<ConclusionManager>();
            Set(manager, "UICanvas", uiCanvas);
            Set(manager, "Canvas", captionCanvas);
            Set(manager, "Fade", fade);
            Set(manager, "Scroll", scroll);
            Set(manager, "sceneText", sceneText);
            Set(manager, "sceneImage", sceneImage);
            Set(manager, "chihimeImage", chihime.GetComponent<Image>());
            Set(manager, "maskImage", (RectTransform)mask.transform);
            Set(manager, "textBox", textBox);
            Set(manager, "titleLogo", (RectTransform)logo.transform);
            Set(manager, "unlockMessageWindow", window);
            Set(manager, "unlockMessageText", message);
            Set(manager, "image", new[] { Sprite("conclusion_01"), Sprite("conclusion_02"), Sprite("conclusion_03") });
        }
    }
}
