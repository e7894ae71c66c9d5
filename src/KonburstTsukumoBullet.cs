using UnityEngine;

/// <summary>
/// ツクモの魂バーストで自機の左右に出る人形。L と R の2体で1組になり、R は絵を左右反転して L と向かい合わせにする。
/// 位置は BombKonburstOrchestrator が動かす。魂バーストが終わった（PlayerBombManager.OnBombEnd）ところでプールへ戻る。
/// </summary>
public class KonburstTsukumoBullet : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void OnEnable()
    {
        // The orchestrator never releases the dolls itself, so the burst's end event is what
        // removes them. Subscribing only while active means a pooled doll ignores later bombs.
        PlayerBombManager.OnBombEnd += ReturnToPoolOnBombEnd;
    }

    private void OnDisable()
    {
        PlayerBombManager.OnBombEnd -= ReturnToPoolOnBombEnd;
    }

    /// <summary>
    /// L（自機の左に出る人形）か R か。R はプレハブの絵を左右反転する
    /// </summary>
    public void SetIsL(bool isL)
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        if (spriteRenderer != null)
        {
            spriteRenderer.flipX = !isL;
        }
    }

    private void ReturnToPoolOnBombEnd()
    {
        // The spread tween may still be running if the burst ends early; the pool return kills
        // tweens on the transform. A doll made without the pool is destroyed instead.
        PlayerBulletPoolHelper.Release(gameObject);
    }
}
