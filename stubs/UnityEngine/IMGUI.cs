// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle): nothing is drawn; each OnGUI pass records the windows and controls drawn, and a button or toggle gets the click the host queued for its label.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    [Serializable]
    public class GUIStyle
    {
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool richText { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            fontSize = other.fontSize; fontStyle = other.fontStyle; richText = other.richText;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
        }
    }

    /// <summary>Instantiate copies every style (the styles are serializable), as Unity does.</summary>
    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle toggle { get; set; } = new GUIStyle();
        public GUIStyle window { get; set; } = new GUIStyle();
        public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle();
        public GUIStyle horizontalScrollbarThumb { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbarThumb { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static GUISkin defaultSkin, current;

        /// <summary>Only inside OnGUI, as in Unity; null (and the start of each OnGUI pass) gives the default skin back.</summary>
        public static GUISkin skin
        {
            get
            {
                Imgui.CheckInPass();
                if (current != null) return current;
                return defaultSkin != null ? defaultSkin : defaultSkin = ScriptableObject.CreateInstance<GUISkin>();
            }
            set { Imgui.CheckInPass(); current = value; }
        }

        internal static void ResetSkin() { current = null; }

        /// <summary>Recorded for the dump; nothing is drawn.</summary>
        public static void Label(Rect position, string text, GUIStyle style) => Imgui.Record("label", text, null);

        /// <summary>No pointer moves a window here; only checks that it is called inside a window function.</summary>
        public static void DragWindow(Rect position)
        {
            Imgui.CheckInPass();
            if (!Imgui.InWindow) Debug.LogError("GUI.DragWindow can only be called within a window callback");
        }
    }

    /// <summary>The automatic layout: groups only have to balance; no positions are computed.</summary>
    public static class GUILayout
    {
        /// <summary>The window function runs at once; the rect comes back unchanged.</summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text) => Imgui.Window(id, screenRect, func, text);

        public static Vector2 BeginScrollView(Vector2 scrollPosition) { Imgui.Begin("ScrollView"); return scrollPosition; }
        public static void EndScrollView() => Imgui.End("ScrollView");
        public static void BeginVertical(GUIStyle style) => Imgui.Begin("Vertical");
        public static void EndVertical() => Imgui.End("Vertical");
        public static void BeginHorizontal() => Imgui.Begin("Horizontal");
        public static void EndHorizontal() => Imgui.End("Horizontal");

        public static void Label(string text) => Imgui.Record("label", text, null);
        public static void Label(string text, GUIStyle style) => Imgui.Record("label", text, null);
        /// <summary>True in the pass after the host clicked this label.</summary>
        public static bool Button(string text) => Imgui.Record("button", text, null);
        /// <summary>The value flipped in the pass after the host clicked this label, else the value given.</summary>
        public static bool Toggle(bool value, string text) => Imgui.Record("toggle", text, value) ? !value : value;
        public static void Space(float pixels) => Imgui.CheckInPass();
        public static void FlexibleSpace() => Imgui.CheckInPass();
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>Not a Unity API: the OnGUI pass as the host sees it (the controls drawn, the click queued for the next pass).</summary>
    public static class Imgui
    {
        public sealed class Control
        {
            public string kind, text;
            /// <summary>A toggle's value as drawn in that pass; null for other controls.</summary>
            public bool? value;
            public bool Clickable => kind != "label";
        }

        /// <summary>A window (title) or the controls drawn outside any window (title null).</summary>
        public sealed class Group
        {
            public string title;
            public readonly List<Control> controls = new List<Control>();
        }

        private static List<Group> drawing = new List<Group>();
        private static readonly Stack<string> layout = new Stack<string>();
        private static Group window, screen;
        private static bool inPass;
        private static string pendingClick;

        /// <summary>The groups drawn in the last complete OnGUI pass.</summary>
        public static IReadOnlyList<Group> LastPass { get; private set; } = new List<Group>();

        static Imgui()
        {
            Engine.Resetting += () => { drawing = new List<Group>(); LastPass = drawing; pendingClick = null; inPass = false; window = screen = null; layout.Clear(); };
        }

        internal static bool InWindow => window != null;

        internal static void CheckInPass()
        {
            if (!inPass) throw new ArgumentException("You can only call GUI functions from inside OnGUI.");
        }

        internal static void BeginPass()
        {
            drawing = new List<Group>();
            window = screen = null;
            layout.Clear();
            GUI.ResetSkin();
            inPass = true;
        }

        internal static void EndPass()
        {
            if (layout.Count > 0) Debug.LogError("GUI Error: Invalid GUILayout state. Verify that all layout Begin/End calls match");
            inPass = false;
            LastPass = drawing;
            pendingClick = null;
        }

        /// <summary>The host clicks: the first button or toggle with this label in the next pass gets it; unused, it is dropped.</summary>
        public static void QueueClick(string label) { pendingClick = label; }

        public static bool WasDrawn(string label) => LastPass.Any(g => g.controls.Any(c => c.Clickable && c.text == label));

        /// <summary>One line per group: its title, then each control.</summary>
        public static IEnumerable<string> Describe() => LastPass.Select(g =>
            (g.title == null ? "gui screen" : $"gui window \"{Escape(g.title)}\"") +
            string.Concat(g.controls.Select(c => $" | {c.kind} \"{Escape(c.text)}\"{(c.value.HasValue ? (c.value.Value ? " on" : " off") : "")}")));

        private static string Escape(string s) => (s ?? "").Replace("\n", "\\n");

        internal static Rect Window(int id, Rect rect, GUI.WindowFunction func, string title)
        {
            CheckInPass();
            var group = new Group { title = title };
            drawing.Add(group);
            Group outer = window;
            int depth = layout.Count;
            window = group;
            try { func(id); }
            finally { window = outer; }
            if (layout.Count != depth)
            {
                Debug.LogError(string.Format(CultureInfo.InvariantCulture, "GUI Error: Invalid GUILayout state in window {0}. Verify that all layout Begin/End calls match", id));
                while (layout.Count > depth) layout.Pop();
            }
            return rect;
        }

        internal static void Begin(string group) { CheckInPass(); layout.Push(group); }

        internal static void End(string group)
        {
            CheckInPass();
            if (layout.Count == 0 || layout.Peek() != group)
            {
                Debug.LogError($"GUI Error: End{group} without a matching Begin{group}. Verify that all layout Begin/End calls match");
                return;
            }
            layout.Pop();
        }

        /// <summary>Records the control in the current group; true when it takes the queued click.</summary>
        internal static bool Record(string kind, string text, bool? value)
        {
            CheckInPass();
            Group group = window ?? screen;
            if (group == null) drawing.Add(group = screen = new Group());
            var control = new Control { kind = kind, text = text, value = value };
            group.controls.Add(control);
            if (!control.Clickable || pendingClick == null || pendingClick != text) return false;
            pendingClick = null;
            return true;
        }
    }
}
