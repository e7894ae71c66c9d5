/*
 * Reuses the parent boss's setup but replaces its action loop with one that only idles until death
 * or cancellation. Start sets both type fields before base.Start runs. StartAction hooks up the
 * empty phase-transition handler, creates phaseCts linked to lifeTimeCts, and awaits Phase1, which
 * yields each frame while bDeath is false. Cancellation is logged, and the handler is always
 * removed in finally.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using System;

/// <summary>
/// サブボス『クチナワ』の具象クラス。
/// 本家クチナワ(BossKuchinawa)を継承し、「単一行動」に特化した挙動を実装する。
/// </summary>
public class SubBossKuchinawa : BossKuchinawa
{
    /// <summary>
    /// 初期化処理。親クラスのStart()を呼び出す前に、自身のEnemyTypeを設定する。
    /// </summary>
    protected override void Start()
    {
        // bossEnemyTypeはボスマネージャーへの報告用なので、サブボスでも同じものでOK
        bossEnemyType = ENEMY_TYPE.サブボス_クチナワ;
        // EnemyBase.cs で自身の種類を割り当てる
        enemyType = ENEMY_TYPE.サブボス_クチナワ;

        // 親クラス(BossKuchinawa)のStart()を呼び出し、共通初期化処理を実行させる。
        base.Start();
    }

    /// <summary>
    /// メインの行動ループを開始する。
    /// 親クラスの2段階構造を無視し、単一機能の戦闘ルーチンを持つPhase1を直接呼び出す。
    /// </summary>
    protected override async UniTask StartAction()
    {
        // Whatever happens, the handler subscribed here is removed in the finally below.
        OnHpChanged += CheckForPhaseTransition;
        try
        {
            try
            {
                // サブボスとして起動した場合、親のフォローは行わない
                using (phaseCts = CancellationTokenSource.CreateLinkedTokenSource(lifeTimeCts.Token))
                {
                    // いきなり子クラス自身のPhase1を実行する。親のPhase1とPhase2はスキップされる
                    await Phase1();
                }
            }
            catch (OperationCanceledException)
            {
                Debug.Log("サブボス・クチナワの行動がLifeTimeCtsによってキャンセルされました。");
            }
        }
        finally
        {
            OnHpChanged -= CheckForPhaseTransition;
        }
    }

    /// <summary>
    /// サブボスの第1段階。指示待機状態で無限ループを実行する。
    /// </summary>
    protected override async UniTask Phase1()
    {
        Debug.Log("サブボス・クチナワはパートナーの指示を待っています。");
        try
        {
            while (!bDeath)
            {
                // Unity's overloaded null check leaves the loop once this object has been
                // destroyed.
                if (this == null) return;
                // Cancelling phaseCts, or lifeTimeCts through the link, throws
                // OperationCanceledException here, which the catch below handles.
                await UniTask.Yield(phaseCts.Token);
            }
        }
        catch (OperationCanceledException)
        {
            Debug.Log("サブボス・クチナワの行動が親フェーズによってキャンセルされました。");
        }
    }

    /// <summary>
    /// サブボスではフェーズ移行は発生しないため、何もしないメソッドで上書きする。
    /// </summary>
    protected override void CheckForPhaseTransition()
    {
        // 意図的に空のままにしておく
    }
}
