using UnityEngine;

/// <summary>
/// 通常弾の攻撃力を取得する。
/// </summary>
/// <remarks>
/// 通常弾の攻撃力を増やしたい時は、
/// この式でやるより「PlayerInfoManager.cs」を見ると良いです。
/// </remarks>
public class PlayerAttack_NormalBullet : MonoBehaviour, IPlayerAttack
{
    /// <summary>通常弾の攻撃力を返します</summary>
    public float GetPower()
    {
        // Read at every hit, so a change in shot power applies to bullets already on screen. If no
        // shot manager is found, it returns 0.
        return PlayerAccess.GetShotManager()?.GetNormalShotPower() ?? 0f;
    }

    public PlayerAttackType GetAttackType() => PlayerAttackType.Normal;
    
    /// <summary>
    /// Repeat hits are never filtered, because the bullet is destroyed on its first hit.
    /// </summary>
    public bool CanDamage(GameObject target) => true;

    /// <summary>
    /// ヒットした際にオブジェクトを消滅させるかどうか
    /// </summary>
    /// <returns> true: 単発</returns>
    public bool ShouldDestroyOnHit() => true;
}
