/*
 * Runs a mid-boss's two-phase attack script with UniTask async methods. StartAction plays the
 * appearance, then runs Phase1 under a token linked to both the lifetime and phase-1 sources.
 * Phase1 starts a funnel attack, a four-way weaving shot and a delayed triple dash every 13
 * seconds until bSwitchPhase is set. After the phase change the boss recentres and runs three
 * endless rotating bullet patterns at once on lifeTimeCts, so only that token ends Phase 2.
 * Bullets come from ObjectPooler and are set up through EnemyBullet setters, while the Phase 1
 * loops poll bSwitchPhase so they can stop before any cancellation arrives.
 */
using UnityEngine;
using System.Linq;
using Cysharp.Threading.Tasks;
using System.Threading;
using DG.Tweening;
using System.Collections.Generic;
using System;

/// <summary>
/// Reads bSwitchPhase, bDeath and bSuperMode and the lifeTimeCts and midBossPhase1Cts token sources
/// from EnemyBase. No method in this class assigns bSwitchPhase.
/// </summary>
public class WeakKuchinawa : EnemyBase
{
    /// <summary>
    /// Cancellations are swallowed at two levels. The inner catch lets a phase-1 cancel fall
    /// through to the phase check. The outer catch ends the whole script quietly when lifeTimeCts
    /// fires during the appearance, the phase change or Phase 2.
    /// </summary>
    protected override async UniTask StartAction()
    {
        try
        {
            await MidBoss_Appearance();

            // Phase 1 gets a linked token so that cancelling midBossPhase1Cts stops every Phase 1 pattern
            // started with this token, while lifeTimeCts stays usable for the phase change and
            // Phase 2.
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

            // Phase1 also lands here when the linked token was cancelled by the lifetime source.
            // Unless bSwitchPhase is set and the boss is alive, the script ends instead of
            // starting Phase 2.
            if (!bSwitchPhase || bDeath) return;

            await MidBoss_PhaseChange();
            await Phase2();
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// There is no default behaviour; the task completes at once.
    /// </summary>
    protected override async UniTask ExecuteDefaultAction()
    {
        await UniTask.CompletedTask;
    }

    /// <summary>
    /// All three patterns in a cycle are fire-and-forget and share the token, so one cancel stops
    /// them together. A new cycle starts on the timer, whether or not the previous patterns have
    /// finished.
    /// </summary>
    private async UniTask Phase1(CancellationToken token)
    {
        do
        {
            Kuchinawa_FunnelAttack(token).Forget();
            Kuchinawa_SnakeShot(token).Forget();
            DelayedChargeAttack(6.0f, token).Forget();

            // The timer sums Time.deltaTime, so the cycle follows game time; at 60 fps 13 seconds
            // is about 780 frames.
            float patternDuration = 13.0f;
            float timer = 0.0f;
            while (timer < patternDuration)
            {
                // Checking the flag before yielding ends the cycle within a frame of the phase
                // switch, instead of waiting out the remaining seconds.
                if (bSwitchPhase) break;
                await UniTask.Yield(token);
                timer += Time.deltaTime;
            }
        }
        while (!bSwitchPhase);
    }

    private async UniTask Phase2()
    {
        // Charge can be cancelled between raising and clearing bSuperMode, so the flag is cleared
        // here before the boss recentres.
        bSuperMode = false;

        await MidBoss_ReturnToCenter();

        // Each pattern loops forever on lifeTimeCts, so this WhenAll ends only by cancellation,
        // which StartAction catches. A pattern whose prefab is missing returns early while the
        // others keep firing.
        await UniTask.WhenAll
        (
            Kuchinawa_SnakeShot_8way(),
            Kuchinawa_KaleidoShot1(),
            Kuchinawa_KaleidoShot2()
        );
    }

    /// <summary>
    /// Waits delay seconds of game time, then starts the dash unless the phase switched or the
    /// object was deactivated meanwhile. With a delay of 6.0, the dash begins about six seconds
    /// into each 13-second cycle.
    /// </summary>
    private async UniTask DelayedChargeAttack(float delay, CancellationToken token)
    {
        float timer = 0f;
        while (timer < delay)
        {
            if (bSwitchPhase) return;
            timer += Time.deltaTime;
            await UniTask.Yield(token);
        }

        if (!bSwitchPhase && gameObject.activeInHierarchy)
        {
            Kuchinawa_Charge(token).Forget();
        }
    }

    /// <summary>
    /// Six funnels gather in a ring around the player, circle it, then dive at it one by one. Three
    /// parallel lists hold each funnel, its ring angle and whether it has reached the ring. Each
    /// funnel is appended to all three together, so a single index addresses all three lists.
    /// </summary>
    private async UniTaskVoid Kuchinawa_FunnelAttack(CancellationToken token)
    {
        if (snipeBarBulletPrefab == null)
        {
            Debug.LogError($"Kuchinawa_FunnelAttackで使用する弾のPrefab(barBulletPrefab)が設定されていません。", this.gameObject);
            return;
        }

        GameObject player = PlayerAccess.GetGameObject();
        if (player == null) return;

        int funnelCount = 6;
        // This radius serves both as the capture distance from the player and as the distance of
        // each ring slot.
        float formationRadius = 3.5f;
        List<GameObject> funnels = new List<GameObject>();
        List<float> funnelInitialAngles = new List<float>();
        List<bool> funnelInPosition = new List<bool>();
        float fireInterval = 0.1f;
        float approachSpeed = 5.0f;

        // 撃破やフェーズ移行で中断されたら、まだ突撃していないファンネル（当たり判定なし・DeadWallで消えない）をプールへ戻す
        List<GameObject> remainingFunnels = funnels;
        void ReturnHeldFunnels()
        {
            foreach (GameObject funnel in remainingFunnels)
            {
                if (funnel != null && funnel.activeSelf && ObjectPooler.Instance != null)
                {
                    ObjectPooler.Instance.ReturnToPool(snipeBarBulletPrefab, funnel);
                }
            }
        }
        using CancellationTokenRegistration returnHeldFunnels = token.Register(ReturnHeldFunnels);

        for (int i = 0; i < funnelCount; i++)
        {
            // Slots are spaced 360/6 = 60° apart, giving 0, 60, 120, 180, 240 and 300.
            float formationAngle = i * (360f / funnelCount);
            GameObject funnel = ObjectPooler.Instance.SpawnFromPool(snipeBarBulletPrefab, transform.position, Quaternion.identity);

            if (funnel != null)
            {
                var spriteRenderer = funnel.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    // Alpha is set to 1 first, so the 0.1 s fade to 0.5 always starts from full
                    // opacity. TweenCancelBehaviour.Kill stops the tween when the token is
                    // cancelled.
                    spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1f);
                    spriteRenderer.DOFade(0.5f, 0.1f).ToUniTask(TweenCancelBehaviour.Kill, token).Forget();
                }

                funnels.Add(funnel);
                funnelInitialAngles.Add(formationAngle);
                funnelInPosition.Add(false);

                EnemyBullet enemyBullet = funnel.GetComponent<EnemyBullet>();
                enemyBullet.SetPoolPrefab(snipeBarBulletPrefab);
                enemyBullet.SetPower(enemyData.Attack);
                // A held funnel has its collider state off and DeadWall immunity on; both settings
                // are reversed when it launches.
                enemyBullet.SetColliderState(false);

                player = PlayerAccess.GetGameObject();
                // If the player vanishes, spawning ends early and the lists hold fewer than six
                // funnels.
                if (player == null) break;

                // At spawn the funnel is aimed from the boss's position; the formation loop
                // re-aims it from its own position each frame.
                Vector3 moveDirection = (player.transform.position - this.transform.position).normalized;
                enemyBullet.SetVelocity(moveDirection);
                enemyBullet.SetSpeed(approachSpeed);
                enemyBullet.SetImmunityToDeadWall(true);

                SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
                await UniTask.Delay(TimeSpan.FromSeconds(fireInterval), cancellationToken: token);
            }
        }

        float formationFollowSpeed = 20f;
        float positionThreshold = 0.1f;
        float formationTimer = 0f;

        // Allows up to 3 seconds of game time to settle the ring. The loop breaks early once every
        // funnel is within positionThreshold of its slot.
        while (formationTimer < 3.0f)
        {
            bool allFunnelsInPosition = true;
            player = PlayerAccess.GetGameObject();
            if (player == null)
            {
                foreach (GameObject funnel in funnels)
                {
                    if (funnel != null) ObjectPooler.Instance.ReturnToPool(snipeBarBulletPrefab, funnel);
                }
                return;
            }

            for (int i = 0; i < funnels.Count; i++)
            {
                GameObject funnel = funnels[i];
                if (funnel == null) continue;

                if (!funnelInPosition[i])
                {
                    // A funnel is captured the first time it comes within formationRadius of the
                    // player. Its speed is then zeroed, and from then on its transform is steered
                    // directly instead of by velocity.
                    if (Vector3.Distance(funnel.transform.position, player.transform.position) <= formationRadius)
                    {
                        funnelInPosition[i] = true;
                        EnemyBullet enemyBullet = funnel.GetComponent<EnemyBullet>();
                        enemyBullet.SetSpeed(0f);
                        enemyBullet.SetIsAdjustedVelocity(false);
                    }
                }

                if (funnelInPosition[i])
                {
                    float formationAngle = funnelInitialAngles[i];
                    Vector3 targetPosition = player.transform.position + Quaternion.Euler(0, 0, formationAngle) * Vector3.up * formationRadius;
                    Quaternion targetRotation = Quaternion.Euler(0, 0, formationAngle);

                    // The Lerp factor Time.deltaTime * 20 is about 0.33 at 60 fps, so the funnel
                    // closes a third of the gap each frame while following the moving player.
                    funnel.transform.position = Vector3.Lerp(funnel.transform.position, targetPosition, Time.deltaTime * formationFollowSpeed);
                    funnel.transform.rotation = Quaternion.Slerp(funnel.transform.rotation, targetRotation, Time.deltaTime * formationFollowSpeed);

                    if (Vector3.Distance(funnel.transform.position, targetPosition) > positionThreshold)
                    {
                        allFunnelsInPosition = false;
                    }
                }
                else
                {
                    Vector3 moveDirection = (player.transform.position - funnel.transform.position).normalized;
                    funnel.GetComponent<EnemyBullet>().SetVelocity(moveDirection);
                    // A funnel that is still flying keeps the ring unfinished for this frame.
                    allFunnelsInPosition = false;
                }
            }

            if (allFunnelsInPosition) break;

            formationTimer += Time.deltaTime;
            await UniTask.Yield(token);
        }

        // The timer only reaches 3.0 when the loop ran out without completing the ring. Either way
        // the attack continues with the funnels wherever they are.
        if (formationTimer >= 3.0f)
        {
            Debug.LogWarning($"ファンネルの配置がタイムアウトしました。強制的に次のステップへ移行します。");
        }

        // Every funnel is faded to 0.5 again, and the wait below matches the 0.1 s fade length.
        float fadeOutDuration = 0.1f;
        foreach (var funnel in funnels)
        {
            if (funnel != null)
            {
                var spriteRenderer = funnel.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.DOFade(0.5f, 0.1f).ToUniTask(TweenCancelBehaviour.Kill, token).Forget();
                }
            }
        }
        await UniTask.Delay(TimeSpan.FromSeconds(fadeOutDuration), cancellationToken: token);

        // The ring turns at 90° per second for 2 seconds, about 180° in total. For example, at
        // elapsedTime 1.0 the slot that began at 60° targets 150°.
        float rotationDuration = 2.0f;
        float rotationSpeed = 90f;
        float followSpeed = 15f;
        float elapsedTime = 0f;

        while (elapsedTime < rotationDuration)
        {
            player = PlayerAccess.GetGameObject();
            // If the player disappears here, the rotation stops early and the check just below
            // returns every funnel to the pool.
            if (player == null) break;

            float currentRotationOffset = elapsedTime * rotationSpeed;

            for (int i = 0; i < funnels.Count; i++)
            {
                if (funnels[i] == null) continue;

                float newAngle = funnelInitialAngles[i] + currentRotationOffset;
                Vector3 relativePosition = Quaternion.Euler(0f, 0f, newAngle) * Vector3.up * formationRadius;
                Vector3 targetPosition = player.transform.position + relativePosition;

                funnels[i].transform.position = Vector3.Lerp(funnels[i].transform.position, targetPosition, Time.deltaTime * followSpeed);

                Quaternion targetRotation = Quaternion.Euler(0f, 0f, newAngle);
                funnels[i].transform.rotation = Quaternion.Slerp(funnels[i].transform.rotation, targetRotation, Time.deltaTime * 10f);
            }

            elapsedTime += Time.deltaTime;
            await UniTask.Yield(token);
        }

        float chargeSpeed = 8;
        float chargeInterval = 0.2f;

        // Offsets are captured once, after the rotation ends. Held funnels keep the ring position
        // they had at that moment instead of continuing to turn.
        List<Vector3> relativeOffsets = new List<Vector3>();


        player = PlayerAccess.GetGameObject();
        if (player != null)
        {
            foreach (var funnel in funnels)
            {
                if (funnel != null)
                {
                    relativeOffsets.Add(funnel.transform.position - player.transform.position);
                }
            }
        }
        else
        {
            foreach (var funnel in funnels)
            {
                if (funnel != null)
                {
                    ObjectPooler.Instance.ReturnToPool(snipeBarBulletPrefab, funnel);
                }
            }
            return;
        }

        // Copying keeps funnels intact for the IndexOf lookups in UpdateHoldingFunnelsPosition,
        // while the copy shrinks from the front as funnels launch.
        remainingFunnels = new List<GameObject>(funnels);

        // The loop runs funnels.Count times and removes one entry per pass, so each funnel
        // launches once, in spawn order, 0.2 s apart.
        for (int i = 0; i < funnels.Count; i++)
        {
            if (remainingFunnels.Count == 0) break;

            GameObject currentFunnel = remainingFunnels[0];

            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_ENEMY, 40);

            player = PlayerAccess.GetGameObject();
            if (player == null)
            {
                // まだ突撃していないファンネル（当たり判定なし・DeadWallで消えない）をプールへ戻す
                ReturnHeldFunnels();
                return;
            }

            EnemyBullet enemyBullet = currentFunnel.GetComponent<EnemyBullet>();
            if (enemyBullet != null)
            {
                // At launch the collider is switched on and DeadWall immunity removed. The funnel
                // heads for the player's current position at speed 8, with at most one bounce.
                enemyBullet.SetColliderState(true);
                enemyBullet.SetImmunityToDeadWall(false);
                Vector3 direction = (player.transform.position - currentFunnel.transform.position).normalized;
                enemyBullet.SetVelocity(direction);
                enemyBullet.SetSpeed(chargeSpeed);
                enemyBullet.SetMaxBounces(1);
                enemyBullet.SetIsAdjustedVelocity(true);
            }
            remainingFunnels.RemoveAt(0);

            float intervalTimer = 0f;
            // During each gap the funnels still held follow the player at their captured offsets.
            // If the player vanishes, the rest of the gap is skipped and the next pass returns the
            // held funnels.
            while (intervalTimer < chargeInterval)
            {
                player = PlayerAccess.GetGameObject();
                if (player == null) break;

                UpdateHoldingFunnelsPosition(remainingFunnels, funnels, relativeOffsets, player, followSpeed);

                intervalTimer += Time.deltaTime;
                await UniTask.Yield(token);
            }
        }

        // This 2-second tail keeps the task alive after the last launch and does nothing else.
        await UniTask.Delay(TimeSpan.FromSeconds(2), cancellationToken: token);
    }

    /// <summary>
    /// Fires twenty volleys of four bullets at the player, 0.1 s apart, each bullet weaving along a
    /// cosine path.
    /// </summary>
    private async UniTaskVoid Kuchinawa_SnakeShot(CancellationToken token)
    {
        if (wildlyNormalBulletPrefab == null)
        {
            Debug.LogError($"Kuchinawa_SnakeShotで使用する弾のPrefabが設定されていません。", this.gameObject);
            return;
        }

        int wayNum = 4;
        float speed = 5.0f;
        int chain = 20;
        float chainInterval = 0.1f;
        float frequency = 5.0f;
        float amplitude = 1.0f;

        for (int j = 0; j < chain; j++)
        {
            GameObject player = PlayerAccess.GetGameObject();
            if (player == null)
            {
                return;
            }

            Vector3 direction = (player.transform.position - transform.position).normalized;

            // normalized gives the zero vector when the player sits on the boss, so the boss's up
            // axis is used as the aim instead.
            if (direction == Vector3.zero)
            {
                direction = transform.up;
            }

            float[] angles = { -45f, -15f, 15f, 45f };

            for (int i = 0; i < wayNum; i++)
            {
                float baseAngle = angles[i];
                // base + (-base / (j + 1)) equals base * j / (j + 1), so the fan opens volley by
                // volley. At j = 0 all four bullets aim at 0°; at j = 1 they aim at -22.5, -7.5,
                // 7.5 and 22.5; at j = 19 they reach 95% of the listed angles.
                float adjustedAngle = baseAngle + (-baseAngle / (j + 1));
                Vector3 adjustedDirection = Quaternion.Euler(0, 0, adjustedAngle) * direction;

                GameObject bullet = ObjectPooler.Instance.SpawnFromPool(wildlyNormalBulletPrefab, transform.position, transform.rotation);

                if (bullet != null)
                {
                    EnemyBullet enemyBullet = bullet.GetComponent<EnemyBullet>();
                    enemyBullet.SetPoolPrefab(wildlyNormalBulletPrefab);
                    enemyBullet.SetSpeed(speed);
                    enemyBullet.SetPower(enemyData.Attack);

                    // i % 2 alternates the weave side, so neighbouring bullets swing in mirror
                    // image.
                    Kuchinawa_CosineWaveVelocity(i % 2, enemyBullet, adjustedDirection, frequency, amplitude).Forget();

                    // Plays one sound per volley, tied to the first bullet spawning.
                    if (i == 0)
                    {
                        SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
                    }   
                }
            }

            await UniTask.Delay(TimeSpan.FromSeconds(chainInterval), cancellationToken: token);
        }

        await UniTask.Delay(TimeSpan.FromSeconds(2), cancellationToken: token);
    }

    /// <summary>
    /// Makes up to three dashes at the player, each preceded by a shake. After the dashes, or once
    /// bSwitchPhase cuts them short, the boss returns to centre with its BoxCollider2D off.
    /// </summary>
    private async UniTaskVoid Kuchinawa_Charge(CancellationToken token)
    {
        for (int i = 0; i < 3; i++)
        {
            // The first windup lasts 0.8 s and later ones 0.4 s; the shake and the wait share that
            // length.
            float delayShake = (i == 0) ? 0.8f : 0.4f;
            transform.DOShakePosition(delayShake, 0.5f, 20).ToUniTask(TweenCancelBehaviour.Kill, token).Forget();
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_ENEMY, 90);

            await UniTask.Delay(TimeSpan.FromSeconds(delayShake), cancellationToken: token);
            if (bSwitchPhase) break;

            SoundManager.Instance.Stop((int)AudioChannel.SFX_ENEMY);

            GameObject player = PlayerAccess.GetGameObject();
            if (player == null)
            {
                return;
            }

            Vector3 direction = (player.transform.position - transform.position).normalized;

            if (direction == Vector3.zero)
            {
                direction = -transform.up;
            }

            // Only Stage06 shows a warning along the dash line and waits 0.4 s for it; other
            // stages pause 0.1 s.
            if (PlayerInfoManager.stageInfo == PlayerInfoManager.StageInfo.Stage06)
            {
                ShowChargeWarning(direction, 0.4f);
                if (bSwitchPhase) break;
                await UniTask.Delay(TimeSpan.FromSeconds(0.4f), cancellationToken: token);
            }
            else
            {
                await UniTask.Delay(TimeSpan.FromSeconds(0.1f), cancellationToken: token);
            }

            LayerMask wallMask = LayerMask.GetMask("Wall");
            float raycastStartOffset = 0.1f;
            // The ray starts 0.1 units ahead of the boss along the dash direction and reaches at
            // most 40 units on the Wall layer.
            Vector2 rayOrigin = (Vector2)transform.position + (Vector2)direction * raycastStartOffset;
            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, direction, 40f, wallMask);

            Vector3 targetPosition;

            if (hit.collider != null)
            {
                float wallThickness = 1.2f;
                // The target stops 1.2 units short of the hit point. For example, a hit 12 units
                // along the ray lies 12.1 from the boss, so the target is 10.9 away.
                targetPosition = hit.point - (Vector2)direction * wallThickness;
            }
            else
            {
                Debug.LogWarning($"[WeakKuchinawa] Charge: 壁へのRaycastがヒットしませんでした。", this.gameObject);
                // Without a wall hit, the boss dashes the full 40 units.
                targetPosition = transform.position + direction * 40f;
            }

            // Dividing the distance by 15 gives a constant speed of 15 units per second, so the
            // 10.9-unit example takes about 0.73 s.
            float moveTime = Vector3.Distance(transform.position, targetPosition) / 15f;

            // bSuperMode stays raised for the dash, and afterimages spawn for its whole length.
            bSuperMode = true;
            SpawnAfterimages(moveTime).Forget();

            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_ENEMY, 91);

            // The tween runs alongside a delay of the same length, so the code resumes when the
            // move should be complete.
            transform.DOMove(targetPosition, moveTime).SetEase(Ease.Linear).ToUniTask(TweenCancelBehaviour.Kill, token).Forget();
            await UniTask.Delay(TimeSpan.FromSeconds(moveTime), cancellationToken: token);
            if (bSwitchPhase) break;

            // The camera shake and impact sound play only when the dash was aimed at a wall.
            if (hit.collider != null)
            {
                ShakeMainCamera(0.2f, 0.5f, 10, 90);
                SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_ENEMY, 73);
            }
            if (bSwitchPhase) break;

            bSuperMode = false;

            await UniTask.Delay(TimeSpan.FromSeconds(0.3f), cancellationToken: token);
            if (bSwitchPhase) break;
        }

        // bSuperMode is raised and the visuals refreshed for the trip back to centre; afterwards
        // both are reset and the collider is restored.
        bSuperMode = true;
        UpdateInvincibilityVisuals();

        BoxCollider2D collider = GetComponent<BoxCollider2D>();
        if (collider != null) collider.enabled = false;

        await MidBoss_ReturnToCenter();

        bSuperMode = false;
        UpdateInvincibilityVisuals();

        if (collider != null) collider.enabled = true;

        // A 1.5 s rest ends the attack.
        await UniTask.Delay(TimeSpan.FromSeconds(1.5f), cancellationToken: token);
    }

    /// <summary>
    /// Each frame sets the bullet's velocity to baseVelocity plus a sideways cosine term, smoothed.
    /// The sideways axis is baseVelocity turned -90° about z, and it is flipped for id 1.
    /// </summary>
    private async UniTask Kuchinawa_CosineWaveVelocity(int id, EnemyBullet enemyBullet, Vector3 baseVelocity, float frequency, float amplitude)
    {
        if (enemyBullet == null) return;

        float time = 0f;            
        Vector3 vertical = Quaternion.Euler(0, 0, -90) * baseVelocity;

        if (id == 1) vertical = -vertical;

        Vector3 lastVelocity = baseVelocity;

        // Loops until the bullet object is deactivated or destroyed. Yielding on lifeTimeCts ends
        // the loop when the boss's lifetime is cancelled.
        while (enemyBullet != null && enemyBullet.gameObject.activeSelf)
        {
            time += Time.deltaTime;
            // With frequency 5 the cosine period is 2π/5 ≈ 1.26 s. Amplitude scales the normalized
            // sideways axis, so the length of baseVelocity does not change the swing.
            Vector3 oscillation = vertical.normalized * Mathf.Cos(time * frequency) * amplitude;
            Vector3 currentVelocity = baseVelocity + oscillation;
            // Each frame moves only 10% of the way to the new value, which smooths the path; the
            // first frame starts from baseVelocity itself.
            currentVelocity = Vector3.Lerp(lastVelocity, currentVelocity, 0.1f);
            enemyBullet.SetVelocity(currentVelocity);
            lastVelocity = currentVelocity;

            await UniTask.Yield(lifeTimeCts.Token);
        }
    }

    /// <summary>
    /// Leaves a trail of fading sprite copies behind the boss for the given duration.
    /// </summary>
    private async UniTask SpawnAfterimages(float duration)
    {
        float elapsedTime = 0f;
        // elapsedTime advances by this interval per copy, so ceil(duration / interval) copies are
        // made. The interval must be positive for the loop to end.
        float afterimageInterval = DAMAGE_SFX_COOLDOWN;
        float fadeOutDuration = 0.5f;

        while (elapsedTime < duration)
        {
            GameObject afterimage = new GameObject("Afterimage");
            afterimage.transform.position = transform.position;
            afterimage.transform.rotation = transform.rotation;
            afterimage.transform.localScale = transform.localScale;
            SpriteRenderer spriteRenderer = afterimage.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = sp.sprite;
            spriteRenderer.flipX = sp.flipX;
            spriteRenderer.flipY = sp.flipY;
            spriteRenderer.color = new Color(1, 1, 1, 0.5f);
            spriteRenderer.sortingLayerID = sp.sortingLayerID;
            // Copies draw one sorting order below the boss, in white at half alpha. Each one fades
            // out over 0.5 s and destroys itself.
            spriteRenderer.sortingOrder = sp.sortingOrder - 1;

            // The fade is not tied to the boss's life: killing it would skip OnComplete and leave the
            // afterimage behind when the boss dies mid-dash.
            spriteRenderer.DOFade(0.0f, fadeOutDuration)
                .SetEase(Ease.InQuad)
                .OnComplete(() => { if (afterimage != null) Destroy(afterimage); })
                .ToUniTask(TweenCancelBehaviour.Kill)
                .Forget();

            elapsedTime += afterimageInterval;
            await UniTask.Delay(TimeSpan.FromSeconds(afterimageInterval), cancellationToken: lifeTimeCts.Token);
        }
    }
    #region ファンネル分離
    /// <summary>
    /// Keeps funnels that are waiting to charge at their captured offsets around the player.
    /// Offsets are found by each funnel's index in originalFunnels, so that list must not change
    /// while charging proceeds.
    /// </summary>
    private void UpdateHoldingFunnelsPosition
    (
        List<GameObject> holdingFunnels,
        List<GameObject> originalFunnels,
        List<Vector3> relativeOffsets,
        GameObject player,
        float followSpeed
    )
    {
        for (int i = 0; i < holdingFunnels.Count; i++)
        {
            GameObject funnel = holdingFunnels[i];
            if (funnel == null)
                continue;

            int index = originalFunnels.IndexOf(funnel);
            // Funnels missing from originalFunnels, or whose index has no stored offset, are left
            // where they are.
            if (index == -1 || index >= relativeOffsets.Count)
                continue;

            Vector3 relative = relativeOffsets[index];
            Vector3 targetPos = player.transform.position + relative;
            funnel.transform.position = Vector3.Lerp(funnel.transform.position, targetPos, Time.deltaTime * followSpeed);

            Vector3 direction = (funnel.transform.position - player.transform.position).normalized;
            // Atan2 gives the angle of the player-to-funnel direction from +x. Subtracting 90°
            // turns the funnel so its up axis points away from the player.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90;
            // The Slerp factor is a fixed 0.2 per frame, so turning speed depends on frame rate,
            // unlike the position Lerp.
            funnel.transform.rotation = Quaternion.Slerp(funnel.transform.rotation, Quaternion.Euler(0, 0, angle), 0.2f);
        }
    }
    #endregion

    /// <summary>
    /// Fires eight weaving bullets 45° apart every 0.6 s, with the whole star turned a further 6°
    /// each volley.
    /// </summary>
    private async UniTask Kuchinawa_SnakeShot_8way()
    {
        if (wildlyNormalBulletPrefab == null)
        {
            Debug.LogError($"Kuchinawa_SnakeShot_8wayで使用する弾のPrefabが設定されていません。", this.gameObject);
            return;
        }

        float currentAngle = 0f;

        while (true)
        {
            // The star has 45° symmetry, so after 15 volleys (90° of turn, 9 s) the layout
            // repeats.
            currentAngle += 6f;

            for (int i = 0; i < 8; i++)
            {
                float fixedDirection = i * 45f;
                float finalAngle = fixedDirection + currentAngle;
                float speed = 2f;

                Vector3 direction = Quaternion.Euler(0, 0, finalAngle) * Vector3.down;

                GameObject bullet = ObjectPooler.Instance.SpawnFromPool(wildlyNormalBulletPrefab, transform.position, transform.rotation);

                if (bullet != null)
                {
                    EnemyBullet enemyBullet = bullet.GetComponent<EnemyBullet>();
                    enemyBullet.SetPoolPrefab(wildlyNormalBulletPrefab);
                    enemyBullet.SetSpeed(speed);
                    enemyBullet.SetPower(enemyData.Attack);

                    Kuchinawa_CosineWaveVelocity(i % 2, enemyBullet, direction, frequency: 5f, amplitude: 1.5f).Forget();
                }
            }

            SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
            await UniTask.Delay(TimeSpan.FromSeconds(0.6f), cancellationToken: lifeTimeCts.Token);
        }
    }

    /// <summary>
    /// Fires five bars 72° apart every 1.5 s, turned 22.5° further each volley.
    /// SetIsAdjustedVelocity(true) is set as for launched funnels.
    /// </summary>
    private async UniTask Kuchinawa_KaleidoShot1()
    {
        if (wildBarBulletPrefab == null)
        {
            Debug.LogError($"Kuchinawa_KaleidoShot1で使用する弾のPrefab(wildBarBulletPrefab)が設定されていません。", this.gameObject);
            return;
        }

        float currentAngle = 0f;

        while (true)
        {
            // 22.5 * 16 = 360 is the first total turn that is also a multiple of 72, so the layout
            // repeats after 16 volleys (24 s).
            currentAngle += 22.5f;

            for (int i = 0; i < 5; i++)
            {
                float fixedDirection = i * 72f;
                float finalAngle = fixedDirection + currentAngle;
                float speed = 2.5f;

                Vector3 direction = Quaternion.Euler(0, 0, finalAngle) * Vector3.down;

                GameObject bullet = ObjectPooler.Instance.SpawnFromPool(wildBarBulletPrefab, transform.position, Quaternion.identity);

                if (bullet != null)
                {
                    EnemyBullet enemyBullet = bullet.GetComponent<EnemyBullet>();
                    enemyBullet.SetPoolPrefab(wildBarBulletPrefab);
                    enemyBullet.SetSpeed(speed);
                    enemyBullet.SetVelocity(direction);
                    enemyBullet.SetPower(enemyData.Attack);
                    enemyBullet.SetIsAdjustedVelocity(true);
                }
            }

            SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
            await UniTask.Delay(TimeSpan.FromSeconds(1.5f), cancellationToken: lifeTimeCts.Token);
        }
    }

    /// <summary>
    /// Fires two bullets in opposite directions every 0.2 s, with the pair turning 12° clockwise
    /// per volley.
    /// </summary>
    private async UniTask Kuchinawa_KaleidoShot2()
    {
        if (wildlyNormalBulletPrefab == null)
        {
            Debug.LogError($"Kuchinawa_KaleidoShot2で使用する弾のPrefabが設定されていません。", this.gameObject);
            return;
        }

        float currentAngle = 0f;

        while (true)
        {
            // After 15 volleys (3 s) the pair has turned 180° and swapped places, so the spiral
            // repeats from there.
            currentAngle += -12f;

            Vector3 direction1 = Quaternion.Euler(0, 0, currentAngle) * Vector3.up;

            GameObject bullet1 = ObjectPooler.Instance.SpawnFromPool(wildlyNormalBulletPrefab, transform.position, Quaternion.identity);

            if (bullet1 != null)
            {
                EnemyBullet enemyBullet = bullet1.GetComponent<EnemyBullet>();
                enemyBullet.SetPoolPrefab(wildlyNormalBulletPrefab);
                enemyBullet.SetSpeed(2f);
                enemyBullet.SetVelocity(direction1);
                enemyBullet.SetPower(enemyData.Attack);
            }

            Vector3 direction2 = Quaternion.Euler(0, 0, currentAngle + 180) * Vector3.up;

            GameObject bullet2 = ObjectPooler.Instance.SpawnFromPool(wildlyNormalBulletPrefab, transform.position, Quaternion.identity);

            if (bullet2 != null)
            {
                EnemyBullet enemyBullet = bullet2.GetComponent<EnemyBullet>();
                enemyBullet.SetPoolPrefab(wildlyNormalBulletPrefab);
                enemyBullet.SetSpeed(2f);
                enemyBullet.SetVelocity(direction2);
                enemyBullet.SetPower(enemyData.Attack);
            }

            SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
            await UniTask.Delay(TimeSpan.FromSeconds(0.2f), cancellationToken: lifeTimeCts.Token);
        }
    }
}
