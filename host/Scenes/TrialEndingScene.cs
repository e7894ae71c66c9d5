using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static GameHostProgram.SceneBuilder;

namespace GameHostProgram
{
    /// <summary>
    /// TrialEnding.unity: the trial's closing picture, the fade and scroll, the scene loader, and the trial-ending manager with its
    /// PlayerInput (Submit) and the SoundManager prefab it makes when none came along from the stage.
    /// </summary>
    public static class TrialEndingScene
    {
        public static void Setup()
        {
            Object("LoadingScene").AddComponent<LoadingScene>();
            Transform canvas = UiObject("Canvas", null, size: new Vector2(1920f, 1080f)).transform;
            UiObject("TrialEndingImage", canvas, size: new Vector2(1920f, 1080f)).AddComponent<Image>().sprite = Sprite("trial_ending");
            FadeIO fade = Fade(canvas);
            ScrollAnimation scroll = Scroll(canvas);

            Transform prefabs = Object("Prefabs", null, active: false).transform;
            SoundManager soundManagerPrefab = SoundManager(prefabs);

            GameObject managerObject = Object("TrialEndingManager");
            var input = managerObject.AddComponent<PlayerInput>();
            input.actions = InputBindings.Create();
            input.defaultActionMap = "Title_UI";
            var manager = managerObject.AddComponent<TrialEndingManager>();
            Set(manager, "Fade", fade);
            Set(manager, "Scroll", scroll);
            Set(manager, "soundManagerPrefab", soundManagerPrefab.gameObject);
        }
    }
}
