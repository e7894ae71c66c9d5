using System;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace GameHostProgram
{
    /// <summary>
    /// The scenes of the build, in build order; each setup holds what that scene file would. A build holds only the scenes of its
    /// variant's list (the scene catalog's defaults), so a load of any other scene fails as it would in that build.
    /// </summary>
    public static class Scenes
    {
        public static void Register(BuildVariantType variant)
        {
            string[] build = BuildVariantSceneCatalog.CreateDefaults().GetScenePaths(variant).Select(Path.GetFileNameWithoutExtension).ToArray();
            void Add(string sceneName, Action setup)
            {
                if (build.Contains(sceneName)) SceneManager.RegisterSceneSetup(sceneName, setup);
            }

            Add("Splash", SplashScene.Setup);
            Add("Title", TitleScene.Setup);
            Add("SelectConvertTrial", SelectConvertTrialScene.Setup);
            // Intro.unity: loaded after a Stage01 shot selection (ConvertShotSelectFlow); no script of src/ belongs to it,
            // so its setup holds nothing: only the scene exists, so that the load succeeds.
            Add("Intro", () => { });
            Add("Stage01", Stage01Scene.Setup);
            // TestMode.unity: loaded additively by the select scene's SceneToggleManager (trial build).
            Add("TestMode", TestModeScene.Setup);
            Add("Stage04", Stage04Scene.Setup);
            Add("Stage06", Stage06Scene.Setup);
            Add("ClearEventScene", ClearEventScene.Setup);
            Add("Ending", EndingScene.Setup);
            Add("Conclusion", ConclusionScene.Setup);
            Add("TrialEnding", TrialEndingScene.Setup);
        }
    }
}
