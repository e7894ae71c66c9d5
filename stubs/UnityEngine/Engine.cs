// Stand-in for the Unity engine's player loop: object registry, Awake/OnEnable/Start/Update/LateUpdate/OnGUI/FixedUpdate/OnDisable/OnDestroy,
// coroutines, end-of-frame destroys and logging. Not a Unity API: the host program drives it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        /// <summary>
        /// Every Step advances time by exactly this much, unlike Unity, where Time.deltaTime
        /// follows the real time the frame took. With timeScale at 1, Time.time after 60 steps is
        /// 60 × 1/60, about 1 second.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        internal static readonly List<Object> allObjects = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        private static readonly List<Behaviour> suspendedAdds = new List<Behaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        private static int suspendDepth;
        private static float fixedAccumulator;

        /// <summary>Every log line written so far, as printed.</summary>
        public static readonly List<string> LogLines = new List<string>();
        public static TextWriter Output = Console.Out;
        /// <summary>Application.persistentDataPath: the folder the environment variable GAME_PERSISTENT_DATA_PATH names, else
        /// game-persistent in the temp folder.</summary>
        public static string PersistentDataPath = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH") is string path && path.Length > 0
            ? path : Path.Combine(Path.GetTempPath(), "game-persistent");

        /// <summary>Run once per frame before Start/Update (input, async loads, scene activation).</summary>
        public static event Action EarlyUpdate;
        /// <summary>Run once per fixed step after FixedUpdate (physics).</summary>
        public static event Action FixedStep;
        /// <summary>Run once per frame after LateUpdate (tweens).</summary>
        public static event Action AfterLateUpdate;
        /// <summary>Run at the end of each frame, after destroys (pending scene loads).</summary>
        public static event Action EndOfFrame;
        /// <summary>Run by Reset so each module clears its own state.</summary>
        public static event Action Resetting;
        /// <summary>Run once per frame after coroutines, before LateUpdate (UniTask continuations).</summary>
        internal static event Action UpdateTasks;
        /// <summary>Run when a component is destroyed, after its OnDestroy (UniTask's destroy tokens).</summary>
        internal static event Action<Component> ComponentDestroyed;

        internal static void WriteLog(string level, object message)
        {
            string line = $"[{Time.frameCount}] {level} {message}";
            LogLines.Add(line);
            Output?.WriteLine(line);
        }

        public static void Reset()
        {
            foreach (GameObject go in allObjects.OfType<GameObject>().Where(g => !g.destroyed && g.transform.parent == null).ToList()) DestroyNow(go);
            foreach (Object o in allObjects.ToList()) DestroyNow(o);
            allObjects.Clear(); coroutines.Clear(); pendingDestroys.Clear(); suspendedAdds.Clear(); LogLines.Clear();
            suspendDepth = 0; fixedAccumulator = 0f;
            Time.frameCount = 0; Time.time = 0f; Time.unscaledTime = 0f; Time.timeScale = 1f; Time.deltaTime = 0f; Time.unscaledDeltaTime = 0f;
            // Reset reseeds Random with a fixed value so that a run can be repeated. Unity instead
            // seeds its generator from a value that changes between launches.
            Random.InitState(12345);
            Resetting?.Invoke();
        }

        // ---------- lifecycle ----------

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            methodCache[(type, name)] = m;
            return m;
        }

        /// <summary>Calls a message method by name, as Unity does; an exception is logged and the loop goes on.</summary>
        public static object CallMessage(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { WriteLog("ERROR", e.InnerException); return null; }
        }

        private static readonly Dictionary<(Type, string, Type), (MethodInfo, bool)> argMethodCache = new Dictionary<(Type, string, Type), (MethodInfo, bool)>();

        /// <summary>Calls a message method that takes one argument (such as OnTriggerEnter2D(Collider2D)), public or not, declared on
        /// the type or a base type; a method of that name without parameters is called instead if there is no such one.</summary>
        public static object CallMessage(object target, string name, object arg)
        {
            Type type = target.GetType(), argType = arg?.GetType() ?? typeof(object);
            if (!argMethodCache.TryGetValue((type, name, argType), out var found))
            {
                MethodInfo m = null;
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == 1 && mi.GetParameters()[0].ParameterType.IsAssignableFrom(argType));
                found = argMethodCache[(type, name, argType)] = m != null ? (m, true) : (FindMethod(type, name), false);
            }
            if (found.Item1 == null) return null;
            try { return found.Item1.Invoke(target, found.Item2 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { WriteLog("ERROR", e.InnerException); return null; }
        }

        public static void BeginSuspend() { suspendDepth++; }
        public static void EndSuspend()
        {
            if (--suspendDepth > 0) return;
            List<Behaviour> list = suspendedAdds.ToList();
            suspendedAdds.Clear();
            foreach (Behaviour b in list) ActivateBehaviour(b);
        }

        internal static void OnComponentAdded(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (suspendDepth > 0) { suspendedAdds.Add(b); return; }
            ActivateBehaviour(b);
        }

        private static void ActivateBehaviour(Behaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.awoken) { b.awoken = true; CallMessage(b, "Awake"); }
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (b.enabled && !b.onEnableCalled) { b.onEnableCalled = true; CallMessage(b, "OnEnable"); }
        }

        private static void DeactivateBehaviour(Behaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            CallMessage(b, "OnDisable");
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (suspendDepth > 0 || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) ActivateBehaviour(b); else DeactivateBehaviour(b);
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool nowActive)
        {
            if (suspendDepth > 0)
            {
                if (nowActive) foreach (Behaviour b in Subtree(go, true).SelectMany(g => g.components.OfType<Behaviour>())) if (!suspendedAdds.Contains(b)) suspendedAdds.Add(b);
                return;
            }
            foreach (GameObject g in Subtree(go, true).ToList())
            {
                foreach (Behaviour b in g.components.OfType<Behaviour>().ToList())
                {
                    if (nowActive) ActivateBehaviour(b);
                    else
                    {
                        DeactivateBehaviour(b);
                        if (b is MonoBehaviour mb) StopAllCoroutines(mb);
                    }
                }
            }
        }

        /// <summary>The object and its descendants; with activeOnly, branches whose own flag is off are skipped.</summary>
        private static IEnumerable<GameObject> Subtree(GameObject go, bool activeOnly)
        {
            yield return go;
            foreach (Transform c in go.transform.children.ToList())
            {
                if (activeOnly && !c.gameObject.activeSelf) continue;
                foreach (GameObject g in Subtree(c.gameObject, activeOnly)) yield return g;
            }
        }

        internal static bool IsFindable(Object o, bool includeInactive)
        {
            GameObject owner = o as GameObject ?? (o as Component)?.gameObject;
            if (owner != null && (owner.hideFlags & HideFlags.DontSave) == HideFlags.DontSave) return false; // never-saved objects are not found, as in Unity
            if (o is GameObject g) return includeInactive || g.activeInHierarchy;
            if (o is Component c) return c.gameObject != null && !c.gameObject.destroyed && (includeInactive || (c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)));
            return false;
        }

        private static List<Behaviour> LiveBehaviours() =>
            allObjects.OfType<Behaviour>().Where(b => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy && b.awoken).ToList();

        private static void RunStart(Behaviour b)
        {
            if (b.started) return;
            b.started = true;
            object r = CallMessage(b, "Start");
            if (r is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e);
        }

        private static void RunPass(string message)
        {
            foreach (Behaviour b in LiveBehaviours())
            {
                if (b.destroyed || !b.isActiveAndEnabled) continue;
                RunStart(b);
                if (b.destroyed || !b.isActiveAndEnabled) continue;
                CallMessage(b, message);
            }
        }

        // ---------- the frame ----------

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.unscaledTime += FrameTime;
            Time.time += Time.deltaTime;

            EarlyUpdate?.Invoke();
            foreach (Behaviour b in LiveBehaviours()) if (b.isActiveAndEnabled) RunStart(b);

            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                RunPass("FixedUpdate");
                FixedStep?.Invoke();
                ResumeCoroutines(fixedPhase: true);
            }

            RunPass("Update");
            ResumeCoroutines(fixedPhase: false);
            UpdateTasks?.Invoke();
            RunPass("LateUpdate");
            AfterLateUpdate?.Invoke();
            Imgui.BeginPass();
            RunPass("OnGUI");
            Imgui.EndPass();
            foreach (Coroutine c in coroutines.ToList()) if (c.waitingFor is WaitForEndOfFrame) Advance(c);
            ProcessDestroys();
            EndOfFrame?.Invoke();
        }

        // ---------- coroutines ----------

        private sealed class Timer { public float until; }
        private static readonly object NextFrame = new object();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // A null routine gives null here and nothing is logged, unlike Unity, which throws a
            // NullReferenceException.
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                WriteLog("ERROR", $"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) { if (co != null) { co.done = true; coroutines.Remove(co); } }
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == owner && c.root == routine).ToList()) StopCoroutine(c);
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToList()) StopCoroutine(c);
        }

        private static void Advance(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            while (!co.done)
            {
                if (co.stack.Count == 0) { Finish(co); return; }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { WriteLog("ERROR", e); Finish(co); return; }
                if (co.done) return;
                if (!moved) { co.stack.Pop(); continue; }
                object y = top.Current;
                switch (y)
                {
                    case null: co.waitingFor = NextFrame; return;
                    case WaitForSeconds w: co.waitingFor = new Timer { until = Time.time + w.seconds }; return;
                    case WaitForFixedUpdate _: co.waitingFor = y; return;
                    case WaitForEndOfFrame _: co.waitingFor = y; return;
                    case Coroutine c: if (c.done) continue; co.waitingFor = c; return;
                    case AsyncOperation op: if (op.isDone) continue; co.waitingFor = op; return;
                    case CustomYieldInstruction cy: if (!cy.keepWaiting) continue; co.waitingFor = cy; return;
                    case IEnumerator e: co.stack.Push(e); continue;
                    default: co.waitingFor = NextFrame; return;
                }
            }
        }

        private static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }

        private static bool Ready(Coroutine co, bool fixedPhase)
        {
            switch (co.waitingFor)
            {
                case WaitForFixedUpdate _: return fixedPhase;
                case WaitForEndOfFrame _: return false;
                case Timer t: return !fixedPhase && Time.time >= t.until - 1e-5f;
                case Coroutine c: return !fixedPhase && c.done;
                case AsyncOperation op: return !fixedPhase && op.isDone;
                case CustomYieldInstruction cy: return !fixedPhase && !cy.keepWaiting;
                default: return !fixedPhase;
            }
        }

        private static void ResumeCoroutines(bool fixedPhase)
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (!fixedPhase && co.lastFrame == Time.frameCount && !(co.waitingFor is WaitForFixedUpdate)) continue;
                if (Ready(co, fixedPhase)) Advance(co);
            }
        }

        // ---------- destroy ----------

        internal static void ScheduleDestroy(Object obj, float t)
        {
            pendingDestroys.Add((obj, t > 0f ? Time.time + t : -1f));
        }

        private static void ProcessDestroys()
        {
            foreach (var (obj, time) in pendingDestroys.ToList())
            {
                if (time > 0f && Time.time < time - 1e-5f) continue;
                pendingDestroys.Remove((obj, time));
                if (!obj.destroyed) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                List<GameObject> all = Subtree(go, false).ToList();
                foreach (GameObject g in all)
                    foreach (Behaviour b in g.components.OfType<Behaviour>().ToList()) DestroyComponent(b, false);
                go.transform._parent?.children.Remove(go.transform);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components) { c.destroyed = true; allObjects.Remove(c); }
                    g.destroyed = true;
                    allObjects.Remove(g);
                }
                return;
            }
            if (obj is Component comp)
            {
                if (comp is Transform) { DestroyNow(comp.gameObject); return; }
                DestroyComponent(comp, true);
                return;
            }
            if (obj is ScriptableObject) { CallMessage(obj, "OnDisable"); CallMessage(obj, "OnDestroy"); }
            obj.destroyed = true;
            allObjects.Remove(obj);
        }

        private static void DestroyComponent(Component c, bool remove)
        {
            if (c is Behaviour b)
            {
                if (b.gameObject.activeInHierarchy) DeactivateBehaviour(b);
                if (b is MonoBehaviour mb) StopAllCoroutines(mb);
                if (b.awoken) CallMessage(b, "OnDestroy");
            }
            ComponentDestroyed?.Invoke(c);
            if (!remove) return;
            c.destroyed = true;
            c.gameObject.components.Remove(c);
            allObjects.Remove(c);
        }
    }
}
