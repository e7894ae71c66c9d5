/*
 * Runs the mid-boss turtle's behaviour as one async sequence: an appearance, a phase 1 loop of
 * timed 360-degree volleys and side-to-side moves, then a phase change and an endless phase 2
 * cycle, but only if the phase-switch flag is set. Phase 1 waits on a token linked to lifeTimeCts
 * and midBossPhase1Cts. Phase 2 waits only on lifeTimeCts and loops until it is cancelled. Every
 * volley takes bullets from ObjectPooler, sets them up through EnemyBullet's setters and uses
 * enemyData.Attack as their power. Each phase 2 cycle is a spin, a charge toward the player that
 * stops at Wall colliders, an 8-way counter shot, a dizzy animation swap, a return to the centre
 * control point and a slower volley.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System;
using System.Threading;
using UnityEngine;

public class Kame : EnemyBase
{
    /// <summary>
    /// 敵の行動ロジックを開始するための非同期メソッド。
    /// 中ボスである亀の出現演出から、フェーズ1、フェーズ2へと遷移する一連の行動シーケンスを制御する。
    /// </summary>
    protected async override UniTask StartAction()
    {
        // The outer catch turns a cancellation during the appearance, the phase change or phase 2
        // into a quiet return, so StartAction completes instead of faulting.
        try
        {
            // 1. 中ボスの出現演出を実行
            await MidBoss_Appearance();

            // 2. フェーズ1ループ
            // aarがトリガーされた場合にこの内部ループを抜ける。
            // OperationCanceledException は上位のキャッチで処理する。
            var phase1Cts = CancellationTokenSource.CreateLinkedTokenSource(lifeTimeCts.Token, midBossPhase1Cts.Token);
            // The linked source is cancelled when either lifeTimeCts or midBossPhase1Cts is. This
            // inner catch swallows both cases, so a lifetime cancellation during phase 1 also
            // falls through to the flag check below instead of reaching the outer catch.
            try
            {
                await Phase1(phase1Cts.Token);
            }
            catch (OperationCanceledException)
            {
                // midBossPhase1Cts.Cancel() によって Phase1 がキャンセル → フェーズ2へ移行
            }
            finally
            {
                // Disposing in finally releases the links to both parent tokens whether Phase1
                // broke out normally, was cancelled or threw.
                phase1Cts.Dispose();
            }

            //フェーズ移行かHPが0かどうか
            if (!bSwitchPhase || bDeath)
            {
                // Phase 2 starts only when bSwitchPhase is true and bDeath is false. For example,
                // if phase 1 ends by cancellation while bSwitchPhase is still false, the whole
                // sequence ends here.
                return;
            }

            // 3. フェーズ2へ移行
            // HP低下に伴うモード変化演出などを実行
            await MidBoss_PhaseChange();

            // Phase2 has no exit of its own; it stops only when one of its lifeTimeCts-bound waits
            // throws, and the outer catch absorbs that.
            await Phase2();
        }
        catch (OperationCanceledException)
        {
            //死亡時の挙動
            return;
        }
    }

    /// <summary>
    /// 時間経過で自動的に実行されるデフォルトアクション。
    /// 現在は、敵の行動ロジックが自己完結しているため、空のメソッドとして定義。
    /// インターフェースで定義されているため、提供。
    /// </summary>
    protected async override UniTask ExecuteDefaultAction()
    {
        // Completes at once without scheduling anything.
        await UniTask.CompletedTask;
    }

    /// <summary>
    /// フェーズ1の行動
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    private async UniTask Phase1(CancellationToken token)
    {
        // Ease.OutBack overshoots before settling, so each 2.5 s move swings slightly past local x
        // = ±5.
        float duration = 2.5f; // Xへの移動にかける時間

        // bSwitchPhase is checked only right after a volley, which includes its 2 s pause. A
        // switch raised during a move therefore takes effect only after the next volley, unless
        // the token is cancelled first.
        while (true)
        {
            // 発砲
            await MidBoss_WildlyFireShot360(token);
            if (bSwitchPhase)
                break;                          //メインループ抜ける

            // X軸5の位置に移動
            await transform.DOLocalMoveX(5f, duration).SetEase(Ease.OutBack).ToUniTask(TweenCancelBehaviour.Kill, token);

            // 移動が終わったので1フレーム待機
            await UniTask.Yield(token);

            // 発砲
            await MidBoss_WildlyFireShot360(token);
            if (bSwitchPhase)
                break;                          //メインループ抜ける

            // X軸-5の位置に移動
            await transform.DOLocalMoveX(-5f, duration).SetEase(Ease.OutBack).ToUniTask(TweenCancelBehaviour.Kill, token);

            // 移動が終わったので1フレーム待機
            await UniTask.Yield(token);
        }

    }

    /// <summary>
    /// フェーズ2の行動シーケンス
    /// 中央へ移動した後、回転・突進・気絶・中央復帰・全方位射撃を繰り返す。
    /// </summary>
    private async UniTask Phase2()
    {
        //フェーズ変更
        bSuperMode = false;

        //フェーズ2冒頭の移動が中央位置
        await MidBoss_ReturnToCenter();

        while (true)
        {
            //フェーズ2での亀の回転攻撃
            await KamePhase2Spin();

            //プレイヤーに向かって突進し煽る
            await KameSpinChargeToPlayer();

            //亀の目が回りながら正気に戻る
            await KameBeDizzyAndRetuenSanity(3f);

            //亀を中央に戻す
            await ReturnToScreenCenter(1.6f);

            //亀のかめはめ波もどき発射演出
            await MidBoss_Phase2WildlyFireShot360();

            //待機
            await UniTask.Delay(TimeSpan.FromSeconds(3.0), cancellationToken: lifeTimeCts.Token);
        }
    }

    /// <summary>
    /// 全方位に向けて弾を撃ち続ける攻撃パターン。
    /// </summary>
    private async UniTask MidBoss_WildlyFireShot360(CancellationToken token)
    {
        // Prefabがインスペクタから設定されているかチェック
        if (kameFireBulletPrefab == null)
        {
            // Returning here skips both the bullets and the 2 s pause, and the caller goes on to
            // its next move.
            Debug.LogError("MidBoss_WildlyFireShot360で使用する弾のPrefabが設定されていません。", this.gameObject);
            return;
        }

        // 1. 基準となる方向ベクトルを取得 (transform.up)
        Vector3 baseVector = transform.up;

        // 2. 攻撃の総時間を設定
        float attackDuration = 3.6f; // 3.6秒かけて全方位を撃ち切る
        // timer and bulletsSpawned keep the rate independent of frame rate: each frame spawns as
        // many 0.03 s slots as have passed since the last one. At 0.025 s per frame, timer 0.025
        // expects 0, 0.05 expects 1 (index 0), 0.075 expects 2 (index 1) and 0.1 expects 3 (index
        // 2). A single 0.1 s hitch from zero would spawn three at once.
        float timer = 0f;
        int bulletsSpawned = 0;

        // 3. 攻撃時間中は繰り返す
        while (timer < attackDuration)
        {
            // タイマーを進める
            timer += Time.deltaTime;

            // 0.03秒（約120発/3.6秒）の間隔で何発撃つべきか計算
            // 例: timer=0.06s時点なら、「2発（0.0秒と0.03秒の分）」を撃つ必要がある
            int expectedBullets = Mathf.FloorToInt(timer / 0.03f);

            // 今回撃つべき弾の数を計算
            int bulletsToSpawnNow = expectedBullets - bulletsSpawned;

            // 撃つべき弾の数だけループ
            for (int i = 0; i < bulletsToSpawnNow; i++)
            {
                // 全体の何発目か
                int totalBulletIndex = bulletsSpawned + i;

                // 120発撃ち切ったらループを抜ける
                if (totalBulletIndex >= 120) break;

                // 角度計算 (-15度刻み)
                Quaternion rotation = Quaternion.Euler(0, 0, -15 * totalBulletIndex);
                // Each index turns a further 15° clockwise from baseVector, so 24 bullets make a
                // full circle and the 120-bullet cap sweeps five turns; index 6, for example,
                // points 90° clockwise. baseVector is read once before the loop, so turning during
                // the volley does not bend the spiral.
                Vector3 direction = rotation * baseVector;

                // The spawn point is always one world unit below the pivot, whatever the turtle's
                // rotation, while the directions follow transform.up.
                Vector3 spawnPos = transform.position + new Vector3(0f, -1f, 0f);

                // プールから弾を取得
                GameObject bulletObj = ObjectPooler.Instance.SpawnFromPool(
                    kameFireBulletPrefab,
                    spawnPos,
                    Quaternion.identity);

                // When the pool returns null, that slot gets no setup and no sound but still
                // counts toward bulletsSpawned.
                if (bulletObj != null)
                {
                    EnemyBullet enemyBullet = bulletObj.GetComponent<EnemyBullet>();
                    enemyBullet.SetPoolPrefab(kameFireBulletPrefab);
                    enemyBullet.SetSpeed(4.0f);
                    enemyBullet.SetVelocity(direction);

                    enemyBullet.SetPower(enemyData.Attack);

                    // --- 音の処理 ---
                    // 3発に1発だけ音を鳴らす
                    if (totalBulletIndex % 3 == 0)
                    {
                        // Indices 0, 3, 6 and so on play the sound, so a full 120-bullet volley
                        // plays it 40 times.
                        SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40); // 音がうるさくならないよう間引く
                    }
                }
            }

            // カウンターを更新
            bulletsSpawned += bulletsToSpawnNow;

            // 次のフレームまで待機
            await UniTask.Yield(token);
        }

        // 攻撃終了後の待機
        await UniTask.Delay(TimeSpan.FromSeconds(2.0f), cancellationToken: token);
    }

    /// <summary>
    /// フェーズ2で全方位に向けて弾を撃ち続ける攻撃パターン。
    /// </summary>
    private async UniTask MidBoss_Phase2WildlyFireShot360()
    {
        // Prefabがインスペクタから設定されているかチェック
        if (kameFireBulletPrefab == null)
        {
            // Returning here lets Phase2 go straight on to its 3 s wait.
            Debug.LogError("MidBoss_Phase2WildlyFireShot360で使用する弾のPrefabが設定されていません。", this.gameObject);
            return;
        }

        // 1. 基準となる方向ベクトルを取得
        Vector3 baseVector = transform.up;

        // Same schedule and spiral as MidBoss_WildlyFireShot360, but bullets fly at 3 instead of
        // 4, every wait uses lifeTimeCts, and there is no trailing pause.
        float attackDuration = 3.6f;
        float timer = 0f;
        int bulletsSpawned = 0;

        while (timer < attackDuration)
        {
            timer += Time.deltaTime;

            int expectedBullets = Mathf.FloorToInt(timer / 0.03f);      // 0.03秒（約120発/3.6秒）の間隔で何発撃つべきか計算
            int bulletsToSpawnNow = expectedBullets - bulletsSpawned;      // 今回撃つべき弾の数を計算

            for (int i = 0; i < bulletsToSpawnNow; i++)
            {
                int totalBulletIndex = bulletsSpawned + i;

                if (totalBulletIndex >= 120) break;

                //  角度計算 (-15度刻み)
                Quaternion rotation = Quaternion.Euler(0, 0, -15 * totalBulletIndex);
                Vector3 direction = rotation * baseVector;

                // 弾の発射位置
                Vector3 spawnPos = transform.position + new Vector3(0f, -1f, 0f);

                // プールから弾を取得
                GameObject bulletObj = ObjectPooler.Instance.SpawnFromPool(kameFireBulletPrefab, spawnPos, Quaternion.identity);

                if (bulletObj != null)
                {
                    EnemyBullet enemyBullet = bulletObj.GetComponent<EnemyBullet>();
                    // 返却先のPrefabを設定
                    enemyBullet.SetPoolPrefab(kameFireBulletPrefab);
                    enemyBullet.SetSpeed(3.0f); // 弾速は必要に応じて調整
                    enemyBullet.SetVelocity(direction);

                    // 攻撃力を設定
                    enemyBullet.SetPower(enemyData.Attack);

                    // --- 音の処理 ---
                    // 3発に1発だけ音を鳴らす
                    if (totalBulletIndex % 3 == 0)
                    {
                        SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40); // 音がうるさくならないよう間引く
                    }

                }
            }

            bulletsSpawned += bulletsToSpawnNow;
            // Only the enemy's lifetime token can cancel this volley; midBossPhase1Cts has no
            // effect here.
            await UniTask.Yield(lifeTimeCts.Token);
        }
    }

    /// <summary>
    /// スピン時のアニメーションスピードを加速させる
    /// </summary>
    /// <param name="speed">加速ーションスピード</param>
    /// <param name="duration">加速時間</param>
    /// <returns></returns>
    private async UniTask SetAnimatorSpeed(float speed, float duration)
    {
        // Without an animator the call returns at once, while the caller's own wait still runs.
        if (animator == null)
        {
            return;
        }

        // The speed read here is written back after the delay; if the delay throws on
        // cancellation, that write-back line is not reached.
        float originalSpeed = animator.speed;
        animator.speed = speed;
        await UniTask.Delay(TimeSpan.FromSeconds(duration), cancellationToken: lifeTimeCts.Token);

        // 待機後、もし敵が生きていたら元に戻す
        animator.speed = originalSpeed;
    }

    /// <summary>
    /// フェーズ2冒頭のスピン演出
    /// </summary>
    /// <returns></returns>
    private async UniTask KamePhase2Spin()
    {
        // アニメーションと音をトリガー
        SetAnimatorSpeed(5.0f, 2f).Forget();
        // The animator speed-up started above is not awaited, so it runs alongside the 2 s delay
        // below. The animation, the sound and the wait all begin together and last the same time.
        SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_ENEMY, 71);

        //待機
        await UniTask.Delay(TimeSpan.FromSeconds(2.0), cancellationToken: lifeTimeCts.Token);
    }

    /// <summary>
    /// フェーズ2冒頭のチャージ演出＆プレイヤーを嫌がらせ
    /// </summary>
    /// <returns></returns>
    private async UniTask KameSpinChargeToPlayer()
    {
        // プレイヤーの取得
        GameObject player = PlayerAccess.GetGameObject();
        // With no player, both the charge and the 8-way counter shot are skipped, and Phase2 moves
        // straight on to the dizzy step.
        if (player == null)
        {
            return; // プレイヤーがいない場合は何もしない
        }

        // 方向と距離の計算 
        // プレイヤーへの方向ベクトル（正規化）
        Vector2 direction = (player.transform.position - transform.position).normalized;

        // レイヤーマスク（Wallレイヤーのみを対象にして障害物を判定）
        LayerMask wallLayerMask = LayerMask.GetMask("Wall");

        // 自分からプレイヤーに向かって、最大20の距離で「Wallレイヤー」にレイを飛ばす
        RaycastHit2D hit = Physics2D.Raycast(transform.position, direction, 20f, wallLayerMask);

        // The ray only tests the Wall layer, so the charge ignores the player and stops at the
        // first wall within 20 units toward them.
        float moveDistance;

        // ヒットした場合はヒットしたポイントまで、ヒットしなかった場合は 20m 移動する
        if (hit.collider != null)
        {
            // 壁にあたった場合、その直前の距離
            moveDistance = hit.distance;
        }
        else
        {
            // 障害物がない場合
            moveDistance = 20f;
        }

        // 移動目標地点を計算 (現在位置 + (方向 × 距離))
        Vector2 targetPosition = (Vector2)transform.position + (direction * moveDistance);

        // アニメーションと移動を開始
        float animDuration = moveDistance / 10f;
        // Dividing by 10 gives a constant speed of 10 units per second: a wall 8 units away means
        // 0.8 s, an open path 2 s. The animator speed-up lasts the same time.
        SetAnimatorSpeed(5.0f, animDuration).Forget();     // フェーズ2冒頭のスピン演出
        // The tween is not awaited; the Delay below waits for the same duration instead, and
        // cancelling lifeTimeCts kills the move.
        transform.DOMove(targetPosition, animDuration)
            .OnStart(() =>
            {
                // --- Startに登録 (移動開始を待たずに音を鳴らす) ---
                SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_ENEMY, 72);
            })
            .OnComplete(() =>
            {
                // The impact sound and camera shake run on tween completion, so they mark the
                // arrival point.
                SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_ENEMY, 73);

                ShakeMainCamera(0.5f, 0.5f, 10, 90);
            })
            .ToUniTask(TweenCancelBehaviour.Kill, lifeTimeCts.Token)
            .Forget();

        await UniTask.Delay(TimeSpan.FromSeconds(animDuration), cancellationToken: lifeTimeCts.Token);

        // The counter shot fires after the delay, aimed from the turtle's new position toward the
        // player's current one.
        await MidBoss_CounterShot8way();
    }

    /// <summary>
    /// フェーズ2シーケンス内 突進による「スピン状態(回復リジェクト)」演出
    /// </summary>
    /// <param name="duration">気絶の状態の時間</param>
    /// <returns></returns>
    private async UniTask KameBeDizzyAndRetuenSanity(float duration)
    {
        // Without a TemporaryAnimatorSwapper the whole dizzy step is skipped, including its sound
        // and its wait.
        var swapper = GetComponent<TemporaryAnimatorSwapper>();
        if (swapper == null) return;

        //回るアニメーション＆SE
        SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_ENEMY, 74); //「目を回す亀」のプロンプト音

        // Awaits whatever SwapForSeconds returns, converted to a UniTask bound to lifeTimeCts.
        await swapper.SwapForSeconds(duration).ToUniTask(cancellationToken: lifeTimeCts.Token);
    }

    /// <summary>
    /// 画面中央へ戻る
    /// </summary>
    private async UniTask ReturnToScreenCenter(float moveDuration)
    {
        // The destination is read once before the tween, so the end point stays fixed for the
        // whole moveDuration (1.6 s from Phase2).
        var destination = EnemyManager.Instance.GetControlPointPos(CENTER_CONTROL_POINT_ID);

        // 亀を中央に戻す
        await transform.DOMove(destination, moveDuration)
            .ToUniTask(TweenCancelBehaviour.Kill, lifeTimeCts.Token);

        // One more frame is awaited after the arrival, so the next step starts from the centre.
        await UniTask.Yield(lifeTimeCts.Token);
    }

    /// <summary>
    /// 突進後に発射するカウンター射撃
    /// </summary>
    /// <returns></returns>
    private async UniTask MidBoss_CounterShot8way()
    {
        // 弾Prefabの確認
        if (wildlyNormalBulletPrefab == null) return;

        // プレイヤーの座標を取得
        GameObject player = PlayerAccess.GetGameObject();
        // A missing prefab or player returns without bullets, sound or the one-frame wait.
        if (player == null) return;

        // -----------------------------------------------------------
        // 1. プレイヤーへの方向ベクトルを計算（0度の基準にする）
        // -----------------------------------------------------------
        Vector3 baseDirection = (player.transform.position - transform.position).normalized;

        // 万が一プレイヤーと重なっていて計算不能な場合は下向きに補正
        if (baseDirection == Vector3.zero)
        {
            // normalized gives zero when the positions coincide, which would make every rotated
            // direction zero; pointing down gives the ring a usable start.
            baseDirection = Vector3.down;
        }

        // -----------------------------------------------------------
        // 2. 回転ループ（プレイヤーを0度として、45度刻みで8発）
        // -----------------------------------------------------------
        for (int i = 0; i < 8; i++)
        {
            // 現在のインデックス(i)に応じた回転クオータニオンを作成
            // Unityの2Dでは "Z軸" を中心に回すことで、画面上の左右回転を作ります
            // 正の値にするとプレイヤーに対して「左回り」に追加されます
            Quaternion rotation = Quaternion.Euler(0f, 0f, i * 45f);

            // 元の方向ベクトルをその回転分ズラす
            Vector3 targetDir = rotation * baseDirection;

            // プールから弾を取得
            GameObject bulletObj = ObjectPooler.Instance.SpawnFromPool(
                wildlyNormalBulletPrefab,
                transform.position,
                transform.rotation);

            // When the pool returns null, only that one bullet of the ring is missing; the loop
            // still runs to eight.
            if (bulletObj != null)
            {
                // i = 0 aims at the player, i = 2 is 90° counter-clockwise from it and i = 4
                // points directly away; all eight fly at speed 2 and share one sound after the
                // loop.
                EnemyBullet enemyBullet = bulletObj.GetComponent<EnemyBullet>();
                enemyBullet.SetPoolPrefab(wildlyNormalBulletPrefab);
                enemyBullet.SetSpeed(2f);
                enemyBullet.SetVelocity(targetDir);
                enemyBullet.SetPower(enemyData.Attack);
            }
        }

        // SE再生
        SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);

        // 待機
        await UniTask.Yield(lifeTimeCts.Token);
    }

}
