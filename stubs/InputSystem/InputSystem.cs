// Stand-in for Unity's Input System: keyboard state and text input fed by the host, actions with key bindings,
// action maps and assets, and PlayerInput sending On<Action>(CallbackContext) to the components beside it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem.Controls
{
    public sealed class KeyControl
    {
        internal bool down, wasDown;
        public bool isPressed => down;
        public bool wasPressedThisFrame => down && !wasDown;
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public sealed class Keyboard
    {
        /// <summary>
        /// Unlike Unity, where Keyboard.current is null while no keyboard is connected, this stub
        /// always holds one, replaced by a fresh instance on each engine reset.
        /// </summary>
        private static Keyboard _current = new Keyboard();
        private readonly Dictionary<Key, KeyControl> keys = Enum.GetValues(typeof(Key)).Cast<Key>().ToDictionary(k => k, k => new KeyControl());
        private readonly HashSet<Key> held = new HashSet<Key>();
        private readonly Queue<char> text = new Queue<char>();

        public static Keyboard current => _current;
        public event Action<char> onTextInput;
        public KeyControl this[Key key] => keys[key];

        static Keyboard()
        {
            Engine.EarlyUpdate += () => InputSystem.Update();
            Engine.Resetting += () => { _current = new Keyboard(); InputAction.enabledActions.Clear(); };
        }

        /// <summary>Stand-in: the host holds a key down (true) or lets it go (false) from the next frame on.</summary>
        public void SetKey(Key key, bool down) { if (down) held.Add(key); else held.Remove(key); }
        /// <summary>Stand-in: the host types one character; it arrives through onTextInput on the next frame.</summary>
        public void QueueText(char c) => text.Enqueue(c);

        internal void Sample()
        {
            foreach (KeyValuePair<Key, KeyControl> k in keys) { k.Value.wasDown = k.Value.down; k.Value.down = held.Contains(k.Key); }
            while (text.Count > 0) { char c = text.Dequeue(); onTextInput?.Invoke(c); }
        }

        internal static Key ParseKey(string path)
        {
            string n = path.Substring(path.LastIndexOf('/') + 1);
            if (n.Length == 1 && char.IsDigit(n[0])) n = "Digit" + n;
            return Enum.TryParse(n, true, out Key k) ? k : Key.None;
        }
    }

    public static class InputSystem
    {
        public static void Update()
        {
            Keyboard.current.Sample();
            foreach (InputAction a in InputAction.enabledActions.ToList()) a.Sample();
        }
    }

    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public sealed class InputAction
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        private readonly List<Key> keys = new List<Key>();
        private Key up, down, left, right;
        private bool composite;
        private Vector2 value, lastValue;
        private int pressedFrame = -1, releasedFrame = -1;

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Button, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name ?? "";
            this.type = type;
            if (binding != null) AddBinding(binding);
        }

        /// <summary>Binds one key path such as "&lt;Keyboard&gt;/space".</summary>
        public InputAction AddBinding(string path) { keys.Add(Keyboard.ParseKey(path)); return this; }
        /// <summary>Binds a 2D vector made of four keys (up, down, left, right).</summary>
        public InputAction AddCompositeBinding(Key up, Key down, Key left, Key right) { composite = true; this.up = up; this.down = down; this.left = left; this.right = right; return this; }

        public void Enable() { if (enabled) return; enabled = true; phase = InputActionPhase.Waiting; value = lastValue = Vector2.zero; enabledActions.Add(this); }
        /// <summary>
        /// Unity cancels an action that is in progress when it is disabled and fires canceled; this
        /// stub only resets phase and value, so no canceled callback runs.
        /// </summary>
        public void Disable() { if (!enabled) return; enabled = false; phase = InputActionPhase.Disabled; value = lastValue = Vector2.zero; enabledActions.Remove(this); }
        public void Dispose() => Disable();

        public bool WasPressedThisFrame() => pressedFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => releasedFrame == Time.frameCount;
        public bool IsPressed() => value != Vector2.zero;

        /// <summary>
        /// A type other than Vector2 or float gives default here, whereas Unity throws when the
        /// requested type does not match the action's value type; float reads the x component.
        /// </summary>
        public T ReadValue<T>() where T : struct
        {
            if (typeof(T) == typeof(Vector2)) return (T)(object)value;
            if (typeof(T) == typeof(float)) return (T)(object)value.x;
            return default;
        }

        internal void Sample()
        {
            Keyboard kb = Keyboard.current;
            // Diagonals give (1, 1) here, with length about 1.41, while Unity's default 2D vector
            // composite normalizes digital input to length 1.
            if (composite)
                value = new Vector2((kb[right].isPressed ? 1f : 0f) - (kb[left].isPressed ? 1f : 0f), (kb[up].isPressed ? 1f : 0f) - (kb[down].isPressed ? 1f : 0f));
            else
                value = keys.Any(k => kb[k].isPressed) ? new Vector2(1f, 0f) : Vector2.zero;
            bool wasOn = lastValue != Vector2.zero, isOn = value != Vector2.zero;
            bool changed = value != lastValue;
            lastValue = value;
            if (isOn && !wasOn)
            {
                pressedFrame = Time.frameCount;
                Fire(InputActionPhase.Started, started);
                Fire(InputActionPhase.Performed, performed);
            }
            else if (isOn && changed && type != InputActionType.Button) Fire(InputActionPhase.Performed, performed);
            else if (!isOn && wasOn)
            {
                releasedFrame = Time.frameCount;
                Fire(InputActionPhase.Canceled, canceled);
                phase = InputActionPhase.Waiting;
            }
        }

        private void Fire(InputActionPhase p, Action<CallbackContext> handlers)
        {
            phase = p;
            var ctx = new CallbackContext(this, p);
            handlers?.Invoke(ctx);
            actionMap?.RaiseActionTriggered(ctx);
        }

        public readonly struct CallbackContext
        {
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            internal CallbackContext(InputAction action, InputActionPhase phase) { this.action = action; this.phase = phase; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public T ReadValue<T>() where T : struct => action.ReadValue<T>();
        }
    }

    public sealed class InputActionMap
    {
        private readonly List<InputAction> _actions = new List<InputAction>();
        public string name { get; }
        public IReadOnlyList<InputAction> actions => _actions;
        public bool enabled { get; private set; }
        public event Action<InputAction.CallbackContext> actionTriggered;

        public InputActionMap(string name) { this.name = name; }
        public InputAction AddAction(string actionName, InputActionType type = InputActionType.Button)
        {
            var a = new InputAction(actionName, type) { actionMap = this };
            _actions.Add(a);
            return a;
        }
        public InputAction FindAction(string actionName) => _actions.FirstOrDefault(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));
        public InputAction this[string actionName] => FindAction(actionName) ?? throw new KeyNotFoundException($"Cannot find action '{actionName}' in map '{name}'");
        public void Enable() { enabled = true; foreach (InputAction a in _actions) a.Enable(); }
        public void Disable() { enabled = false; foreach (InputAction a in _actions) a.Disable(); }
        internal void RaiseActionTriggered(InputAction.CallbackContext ctx) => actionTriggered?.Invoke(ctx);
    }

    public sealed class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();
        public IReadOnlyList<InputActionMap> actionMaps => maps;
        public InputActionMap AddActionMap(string mapName) { var m = new InputActionMap(mapName); maps.Add(m); return m; }
        public InputActionMap FindActionMap(string mapName, bool throwIfNotFound = false) =>
            maps.FirstOrDefault(m => string.Equals(m.name, mapName, StringComparison.OrdinalIgnoreCase))
            ?? (throwIfNotFound ? throw new ArgumentException($"Cannot find action map '{mapName}'") : (InputActionMap)null);
        public InputAction FindAction(string actionNameOrPath, bool throwIfNotFound = false)
        {
            int slash = actionNameOrPath.IndexOf('/');
            InputAction found = slash >= 0
                ? FindActionMap(actionNameOrPath.Substring(0, slash))?.FindAction(actionNameOrPath.Substring(slash + 1))
                : maps.Select(m => m.FindAction(actionNameOrPath)).FirstOrDefault(a => a != null);
            if (found == null && throwIfNotFound) throw new KeyNotFoundException($"Cannot find action '{actionNameOrPath}'");
            return found;
        }
        public InputAction this[string actionNameOrPath] => FindAction(actionNameOrPath, true);
        public void Enable() { foreach (InputActionMap m in maps) m.Enable(); }
        public void Disable() { foreach (InputActionMap m in maps) m.Disable(); }
    }

    /// <summary>Sends each action of its current map, in every phase, to the On&lt;Action&gt;(CallbackContext) methods
    /// of the components on its GameObject (the scene's Unity Events wiring).</summary>
    public sealed class PlayerInput : Behaviour
    {
        public InputActionAsset actions;
        public string defaultActionMap;
        public InputActionMap currentActionMap { get; private set; }

        private void OnEnable() => SwitchCurrentActionMap(currentActionMap?.name ?? defaultActionMap ?? actions?.actionMaps.FirstOrDefault()?.name);
        private void OnDisable()
        {
            if (currentActionMap == null) return;
            currentActionMap.actionTriggered -= Dispatch;
            currentActionMap.Disable();
        }

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            if (actions == null || mapNameOrId == null) return;
            if (currentActionMap != null) { currentActionMap.actionTriggered -= Dispatch; currentActionMap.Disable(); }
            currentActionMap = actions.FindActionMap(mapNameOrId, true);
            if (!isActiveAndEnabled) return;
            currentActionMap.actionTriggered += Dispatch;
            currentActionMap.Enable();
        }

        private void Dispatch(InputAction.CallbackContext ctx)
        {
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
            {
                if (!mb.isActiveAndEnabled) continue;
                System.Reflection.MethodInfo m = mb.GetType().GetMethod("On" + ctx.action.name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(InputAction.CallbackContext) }, null);
                if (m == null) continue;
                try { m.Invoke(mb, new object[] { ctx }); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>A reference to an action of an actions asset.</summary>
    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>A serialized field that holds an action, or a reference to one.</summary>
    public struct InputActionProperty
    {
        private readonly InputAction _action;
        public InputActionProperty(InputAction action) { _action = action; }
        public InputActionProperty(InputActionReference reference) { _action = reference != null ? reference.action : null; }
        public InputAction action => _action;
    }
}

namespace UnityEngine
{
    /// <summary>Keys of the old input manager that the game reads.</summary>
    public enum KeyCode { Q, W }

    /// <summary>The old input manager, read from the same keyboard as the Input System.</summary>
    public static class Input
    {
        public static bool GetKey(KeyCode key) => InputSystem.Keyboard.current[key == KeyCode.Q ? InputSystem.Key.Q : InputSystem.Key.W].isPressed;
    }
}
