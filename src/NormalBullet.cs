/*
 * Player bullet that moves by a set velocity each frame and registers with
 * OnScreenPlayerBulletRegistry while active, so the game-over path can clear every live bullet.
 * Hitting a DeadWall sends it back through ObjectPooler.ReturnOrDestroy using the prefab it was
 * spawned from.
 */
using UnityEngine;

/// <summary>
/// 自機の通常弾。設定された速度で直進し、画面外の壁（DeadWall）でプールへ戻る。
/// </summary>
public class NormalBullet : MonoBehaviour
{
    private Vector3 velocity;
    private GameObject poolPrefab;

    /// <summary>ハクメン魂バーストの分身が撃った弾か</summary>
    public bool IsFromClone { get; set; }

    private void OnEnable()
    {
        OnScreenPlayerBulletRegistry.Register(this);
    }

    private void OnDisable()
    {
        OnScreenPlayerBulletRegistry.Unregister(this);
    }

    public void SetPoolPrefab(GameObject prefab)
    {
        poolPrefab = prefab;
    }

    public void SetVelocity(Vector3 value)
    {
        velocity = value;
    }

    private void Update()
    {
        // Uses scaled deltaTime, so bullets stand still while timeScale is 0.
        transform.position += velocity * Time.deltaTime;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("DeadWall"))
        {
            ReturnToPoolOrDestroy();
        }
    }

    /// <summary>
    /// プールから出た弾はプールへ戻し、それ以外は破棄する
    /// </summary>
    public void ReturnToPoolOrDestroy()
    {
        // When no prefab was set, ReturnOrDestroy destroys the object instead of pooling it.
        ObjectPooler.ReturnOrDestroy(poolPrefab, gameObject);
    }
}
