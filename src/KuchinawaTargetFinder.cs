/*
 * Static target search over live enemies from EnemyManager and active dragon bullets from
 * ActiveDragonBulletRegistry. The farthest-target search keeps only on-screen candidates and
 * prefers lockable ones, falling back to any candidate. The nearest searches ignore the screen and
 * prefer damageable targets over the rest. Both kinds of search share one filtering pipeline
 * (ForEachSearchable*) and keep running best values through ref parameters. The file also works
 * out the player's position and normal shot direction when no target is available.
 */
using System.Collections.Generic;
using UnityEngine;

public static class KuchinawaTargetFinder
{
    /// <summary>
    /// Reused by every dragon bullet scan to avoid allocating. Only the first count entries written
    /// by the registry are read.
    /// </summary>
    private static readonly List<DragonBulletHealth> dragonBulletScratch = new List<DragonBulletHealth>(32);

    public static bool TryFindFarthestLockTarget(Vector3 from, out KuchinawaLockTarget lockTarget)
    {
        lockTarget = default;
        bool foundLockable = false;
        bool foundAny = false;
        // Starting at -1 means the first candidate wins even at distance 0.
        float farthestLockableSqrDistance = -1f;
        float farthestAnySqrDistance = -1f;
        KuchinawaLockTarget farthestLockable = default;
        KuchinawaLockTarget farthestAny = default;

        // Enemies are scanned before dragon bullets. Because the comparisons are strict, an enemy
        // keeps a tie in distance.
        ForEachSearchableEnemy(enemy =>
        {
            if (!IsWorldPositionOnScreen(enemy.transform.position))
            {
                return;
            }

            KuchinawaLockTarget candidate = new KuchinawaLockTarget
            {
                Transform = enemy.transform,
                Enemy = enemy,
                DragonBullet = null
            };

            // For enemies, lockable means IsConvertLockCandidate is true.
            ConsiderFarthestCandidate(candidate, enemy.IsConvertLockCandidate(), from,
                ref foundLockable, ref foundAny,
                ref farthestLockableSqrDistance, ref farthestAnySqrDistance,
                ref farthestLockable, ref farthestAny);
        });

        ForEachSearchableDragonBullet(dragonBullet =>
        {
            if (!IsWorldPositionOnScreen(dragonBullet.transform.position))
            {
                return;
            }

            KuchinawaLockTarget candidate = new KuchinawaLockTarget
            {
                Transform = dragonBullet.transform,
                Enemy = null,
                DragonBullet = dragonBullet
            };

            ConsiderFarthestCandidate(candidate, IsLockableDragonBullet(dragonBullet), from,
                ref foundLockable, ref foundAny,
                ref farthestLockableSqrDistance, ref farthestAnySqrDistance,
                ref farthestLockable, ref farthestAny);
        });

        // Lockable candidates win even when nearer. Example: a lockable enemy at distance 3 beats
        // a non-lockable one at distance 8.
        if (foundLockable)
        {
            lockTarget = farthestLockable;
            return true;
        }

        if (foundAny)
        {
            lockTarget = farthestAny;
            return true;
        }

        return false;
    }

    public static bool TryFindFarthestLockTargetFromPlayer(out KuchinawaLockTarget lockTarget)
    {
        return TryFindFarthestLockTarget(ResolvePlayerPosition(), out lockTarget);
    }

    public static bool TryFindFarthestAimPositionFromPlayer(out Vector3 aimPosition)
    {
        if (TryFindFarthestLockTargetFromPlayer(out KuchinawaLockTarget lockTarget))
        {
            aimPosition = lockTarget.AimPosition;
            return true;
        }

        aimPosition = default;
        return false;
    }

    /// <summary>
    /// A target is valid only when it has a target and one of these holds: an enemy that is still
    /// alive, active and a lock candidate, or a dragon bullet that is still lockable. Its aim
    /// position must also be on screen. A target with neither an enemy nor a dragon bullet fails.
    /// </summary>
    public static bool IsLockTargetValid(KuchinawaLockTarget target)
    {
        if (!target.HasTarget)
        {
            return false;
        }

        if (target.Enemy != null)
        {
            if (!IsSearchableEnemy(target.Enemy))
            {
                return false;
            }

            if (!target.Enemy.IsConvertLockCandidate())
            {
                return false;
            }
        }
        else if (target.DragonBullet != null)
        {
            if (!IsLockableDragonBullet(target.DragonBullet))
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        return IsWorldPositionOnScreen(target.AimPosition);
    }

    public static bool IsWorldPositionOnScreen(Vector3 worldPosition, float viewportMargin = 0f)
    {
        // Without a main camera, every position counts as on screen.
        if (Camera.main == null)
        {
            return true;
        }

        // Viewport x and y run from 0 to 1 across the view, and z > 0 means in front of the
        // camera. A margin of 0.1 accepts -0.1 to 1.1 on both axes.
        Vector3 viewportPos = Camera.main.WorldToViewportPoint(worldPosition);
        return viewportPos.z > 0f
            && viewportPos.x >= -viewportMargin
            && viewportPos.x <= 1f + viewportMargin
            && viewportPos.y >= -viewportMargin
            && viewportPos.y <= 1f + viewportMargin;
    }

    /// <summary>
    /// No screen check here. Candidates that cannot currently take a lock are marked invincible and
    /// used only when nothing hittable exists.
    /// </summary>
    public static bool TryFindNearestAimPosition(Vector3 from, out Vector3 aimPosition)
    {
        bool foundHittable = false;
        bool foundAny = false;
        // Starting at float.MaxValue means any real distance replaces it.
        float nearestHittableSqrDistance = float.MaxValue;
        float nearestAnySqrDistance = float.MaxValue;
        Vector3 nearestHittablePosition = default;
        Vector3 nearestAnyPosition = default;

        ForEachSearchableEnemy(enemy =>
        {
            bool isInvincible = !enemy.IsConvertLockCandidate();
            ConsiderCandidate(enemy.transform.position, isInvincible, from,
                ref foundHittable, ref foundAny,
                ref nearestHittableSqrDistance, ref nearestAnySqrDistance,
                ref nearestHittablePosition, ref nearestAnyPosition);
        });

        ForEachSearchableDragonBullet(dragonBullet =>
        {
            bool isInvincible = !IsLockableDragonBullet(dragonBullet);
            ConsiderCandidate(dragonBullet.transform.position, isInvincible, from,
                ref foundHittable, ref foundAny,
                ref nearestHittableSqrDistance, ref nearestAnySqrDistance,
                ref nearestHittablePosition, ref nearestAnyPosition);
        });

        if (foundHittable)
        {
            aimPosition = nearestHittablePosition;
            return true;
        }

        if (foundAny)
        {
            aimPosition = nearestAnyPosition;
            return true;
        }

        aimPosition = default;
        return false;
    }

    /// <summary>
    /// Returns the nearest lock-candidate enemy if there is one, else the nearest enemy of any
    /// kind, else null.
    /// </summary>
    public static EnemyBase FindNearestEnemy(Vector3 from)
    {
        EnemyBase nearestHittable = null;
        float nearestHittableSqrDistance = float.MaxValue;
        EnemyBase nearestAny = null;
        float nearestAnySqrDistance = float.MaxValue;

        ForEachSearchableEnemy(enemy =>
        {
            float sqrDistance = (enemy.transform.position - from).sqrMagnitude;
            if (sqrDistance < nearestAnySqrDistance)
            {
                nearestAnySqrDistance = sqrDistance;
                nearestAny = enemy;
            }

            if (enemy.IsConvertLockCandidate() && sqrDistance < nearestHittableSqrDistance)
            {
                nearestHittableSqrDistance = sqrDistance;
                nearestHittable = enemy;
            }
        });

        return nearestHittable != null ? nearestHittable : nearestAny;
    }

    private static void ForEachSearchableEnemy(System.Action<EnemyBase> action)
    {
        if (EnemyManager.Instance == null || action == null)
        {
            return;
        }

        // Skips null and inactive objects, objects without EnemyBase, and enemies at zero HP.
        List<GameObject> enemyObjects = EnemyManager.Instance.GetEnemyObjectList();
        if (enemyObjects == null)
        {
            return;
        }

        for (int i = 0; i < enemyObjects.Count; i++)
        {
            GameObject enemyObject = enemyObjects[i];
            if (enemyObject == null || !enemyObject.activeInHierarchy)
            {
                continue;
            }

            if (!enemyObject.TryGetComponent<EnemyBase>(out var enemy))
            {
                continue;
            }

            if (!IsSearchableEnemy(enemy))
            {
                continue;
            }

            action(enemy);
        }
    }

    private static void ForEachSearchableDragonBullet(System.Action<DragonBulletHealth> action)
    {
        if (action == null)
        {
            return;
        }

        // The registry fills the scratch list and returns how many entries are valid.
        int count = ActiveDragonBulletRegistry.CopyActiveDragonBullets(dragonBulletScratch);
        for (int i = 0; i < count; i++)
        {
            DragonBulletHealth dragonBullet = dragonBulletScratch[i];
            if (!IsSearchableDragonBullet(dragonBullet))
            {
                continue;
            }

            action(dragonBullet);
        }
    }

    private static void ConsiderFarthestCandidate(
        KuchinawaLockTarget candidate,
        bool isLockable,
        Vector3 from,
        ref bool foundLockable,
        ref bool foundAny,
        ref float farthestLockableSqrDistance,
        ref float farthestAnySqrDistance,
        ref KuchinawaLockTarget farthestLockable,
        ref KuchinawaLockTarget farthestAny)
    {
        // Squared distances keep the same ordering as real distances without a square root.
        float sqrDistance = (candidate.AimPosition - from).sqrMagnitude;
        if (sqrDistance > farthestAnySqrDistance)
        {
            farthestAnySqrDistance = sqrDistance;
            farthestAny = candidate;
            foundAny = true;
        }

        if (isLockable && sqrDistance > farthestLockableSqrDistance)
        {
            farthestLockableSqrDistance = sqrDistance;
            farthestLockable = candidate;
            foundLockable = true;
        }
    }

    private static void ConsiderCandidate(
        Vector3 position,
        bool isInvincible,
        Vector3 from,
        ref bool foundHittable,
        ref bool foundAny,
        ref float nearestHittableSqrDistance,
        ref float nearestAnySqrDistance,
        ref Vector3 nearestHittablePosition,
        ref Vector3 nearestAnyPosition)
    {
        float sqrDistance = (position - from).sqrMagnitude;
        if (sqrDistance < nearestAnySqrDistance)
        {
            nearestAnySqrDistance = sqrDistance;
            nearestAnyPosition = position;
            foundAny = true;
        }

        if (!isInvincible && sqrDistance < nearestHittableSqrDistance)
        {
            nearestHittableSqrDistance = sqrDistance;
            nearestHittablePosition = position;
            foundHittable = true;
        }
    }

    private static bool IsAliveEnemy(EnemyBase enemy)
    {
        // An enemy counts as alive only when its HP is above zero.
        return enemy != null && enemy.GetHp() > 0f;
    }

    private static bool IsSearchableEnemy(EnemyBase enemy)
    {
        return IsAliveEnemy(enemy) && enemy.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Searchable requires an object active in the hierarchy. The lockable and aimable checks below
    /// do not test that.
    /// </summary>
    private static bool IsSearchableDragonBullet(DragonBulletHealth dragonBullet)
    {
        return dragonBullet != null
            && dragonBullet.gameObject.activeInHierarchy
            && !dragonBullet.IsDead()
            && dragonBullet.GetHp() > 0f;
    }

    /// <summary>
    /// Lockable adds one rule to aimable: the bullet must not be in super mode.
    /// </summary>
    private static bool IsLockableDragonBullet(DragonBulletHealth dragonBullet)
    {
        return IsAimableDragonBullet(dragonBullet) && !dragonBullet.GetSuperMode();
    }

    private static bool IsAimableDragonBullet(DragonBulletHealth dragonBullet)
    {
        return dragonBullet != null
            && !dragonBullet.IsDead()
            && dragonBullet.GetHp() > 0f
            && dragonBullet.GetCanTakeDamage();
    }

    /// <summary>
    /// Uses the normalized reverse velocity when it is nonzero. Otherwise it points down in the
    /// GameMain state and up in any other state, and a null manager gives down.
    /// </summary>
    public static Vector3 GetPlayerNormalShotDirection(PlayerShotManager shotManager)
    {
        if (shotManager == null)
        {
            return Vector3.down;
        }

        Vector3 reverseVelocity = shotManager.GetReverseVelocity(shotManager.GameStatus);
        if (reverseVelocity.sqrMagnitude < 0.0001f)
        {
            return shotManager.GameStatus != (int)GameManager.GameState.GameMain ? Vector3.up : Vector3.down;
        }

        return reverseVelocity.normalized;
    }

    /// <summary>
    /// Uses the shot manager's position first, then the player object, then the world origin.
    /// </summary>
    private static Vector3 ResolvePlayerPosition()
    {
        if (PlayerAccess.GetShotManager() != null)
        {
            return PlayerAccess.GetShotManager().transform.position;
        }

        GameObject playerObject = GameManager.Instance != null ? PlayerAccess.GetGameObject() : null;
        return playerObject != null ? playerObject.transform.position : Vector3.zero;
    }
}
