/*
 * Fires two pooled bullets from the prefab at the shooter's position, the left one first and then
 * the right. Each is given the charge state, its side and the sprite's vertical flip.
 */
using UnityEngine;

public class TsukumoShotStrategy : IConvertShotStrategy
{
    private readonly GameObject _bulletPrefab;

    public TsukumoShotStrategy(GameObject bulletPrefab)
    {
        _bulletPrefab = bulletPrefab;
    }

    public void Execute(PlayerShotManager context, bool isFullCharge, bool flipY, bool isFocusShot = false, Vector3 focusFireDir = default)
    {
        SpawnTsukumoBullet(context, flipY, true, isFullCharge);
        SpawnTsukumoBullet(context, flipY, false, isFullCharge);
    }

    private void SpawnTsukumoBullet(PlayerShotManager context, bool flipY, bool isLeft, bool isFullCharge)
    {
        // The callback sets up the new instance, and any component it lacks is skipped without
        // error.
        PlayerBulletPoolHelper.Spawn(_bulletPrefab, context.transform.position, Quaternion.identity, (instance) =>
        {
            var bulletScript = instance.GetComponent<ConvertTsukumoBullet>();
            if (bulletScript != null)
            {
                bulletScript.SetFullPower(isFullCharge);
                bulletScript.SetIsL(isLeft);
            }

            var sprite = instance.GetComponent<SpriteRenderer>();
            if (sprite != null)
            {
                sprite.flipY = flipY;
            }

            if (!isFullCharge)
            {
                // Only partial charge shrinks the bullet; a full charge keeps the prefab scale,
                // which the bullet restores whenever it goes back to the pool.
                instance.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
            }
        });
    }
}
