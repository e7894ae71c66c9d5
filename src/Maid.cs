/*
 * Runs a mid-boss through an appearance, a first attack pattern and, if the phase switch was
 * raised, a phase change and an endless second pattern. The first pattern sways sideways and fires
 * inherited shot patterns, checking bSwitchPhase between steps. The second alternates dish summons
 * at the corners of a square with a spinning radial burst. That loop has no exit of its own and
 * ends when an awaited step throws on cancellation of lifeTimeCts, which StartAction swallows.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

public class Maid : EnemyBase
{
    /// <summary>
    /// Both wave assets may be null: MidBoss_DishShot then skips that dish but still waits out its
    /// one-second delay.
    /// </summary>
    [Header("メイド 召喚設定")]
    [SerializeField, Tooltip("オムライスを召喚する際に使用するWaveDataアセット")]
    private WaveData omuriceWave;

    [SerializeField, Tooltip("カレーを召喚する際に使用するWaveDataアセット")]
    private WaveData curryWave;

    /// <summary>
    /// Order matters: the appearance finishes before phase 1, and the switch flag is read only
    /// after phase 1 has returned or been cancelled, so phase 2 never overlaps phase 1.
    /// </summary>
    protected override async UniTask StartAction()
    {
        try
        {
            // ミッドボス出現演出を開始し、完了を待つ
            await MidBoss_Appearance();

            // Phase 1 stops as soon as either the lifetime token or midBossPhase1Cts's token is cancelled, so
            // either one ends the first pattern.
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
                // Done in finally so the linked source is released from both parent tokens whether
                // phase 1 returns or is cancelled.
                phase1Cts.Dispose();
            }

            // スーパーモードへ移行するかどうか
            if (bSwitchPhase == false || bDeath == true)
            {
                // Phase 1 can end through the lifetime token without the switch flag set; then, or
                // once the boss is dead, no phase change or phase 2 runs.
                return;
            }

            // スーパーモードへの移行演出を開始し、完了を待つ
            await MidBoss_PhaseChange();
            // Phase 2 uses lifeTimeCts directly, so cancelling midBossPhase1Cts no longer stops
            // it; its cancellation surfaces in the outer catch.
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

    /// <summary>
    /// 一回目
    /// </summary>
    private async UniTask Phase1(CancellationToken token)
    {
        // Each sway leg takes 2.5 s, and OutBack easing overshoots the target x slightly before
        // settling.
        float duration = 2.5f;
        // bSwitchPhase is checked between steps, so the pattern stops at the next step boundary; a
        // step already running stops only through the token.
        while (true)
        {
            // Only local x is tweened, to 5 and then to -5; the other axes keep their values.
            await this.transform.DOLocalMoveX(5, duration)
                .SetEase(Ease.OutBack)
                .ToUniTask(cancellationToken: token);

            // Waits one frame and throws if the token was cancelled meanwhile.
            await UniTask.Yield(token);
            if (bSwitchPhase) break;
            await MidBoss_WildlyShot360Shifted(token);
            if (bSwitchPhase) break;
            await MidBoss_SnipeShot3way(token);

            await this.transform.DOLocalMoveX(-5, duration)
                .SetEase(Ease.OutBack)
                .ToUniTask(cancellationToken: token);

            await UniTask.Yield(token);
            if (bSwitchPhase) break;
            await MidBoss_WildlyShot360Shifted(token);
            if (bSwitchPhase) break;
            await MidBoss_SnipeShot3way(token);
        }
    }

    /// <summary>
    /// スーパーModeのほう
    /// </summary>
    private async UniTask Phase2()
    {
        bSuperMode = false;
        await MidBoss_ReturnToCenter();

        // Never breaks; cancelling lifeTimeCts inside either attack throws out of the loop.
        while (true)
        {
            await MidBoss_DishShot();
            await MidBoss_DragonBreath();
        }
    }

    /// <summary>
    /// 皿を生成する
    /// </summary>
    private async UniTask MidBoss_DishShot()
    {
        // L:0 , R:1
        int handL = 0;
        // The indices select the first and second child transforms as hands, and each dish spawns
        // at that child's world position read after the move.
        int handR = 1;
        // 繰り返し回数
        int count = 4;

        // Passing i as the corner index sends the boss to top-left, top-right, bottom-right and
        // bottom-left in turn, one second per move, then spawns an omurice and a curry wave one
        // second apart.
        for (int i = 0; i < count; i++)
        {
            await MidBoss_SquareMove(i, 1);
            Vector3 omurice = transform.GetChild(handL).transform.position;
            if (omuriceWave != null)
            {
                // The routine is converted and awaited, so the following one-second wait starts
                // only after StartWaveAtPosition's routine finishes.
                await EnemyManager.Instance.StartWaveAtPosition(omuriceWave, omurice).ToUniTask(PlayerLoopTiming.Update, lifeTimeCts.Token);
            }

            // 待機
            await UniTask.Delay(TimeSpan.FromSeconds(1.0f), cancellationToken: lifeTimeCts.Token);
            Vector3 curry = transform.GetChild(handR).transform.position;
            if (curryWave != null)
            {
                await EnemyManager.Instance.StartWaveAtPosition(curryWave, curry).ToUniTask(PlayerLoopTiming.Update, lifeTimeCts.Token);
            }

            // 待機
            await UniTask.Delay(TimeSpan.FromSeconds(1.0f), cancellationToken: lifeTimeCts.Token);

        }

    }

    /// <summary>
    /// スクエアムーブ
    /// </summary>
    private async UniTask MidBoss_SquareMove(int startID, float duration)
    {
        // These corners are world positions for DOMove, unlike the local x tween in Phase1.
        Vector3[] movePoints =
               {
            new Vector3(-8.19f, 6.98f,0), //左上
            new Vector3(7.72f, 6.98f,0),//右上
            new Vector3(7.72f, -3.8f,0),//右下
            new Vector3(-8.19f, -3.8f,0) };//左下

        // startID must be 0 to 3; any other value throws IndexOutOfRangeException.
        Vector3 startPos = movePoints[startID];
        await this.transform.DOMove(startPos, duration).ToUniTask(cancellationToken: lifeTimeCts.Token);
    }

    /// <summary>
    /// ドラゴンブレス
    /// </summary>
    private async UniTask MidBoss_DragonBreath()
    {
        // --- 定数定義 ---
        const float animationDuration = 1.0f;
        // 射撃の間隔
        const float shotInterval = 0.005f;

        // --- 移動と準備 ---
        float moveDuration = 3f;
        // The move is fire-and-forget; the three-second delay below equals moveDuration, so firing
        // starts once the boss arrives.
        Vector3 targetPoint = EnemyManager.Instance.GetControlPointPos(CENTER_CONTROL_POINT_ID);
        this.transform.DOMove(targetPoint, moveDuration).ToUniTask(cancellationToken: lifeTimeCts.Token).Forget();

        if (wildlyNormalBulletPrefab == null)
        {
            Debug.LogError("MidBoss_DragonBreathで使用する弾のPrefabが設定されていません。", this.gameObject);
            // The move has already been started, so the boss still travels to the centre but fires
            // nothing.
            return;
        }
        if (ObjectPooler.Instance != null)
        {
            // 300 is above the roughly 200 bullets the burst fires (1.0 s / 0.005 s).
            ObjectPooler.Instance.PrewarmPool(wildlyNormalBulletPrefab, 300);
        }

        // --- メイン処理 ---
        await UniTask.Delay(TimeSpan.FromSeconds(moveDuration), cancellationToken: lifeTimeCts.Token);
        // Spins 1800 degrees, five full turns, in 1.0 s to match animationDuration; bullet angles
        // come from currentAngle, not from this rotation.
        this.transform.DORotate(new Vector3(0, 0, 1800), 1.0f, RotateMode.FastBeyond360).SetEase(Ease.Linear).ToUniTask(cancellationToken: lifeTimeCts.Token).Forget();

        float timer = 0f;
        int bulletsSpawned = 0;
        float currentAngle = 0f;

        // --- 射撃処理 ---
        while (timer < animationDuration)
        {
            timer += Time.deltaTime;

            // 時間 ÷ 射撃間隔　で、本来撃つべきだった総弾数を計算
            int expectedBullets = Mathf.FloorToInt(timer / shotInterval);
            // Counting from elapsed time keeps the rate at one bullet per 0.005 s whatever the
            // frame rate: at 60 fps timer ≈ 0.0167 gives floor(3.33) = 3 bullets, and the next
            // frame, timer ≈ 0.0333, gives 6 in total, so 3 new.
            int newBulletsToSpawn = expectedBullets - bulletsSpawned;

            if (newBulletsToSpawn > 0)
            {
                //SE
                if (bulletsSpawned % 8 == 0)
                {
                    // The check runs once per frame on the count before this frame's bullets, so
                    // the sound plays only on frames where bulletsSpawned is a multiple of 8.
                    SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
                }
                for (int i = 0; i < newBulletsToSpawn; i++)
                {
                    // 9 degrees per bullet makes 40 bullets per ring, so the roughly 200 bullets
                    // wrap about five times.
                    currentAngle += 9f;
                    Vector3 direction = Quaternion.Euler(0, 0, currentAngle) * Vector3.up;
                    Quaternion spawnRotation = Quaternion.Euler(0, 0, currentAngle - 90);
                    var obj = ObjectPooler.Instance.SpawnFromPool(wildlyNormalBulletPrefab, this.transform.position, spawnRotation);
                    // A null from the pool skips that bullet, but its angle step and its place in
                    // bulletsSpawned are still used.
                    if (obj == null) continue;

                    EnemyBullet bullet = obj.GetComponent<EnemyBullet>();
                    bullet.SetPoolPrefab(wildlyNormalBulletPrefab);
                    bullet.SetSpeed(1.0f);
                    bullet.SetVelocity(direction);
                    bullet.SetPower(enemyData.Attack);
                }
                bulletsSpawned += newBulletsToSpawn;
            }

            // One frame per iteration spreads the burst over about a second of frames and lets
            // cancellation stop it.
            await UniTask.Yield(lifeTimeCts.Token);
        }

        // --- 後片付け ---
        await UniTask.Delay(TimeSpan.FromSeconds(2.0f), cancellationToken: lifeTimeCts.Token);
    }
}
