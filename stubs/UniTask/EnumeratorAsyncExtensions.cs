// Stand-in for UniTask's coroutine bridge (Cysharp.Threading.Tasks.EnumeratorAsyncExtensions): an IEnumerator run as a coroutine on the
// stand-in player loop, awaited as a UniTask.
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class EnumeratorAsyncExtensions
    {
        /// <summary>Runs the routine on a hidden runner that no scene change or deactivation stops; done when it ends, faulted if it throws,
        /// cancelled (and stopped) when the token is.</summary>
        public static UniTask ToUniTask(this IEnumerator enumerator, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (enumerator == null) throw new ArgumentNullException(nameof(enumerator));
            if (cancellationToken.IsCancellationRequested) return UniTask.Canceled(cancellationToken);
            var p = new Promise();
            Coroutine co = CoroutineRunner.Get().StartCoroutine(Run(enumerator, p));
            if (!p.done && cancellationToken.CanBeCanceled)
            {
                CancellationTokenRegistration reg = cancellationToken.Register(() => { CoroutineRunner.Stop(co); p.TrySetCanceled(cancellationToken); });
                p.OnCompleted(() => reg.Dispose());
            }
            return new UniTask(p);
        }

        /// <summary>Runs the routine as a coroutine of the given behaviour, so it stops (and the task never ends) if that object is
        /// deactivated or destroyed.</summary>
        public static UniTask ToUniTask(this IEnumerator enumerator, MonoBehaviour coroutineRunner)
        {
            if (enumerator == null) throw new ArgumentNullException(nameof(enumerator));
            var p = new Promise();
            coroutineRunner.StartCoroutine(Run(enumerator, p));
            return new UniTask(p);
        }

        private static IEnumerator Run(IEnumerator routine, Promise p)
        {
            yield return new Guarded(routine, p);
            p.TrySetResult();
        }

        /// <summary>Passes the routine's steps to the engine, nested routines guarded too; an exception faults the task and ends the
        /// whole chain, as does the task ending (cancel) first.</summary>
        private sealed class Guarded : IEnumerator
        {
            private readonly IEnumerator inner;
            private readonly Promise p;
            internal Guarded(IEnumerator inner, Promise p) { this.inner = inner; this.p = p; }
            public object Current { get; private set; }
            public void Reset() => inner.Reset();
            public bool MoveNext()
            {
                if (p.done) return false;
                try { if (!inner.MoveNext()) return false; }
                catch (Exception e) { p.TrySetException(e); return false; }
                object c = inner.Current;
                Current = c is IEnumerator nested && !(c is CustomYieldInstruction) ? new Guarded(nested, p) : c;
                return true;
            }
        }

        /// <summary>Not a UniTask API: the hidden, never-saved object that runs routines started without an owner.</summary>
        private sealed class CoroutineRunner : MonoBehaviour
        {
            private static CoroutineRunner instance;

            internal static CoroutineRunner Get()
            {
                if (instance != null) return instance;
                var go = new GameObject("UniTask Coroutine Runner") { hideFlags = HideFlags.HideAndDontSave };
                DontDestroyOnLoad(go);
                return instance = go.AddComponent<CoroutineRunner>();
            }

            internal static void Stop(Coroutine co) { if (instance != null && co != null) instance.StopCoroutine(co); }
        }
    }
}
