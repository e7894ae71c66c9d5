using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace GameHostProgram
{
    /// <summary>Boots the game as the engine would and runs it frame by frame with scripted input.</summary>
    public sealed class GameHost
    {
        /// <summary>
        /// Lengths passed to AudioClip.Create for the music clips and the sound-effect clips.
        /// </summary>
        public const float BgmClipLength = 180f;
        public const float SfxClipLength = 1f;

        /// <summary>
        /// Resets the engine, then: the build's preloaded assets, the scenes of the active build variant, the
        /// [RuntimeInitializeOnLoadMethod] methods in Unity's order around the load of the first scene. beforeStart runs after the
        /// preloaded assets exist and before the scenes and the first method.
        /// </summary>
        public static GameHost Boot(string scene = "Splash", Action beforeStart = null, TextWriter output = null)
        {
            // With no writer given, dumps go to the console.
            Engine.Output = output ?? Console.Out;
            Engine.Reset();
            RegisterAudioAddresses();
            // The config asset is loaded before beforeStart so the hook can change it, as
            // Program's trial option does with SetActiveConfig. The variant is read only after the
            // hook, so the registered scene list follows the hook's choice.
            AssetData.Load<BuildVariantActiveConfig>("BuildVariant/BuildVariantActiveConfig");
            beforeStart?.Invoke();
            Scenes.Register(BuildVariantConfigLoader.Load().VariantType);
            // The phases run in the order listed here. The scene loads between BeforeSceneLoad and
            // AfterSceneLoad.
            RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.LoadSceneImmediately(scene);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
            return new GameHost();
        }

        /// <summary>The Addressables content of the build: a silent clip under each address of the clip catalog.</summary>
        private static void RegisterAudioAddresses()
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(AssetData.Folder, "Audio/AudioClipCatalog.json")));
            // Both arrays and every element's "guid" property must exist; GetProperty throws
            // KeyNotFoundException otherwise.
            foreach (JsonElement e in doc.RootElement.GetProperty("musicClips").EnumerateArray())
                Register(e.GetProperty("guid").GetString(), BgmClipLength);
            foreach (JsonElement e in doc.RootElement.GetProperty("sfxClips").EnumerateArray())
                Register(e.GetProperty("guid").GetString(), SfxClipLength);
        }

        private static void Register(string key, float length) => Addressables.Register(key, AudioClip.Create(key, length));

        private static void RunInitializers(params RuntimeInitializeLoadType[] phases)
        {
            // Only static methods of the assembly that holds SoundManager are found. Within one
            // phase, methods run in reflection order.
            List<MethodInfo> methods = typeof(SoundManager).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null).ToList();
            foreach (RuntimeInitializeLoadType phase in phases)
                foreach (MethodInfo m in methods.Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == phase))
                    m.Invoke(null, null);
        }

        public void Step(int frames = 1)
        {
            // A frame count of zero or less steps nothing.
            for (int i = 0; i < frames; i++) Engine.Step();
        }

        public void Run(IEnumerable<string> script)
        {
            foreach (string raw in script) Execute(raw);
        }

        /// <summary>One input-script command: wait N · press KEY · hold KEY N · type TEXT · click LABEL · dump · scene NAME · # comment.</summary>
        public void Execute(string raw)
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            // The command is the text before the first space and the trimmed rest is its argument.
            // For example, "hold Space 10" gives cmd "hold" and arg "Space 10".
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp);
            string arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            switch (cmd)
            {
                // A missing or non-numeric count throws FormatException.
                case "wait": Step(int.Parse(arg, CultureInfo.InvariantCulture)); break;
                // A press takes two frames: one down and one up.
                case "press": Hold(ParseKey(arg), 1); break;
                case "hold":
                    string[] parts = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    // If the frame count is left out, parts[1] throws IndexOutOfRangeException.
                    Hold(ParseKey(parts[0]), int.Parse(parts[1], CultureInfo.InvariantCulture));
                    break;
                case "type":
                    // Each character gets its own frame, so "type abc" takes three frames. Spaces
                    // inside the text are kept, but leading and trailing ones were trimmed.
                    foreach (char c in arg) { Keyboard.current.QueueText(c); Step(); }
                    break;
                // The frame is stepped even when Click finds nothing. That step lets a queued
                // IMGUI click reach the next OnGUI pass.
                case "click": Click(arg); Step(); break;
                case "dump": Engine.Output.Write(Dump()); break;
                // The scene loads at once, with no frame stepped.
                case "scene": SceneManager.LoadSceneImmediately(arg); break;
                // Any other command throws, which stops Run at this line.
                default: throw new ArgumentException($"unknown input command: {line}");
            }
        }

        /// <summary>The key is down for the frames given, then up for one frame, so the next press is a new one.</summary>
        public void Hold(Key key, int frames)
        {
            // For example, Hold(Space, 3) keeps the key down for frames 1–3, and it is up in frame
            // 4.
            Keyboard.current.SetKey(key, true);
            Step(frames);
            Keyboard.current.SetKey(key, false);
            Step();
        }

        public static Key ParseKey(string name)
        {
            // A single digit such as "5" becomes "Digit5". Matching ignores case, so "space"
            // works. Longer numbers such as "12" parse as the enum's numeric value.
            if (name.Length == 1 && char.IsDigit(name[0])) name = "Digit" + name;
            if (Enum.TryParse(name, true, out Key key)) return key;
            throw new ArgumentException($"unknown key: {name}");
        }

        /// <summary>
        /// Clicks the active, interactable button whose label (or object name) is the text given, as the pointer would;
        /// without one, an IMGUI button or toggle with that label drawn in the last OnGUI pass gets the click in the next pass.
        /// </summary>
        public static bool Click(string label)
        {
            // The first match in FindObjectsOfType order wins. It matches on the object name or on
            // the text of any TMP_Text under the button.
            Button button = UnityEngine.Object.FindObjectsOfType<Button>()
                .FirstOrDefault(b => b.interactable && (b.gameObject.name == label || b.GetComponentsInChildren<TMP_Text>().Any(t => t.text == label)));
            // The IMGUI fallback is tried only when no Button matches.
            if (button == null && Imgui.WasDrawn(label)) { Imgui.QueueClick(label); return true; }
            if (button == null) { Debug.LogWarning($"[Host] no button '{label}' to click"); return false; }
            // Pointer events are fired in pointer order around onClick: down, up, onClick, then
            // click. Without an EventTrigger, only onClick runs.
            EventTrigger trigger = button.GetComponent<EventTrigger>();
            trigger?.Fire(EventTriggerType.PointerDown);
            trigger?.Fire(EventTriggerType.PointerUp);
            button.onClick.Invoke();
            trigger?.Fire(EventTriggerType.PointerClick);
            return true;
        }

        /// <summary>The "screen": every active object with its position and what it shows, the IMGUI windows of the last OnGUI pass, then the sounds playing.</summary>
        public static string Dump()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"--- frame {Time.frameCount}, scene {SceneManager.GetActiveScene().name} ---");
            // Only root objects are listed here; DumpObject walks down through their children.
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null))
                DumpObject(go, "", sb);
            foreach (string gui in Imgui.Describe()) sb.AppendLine("  " + gui);
            foreach (AudioSource s in UnityEngine.Object.FindObjectsOfType<AudioSource>())
            {
                // The channel is the source's index among the AudioSources on its own object. For
                // example, the second source on an object shows as [1].
                int channel = Array.IndexOf(s.GetComponents<AudioSource>(), s);
                // Looping and playing sources show their clip. One-shots are listed whether or not
                // the source itself is playing.
                if (s.isPlaying) sb.AppendLine(F($"  sound {s.name}[{channel}] {s.clip.name} t={s.time:F2} pitch={s.pitch:F2} volume={s.volume:F2}{(s.loop ? " loop" : "")}"));
                foreach (AudioSource.OneShot o in s.oneShots)
                    sb.AppendLine(F($"  sound {s.name}[{channel}] one-shot {o.clip.name} pitch={o.pitch:F2} volume={o.volume:F2}"));
            }
            return sb.ToString();
        }

        private static void DumpObject(GameObject go, string parentPath, StringBuilder sb)
        {
            // An inactive object hides its whole subtree.
            if (!go.activeInHierarchy) return;
            // Paths join names with "/", for example "Canvas/Buttons/DoujiButton".
            string path = parentPath + go.name;
            Transform t = go.transform;
            var parts = new List<string>();
            // UI objects report anchoredPosition to one decimal; others report world position to
            // two decimals.
            parts.Add(t is RectTransform rt ? F($"at ({rt.anchoredPosition.x:F1}, {rt.anchoredPosition.y:F1})") : F($"at ({t.position.x:F2}, {t.position.y:F2})"));
            // Size is left out when it is 100 by 100.
            if (t is RectTransform r && r.sizeDelta != new Vector2(100f, 100f)) parts.Add(F($"size ({r.sizeDelta.x:F0}, {r.sizeDelta.y:F0})"));
            if (t.localScale != Vector3.one) parts.Add(F($"scale ({t.localScale.x:F2}, {t.localScale.y:F2})"));
            // Only the z rotation is shown.
            if (t.localEulerAngles.z != 0f) parts.Add(F($"rot {t.localEulerAngles.z:F1}"));
            foreach (Component c in go.GetComponents<Component>())
            {
                // Each component adds at most one part. A disabled Image and a CanvasGroup at full
                // alpha add nothing, and a Button adds a part only when it is the EventSystem's
                // current selection.
                switch (c)
                {
                    case TMP_Text text: parts.Add(F($"text \"{text.text}\"{Alpha(text.color.a)}")); break;
                    case Image img when img.enabled: parts.Add(F($"image {(img.sprite != null ? img.sprite.name : "none")}{(img.fillAmount < 1f ? F($" fill {img.fillAmount:F2}") : "")}{Alpha(img.color.a)}")); break;
                    case RawImage raw: parts.Add($"raw {(raw.texture != null ? raw.texture.name : "none")}"); break;
                    case Slider slider: parts.Add(F($"slider {slider.value:F2}/{slider.maxValue:F2}")); break;
                    case CanvasGroup group: if (group.alpha < 1f) parts.Add(F($"group alpha {group.alpha:F2}")); break;
                    case UnityEngine.Video.VideoPlayer video: parts.Add(video.isPlaying ? "video playing" : "video stopped"); break;
                    case Button button: if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == go) parts.Add("selected"); break;
                }
            }
            sb.AppendLine($"  {path} {string.Join(" | ", parts)}");
            foreach (Transform child in t) DumpObject(child.gameObject, path + "/", sb);
        }

        /// <summary>
        /// Alpha is shown only below 1. For example, 0.5 gives " alpha 0.50".
        /// </summary>
        private static string Alpha(float a) => a < 1f ? F($" alpha {a:F2}") : "";
        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator, so a dump reads the same whatever
        /// the machine locale.
        /// </summary>
        private static string F(FormattableString s) => s.ToString(CultureInfo.InvariantCulture);
    }
}
