using static GameHostProgram.SceneBuilder;

namespace GameHostProgram
{
    /// <summary>Title.unity.</summary>
    public static class TitleScene
    {
        public static void Setup()
        {
            SoundManager();
            EventSystem();
            UiObject("Canvas", null);
        }
    }
}
