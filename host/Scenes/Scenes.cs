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
            SceneManager.RegisterSceneSetup("Stage01", Stage01Scene.Setup);
        }
    }
}
