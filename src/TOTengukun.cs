/*
 * Drives a two-phase mid-boss. StartAction plays the appearance and then runs Phase1, which sways
 * sideways and fires aimed fans until bSwitchPhase is set or a token cancels. If the phase
 * switched and the boss is not dead, it plays the phase change and then runs Phase2. Phase2 moves
 * to the center control point and repeats a fixed attack cycle until lifeTimeCts cancels. The shot
 * methods take bullets from ObjectPooler and configure each one before it flies.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System;
using System.Threading;
using UnityEngine;

public class TOTengukun : EnemyBase
{
    protected override async UniTask StartAction()
    {
        try
        {
            await MidBoss_Appearance();


            // Phase 1 ends on either the object's lifetime token or midBossPhase1Cts's token; a cancellation
            // here is swallowed so the method can still decide whether to change phase.
            using (var phase1Cts = CancellationTokenSource.CreateLinkedTokenSource(lifeTimeCts.Token, midBossPhase1Cts.Token))
            {
                try
                {
                    await Phase1(phase1Cts.Token);
                }
                catch (OperationCanceledException)
                {
                }
            }
            // Reached after either a phase switch or a cancellation; only a real switch on a
            // living boss continues to Phase 2.
            if (!bSwitchPhase || bDeath)
                return;
            // A cancellation thrown from any later await is swallowed by the outer catch, so the
            // task ends quietly.
            await MidBoss_PhaseChange();

            await Phase2();


        }
        catch (OperationCanceledException)
        {
        }
    }

    protected override async UniTask ExecuteDefaultAction()
    {
        // Does nothing and completes at once.
        await UniTask.CompletedTask;
    }

    async UniTask Phase1(CancellationToken token)
    {
        float duration = 2.5f;
        do
        {
            // The tween is not awaited; the delay below has the same length, so the move ends as
            // the wait ends. Kill stops the tween if the token cancels mid-move.
            transform.DOLocalMoveX(5.0f, duration).SetEase(Ease.OutBack).ToUniTask(TweenCancelBehaviour.Kill, token).Forget();
            await UniTask.Delay(TimeSpan.FromSeconds(duration), false, PlayerLoopTiming.Update, token);
            // bSwitchPhase is checked after every await so a switch takes effect before the next
            // attack or move starts.
            if (bSwitchPhase) break;
            await MidBoss_PenLightSnipeShot(token);

            if (bSwitchPhase) break;
            transform.DOLocalMoveX(-5.0f, duration).SetEase(Ease.OutBack).ToUniTask(TweenCancelBehaviour.Kill, token).Forget();
            await UniTask.Delay(TimeSpan.FromSeconds(duration), false, PlayerLoopTiming.Update, token);
            if (bSwitchPhase) break;
            await MidBoss_PenLightSnipeShot(token);

        } while (!bSwitchPhase);
    }

    async UniTask Phase2()
    {
        float duration = 2f;
        // Phase 2 begins with bSuperMode cleared.
        bSuperMode = false;
        Vector3 centerPos = EnemyManager.Instance.GetControlPointPos(CENTER_CONTROL_POINT_ID);
        transform.DOMove(centerPos, duration).ToUniTask(TweenCancelBehaviour.Kill, lifeTimeCts.Token).Forget();
        await UniTask.Delay(TimeSpan.FromSeconds(duration), false, PlayerLoopTiming.Update, lifeTimeCts.Token);

        // Has no exit condition: it ends only when an awaited call throws, such as the lifeTimeCts
        // delay in MidBoss_EXPenLightShot.
        while (true)
        {
            // EXŸpenŒõ’e‚ð‚ÂCM
            await MidBoss_EXPenLightShot();

            // 3wayƒXƒiƒCƒvŒ‚‚ð3‰ñÀs
            await MidBoss_SnipeShot3way();

            await MidBoss_SnipeShot3way();

            await MidBoss_SnipeShot3way();

        }
    }

    /// <summary>
    /// TOTengukun‚Ìpenê’e”­ŽËˆ—
    /// </summary>
    async UniTask MidBoss_PenLightSnipeShot(CancellationToken token)
    {
        if (penLightBulletAPrefab == null)
        {
            Debug.LogError($"{nameof(MidBoss_PenLightSnipeShot)}で使用する弾のPrefabが設定されていません。", gameObject);
            // Returns without any delay.
            return;
        }

        float totalDegree = 120.0f;      // ‘S‘ÌŠp“x
        int wayNum = 5;                 // 5way
        // 120 / (5 - 1) = 30 degrees between neighbouring bullets.
        float Degree = totalDegree / (wayNum - 1);
        float speed = 5.0f;
        // The integer overload excludes the upper bound, so one to ten volleys.
        int chain = UnityEngine.Random.Range(1, 11);
        float chainInterval = 0.1f;    // ƒ`ƒFƒCƒ“ŠÔŠu
        float wait_time = 0.5f;

        for (int j = 0; j < chain; j++)
        {
            // The player is looked up again for each volley, so every fan re-aims. If the player
            // is missing, the method ends early and skips the closing wait.
            var targetObject = PlayerAccess.GetGameObject();
            if (targetObject == null)
                return;

            Vector3 dirVec = (targetObject.transform.position - transform.position).normalized;
            if (dirVec == Vector3.zero)
            {
                dirVec = Vector3.down;
            }
            // Rotates the aim 60 degrees so the first bullet sits at one edge of the fan.
            Vector3 baseDir = Quaternion.Euler(0, 0, totalDegree / 2f) * dirVec;

            for (int i = 0; i < wayNum; i++)
            {
                // Steps back 30 degrees per bullet: i=0 is +60, i=2 points straight at the player,
                // and i=4 is -60.
                Vector3 dir = Quaternion.Euler(0, 0, -Degree * i) * baseDir;

                //ObjectPool‚©‚ç’e‚ðŽæ“¾
                GameObject obj = ObjectPooler.Instance.SpawnFromPool(penLightBulletAPrefab, transform.position, transform.rotation);
                if (obj == null) continue;

                EnemyBullet b = obj.GetComponent<EnemyBullet>();
                b.SetPoolPrefab(penLightBulletAPrefab);
                b.SetSpeed(speed);
                b.SetVelocity(dir);
                b.SetPower(enemyData.Attack);

                // p“x‚ðŒvŽZ
                float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

                // Atan2 measures from +X, so subtracting 90 turns the bullet's up axis along its
                // travel.
                b.transform.rotation = Quaternion.Euler(0, 0, angle - 90.0f);

                if (i == 0)
                {
                    // One sound per volley rather than per bullet.
                    SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
                }
            }
            await UniTask.Delay(TimeSpan.FromSeconds(chainInterval), false, PlayerLoopTiming.Update, token);
        }
        await UniTask.Delay(TimeSpan.FromSeconds(wait_time), false, PlayerLoopTiming.Update, token);
    }

    private async UniTask MidBoss_EXPenLightShot()
    {
        if (penLightBulletBPrefab == null)
        {
            Debug.LogError($"{nameof(MidBoss_EXPenLightShot)}で使用する弾のPrefabが設定されていません。", gameObject);
            return;
        }
        int wayNum = 8;                  // 8way
        float speed = 5.0f;

        // 360 / 8 = 45 degrees, giving an even ring.
        float Degree = 360.0f / wayNum;

        int chain = 10;
        float chainInterval = 0.5f;    // ƒ`ƒFƒCƒ“ŠÔŠu
        float life_time = 6.8f;

        // The offset is drawn once, so all ten rings fire along the same eight directions.
        int rand = UnityEngine.Random.Range(-90, 90);

        Vector3 dirVec = Quaternion.Euler(0, 0, rand) * transform.up;

        for (int j = 0; j < chain; j++)
        {

            for (int i = 0; i < wayNum; i++)
            {
                Vector3 dir = Quaternion.Euler(0, 0, Degree * i) * dirVec;

                //ObjectPool‚©‚ç’e‚ðŽæ“¾
                GameObject obj = ObjectPooler.Instance.SpawnFromPool(penLightBulletBPrefab, transform.position, transform.rotation);
                if (obj == null) continue;

                TurnBullet b = obj.GetComponent<TurnBullet>();
                b.SetPoolPrefab(penLightBulletBPrefab);

                // p“x‚ðŒvŽZ
                float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

                b.transform.rotation = Quaternion.Euler(0, 0, angle - 90.0f);

                // Even-indexed bullets get the enum value cast from -1 and odd ones the value from
                // 1, so neighbours turn opposite ways.
                b.SetTurnDirection((TurnBullet.eDirection)(i % 2 == 0 ? -1 : 1));
                b.SetSpeed(speed);
                b.SetPower(enemyData.Attack);
                b.SetLifeTime(life_time);

                // Plays on i = 0 and i = 4, twice per ring.
                if (i % 4 == 0)
                {
                    SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
                }
            }
            // Ten rings spaced 0.5 s apart take about 5 s. This uses lifeTimeCts directly, so
            // cancellation ends the Phase 2 loop.
            await UniTask.Delay(TimeSpan.FromSeconds(chainInterval), false, PlayerLoopTiming.Update, lifeTimeCts.Token);
        }
    }
}
