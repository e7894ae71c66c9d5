using UnityEngine.SceneManagement;

namespace GameHostProgram
{
    /// <summary>The scenes of the build, in build order; each setup holds what that scene file would.</summary>
    public static class Scenes
    {
        public static void Register()
        {
            SceneManager.RegisterSceneSetup("Splash", SplashScene.Setup);
            SceneManager.RegisterSceneSetup("Title", TitleScene.Setup);
            SceneManager.RegisterSceneSetup("SelectConvertTrial", SelectConvertTrialScene.Setup);
            // Intro.unity: loaded after a Stage01 shot selection (ConvertShotSelectFlow); no script of src/ belongs to it,
            // so its setup holds nothing: only the scene exists, so that the load succeeds.
            SceneManager.RegisterSceneSetup("Intro", () => { });
            SceneManager.RegisterSceneSetup("Stage01", Stage01Scene.Setup);
            // TestMode.unity: loaded additively by the select scene's SceneToggleManager (trial build).
            SceneManager.RegisterSceneSetup("TestMode", TestModeScene.Setup);
            SceneManager.RegisterSceneSetup("Stage04", Stage04Scene.Setup);
            SceneManager.RegisterSceneSetup("Stage06", Stage06Scene.Setup);
            SceneManager.RegisterSceneSetup("ClearEventScene", ClearEventScene.Setup);
            SceneManager.RegisterSceneSetup("Ending", EndingScene.Setup);
            SceneManager.RegisterSceneSetup("Conclusion", ConclusionScene.Setup);
            SceneManager.RegisterSceneSetup("TrialEnding", TrialEndingScene.Setup);
        }
    }
}
