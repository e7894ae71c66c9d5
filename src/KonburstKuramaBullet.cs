/*
 * Moves a pooled flame along a direction vector scaled by a speed that is set directly or tweened,
 * and can turn it to face that direction. Each spawn is reset in OnEnable, which also starts a
 * lifetime timer. Hitting a DeadWall or DeadWallBottom trigger, or running out of time, hands the
 * flame back through ReturnToPool. Because OnEnable zeroes both values, SetVelocity and SetSpeed
 * or AnimateSpeed must be called after spawning or the flame stays still.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

#nullable enable

// 倉符「魔抜-Alamode」においてプレイヤーから射出された炎を担当する
public class KonburstKuramaBullet : MonoBehaviour
{
    [SerializeField]
    private float lifetime = 5f;

    private Vector3 velocity;
    private float speed;
    private bool isAdjustedVelocity;
    private GameObject? poolPrefab;

    private void OnEnable()
    {
        // These values are reset on every activation because pooled objects keep old ones.
        // isAdjustedVelocity goes back to true, so a caller that turned it off must do so again
        // after each spawn.
        speed = 0f;
        velocity = Vector3.zero;
        isAdjustedVelocity = true;

        GetComponent<SpriteRenderer>().enabled = true;

        StartCoroutine(ReturnToPoolAfter(lifetime));
    }

    private void Update()
    {
        // velocity gives the direction and speed scales it, so velocity (0,1,0) with speed 4 moves
        // 4 units per second upward.
        transform.position += speed * velocity * Time.deltaTime;

        if (isAdjustedVelocity == true)
        {
            transform.up = velocity.normalized;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("DeadWall") || collision.CompareTag("DeadWallBottom"))
        {
            ReturnToPool();
        }
    }

    // DOTweenを使って移動速度を変化させる
    public void AnimateSpeed(float startSpeed, float finalSpeed, float duration)
    {
        // The getter always returns startSpeed, which DOTween reads as the start value. The tween
        // is tied to transform so that the DOKill in ReturnToPool stops it.
        DOTween.To(() => startSpeed,
                x => speed = x,
                finalSpeed, duration).SetTarget(transform);
    }

    public void SetPoolPrefab(GameObject? prefab)
    {
        poolPrefab = prefab;
    }

    public void ReturnToPool()
    {
        // Stops the lifetime timer so an early return, such as hitting a wall, is not followed by
        // a second one, and the speed tween so it does not go on writing into the reused bullet.
        StopAllCoroutines();
        transform.DOKill();

        // Without a pool key or a pooler, the flame is destroyed instead.
        if (poolPrefab != null && ObjectPooler.Instance != null)
        {
            ObjectPooler.Instance.ReturnToPool(poolPrefab, gameObject);
            return;
        }

        Destroy(gameObject);
    }

    private IEnumerator ReturnToPoolAfter(float delay)
    {
        yield return new WaitForSeconds(delay);

        ReturnToPool();
    }

    public void SetVelocity(Vector3 v)
    {
        velocity = v;

        // ベロシティが設定され、プールから出現するタイミングで画像を表示する
        if (velocity != Vector3.zero)
        {
            transform.up = velocity.normalized;
        }

        SpriteRenderer? spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = true;
        }
    }

    public Vector3 GetVelocity()
    {
        return velocity;
    }

    public void SetSpeed(float s)
    {
        speed = s;
    }

    public float GetSpeed()
    {
        return speed;
    }

    public void SetIsAdjustedVelocity(bool b)
    {
        isAdjustedVelocity = b;
    }
}
