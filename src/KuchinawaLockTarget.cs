/*
 * Value type for a snake-bit lock-on target: a Transform plus the enemy or dragon-bullet segment
 * it belongs to.
 */
using UnityEngine;

/// <summary>
/// クチナワのスネークビットがロックオンする対象（敵または水龍弾の体節）。
/// </summary>
public struct KuchinawaLockTarget
{
    public Transform Transform { get; set; }

    public EnemyBase Enemy { get; set; }

    public DragonBulletHealth DragonBullet { get; set; }

    /// <summary>対象が破棄されていないか</summary>
    public bool HasTarget => Transform != null;

    /// <summary>狙う位置（対象の現在位置）</summary>
    public Vector3 AimPosition => Transform != null ? Transform.position : Vector3.zero;

    /// <summary>対象を外す</summary>
    public void Clear()
    {
        // Clearing Transform is what makes HasTarget false, and AimPosition then falls back to the
        // origin.
        Transform = null;
        Enemy = null;
        DragonBullet = null;
    }
}
