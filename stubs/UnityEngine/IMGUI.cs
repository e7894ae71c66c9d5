// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUISkin, GUIStyle): styles hold what the scripts set; nothing is drawn.
namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            fontSize = other.fontSize; fontStyle = other.fontStyle;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        private static GUISkin _skin;
        public static GUISkin skin => _skin != null ? _skin : _skin = ScriptableObject.CreateInstance<GUISkin>();

        /// <summary>Nothing is drawn.</summary>
        public static void Label(Rect position, string text, GUIStyle style) { }
    }
}
