/*
 * Builds the title screen from code: a sound manager, one PlayerInput whose actions asset
 * (Title_UI map by default) also drives the UI input module, a 1920×1080 canvas with the title
 * visual and logo whose easing and fade components are handed to an intro object, and a two-button
 * menu that opens hidden gallery and music-room panels. Each panel is built before its button,
 * because the button's click listener captures the panel object and only activates it. The panels
 * get their managers and databases by field name, and a system message text and a debug menu
 * object close the scene.
 */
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
    /// <summary>Title.unity: the title visual and logo with the intro that moves them, the menu buttons, the cursor, the gallery and music room panels, a system message, a persistent object, the F12 debug menu.</summary>
    public static class TitleScene
    {
        public static void Setup()
        {
            SoundManager();
            var input = Object("TitleInput").AddComponent<PlayerInput>();
            input.actions = InputBindings.Create();
            input.defaultActionMap = "Title_UI";
            EventSystem eventSystem = EventSystem();
            // The UI module reads the same actions asset as the PlayerInput, so menu navigation
            // and submit follow the bindings from InputBindings.Create.
            eventSystem.gameObject.AddComponent<InputSystemUIInputModule>().actionsAsset = input.actions;
            Object("PersistentObject").AddComponent<DontDestroy>();

            Transform canvas = UiObject("Canvas", null, size: new Vector2(1920f, 1080f)).transform;
            GameObject visual = UiObject("TitleVisual", canvas, new Vector2(-400f, 0f));
            visual.AddComponent<Image>().sprite = Sprite("title_visual");
            visual.GetComponent<Image>().enabled = false; // shown by its fade-in
            // The intro gets the visual's easing and fade-in and the logo's easing; the logo's
            // LogoScaling is added to the logo but not handed to the intro.
            var intro = Object("TitleIntro").AddComponent<TitleIntro>();
            Set(intro, "visualEasing", visual.AddComponent<VisualEasing>());
            Set(intro, "visualFadeIn", visual.AddComponent<VisualFadeIn>());
            GameObject logo = UiObject("TitleLogo", canvas, new Vector2(0f, 300f));
            logo.AddComponent<Image>().sprite = Sprite("title_logo");
            Set(intro, "logoEasing", logo.AddComponent<LogoEasing>());
            logo.AddComponent<LogoScaling>();

            Transform menu = UiObject("Menu", canvas, new Vector2(600f, -200f)).transform;
            GameObject gallery = GalleryPanel(canvas);
            Button galleryButton = MenuButton("Gallery", menu, Vector2.zero);
            galleryButton.onClick.AddListener(() => gallery.SetActive(true));
            GameObject musicRoom = MusicRoomPanel(canvas);
            Button musicButton = MenuButton("Music", menu, new Vector2(0f, -100f));
            musicButton.onClick.AddListener(() => musicRoom.SetActive(true));
            // Navigation is explicit and only vertical: down from Gallery selects Music, up from
            // Music selects Gallery, and every other direction is left unset, so selection stays
            // put.
            galleryButton.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = musicButton };
            musicButton.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = galleryButton };
            // Gallery starts selected, so keyboard or pad input has a button to act on without any
            // pointer input.
            eventSystem.firstSelectedGameObject = galleryButton.gameObject;
            // The cursor is a child of the menu at x −150, level with the Gallery button at y 0.
            GameObject cursor = UiObject("Cursor", menu, new Vector2(-150f, 0f));
            cursor.AddComponent<Image>().sprite = Sprite("cursor");
            cursor.AddComponent<CursorScaling>();

            Text("SystemMessage", canvas, "", new Vector2(0f, -400f)).gameObject.AddComponent<SystemMessage>();
            Object("RuntimeDebugMenu").AddComponent<RuntimeDebugMenu>();
        }

        /// <summary>A menu button: label, hover scaling wired to pointer enter/exit and to selection.</summary>
        private static Button MenuButton(string label, Transform parent, Vector2 position)
        {
            GameObject go = UiObject(label + "Button", parent, position, new Vector2(240f, 80f));
            go.AddComponent<Image>().sprite = Sprite("button");
            var button = go.AddComponent<Button>();
            var scaling = go.AddComponent<ButtonScaling>();
            var trigger = go.AddComponent<EventTrigger>();
            // Pointer hover and keyboard or pad selection both call OnOver, and pointer exit and
            // deselection both call OnAway, so both kinds of input scale the button the same way.
            AddTrigger(trigger, EventTriggerType.PointerEnter, scaling.OnOver);
            AddTrigger(trigger, EventTriggerType.Select, scaling.OnOver);
            AddTrigger(trigger, EventTriggerType.PointerExit, scaling.OnAway);
            AddTrigger(trigger, EventTriggerType.Deselect, scaling.OnAway);
            Text("Label", go.transform, label);
            return button;
        }

        private static void AddTrigger(EventTrigger trigger, EventTriggerType id, System.Action action)
        {
            var entry = new EventTrigger.Entry { eventID = id };
            // The event data is discarded because the scaling callbacks take no arguments.
            entry.callback.AddListener(_ => action());
            trigger.triggers.Add(entry);
        }

        /// <summary>The music room panel: one button per database track in rows of 4 (the grid layout), each with a label and an "Overlay" mark.</summary>
        private static GameObject MusicRoomPanel(Transform canvas)
        {
            GameObject panel = UiObject("MusicRoom", canvas, active: false);
            var database = AssetData.Load<MusicDatabase>("Music/MusicDatabase");
            Transform buttons = UiObject("MusicButtons", panel.transform).transform;
            // One button per database item; with no items the grid parent stays empty, but the
            // manager is still wired.
            for (int i = 0; i < database.items.Count; i++)
            {
                // Four columns 400 apart from x −600 and rows 120 apart from y 400: track 5 is
                // column 5 % 4 = 1 and row 5 / 4 = 1, so x = −600 + 400 = −200 and y = 400 − 120 =
                // 280.
                GameObject go = UiObject("Track" + i, buttons, new Vector2(-600f + 400f * (i % 4), 400f - 120f * (i / 4)), new Vector2(360f, 100f));
                go.AddComponent<Image>().sprite = Sprite("music_button");
                go.AddComponent<Button>();
                Text("Label", go.transform, "");
                // Each track gets an empty label and an inactive Overlay image 140 left of its
                // centre; neither is filled here.
                UiObject("Overlay", go.transform, new Vector2(-140f, 0f), active: false).AddComponent<Image>();
            }
            var manager = panel.AddComponent<MusicModeManager>();
            Set(manager, "musicButtonsParent", buttons);
            Set(manager, "musicDatabase", database);
            Set(manager, "playMark", Sprite("play_mark"));
            Set(manager, "pauseMark", Sprite("pause_mark"));
            Set(manager, "stopMark", Sprite("stop_mark"));
            return panel;
        }

        /// <summary>The gallery panel: thumbnails built from the photo database, the zoomed view, the cancel router.</summary>
        private static GameObject GalleryPanel(Transform canvas)
        {
            // The panel starts inactive; the Gallery button's listener is what activates it.
            GameObject panel = UiObject("Gallery", canvas, active: false);
            panel.AddComponent<UIActivationAnimator>();
            GameObject scrollView = UiObject("ThumbnailScrollView", panel.transform, size: new Vector2(1400f, 800f));
            Transform content = UiObject("Content", scrollView.transform).transform;
            GameObject viewer = UiObject("FullImageViewer", panel.transform, size: new Vector2(1600f, 900f));
            Image fullImage = UiObject("FullImage", viewer.transform).AddComponent<Image>();

            // The template thumbnail sits under an inactive root so it never shows itself; the
            // manager gets its Button as the thumbnail prefab and the scroll view's Content as the
            // parent.
            Transform prefabs = Object("Prefabs", null, active: false).transform;
            GameObject thumbnail = UiObject("Thumbnail", prefabs, size: new Vector2(240f, 135f));
            thumbnail.AddComponent<Image>();
            Button thumbnailPrefab = thumbnail.AddComponent<Button>();

            var manager = panel.AddComponent<PhotoModeManager>();
            Set(manager, "photoDatabase", AssetData.Load<PhotoDatabase>("Gallery/PhotoDatabase"));
            Set(manager, "thumbnailScrollView", scrollView);
            Set(manager, "fullImageViewer", viewer);
            Set(manager, "fullImage", fullImage);
            Set(manager, "thumbnailPrefab", thumbnailPrefab);
            Set(manager, "contentParent", content);
            // The router sits on the same panel object and is pointed at that panel's manager.
            Set(panel.AddComponent<PhotoModeRouter>(), "photoModeManager", manager);
            return panel;
        }
    }
}
