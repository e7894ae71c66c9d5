/*
 * Runs a mid-boss through an appearance, a first pattern of radial shots, a walk to the player's
 * position and a two-armed bullet fan, then after a phase change loops those attacks with two doll
 * summons added. StartAction runs the phases in order and treats OperationCanceledException as a
 * normal end. Phase 1 stops on its linked token or at the next check of bSwitchPhase. Phase 2 has
 * no exit of its own and ends when an awaited step throws on cancellation of lifeTimeCts. The
 * Animator bools Attack, WalkAttack and Summon are switched on and off around the attacks.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

public class Nuigurumi : EnemyBase
{
    /// <summary>
    /// Either wave may be null: the missile summon then only plays its timed pose, and the group
    /// summon only waits three seconds.
    /// </summary>
    [Header("ぬいぐるみ 召喚設定")]
    [SerializeField, Tooltip("人形ミサイル攻撃で使用するWaveDataアセット")]
    private WaveData dollMissileWave;

    [SerializeField, Tooltip("人形グループ攻撃で使用するWaveDataアセット")]
    private WaveData dollGroupWave;
    protected override async UniTask StartAction()
    {
        try
        {
            // ミッドボス出現演出を開始し、完了を待つ
            await MidBoss_Appearance();

            // Phase 1 stops as soon as either the lifetime token or midBossPhase1Cts's token is cancelled.
            var phase1Cts = CancellationTokenSource.CreateLinkedTokenSource(lifeTimeCts.Token, midBossPhase1Cts.Token);
            try
            {
                await Phase1(phase1Cts.Token);
            }
            catch (OperationCanceledException)
            {
                // Phase1がキャンセルされた場合は、スーパーモードへの移行を待つ
            }
            finally
            {
                // Done in finally so the linked source is released whether phase 1 returns or is
                // cancelled.
                phase1Cts.Dispose();
            }

            // スーパーモードへ移行するかどうか
            if (bSwitchPhase == false || bDeath == true)
            {
                // Phase 1 may end through the lifetime token without the switch flag; then, or
                // after death, phase 2 does not start.
                return;
            }

            // スーパーモードへの移行演出を開始し、完了を待つ
            await MidBoss_PhaseChange();
            // Phase 2 uses lifeTimeCts directly, so midBossPhase1Cts no longer affects it.
            await Phase2();
        }
        catch (OperationCanceledException)
        {
            // OperationCanceledException が発生した場合は、正常な終了処理として扱う
        }
    }
    /// <summary>
    /// Returns an already finished task and does nothing else.
    /// </summary>
    protected override async UniTask ExecuteDefaultAction()
    {
        await UniTask.CompletedTask;
    }
    private async UniTask Phase1(CancellationToken token)
    {
        // Each walk toward the player lasts 5 s here and 4 s in phase 2.
        float duration = 5f;
        // bSwitchPhase is read after the radial shot, after the walk and by the loop condition
        // after the claw; a step already running stops only through the token.
        do
        {
            await MidBoss_WildlyShot360(2f, token);
            if (bSwitchPhase) break;
            await MidBoss_WalkToPlayer(duration, token);
            if (bSwitchPhase) break;
            // The return to centre is not awaited, so the claw fires while the boss moves back,
            // and each bullet spawns at the current position.
            MidBoss_ReturnToCenterNoWait();
            await MidBoss_ClawShot(token);
        }
        while (bSwitchPhase == false);
    }

    /// <summary>
    /// スーパーModeのほう
    /// </summary>
    private async UniTask Phase2()
    {
        float duration = 4.0f;
        bSuperMode = false;
        await MidBoss_ReturnToCenter();

        while (true)
        {
            await MidBoss_WildlyShot360(1, default);
            // Both summons are awaited, so the walk starts only after their waves and delays
            // finish.
            await MidBoss_SummonDollMissile();
            await MidBoss_SummonDollGroup();
            await MidBoss_WalkToPlayer(duration, lifeTimeCts.Token);
            MidBoss_ReturnToCenterNoWait();
            await MidBoss_ClawShot(lifeTimeCts.Token);
        }
    }

    private async UniTask MidBoss_WalkToPlayer(float duration, CancellationToken ct = default)
    {
        // A default token means none was passed, and the lifetime token is used; Phase1 passes its
        // linked token through.
        var token = ct == default ? lifeTimeCts.Token : ct;
        var player = PlayerAccess.GetGameObject();
        // Without a player object the walk is skipped and the pattern continues at once.
        if (player == null) return;

        // 追尾中のアニメーション設定（必要であれば）
        if (animator != null) animator.SetBool("WalkAttack", true);

        // The target is the player's position when the tween starts, not a moving target;
        // WalkAttack is cleared only in OnComplete, when the tween runs to its end.
        await this.transform.DOMove(player.transform.position, duration)
            .OnComplete(() =>
            {
                // 到着時の処理
                if (animator != null) animator.SetBool("WalkAttack", false);
            })
            .ToUniTask(cancellationToken: token);
    }

    /// <summary>
    /// 爪（扇形発射）
    /// </summary>
    private async UniTask MidBoss_ClawShot(CancellationToken ct = default)
    {
        CancellationToken token = ct == default ? lifeTimeCts.Token : ct;
        if (wildlyNormalBulletPrefab == null)
        {
            Debug.LogError("MidBoss_ClawShotで使用する弾のPrefabが設定されていません。", this.gameObject);
            return;
        }

        var player = PlayerAccess.GetGameObject();
        if (player == null) return;

        float range = 120.0f;
        int wayNum = 10;
        // 120 / 10 gives 12 degrees between bullets in each fan.
        float Degree = range / wayNum;
        float offSetDegree = 30.0f;
        float speed = 6.0f;
        float delay_time = 0.03f;
        // The aim is taken once, so both fans are placed relative to where the player was when the
        // claw began.
        Vector3 toPlayerDir = (player.transform.position - transform.position).normalized;
        // プレイヤーが真上にいる等でベクトルが0になる場合のガード
        if (toPlayerDir == Vector3.zero) toPlayerDir = Vector3.down; // 適当なデフォルト方向

        Vector3 frontVec = toPlayerDir;

        // 上のほうから攻撃
        Vector3 vectorArmL = Quaternion.Euler(0, 0, range - offSetDegree) * frontVec;
        // With range 120 and offset 30 the right arm starts 90 degrees clockwise of the aim and
        // the left arm 90 degrees counter-clockwise.
        Vector3 vectorArmR = Quaternion.Euler(0, 0, -range + offSetDegree) * frontVec;


        animator.SetBool("Attack", true);
        await UniTask.Delay(TimeSpan.FromSeconds(0.3f), cancellationToken: token);
        for (int i = 0; i < wayNum; i++)
        {
            // i from 0 to 9 adds 0 to 108 degrees, sweeping from 90 degrees clockwise of the aim
            // to 18 degrees counter-clockwise of it.
            Vector3 vector = Quaternion.Euler(0, 0, Degree * i) * vectorArmR;
            GameObject obj = ObjectPooler.Instance.SpawnFromPool(wildlyNormalBulletPrefab, transform.position, transform.rotation);
            if (obj == null) continue;

            EnemyBullet bullet = obj.GetComponent<EnemyBullet>();
            bullet.SetPoolPrefab(wildlyNormalBulletPrefab);
            bullet.SetSpeed(speed);
            bullet.SetVelocity(vector);
            bullet.SetPower(enemyData.Attack);
            SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);

            // 0.03 s between bullets makes each fan last about 0.3 s.
            await UniTask.Delay(TimeSpan.FromSeconds(delay_time), cancellationToken: token);
        }
        animator.SetBool("Attack", false);

        await UniTask.Yield(token);

        animator.SetBool("Attack", true);
        await UniTask.Delay(TimeSpan.FromSeconds(0.05f), cancellationToken: token);
        for (int i = 0; i < wayNum; i++)
        {
            // The left fan mirrors the right one, from 90 degrees counter-clockwise of the aim to
            // 18 degrees clockwise of it, after a shorter 0.05 s wind-up.
            Vector3 vector = Quaternion.Euler(0, 0, -Degree * i) * vectorArmL;
            GameObject obj = ObjectPooler.Instance.SpawnFromPool(wildlyNormalBulletPrefab, transform.position, transform.rotation);
            if (obj == null) continue;

            EnemyBullet bullet = obj.GetComponent<EnemyBullet>();
            bullet.SetPoolPrefab(wildlyNormalBulletPrefab);
            bullet.SetSpeed(speed);
            bullet.SetVelocity(vector);
            bullet.SetPower(enemyData.Attack);
            SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);

            await UniTask.Delay(TimeSpan.FromSeconds(delay_time), cancellationToken: token);
        }

        animator.SetBool("Attack", false);
    }

    /// <summary>
    /// ぬい召喚
    /// </summary>
    private async UniTask MidBoss_SummonDollMissile()
    {
        // Clearing every bool first leaves only Summon set during the summon pose.
        ResetAnimatorParameters();
        animator.SetBool("Summon", true);

        if (dollMissileWave != null)
        {
            // The wave routine is awaited before the two-second delay, so the Summon pose lasts
            // the wave plus 2 s, then 0.3 s passes before returning.
            await EnemyManager.Instance.StartWave(dollMissileWave).ToUniTask(PlayerLoopTiming.Update, lifeTimeCts.Token);
        }

        await UniTask.Delay(TimeSpan.FromSeconds(2), cancellationToken: lifeTimeCts.Token);
        animator.SetBool("Summon", false);

        await UniTask.Delay(TimeSpan.FromSeconds(0.3f), cancellationToken: lifeTimeCts.Token);
    }

    private void ResetAnimatorParameters()
    {
        // With no Animator there is nothing to reset.
        if (animator == null) return;

        // Animatorで使われるすべてのBoolパラメータをリセットする
        animator.SetBool("Attack", false);
        animator.SetBool("WalkAttack", false);
        animator.SetBool("Summon", false);
    }

    private async UniTask MidBoss_SummonDollGroup()
    {
        // With a wave set, only that wave is awaited; the three-second delay is the else branch
        // and runs only when dollGroupWave is null.
        if (dollGroupWave != null)
        {
            await EnemyManager.Instance.StartWave(dollGroupWave).ToUniTask(PlayerLoopTiming.Update, lifeTimeCts.Token);
        }
        else
        // 待機
        await UniTask.Delay(TimeSpan.FromSeconds(3), cancellationToken: lifeTimeCts.Token);
    }
}
