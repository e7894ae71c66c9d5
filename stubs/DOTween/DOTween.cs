// Stand-in for DOTween (DG.Tweening): tweens, sequences, eases, loops and callbacks over game time. Also holds the
// stand-in for UnityEngine.Gradient (colour and alpha keys, evaluated linearly), which DOGradientColor tweens.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }

    public enum LoopType { Restart, Yoyo, Incremental }
    /// <summary>Fast: each euler axis the short way; FastBeyond360: from the start angles to the end angles as given (whole turns too);
    /// the Add modes turn by the given angles about the world or the local axes.</summary>
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    /// <summary>Normal tweens move once per frame after LateUpdate; Fixed ones once per fixed step by the fixed time step.</summary>
    public enum UpdateType { Normal, Fixed }

    /// <summary>The live list of top-level tweens; hooked into the player loop on first use.</summary>
    internal static class TweenManager
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            // Normal tweens advance after LateUpdate in this stub, whereas DOTween advances them
            // during Update.
            Engine.AfterLateUpdate += () => DOTween.Update(UpdateType.Normal);
            Engine.FixedStep += () => DOTween.Update(UpdateType.Fixed);
            Engine.Resetting += () => { foreach (Tween t in tweens) t.active = false; tweens.Clear(); };
        }

        internal static void Hook() { }
        internal static void Add(Tween t) => tweens.Add(t);

        internal static void Fire(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e) { Debug.LogError(e); }
        }

        internal static T For<T>(T tween, UnityEngine.Object target) where T : Tween { tween.target = target; tween.owner = target; return tween; }

        internal static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp) =>
            new Tweener(duration, () => { T start = getter(); return p => setter(p == 1f ? end : lerp(start, end, p)); });
    }

    /// <summary>Penner's easing equations over normalized time.</summary>
    internal static class Eases
    {
        private const double C1 = 1.70158, C2 = C1 * 1.525, C3 = C1 + 1, C4 = 2 * Math.PI / 3, C5 = 2 * Math.PI / 4.5;

        internal static float Evaluate(Ease ease, float p)
        {
            double t = p;
            switch (ease)
            {
                case Ease.Linear: return p;
                case Ease.InSine: return (float)(1 - Math.Cos(t * Math.PI / 2));
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return (float)(-(Math.Cos(Math.PI * t) - 1) / 2);
                case Ease.InQuad: return In(t, 2);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return In(t, 3);
                case Ease.OutCubic: return Out(t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return In(t, 4);
                case Ease.OutQuart: return Out(t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return In(t, 5);
                case Ease.OutQuint: return Out(t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t <= 0 ? 0f : (float)Math.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return t >= 1 ? 1f : (float)(1 - Math.Pow(2, -10 * t));
                case Ease.InOutExpo:
                    if (t <= 0 || t >= 1) return p;
                    return (float)(t < 0.5 ? Math.Pow(2, 20 * t - 10) / 2 : (2 - Math.Pow(2, -20 * t + 10)) / 2);
                case Ease.InCirc: return (float)(1 - Math.Sqrt(Math.Max(0, 1 - t * t)));
                case Ease.OutCirc: return (float)Math.Sqrt(Math.Max(0, 1 - (t - 1) * (t - 1)));
                case Ease.InOutCirc:
                    return (float)(t < 0.5 ? (1 - Math.Sqrt(Math.Max(0, 1 - 4 * t * t))) / 2 : (Math.Sqrt(Math.Max(0, 1 - Math.Pow(-2 * t + 2, 2))) + 1) / 2);
                case Ease.InElastic:
                    if (t <= 0 || t >= 1) return p;
                    return (float)(-Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * C4));
                case Ease.OutElastic:
                    if (t <= 0 || t >= 1) return p;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * C4) + 1);
                case Ease.InOutElastic:
                    if (t <= 0 || t >= 1) return p;
                    return (float)(t < 0.5
                        ? -(Math.Pow(2, 20 * t - 10) * Math.Sin((20 * t - 11.125) * C5)) / 2
                        : Math.Pow(2, -20 * t + 10) * Math.Sin((20 * t - 11.125) * C5) / 2 + 1);
                case Ease.InBack: return (float)(C3 * t * t * t - C1 * t * t);
                case Ease.OutBack: return (float)(1 + C3 * Math.Pow(t - 1, 3) + C1 * Math.Pow(t - 1, 2));
                case Ease.InOutBack:
                    return (float)(t < 0.5
                        ? Math.Pow(2 * t, 2) * ((C2 + 1) * 2 * t - C2) / 2
                        : (Math.Pow(2 * t - 2, 2) * ((C2 + 1) * (t * 2 - 2) + C2) + 2) / 2);
                case Ease.InBounce: return (float)(1 - Bounce(1 - t));
                case Ease.OutBounce: return (float)Bounce(t);
                case Ease.InOutBounce: return (float)(t < 0.5 ? (1 - Bounce(1 - 2 * t)) / 2 : (1 + Bounce(2 * t - 1)) / 2);
                default: return Out(t, 2);
            }
        }

        private static float In(double t, int n) => (float)Math.Pow(t, n);
        private static float Out(double t, int n) => (float)(1 - Math.Pow(1 - t, n));
        private static float InOut(double t, int n) => (float)(t < 0.5 ? Math.Pow(2, n - 1) * Math.Pow(t, n) : 1 - Math.Pow(-2 * t + 2, n) / 2);

        private static double Bounce(double t)
        {
            const double n = 7.5625, d = 2.75;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) { t -= 1.5 / d; return n * t * t + 0.75; }
            if (t < 2.5 / d) { t -= 2.25 / d; return n * t * t + 0.9375; }
            t -= 2.625 / d;
            return n * t * t + 0.984375;
        }
    }

    /// <summary>Base of tweeners and sequences: timing, loops, link, callbacks and lifetime.</summary>
    public abstract class Tween
    {
        internal object target;
        internal UnityEngine.Object owner;
        internal GameObject link;
        internal Ease ease;
        internal LoopType loopType;
        internal UpdateType updateType;
        /// <summary>Not a DOTween API: told after the kill callback, whatever killed the tween (the UniTask bridge listens here).</summary>
        internal event Action killWatchers;
        internal int loops = 1;
        internal float delay, delayLeft, elapsed, nestedLast = -1f;
        internal bool active = true, playing = true, started, complete, nested, nestedDone, independent, hasLink;
        internal TweenCallback onStart, onComplete, onKill, onUpdate;

        internal Tween(Ease defaultEase)
        {
            ease = defaultEase;
            TweenManager.Add(this);
        }

        internal abstract float Duration { get; }
        internal abstract void RenderLoop(int index, float fraction);
        internal virtual void Startup() { }
        internal virtual void Rewind() { }
        internal int LoopCount => loops < 0 ? (nested ? 1 : int.MaxValue) : Math.Max(loops, 1);
        internal float Span => delay + Duration * (loops < 0 ? 1 : Math.Max(loops, 1));

        /// <summary>Renders the tween at a time measured from its start, loops included, delay excluded.</summary>
        internal void Goto(float t)
        {
            float d = Duration;
            int n = LoopCount, i;
            float f;
            if (d <= 0f) { i = loops < 0 ? 0 : n - 1; f = 1f; }
            else
            {
                double q = t / d;
                i = (int)Math.Min(Math.Floor(q), n);
                f = (float)(q - i);
                if (i >= n) { i = n - 1; f = 1f; }
            }
            RenderLoop(i, f);
        }

        private bool Begin()
        {
            if (!started) { started = true; Startup(); TweenManager.Fire(onStart); }
            return active;
        }

        internal void Tick(float dt)
        {
            if ((hasLink && link == null) || (!(owner is null) && owner == null)) { Kill(); return; }
            if (!playing) return;
            if (delayLeft > 0f)
            {
                delayLeft -= dt;
                if (delayLeft > 0f) return;
                dt = -delayLeft;
                delayLeft = 0f;
            }
            if (!Begin()) return;
            elapsed += dt;
            bool done = loops >= 0 && elapsed >= Duration * LoopCount;
            if (done) elapsed = Duration * LoopCount;
            Goto(elapsed);
            TweenManager.Fire(onUpdate);
            if (done && active) Finish();
        }

        private void Finish() { complete = true; TweenManager.Fire(onComplete); Kill(); }

        internal void Complete()
        {
            if (!active || nested || complete || !Begin()) return;
            float d = Duration;
            elapsed = loops >= 0 ? d * LoopCount : d <= 0f ? 0f : (float)(Math.Floor(elapsed / d) + 1) * d;
            Goto(elapsed);
            TweenManager.Fire(onUpdate);
            if (active) Finish();
        }

        internal void Kill(bool completeFirst = false)
        {
            if (!active || nested) return;
            if (completeFirst && !complete) { Complete(); if (!active) return; }
            active = false;
            Killed();
        }

        internal virtual void Killed()
        {
            TweenManager.Fire(onKill);
            Action w = killWatchers; killWatchers = null;
            w?.Invoke();
        }

        internal sealed class Wait : CustomYieldInstruction
        {
            private readonly Tween tween;
            internal Wait(Tween tween) { this.tween = tween; }
            public override bool keepWaiting => tween.active && !tween.complete && !tween.nestedDone;
        }
    }

    /// <summary>Tweens one value from its value at start to an end value.</summary>
    public class Tweener : Tween
    {
        private readonly float duration;
        private readonly Func<Action<float>> setup;
        private Action<float> apply;

        internal Tweener(float duration, Func<Action<float>> setup) : base(Ease.OutQuad)
        {
            this.duration = Math.Max(0f, duration);
            this.setup = setup;
        }

        internal override float Duration => duration;
        internal override void Startup() => apply = setup();

        internal override void RenderLoop(int index, float fraction)
        {
            if (apply == null) Startup();
            float p = loopType == LoopType.Yoyo && index % 2 == 1 ? 1f - fraction : fraction;
            float v = Eases.Evaluate(ease, p);
            if (loopType == LoopType.Incremental) v += index;
            apply(v);
        }
    }

    /// <summary>A timeline of tweens, intervals and callbacks played as one tween.</summary>
    public sealed class Sequence : Tween
    {
        private sealed class Entry { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
        private readonly List<Entry> entries = new List<Entry>();
        private float duration, lastStart, last;
        private int lastLoop;

        internal Sequence() : base(Ease.Linear) { }

        internal override float Duration => duration;

        private Sequence Add(float at, Tween t, TweenCallback cb)
        {
            if (t != null)
            {
                if (t.nested || !t.active || t == this) return this;
                t.nested = true;
                TweenManager.tweens.Remove(t);
                duration = Math.Max(duration, at + t.Span);
            }
            else duration = Math.Max(duration, at);
            int i = entries.Count;
            while (i > 0 && entries[i - 1].at > at) i--;
            entries.Insert(i, new Entry { at = at, tween = t, callback = cb });
            lastStart = at;
            return this;
        }

        public Sequence Append(Tween t) => t == null ? this : Add(duration, t, null);
        public Sequence Join(Tween t) => t == null ? this : Add(lastStart, t, null);
        public Sequence Insert(float atPosition, Tween t) => t == null ? this : Add(Math.Max(0f, atPosition), t, null);
        public Sequence AppendCallback(TweenCallback callback) => Add(duration, null, callback);
        public Sequence InsertCallback(float atPosition, TweenCallback callback) => Add(Math.Max(0f, atPosition), null, callback);

        public Sequence AppendInterval(float interval) { lastStart = duration; duration += Math.Max(0f, interval); return this; }

        internal override void RenderLoop(int index, float fraction)
        {
            bool yoyo = loopType == LoopType.Yoyo;
            float local = duration * Mathf.Clamp01(Eases.Evaluate(ease, fraction));
            if (yoyo && index % 2 == 1) local = duration - local;
            if (index != lastLoop)
            {
                Advance(yoyo && lastLoop % 2 == 1 ? 0f : duration);
                if (!active) return;
                if (!yoyo) Rewind();
                lastLoop = index;
            }
            Advance(local);
        }

        internal override void Rewind()
        {
            for (int k = entries.Count - 1; k >= 0; k--)
            {
                Entry e = entries[k];
                e.fired = false;
                Tween c = e.tween;
                if (c == null) continue;
                c.nestedDone = false;
                if (c.started && c.nestedLast != 0f) { c.nestedLast = 0f; c.Goto(0f); }
                c.Rewind();
            }
            last = 0f;
            lastLoop = 0;
        }

        private void Advance(float target)
        {
            bool forward = target >= last;
            last = target;
            for (int k = 0; k < entries.Count && active; k++)
            {
                Entry e = entries[forward ? k : entries.Count - 1 - k];
                Tween c = e.tween;
                if (c == null)
                {
                    if (forward && !e.fired && target >= e.at) { e.fired = true; TweenManager.Fire(e.callback); }
                    continue;
                }
                if (forward && target < e.at + c.delay) continue;
                if (!c.started)
                {
                    if (!forward) continue;
                    c.started = true;
                    c.Startup();
                    TweenManager.Fire(c.onStart);
                }
                float lt = Mathf.Clamp(target - e.at, 0f, c.Span);
                if (lt == c.nestedLast) continue;
                c.nestedLast = lt;
                c.Goto(Math.Max(0f, lt - c.delay));
                TweenManager.Fire(c.onUpdate);
                if (lt >= c.Span && !c.nestedDone) { c.nestedDone = true; TweenManager.Fire(c.onComplete); }
            }
        }

        internal override void Killed()
        {
            foreach (Entry e in entries.ToArray())
            {
                if (e.tween == null || !e.tween.active) continue;
                e.tween.active = false;
                e.tween.Killed();
            }
            base.Killed();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null) t.loops = loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { if (t != null) { t.loops = loops; t.loopType = loopType; } return t; }
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            if (t != null && !(gameObject is null)) { t.link = gameObject; t.hasLink = true; }
            return t;
        }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.independent = isIndependentUpdate; return t; }
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            if (t != null) { t.updateType = updateType; t.independent = isIndependentUpdate; }
            return t;
        }
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.started) { t.delay = Math.Max(0f, delay); t.delayLeft = t.delay; }
            return t;
        }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onKill = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.Kill(complete);
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static T Pause<T>(this T t) where T : Tween { if (t != null && t.active) t.playing = false; return t; }
        public static T Play<T>(this T t) where T : Tween { if (t != null && t.active) t.playing = true; return t; }
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => t == null ? null : new Tween.Wait(t);
    }

    public static class DOTween
    {
        static DOTween() { TweenManager.Hook(); }

        internal static void Update(UpdateType which)
        {
            foreach (Tween t in TweenManager.tweens.ToArray())
            {
                if (!t.active || t.nested || t.updateType != which) continue;
                float dt = which == UpdateType.Fixed ? Time.fixedDeltaTime : t.independent ? Time.unscaledDeltaTime : Time.deltaTime;
                try { t.Tick(dt); }
                catch (Exception e) { Debug.LogError(e); t.Kill(); }
            }
            TweenManager.tweens.RemoveAll(t => !t.active || t.nested);
        }

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            TweenManager.Make(getter, setter, endValue, duration, Mathf.LerpUnclamped);
        /// <summary>The value is rounded to the nearest int (halves to even) each update.</summary>
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            TweenManager.Make(getter, setter, endValue, duration, (a, b, p) => (int)Math.Round(a + (b - a) * (double)p));
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            TweenManager.Make(getter, setter, endValue, duration, Vector2.LerpUnclamped);
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            TweenManager.Make(getter, setter, endValue, duration, Vector3.LerpUnclamped);
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            TweenManager.Make(getter, setter, endValue, duration, (a, b, p) => new Color(a.r + (b.r - a.r) * p, a.g + (b.g - a.g) * p, a.b + (b.b - a.b) * p, a.a + (b.a - a.a) * p));

        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration) =>
            new Tweener(duration, () =>
            {
                float start = getter().a;
                return p => { Color c = getter(); c.a = p == 1f ? endValue : start + (endValue - start) * p; setter(c); };
            });

        private static int Each(Func<Tween, bool> match, Action<Tween> action)
        {
            int n = 0;
            foreach (Tween t in TweenManager.tweens.ToArray())
                if (t.active && !t.nested && match(t)) { action(t); n++; }
            return n;
        }

        public static int KillAll(bool complete = false) => Each(t => true, t => t.Kill(complete));
        public static int PlayAll() => Each(t => !t.playing, t => t.playing = true);
        public static int Kill(object target, bool complete = false) =>
            target == null ? 0 : Each(t => ReferenceEquals(t.target, target), t => t.Kill(complete));
        public static int Complete(object target) =>
            target == null ? 0 : Each(t => ReferenceEquals(t.target, target), t => t.Complete());
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(Vector3.one * endValue, duration);
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            TweenManager.For(TweenManager.Make(() => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped), target);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration) =>
            TweenManager.For(TweenManager.Make(() => target.localScale.x, v => { Vector3 s = target.localScale; s.x = v; target.localScale = s; }, endValue, duration, Mathf.LerpUnclamped), target);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            TweenManager.For(TweenManager.Make(() => target.position, v => target.position = v, endValue, duration, Vector3.LerpUnclamped), target);

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration) =>
            TweenManager.For(TweenManager.Make(() => target.orthographicSize, v => target.orthographicSize = v, endValue, duration, Mathf.LerpUnclamped), target);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            TweenManager.For(TweenManager.Make(() => target.localPosition, v => target.localPosition = snapping ? Snap(v) : v, endValue, duration, Vector3.LerpUnclamped), target);

        /// <summary>Moves one axis of the local position; the others are left as they are each update.</summary>
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            TweenManager.For(TweenManager.Make(() => target.localPosition.x, v => { Vector3 p = target.localPosition; p.x = snapping ? Mathf.Round(v) : v; target.localPosition = p; }, endValue, duration, Mathf.LerpUnclamped), target);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            TweenManager.For(TweenManager.Make(() => target.localPosition.y, v => { Vector3 p = target.localPosition; p.y = snapping ? Mathf.Round(v) : v; target.localPosition = p; }, endValue, duration, Mathf.LerpUnclamped), target);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);

        private static Tweener Rotate(Transform target, Func<Quaternion> get, Action<Quaternion> set, Vector3 endValue, float duration, RotateMode mode) =>
            TweenManager.For(new Tweener(duration, () =>
            {
                Quaternion q0 = get();
                Vector3 a = q0.eulerAngles;
                switch (mode)
                {
                    case RotateMode.WorldAxisAdd: return p => set(Quaternion.Euler(endValue * p) * q0);
                    case RotateMode.LocalAxisAdd: return p => set(q0 * Quaternion.Euler(endValue * p));
                    case RotateMode.FastBeyond360: return p => set(Quaternion.Euler(Vector3.LerpUnclamped(a, endValue, p)));
                }
                Vector3 b = new Vector3(Near(a.x, endValue.x), Near(a.y, endValue.y), Near(a.z, endValue.z));
                return p => set(Quaternion.Euler(p == 1f ? endValue : Vector3.LerpUnclamped(a, b, p)));
            }), target);

        /// <summary>Shakes the position in x/y through about vibrato points a second, each turned from the last by 180 +- randomness degrees,
        /// shrinking to nothing, and ends exactly on the start position.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f) =>
            TweenManager.For(new Tweener(duration, () =>
            {
                Vector3 start = target.localPosition;
                int n = Math.Max(2, (int)(vibrato * duration));
                var points = new Vector3[n + 1];
                float angle = UnityEngine.Random.Range(0f, 360f);
                for (int i = 1; i < n; i++)
                {
                    float r = strength * (1f - (float)i / n);
                    points[i] = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad) * r, Mathf.Sin(angle * Mathf.Deg2Rad) * r, 0f);
                    angle = angle - 180f + UnityEngine.Random.Range(-randomness, randomness);
                }
                return p =>
                {
                    float f = Mathf.Clamp01(p) * n;
                    int i = Math.Min((int)f, n - 1);
                    target.localPosition = start + Vector3.LerpUnclamped(points[i], points[i + 1], f - i);
                };
            }).SetEase(Ease.Linear), target);

        /// <summary>
        /// Only the larger of the x and y strengths is used and z is dropped, unlike DOTween, which
        /// shakes each axis by its own strength.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f) =>
            target.DOShakePosition(duration, Mathf.Max(Mathf.Abs(strength.x), Mathf.Abs(strength.y)), vibrato, randomness);

        /// <summary>Shakes the z rotation through about vibrato swings a second, shrinking to nothing, and ends on the start rotation.</summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f) =>
            TweenManager.For(new Tweener(duration, () =>
            {
                Quaternion start = target.localRotation;
                // Only strength.z is used and randomness is ignored in this stub, while DOTween
                // shakes every axis given a strength, in randomized directions.
                return p => target.localRotation = p >= 1f ? start
                    : start * Quaternion.Euler(0f, 0f, strength.z * Mathf.Sin(p * Mathf.PI * Math.Max(1, (int)(vibrato * duration))) * (1f - p));
            }).SetEase(Ease.Linear), target);

        /// <summary>Completes the tweens whose target is this component.</summary>
        public static int DOComplete(this Component target) => DOTween.Complete(target);

        /// <summary>Shakes the scale around its start value with decaying swings, ending exactly on it.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            TweenManager.For(new Tweener(duration, () =>
            {
                Vector3 start = target.localScale;
                return p =>
                {
                    if (p >= 1f || p <= 0f) { target.localScale = start; return; }
                    float swing = Mathf.Sin(p * Mathf.PI * Math.Max(1, vibrato));
                    if (swing < 0f) swing *= Mathf.Clamp01(elasticity);
                    target.localScale = start + punch * (swing * (1f - p));
                };
            }), target);

        /// <summary>Kills the tweens whose target is this component (those made by its DO shortcuts).</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        internal static Vector3 Snap(Vector3 v) => new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));

        private static float Near(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            else if (d < -180f) d += 360f;
            return from + d;
        }
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration) =>
            TweenManager.For(DOTween.To(() => target.color, c => target.color = c, endValue, duration), target);
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            TweenManager.For(DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration), target);
    }

    /// <summary>Moves a body through MovePosition, so each value lands on the next fixed step.</summary>
    public static class DOTweenModulePhysics2D
    {
        public static Tweener DOMove(this Rigidbody2D target, Vector2 endValue, float duration, bool snapping = false) =>
            TweenManager.For(TweenManager.Make(() => target.position, v => target.MovePosition(snapping ? (Vector2)ShortcutExtensions.Snap(v) : v), endValue, duration, Vector2.LerpUnclamped), target);
        public static Tweener DOMoveX(this Rigidbody2D target, float endValue, float duration, bool snapping = false) =>
            TweenManager.For(TweenManager.Make(() => target.position.x, v => target.MovePosition(new Vector2(snapping ? Mathf.Round(v) : v, target.position.y)), endValue, duration, Mathf.LerpUnclamped), target);
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            TweenManager.For(TweenManager.Make(() => target.alpha, v => target.alpha = v, endValue, duration, Mathf.LerpUnclamped), target);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            TweenManager.For(DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration), target);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            TweenManager.For(DOTween.To(() => target.color, c => target.color = c, endValue, duration), target);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            TweenManager.For(TweenManager.Make(() => target.anchoredPosition, v => target.anchoredPosition = snapping ? (Vector2)ShortcutExtensions.Snap(v) : v,
                endValue, duration, Vector2.LerpUnclamped), target);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            TweenManager.For(TweenManager.Make(() => target.anchoredPosition.x, v => target.anchoredPosition = new Vector2(snapping ? Mathf.Round(v) : v, target.anchoredPosition.y),
                endValue, duration, Mathf.LerpUnclamped), target);
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            TweenManager.For(TweenManager.Make(() => target.anchoredPosition.y, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, snapping ? Mathf.Round(v) : v),
                endValue, duration, Mathf.LerpUnclamped), target);

        /// <summary>The end value is clamped to 0..1.</summary>
        public static Tweener DOFillAmount(this Image target, float endValue, float duration) =>
            TweenManager.For(TweenManager.Make(() => target.fillAmount, v => target.fillAmount = v, Mathf.Clamp01(endValue), duration, Mathf.LerpUnclamped), target);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            TweenManager.For(TweenManager.Make(() => target.sizeDelta, v => target.sizeDelta = snapping ? (Vector2)ShortcutExtensions.Snap(v) : v,
                endValue, duration, Vector2.LerpUnclamped), target);

        /// <summary>Colors the image along the gradient over the duration.</summary>
        public static Sequence DOGradientColor(this Image target, Gradient gradient, float duration)
        {
            Sequence s = DOTween.Sequence();
            s.Append(new Tweener(duration, () => p => target.color = gradient.Evaluate(p)).SetEase(Ease.Linear));
            return TweenManager.For(s, target);
        }
    }
}

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        /// <summary>
        /// The keys are plain fields here, so changing an element of the array changes the
        /// gradient. In Unity these properties return copies, which must be assigned back.
        /// </summary>
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>Blends linearly between the keys either side of the time.</summary>
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            float a = 1f;
            if (colorKeys != null && colorKeys.Length > 0)
            {
                GradientColorKey[] k = colorKeys.OrderBy(x => x.time).ToArray();
                var (i, j, f) = Segment(Array.ConvertAll(k, x => x.time), time);
                c = Color.Lerp(k[i].color, k[j].color, f);
            }
            if (alphaKeys != null && alphaKeys.Length > 0)
            {
                GradientAlphaKey[] k = alphaKeys.OrderBy(x => x.time).ToArray();
                var (i, j, f) = Segment(Array.ConvertAll(k, x => x.time), time);
                a = Mathf.Lerp(k[i].alpha, k[j].alpha, f);
            }
            return new Color(c.r, c.g, c.b, a);
        }

        private static (int, int, float) Segment(float[] times, float t)
        {
            for (int i = 0; i < times.Length; i++)
                if (t <= times[i]) return i == 0 ? (0, 0, 0f) : (i - 1, i, Mathf.InverseLerp(times[i - 1], times[i], t));
            return (times.Length - 1, times.Length - 1, 0f);
        }
    }
}
