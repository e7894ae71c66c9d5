/*
 * Fires one pooled bullet at the shooter's position and configures it for charge level and
 * direction as it is spawned.
 */
using UnityEngine;

/// <summary>
/// ゲージ3（道路標識）発射戦略
/// </summary>
public class DoujiShotStrategy : IConvertShotStrategy
{
    private readonly GameObject _bulletPrefab;

    public DoujiShotStrategy(GameObject bulletPrefab)
    {
        _bulletPrefab = bulletPrefab;
    }

    /// <param name="flipY">上向き発射の場合 true</param>
    public void Execute(PlayerShotManager context, bool isFullCharge, bool flipY, bool isFocusShot = false, Vector3 focusFireDir = default)
    {
        PlayerBulletPoolHelper.Spawn(_bulletPrefab, context.transform.position, Quaternion.identity, instance =>
        {
            var bullet = instance.GetComponent<ConvertDoujiBullet>();
            if (bullet != null) bullet.SetFullPower(isFullCharge);
            
            // 発射方向に合わせて反転
            var sr = instance.GetComponent<SpriteRenderer>();
            // The sprite is flipped vertically for upward shots.
            if (sr != null) sr.flipY = flipY;

            // Only a partial charge shrinks the bullet, to half size on every axis.
            if (!isFullCharge) instance.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        });
    }
}
