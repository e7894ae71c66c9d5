// Stand-in for UniTask's DOTween bridge (Cysharp.Threading.Tasks.DOTweenAsyncExtensions): awaiting a tween until it is killed or completes.
using System;
using System.Threading;
using DG.Tweening;

namespace Cysharp.Threading.Tasks
{
    /// <summary>What a cancel does: Kill kills the tween and the await ends normally; KillAndCancelAwait kills it and the await throws
    /// OperationCanceledException.</summary>
    public enum TweenCancelBehaviour { Kill, KillAndCancelAwait }

    public static class DOTweenAsyncExtensions
    {
        /// <summary>Done when the tween is killed, which completing also does (at once if it is no longer active). A token that is
        /// already cancelled kills the tween and gives a cancelled task, whatever the behaviour.</summary>
        public static UniTask ToUniTask(this Tween tween, TweenCancelBehaviour tweenCancelBehaviour = TweenCancelBehaviour.Kill, CancellationToken cancellationToken = default)
        {
            if (tween == null) throw new ArgumentNullException(nameof(tween));
            if (!tween.active) return UniTask.CompletedTask;
            if (cancellationToken.IsCancellationRequested) { tween.Kill(); return UniTask.Canceled(cancellationToken); }
            var p = new Promise();
            bool canceled = false;
            CancellationTokenRegistration reg = default;
            tween.killWatchers += () =>
            {
                reg.Dispose();
                if (canceled) p.TrySetCanceled(cancellationToken); else p.TrySetResult();
            };
            if (cancellationToken.CanBeCanceled)
                reg = cancellationToken.Register(() =>
                {
                    canceled = tweenCancelBehaviour == TweenCancelBehaviour.KillAndCancelAwait;
                    tween.Kill();
                });
            return new UniTask(p);
        }

        /// <summary>ToUniTask with TweenCancelBehaviour.Kill.</summary>
        public static UniTask WithCancellation(this Tween tween, CancellationToken cancellationToken) => tween.ToUniTask(TweenCancelBehaviour.Kill, cancellationToken);
    }
}
