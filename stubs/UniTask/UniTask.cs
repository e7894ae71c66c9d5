// Stand-in for UniTask (Cysharp): awaitable tasks whose waits are checked once per frame by the stand-in player loop, on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;
using UnityEngine.StandIn;

namespace Cysharp.Threading.Tasks
{
    public enum DelayType { DeltaTime, UnscaledDeltaTime, Realtime }

    /// <summary>Where the real library resumes; here every timing resumes in the same hook (after coroutines, before LateUpdate).</summary>
    public enum PlayerLoopTiming
    {
        Initialization, LastInitialization, EarlyUpdate, LastEarlyUpdate, FixedUpdate, LastFixedUpdate, PreUpdate, LastPreUpdate,
        Update, LastUpdate, PreLateUpdate, LastPreLateUpdate, PostLateUpdate, LastPostLateUpdate, TimeUpdate, LastTimeUpdate
    }

    /// <summary>The state behind a pending task: done, the error (cancel = OperationCanceledException) and who waits on it.
    /// Continuations run inline where it completes: in the frame hook, a destroy, or the caller of TrySet*.</summary>
    internal class Promise
    {
        internal bool done;
        internal ExceptionDispatchInfo error;
        private Action continuation;

        internal bool TrySetResult() => Finish(null);
        internal bool TrySetException(Exception e) => Finish(ExceptionDispatchInfo.Capture(e));
        internal bool TrySetCanceled(CancellationToken ct) => TrySetException(new OperationCanceledException(ct));

        private bool Finish(ExceptionDispatchInfo e)
        {
            if (done) return false;
            error = e; done = true;
            Action c = continuation; continuation = null; c?.Invoke();
            return true;
        }

        internal void OnCompleted(Action c) { if (done) c(); else continuation += c; }

        internal void GetResult()
        {
            if (!done) throw new InvalidOperationException("UniTask is not completed yet.");
            error?.Throw();
        }

        /// <summary>Calls ok or fail once p is done (at once if it already is; a null promise is a completed task).</summary>
        internal static void Then(Promise p, Action ok, Action<Exception> fail)
        {
            if (p == null) { ok?.Invoke(); return; }
            p.OnCompleted(() => { if (p.error == null) ok?.Invoke(); else fail?.Invoke(p.error.SourceException); });
        }

        internal static void LogUnlessCanceled(Exception e) { if (!(e is OperationCanceledException)) Debug.LogException(e); }
    }

    internal sealed class Promise<T> : Promise
    {
        internal T result;
        internal bool TrySetResult(T value) { if (done) return false; result = value; return TrySetResult(); }
        internal new T GetResult() { base.GetResult(); return result; }
    }

    /// <summary>Pending waits, checked once per frame; the destroy tokens of components.</summary>
    internal static class Scheduler
    {
        private sealed class Wait { internal int frame; internal Func<bool> ready; internal CancellationToken ct; internal Promise promise; }
        private static List<Wait> waits = new List<Wait>();
        private static readonly Dictionary<Component, CancellationTokenSource> destroyTokens =
            new Dictionary<Component, CancellationTokenSource>(ReferenceEqualityComparer.Instance);

        static Scheduler()
        {
            Engine.UpdateTasks += Update;
            Engine.ComponentDestroyed += OnDestroyed;
            Engine.Resetting += () => { waits.Clear(); destroyTokens.Clear(); };
        }

        /// <summary>A task done on the first frame after this one where ready() holds; cancelled at that check if ct is.</summary>
        internal static UniTask Add(Func<bool> ready, CancellationToken ct)
        {
            if (ct.IsCancellationRequested) return UniTask.Canceled(ct);
            var p = new Promise();
            waits.Add(new Wait { frame = Time.frameCount, ready = ready, ct = ct, promise = p });
            return new UniTask(p);
        }

        private static void Update()
        {
            List<Wait> now = waits, keep = new List<Wait>(); waits = new List<Wait>();
            foreach (Wait w in now) if (w.frame == Time.frameCount || !Check(w)) keep.Add(w);
            keep.AddRange(waits); // added by continuations during this pass: first checked next frame
            waits = keep;
        }

        private static bool Check(Wait w)
        {
            if (w.promise.done) return true;
            if (w.ct.IsCancellationRequested) { w.promise.TrySetCanceled(w.ct); return true; }
            bool ready;
            try { ready = w.ready(); } catch (Exception e) { w.promise.TrySetException(e); return true; }
            if (ready) w.promise.TrySetResult();
            return ready;
        }

        internal static CancellationToken DestroyToken(Component c)
        {
            if (!destroyTokens.TryGetValue(c, out CancellationTokenSource cts)) destroyTokens[c] = cts = new CancellationTokenSource();
            return cts.Token;
        }

        private static void OnDestroyed(Component c)
        {
            if (!destroyTokens.Remove(c, out CancellationTokenSource cts)) return;
            try { cts.Cancel(); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly Promise promise; // null: completed
        internal UniTask(Promise promise) { this.promise = promise; }

        public static UniTask CompletedTask => default;
        internal static UniTask Canceled(CancellationToken ct) { var p = new Promise(); p.TrySetCanceled(ct); return new UniTask(p); }

        public Awaiter GetAwaiter() => new Awaiter(promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Promise p;
            internal Awaiter(Promise p) { this.p = p; }
            public bool IsCompleted => p == null || p.done;
            public void GetResult() => p?.GetResult();
            public void OnCompleted(Action continuation) { if (p == null) continuation(); else p.OnCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }

        // ---------- waits (checked once per frame, first on the frame after the call) ----------

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(delayTimeSpan, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);
        public static UniTask Delay(int millisecondsDelay, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), delayType, delayTiming, cancellationToken);
        /// <summary>
        /// The delayTiming argument is ignored: every wait is checked in the one per-frame hook,
        /// whereas UniTask resumes the delay in the player-loop phase that delayTiming names.
        /// </summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            float seconds = (float)delayTimeSpan.TotalSeconds;
            bool scaled = delayType == DelayType.DeltaTime;
            float start = scaled ? Time.time : Time.unscaledTime;
            return Scheduler.Add(() => (scaled ? Time.time : Time.unscaledTime) - start >= seconds - 1e-5f, cancellationToken);
        }

        /// <summary>
        /// delayTiming is ignored here as well, so frames are counted from the one shared hook and
        /// not from the chosen player-loop phase, as UniTask does.
        /// </summary>
        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int start = Time.frameCount;
            return Scheduler.Add(() => Time.frameCount - start >= delayFrameCount, cancellationToken);
        }

        public static UniTask Yield() => Scheduler.Add(() => true, default);
        public static UniTask Yield(CancellationToken cancellationToken) => Scheduler.Add(() => true, cancellationToken);
        /// <summary>
        /// The timing argument is dropped, so this behaves exactly like Yield(cancellationToken);
        /// UniTask would resume in the phase that timing names.
        /// </summary>
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken = default) => Scheduler.Add(() => true, cancellationToken);

        /// <summary>
        /// timing is ignored and the predicate is polled once per frame in the shared hook, where
        /// UniTask polls it in the player-loop phase that timing names.
        /// </summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Scheduler.Add(predicate, cancellationToken);

        // ---------- combinators (the first error or cancel ends them) ----------

        public static UniTask WhenAll(params UniTask[] tasks) => WhenAll((IEnumerable<UniTask>)tasks);
        public static UniTask WhenAll(IEnumerable<UniTask> tasks)
        {
            UniTask[] all = tasks.ToArray();
            if (all.All(t => t.promise == null)) return CompletedTask;
            var p = new Promise();
            int left = all.Length;
            foreach (UniTask t in all) Promise.Then(t.promise, () => { if (--left == 0) p.TrySetResult(); }, e => p.TrySetException(e));
            return new UniTask(p);
        }

        /// <summary>Done with the index of the first task to finish (or its error).</summary>
        public static UniTask<int> WhenAny(params UniTask[] tasks)
        {
            var p = new Promise<int>();
            for (int i = 0; i < tasks.Length; i++)
            {
                int index = i;
                Promise.Then(tasks[i].promise, () => p.TrySetResult(index), e => p.TrySetException(e));
            }
            return new UniTask<int>(p);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly Promise<T> promise; // null: completed with value
        private readonly T value;
        public UniTask(T result) { promise = null; value = result; }
        internal UniTask(Promise<T> promise) { this.promise = promise; value = default; }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask<T> task;
            internal Awaiter(UniTask<T> task) { this.task = task; }
            public bool IsCompleted => task.promise == null || task.promise.done;
            public T GetResult() => task.promise == null ? task.value : task.promise.GetResult();
            public void OnCompleted(Action continuation) { if (task.promise == null) continuation(); else task.promise.OnCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    /// <summary>Return type of fire-and-forget async methods: an error other than a cancel is logged.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    public class UniTaskCompletionSource
    {
        private readonly Promise promise = new Promise();
        public UniTask Task => new UniTask(promise);
        public bool TrySetResult() => promise.TrySetResult();
        public bool TrySetCanceled(CancellationToken cancellationToken = default) => promise.TrySetCanceled(cancellationToken);
        public bool TrySetException(Exception exception) => promise.TrySetException(exception);
    }

    public class UniTaskCompletionSource<T>
    {
        private readonly Promise<T> promise = new Promise<T>();
        public UniTask<T> Task => new UniTask<T>(promise);
        public bool TrySetResult(T result) => promise.TrySetResult(result);
        public bool TrySetCanceled(CancellationToken cancellationToken = default) => promise.TrySetCanceled(cancellationToken);
        public bool TrySetException(Exception exception) => promise.TrySetException(exception);
    }

    public static class UnityAsyncExtensions
    {
        /// <summary>Done once the operation is (checked once per frame).</summary>
        public static UniTask ToUniTask(this AsyncOperation asyncOperation, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => asyncOperation.isDone ? UniTask.CompletedTask : Scheduler.Add(() => asyncOperation.isDone, cancellationToken);
    }

    public static class UniTaskExtensions
    {
        public static void Forget(this UniTask task) => Promise.Then(task.promise, null, Promise.LogUnlessCanceled);
        public static void Forget<T>(this UniTask<T> task) => Promise.Then(task.promise, null, Promise.LogUnlessCanceled);

        /// <summary>Ends with OperationCanceledException as soon as the token is cancelled, even if the task goes on.</summary>
        public static UniTask AttachExternalCancellation(this UniTask task, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled) return task;
            if (cancellationToken.IsCancellationRequested) return UniTask.Canceled(cancellationToken);
            if (task.promise == null || task.promise.done) return task;
            var p = new Promise();
            CancellationTokenRegistration reg = cancellationToken.Register(() => p.TrySetCanceled(cancellationToken));
            Promise.Then(task.promise, () => { reg.Dispose(); p.TrySetResult(); }, e => { reg.Dispose(); p.TrySetException(e); });
            return new UniTask(p);
        }

        public static UniTask<T> AttachExternalCancellation<T>(this UniTask<T> task, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled) return task;
            if (cancellationToken.IsCancellationRequested) { var c = new Promise<T>(); c.TrySetCanceled(cancellationToken); return new UniTask<T>(c); }
            if (task.promise == null || task.promise.done) return task;
            var p = new Promise<T>();
            CancellationTokenRegistration reg = cancellationToken.Register(() => p.TrySetCanceled(cancellationToken));
            Promise.Then(task.promise, () => { reg.Dispose(); p.TrySetResult(task.promise.result); }, e => { reg.Dispose(); p.TrySetException(e); });
            return new UniTask<T>(p);
        }

        /// <summary>True when the task was cancelled, false when it completed; other errors still throw.</summary>
        public static UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            var p = new Promise<bool>();
            Promise.Then(task.promise, () => p.TrySetResult(false), e => { if (e is OperationCanceledException) p.TrySetResult(true); else p.TrySetException(e); });
            return new UniTask<bool>(p);
        }

        /// <summary>A routine that waits a frame at a time until the task is done; its error (or cancel) is thrown from the routine.</summary>
        public static System.Collections.IEnumerator ToCoroutine(this UniTask task)
        {
            UniTask.Awaiter awaiter = task.GetAwaiter();
            while (!awaiter.IsCompleted) yield return null;
            awaiter.GetResult();
        }

        /// <summary>The same for a task with a result, which is handed to resultHandler when it completes.</summary>
        public static System.Collections.IEnumerator ToCoroutine<T>(this UniTask<T> task, Action<T> resultHandler = null)
        {
            UniTask<T>.Awaiter awaiter = task.GetAwaiter();
            while (!awaiter.IsCompleted) yield return null;
            T result = awaiter.GetResult();
            resultHandler?.Invoke(result);
        }

        /// <summary>A token cancelled when the component (or its GameObject) is destroyed.</summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            if (component == null) return new CancellationToken(true);
            return Scheduler.DestroyToken(component);
        }
    }
}

namespace Cysharp.Threading.Tasks.CompilerServices
{
    /// <summary>Boxes the state machine once (on its first pending await) and resumes it from the awaited task's completion.</summary>
    internal static class StateMachineBox
    {
        internal static Action Box<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => ((IAsyncStateMachine)stateMachine).MoveNext;
    }

    public sealed class AsyncUniTaskMethodBuilder
    {
        private readonly Promise promise = new Promise();
        private Action moveNext;
        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder();
        public UniTask Task => new UniTask(promise);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() => promise.TrySetResult();
        public void SetException(Exception exception) => promise.TrySetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(moveNext ??= StateMachineBox.Box(ref stateMachine));
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(moveNext ??= StateMachineBox.Box(ref stateMachine));
    }

    public sealed class AsyncUniTaskMethodBuilder<T>
    {
        private readonly Promise<T> promise = new Promise<T>();
        private Action moveNext;
        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T>();
        public UniTask<T> Task => new UniTask<T>(promise);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult(T result) => promise.TrySetResult(result);
        public void SetException(Exception exception) => promise.TrySetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(moveNext ??= StateMachineBox.Box(ref stateMachine));
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(moveNext ??= StateMachineBox.Box(ref stateMachine));
    }

    public sealed class AsyncUniTaskVoidMethodBuilder
    {
        private Action moveNext;
        public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder();
        public UniTaskVoid Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() { }
        public void SetException(Exception exception) => Promise.LogUnlessCanceled(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(moveNext ??= StateMachineBox.Box(ref stateMachine));
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(moveNext ??= StateMachineBox.Box(ref stateMachine));
    }
}
