/*
 * Runs the snake bits that orbit the player. Each half-charge activation spawns one snake, up to
 * maxOrbitalCount; at the cap it replaces one and reuses that snake's phase. Every LateUpdate
 * advances one shared angle and places each snake on a circle at that angle plus its own phase
 * offset. A full charge fires one pooled bullet from each ready snake and hands the bullet to that
 * snake. Konbursts are handed to the snakes, and the manager only counts how many are running
 * through RegisterKonburstSnake and OnSnakeKonburstFinished. ForceReset drops all of this state.
 */
using System.Collections.Generic;
using UnityEngine;

public class KuchinawaSnakeBitManager : MonoBehaviour, IResettableEffect
{
    [SerializeField, Tooltip("SnakeBit プレハブ")]
    private GameObject snakeBitPrefab;
    [SerializeField, Tooltip("プレイヤー周囲に配置する SnakeBit の最大数")]
    private int maxOrbitalCount = 2;
    [SerializeField, Tooltip("衛星軌道の半径")]
    private float orbitRadius = 2f;
    [SerializeField, Tooltip("公転角速度（度/秒）")]
    private float orbitAngularSpeed = 90f;
    [SerializeField, Tooltip("魂バースト前にプレイヤー前方へ移動する時間（秒）")]
    private float konburstMoveDuration = 0.12f;
    [SerializeField, Tooltip("ヘビから発射するフルチャージ弾プレハブ")]
    private GameObject fullChargeBulletPrefab;

    /// <summary>
    /// Kept in spawn order, so index 0 is the oldest snake. Null entries are pruned in
    /// UpdateOrbitPositions.
    /// </summary>
    private readonly List<KuchinawaSnakeBit> activeSnakes = new List<KuchinawaSnakeBit>();
    private Transform orbitCenter;
    /// <summary>
    /// Angle in degrees shared by all snakes. LateUpdate wraps it by subtracting 360 once it
    /// reaches 360.
    /// </summary>
    private float sharedOrbitAngle;
    private int activeKonburstSnakeCount;

    public bool HasActiveSnakes => activeSnakes.Count > 0;
    public bool IsSnakeKonburstActive => activeKonburstSnakeCount > 0;

    /// <summary>
    /// Null arguments are ignored, so the serialized prefabs stay in place.
    /// </summary>
    public void Configure(GameObject snakePrefab, GameObject fullChargePrefab)
    {
        if (snakePrefab != null)
        {
            snakeBitPrefab = snakePrefab;
        }

        if (fullChargePrefab != null)
        {
            fullChargeBulletPrefab = fullChargePrefab;
        }
    }

    public void OnHalfChargeActivated(Transform player)
    {
        if (player == null || snakeBitPrefab == null)
        {
            return;
        }

        orbitCenter = player;
        float reusedPhase = 0f;
        // At the cap, the new snake takes over the removed snake's phase, so the spacing is
        // unchanged. Below the cap, phases are spread evenly after the add: with two snakes,
        // spacing is 180 and the phases become 0 and 180. A lone first snake keeps phase 0.
        bool hadToRemoveOldest = activeSnakes.Count >= maxOrbitalCount;
        if (hadToRemoveOldest)
        {
            reusedPhase = RemoveOldestSnake();
        }

        SpawnOrbitalSnake(reusedPhase);
        if (!hadToRemoveOldest && activeSnakes.Count > 1)
        {
            RedistributeOrbitalSlots();
        }

        // Places the new snake on its orbit at once; otherwise it would sit at the player's
        // position until the next LateUpdate.
        UpdateOrbitPositions();
    }

    public void BeginSnakeKonbursts(Transform player, bool flipY, float duration, GameObject konburstPrefab)
    {
        if (player == null || konburstPrefab == null || activeSnakes.Count == 0)
        {
            return;
        }

        orbitCenter = player;
        // Loops over a copy, so changes to activeSnakes made during the calls do not disturb the
        // iteration.
        List<KuchinawaSnakeBit> snapshot = new List<KuchinawaSnakeBit>(activeSnakes);
        for (int i = 0; i < snapshot.Count; i++)
        {
            KuchinawaSnakeBit snake = snapshot[i];
            if (snake == null)
            {
                continue;
            }

            snake.BeginKonburst(player, flipY, duration, konburstPrefab, konburstMoveDuration, OnSnakeKonburstFinished);
        }
    }

    internal void OnSnakeKonburstFinished()
    {
        // Clamped at zero, so an extra finish call cannot leave IsSnakeKonburstActive stuck false
        // on a later register.
        activeKonburstSnakeCount--;
        if (activeKonburstSnakeCount < 0)
        {
            activeKonburstSnakeCount = 0;
        }
    }

    public Vector3 GetOrbitWorldPosition(KuchinawaSnakeBit snake)
    {
        if (orbitCenter == null || snake == null)
        {
            // With no center, the snake's current position comes back, so callers leave it where
            // it is.
            return snake != null ? snake.transform.position : Vector3.zero;
        }

        // Example: shared angle 30 and phase 180 give 210 degrees. With radius 2 the offset is
        // about (-1.73, -1, 0), and the orbit lies in the XY plane.
        float angle = (sharedOrbitAngle + snake.PhaseOffsetDegrees) * Mathf.Deg2Rad;
        Vector3 offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * orbitRadius;
        return orbitCenter.position + offset;
    }

    public void FireSnakeBullets(bool flipY)
    {
        if (activeSnakes.Count == 0 || fullChargeBulletPrefab == null)
        {
            return;
        }

        List<KuchinawaSnakeBit> snapshot = new List<KuchinawaSnakeBit>(activeSnakes);
        PlayerShotManager playerShotManager = PlayerAccess.GetShotManager();
        // Fallback direction when no target is found: the player's normal shot direction, or
        // straight up or down by flipY when there is no shot manager.
        Vector3 baseDirection = playerShotManager != null
            ? KuchinawaTargetFinder.GetPlayerNormalShotDirection(playerShotManager)
            : (flipY ? Vector3.down : Vector3.up);

        foreach (KuchinawaSnakeBit snake in snapshot)
        {
            if (snake == null)
            {
                continue;
            }

            // Skips snakes that are in a konburst, have already fired, or are not yet ready.
            if (snake.IsKonburstActive || snake.HasFiredFullCharge)
            {
                continue;
            }

            if (!snake.IsReadyForFullChargeFire)
            {
                continue;
            }

            Transform launchTransform = snake.LaunchTransform;
            Vector3 spawnPosition = launchTransform.position;
            Vector3 fireDirection;
            // Aim comes from the snake's own lock first, then from the farthest target from the
            // player, then from baseDirection. A found target also sets useLockedAim, so the
            // bullet link keeps steering toward that point.
            bool useLockedAim = snake.TryGetLockAimPosition(out Vector3 aimPosition);
            if (useLockedAim)
            {
                fireDirection = (aimPosition - spawnPosition).normalized;
            }
            else if (KuchinawaTargetFinder.TryFindFarthestAimPositionFromPlayer(out Vector3 playerAimPosition))
            {
                aimPosition = playerAimPosition;
                useLockedAim = true;
                fireDirection = (playerAimPosition - spawnPosition).normalized;
            }
            else
            {
                fireDirection = baseDirection;
            }

            // An aim point on top of the spawn position gives a zero vector after normalization,
            // so it falls back to baseDirection.
            if (fireDirection.sqrMagnitude < 0.0001f)
            {
                fireDirection = baseDirection;
            }

            // Bullets treat local down as forward, matching the rotation used in
            // KuchinawaSnakeBitBulletLink.
            Quaternion bulletRotation = Quaternion.FromToRotation(Vector3.down, fireDirection);
            GameObject spawned = PlayerBulletPoolHelper.Spawn(
                fullChargeBulletPrefab,
                spawnPosition,
                bulletRotation,
                instance =>
                {
                    ConvertKuchinawaBullet bullet = instance.GetComponent<ConvertKuchinawaBullet>();
                    if (bullet != null)
                    {
                        bullet.SetFullPower(true);
                        bullet.SetFixedRotation(true);
                    }

                    SpriteRenderer spriteRenderer = instance.GetComponent<SpriteRenderer>();
                    if (spriteRenderer != null)
                    {
                        spriteRenderer.flipY = flipY;
                    }
                });

            if (spawned != null)
            {
                // The snake is linked only when the spawn produced an object; a null result leaves
                // the snake able to try again.
                snake.RegisterFiredBullet(spawned, launchTransform, bulletRotation, aimPosition, useLockedAim);
            }
        }
    }

    internal void RegisterKonburstSnake(KuchinawaSnakeBit snake)
    {
        if (snake == null)
        {
            return;
        }

        activeKonburstSnakeCount++;
    }

    private void LateUpdate()
    {
        if (activeSnakes.Count == 0 || orbitCenter == null)
        {
            return;
        }

        // Example: at 90 degrees per second and 60 frames per second, each frame adds 1.5 degrees.
        sharedOrbitAngle += orbitAngularSpeed * Time.deltaTime;
        if (sharedOrbitAngle >= 360f)
        {
            sharedOrbitAngle -= 360f;
        }

        UpdateOrbitPositions();
    }

    /// <summary>
    /// Returns the removed snake's phase, so the new snake can take its slot.
    /// </summary>
    private float RemoveOldestSnake()
    {
        if (activeSnakes.Count == 0)
        {
            return 0f;
        }

        int removeIndex = 0;
        // While any konburst runs, the first snake in a konburst is removed instead of index 0. If
        // none is found, index 0 is still used.
        if (IsSnakeKonburstActive)
        {
            for (int i = 0; i < activeSnakes.Count; i++)
            {
                KuchinawaSnakeBit candidate = activeSnakes[i];
                if (candidate != null && candidate.IsKonburstActive)
                {
                    removeIndex = i;
                    break;
                }
            }
        }

        KuchinawaSnakeBit oldest = activeSnakes[removeIndex];
        activeSnakes.RemoveAt(removeIndex);
        if (oldest != null)
        {
            // PrepareForForcedDestroy runs before Destroy, so the snake knows it is being removed
            // by the manager.
            oldest.PrepareForForcedDestroy();
            Destroy(oldest.gameObject);
        }

        return oldest != null ? oldest.PhaseOffsetDegrees : 0f;
    }

    private void SpawnOrbitalSnake(float phaseOffsetDegrees)
    {
        GameObject instance = Instantiate(snakeBitPrefab, orbitCenter.position, Quaternion.identity);
        KuchinawaSnakeBit snake = instance.GetComponent<KuchinawaSnakeBit>();
        // Adds the component when the prefab lacks it, so InitializeOrbital always has a target.
        if (snake == null)
        {
            snake = instance.AddComponent<KuchinawaSnakeBit>();
        }

        snake.InitializeOrbital(this, phaseOffsetDegrees);
        activeSnakes.Add(snake);
    }

    private void RedistributeOrbitalSlots()
    {
        int count = activeSnakes.Count;
        if (count <= 0)
        {
            return;
        }

        // Example: three snakes get phases 0, 120 and 240 in list order.
        float spacing = 360f / count;
        for (int i = 0; i < count; i++)
        {
            if (activeSnakes[i] != null)
            {
                activeSnakes[i].SetPhaseOffset(spacing * i);
            }
        }
    }

    private void UpdateOrbitPositions()
    {
        if (orbitCenter == null)
        {
            return;
        }

        // Walks backwards so RemoveAt on destroyed entries does not skip the next element.
        for (int i = activeSnakes.Count - 1; i >= 0; i--)
        {
            KuchinawaSnakeBit snake = activeSnakes[i];
            if (snake == null)
            {
                activeSnakes.RemoveAt(i);
                continue;
            }

            Vector3 targetPosition = GetOrbitWorldPosition(snake);
            // Snakes in a konburst are left alone until they report being ready to orbit, so the
            // manager does not fight their own movement.
            if (!snake.IsKonburstActive || snake.IsKonburstOrbitReady)
            {
                snake.transform.position = targetPosition;
            }
        }
    }

    public void Unregister(KuchinawaSnakeBit snake)
    {
        // Does nothing when the snake is not in the list.
        activeSnakes.Remove(snake);
    }

    public void ForceReset()
    {
        orbitCenter = null;
        sharedOrbitAngle = 0f;
        activeKonburstSnakeCount = 0;
        // Clears the center first, so LateUpdate stays idle until OnHalfChargeActivated sets one
        // again. Each tracked snake is destroyed before the list is emptied.
        for (int i = activeSnakes.Count - 1; i >= 0; i--)
        {
            if (activeSnakes[i] != null)
            {
                Destroy(activeSnakes[i].gameObject);
            }
        }

        activeSnakes.Clear();
    }
}
