using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static GameHostProgram.SceneBuilder;

namespace GameHostProgram
{
    /// <summary>
    /// ClearEventScene.unity: the camera the script zooms, the input for text advance and skip, the background, Chihime and her
    /// swap animation, the white flash board, the black fade, the iris, the face and the text box, the fade and scroll, and the
    /// clear-event manager with its zoom targets, one face sprite per FaceType and the script (src/Data/ClearEvent/ClearEvent.txt).
    /// </summary>
    public static class ClearEventScene
    {
        /// <summary>Where each character stands on the event picture (the zoom targets, by the names the script uses).</summary>
        private static readonly (string name, Vector2 position)[] ZoomTargets =
        {
            ("千姫", new Vector2(0f, -1f)), ("骨G", new Vector2(-3f, -1f)), ("ドウジ", new Vector2(-5f, 1f)), ("ツクモ", new Vector2(-2.5f, 2f)),
            ("クチナワ", new Vector2(0f, 2.5f)), ("クラマ", new Vector2(2.5f, 2f)), ("ワダツミ", new Vector2(5f, 1f)), ("ハクメン", new Vector2(4f, -1.5f)),
        };

        public static void Setup()
        {
            SoundManager();
            Object("LoadingScene").AddComponent<LoadingScene>();
            GameObject camera = Object("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            camera.AddComponent<Camera>().orthographicSize = 5.4f;
            var input = Object("ClearEventInput").AddComponent<PlayerInput>();
            input.actions = InputBindings.Create();
            input.defaultActionMap = "Title_UI";

            Transform canvas = UiObject("Canvas", null, size: new Vector2(1920f, 1080f)).transform;
            Image background = FullScreen("Background", canvas, "clear_event_bg");
            Image chihime = UiImage("Chihime", canvas, new Vector2(0f, -800f), new Vector2(600f, 800f), "clear_event_chihime");
            GameObject swapObject = UiObject("ChihimeSwap", canvas, new Vector2(0f, -200f), new Vector2(600f, 800f), active: false);
            swapObject.AddComponent<Image>();
            var swap = swapObject.AddComponent<ChihimeSwap>();
            Set(swap, "swapImages", new[] { Sprite("chihime_swap_0"), Sprite("chihime_swap_1"), Sprite("chihime_swap_2"), Sprite("chihime_swap_3") });
            Image whiteBoard = FullScreen("WhiteBoard", canvas, null);
            Image backFade = FullScreen("BackFade", canvas, null);
            backFade.color = new Color(0f, 0f, 0f, 0f);
            Image iris = FullScreen("IrisOut", canvas, null);
            iris.color = Color.black;
            GameObject irisMask = UiObject("IrisMask", iris.transform, size: new Vector2(2400f, 2400f));
            irisMask.AddComponent<Image>().sprite = Sprite("iris_circle");

            GameObject frame = UiObject("Frame", canvas, new Vector2(0f, -380f), new Vector2(1600f, 260f));
            frame.AddComponent<Image>().sprite = Sprite("message_frame");
            var text = Text("ConversationText", frame.transform, "");
            Image face = UiImage("Face", canvas, new Vector2(-700f, -380f), new Vector2(240f, 240f), null);

            FadeIO fade = Fade(canvas);
            ScrollAnimation scroll = Scroll(canvas);

            var faceSprites = new Sprite[(int)FaceType.Max];
            for (int i = 0; i < faceSprites.Length; i++) faceSprites[i] = Sprite("face_" + ((FaceType)i).ToString().ToLowerInvariant());
            var zoomTargets = new List<ZoomTarget>();
            foreach ((string name, Vector2 position) in ZoomTargets) zoomTargets.Add(new ZoomTarget { name = name, position = position });

            var manager = Object("ClearEventManager").AddComponent<ClearEventManager>();
            Set(manager, "conversationText", text);
            Set(manager, "frameObject", frame);
            Set(manager, "faceImage", face);
            Set(manager, "faceSprite", faceSprites);
            Set(manager, "backgroundImage", background);
            Set(manager, "backgroundSprite", Sprite("clear_event_bg_after"));
            Set(manager, "whiteBoardImage", whiteBoard);
            Set(manager, "chihimeImage", chihime);
            Set(manager, "chihimeSwap", swap);
            Set(manager, "backFadeImage", backFade);
            Set(manager, "fade", fade);
            Set(manager, "scroll", scroll);
            Set(manager, "irisOutImage", iris);
            Set(manager, "irisMaskTransform", (RectTransform)irisMask.transform);
            Set(manager, "zoomTargets", zoomTargets);
            Set(manager, "eventTextFile", AssetData.LoadText("ClearEvent/ClearEvent"));
        }

        private static Image FullScreen(string name, Transform parent, string sprite) =>
            UiImage(name, parent, Vector2.zero, new Vector2(1920f, 1080f), sprite);

        private static Image UiImage(string name, Transform parent, Vector2 position, Vector2 size, string sprite)
        {
            Image image = UiObject(name, parent, position, size).AddComponent<Image>();
            if (sprite != null) image.sprite = Sprite(sprite);
            return image;
        }
    }
}
