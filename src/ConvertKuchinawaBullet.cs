/*
 * A pooled player bullet waits one physics step after it spawns and then switches its collider on.
 * It then hits every enemy touching that collider once per tick, for maxHitsPerTarget ticks spaced
 * hitInterval apart, and releases itself to the pool after a short delay. The first damage that an
 * enemy accepts gets firstHitBonusMultiplier through the attached attack component, and later hits
 * use 1. While it is alive, FixedUpdate tweens the z rotation to follow the player's direction of
 * movement unless fixed rotation is set. The spawn and return hooks reset the hit counts, the
 * collider, the tweens and any snake-bit link.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

public class ConvertKuchinawaBullet : MonoBehaviour, IPoolablePlayerBullet
{
    private int gamestatus;
    private bool fullPower;
    [SerializeField, Tooltip("連続ヒットの間隔（秒）")]
    private float hitInterval = 0.2f;
    [SerializeField, Tooltip("同一敵への最大ヒット回数")]
    private int maxHitsPerTarget = 5;
    [SerializeField, Tooltip("1発目の威力ボーナス倍率（基礎威力に適用）")]
    private float firstHitBonusMultiplier = 1.5f;
    [SerializeField, Tooltip("最終ヒット後に弾を破棄するまでの余白（秒）")]
    private float destroyDelayAfterHits = 0.15f;
    /// <summary>
    /// Counts only the hits an enemy accepted; it is cleared on both spawn and return, so counts
    /// never carry over between uses.
    /// </summary>
    private readonly Dictionary<GameObject, int> hitCountByTarget = new Dictionary<GameObject, int>();
    [CustomLabel("順操作かどうか"), Tooltip("trueだと順操作になり移動した方向に回転する")]
    public bool fowardControl = true;
    private bool useFixedRotation = false;
    private Vector3 savedPosition;
    private Rigidbody2D rb;
    private Collider2D hitCollider;
    private PlayerAttack_ConvertBullet attack;
    private Coroutine hitCoroutine;
    public void OnSpawnedFromPool()
    {
        RemoveSnakeBitLink(false);
        // The full-power and fixed-rotation flags are cleared on return, not here: the spawner sets
        // them before activation, and this runs after it.
        hitCountByTarget.Clear();
        // The collider stays off until PeriodicHitRoutine turns it back on after its first fixed
        // step.
        if (hitCollider != null) hitCollider.enabled = false;
        if (rb == null) rb = GetComponent<Rigidbody2D>();
        if (hitCollider == null) hitCollider = GetComponent<Collider2D>();
        if (attack == null) attack = GetComponent<PlayerAttack_ConvertBullet>();

        if (rb != null) rb.interpolation = RigidbodyInterpolation2D.Interpolate;

        GameObject player = GameManager.Instance != null ? PlayerAccess.GetGameObject() : GameObject.FindWithTag("Player");
        // Seeds the movement reference so the first AdjustRotation measures player movement from
        // the spawn moment.
        savedPosition = player != null ? player.transform.position : Vector3.zero;
        
        SoundManager.Instance.PlaySFX(SfxCategory.Kuchinawa, 22);
        hitCoroutine = StartCoroutine(PeriodicHitRoutine());
    }

    public void OnReturnedToPool()
    {
        CleanupHitRoutine();
        hitCountByTarget.Clear();
        useFixedRotation = false;
        fullPower = false;
        DG.Tweening.ShortcutExtensions.DOKill(transform, false);
        DG.Tweening.DOTween.Kill(gameObject, false);
        if (hitCollider != null) hitCollider.enabled = true;
        // On return the link's owner is told the bullet was released, while on spawn a leftover
        // link is dropped silently.
        RemoveSnakeBitLink(true);
    }

    private void CleanupHitRoutine()
    {
        if (hitCoroutine != null)
        {
            StopCoroutine(hitCoroutine);
            hitCoroutine = null;
        }
    }

    private void RemoveSnakeBitLink(bool notifyOwner)
    {
        if (!TryGetComponent(out KuchinawaSnakeBitBulletLink snakeLink))
            return;

        if (notifyOwner)
            snakeLink.NotifyBulletReleased();

        Destroy(snakeLink);
    }

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        hitCollider = GetComponent<Collider2D>();
        attack = GetComponent<PlayerAttack_ConvertBullet>();
    }

    /// <summary>
    /// Shared by every instance; a tick sees at most 16 overlapping colliders, and any beyond that
    /// are not hit in that tick.
    /// </summary>
    private static readonly Collider2D[] OverlapResults = new Collider2D[16];

    private IEnumerator PeriodicHitRoutine()
    {
        yield return new WaitForFixedUpdate();
        if (hitCollider != null) hitCollider.enabled = true;
        // With the defaults there are 5 ticks and 4 waits of 0.2 s, so hits land at 0, 0.2, 0.4,
        // 0.6 and 0.8 s, and release follows 0.15 s after the last.
        for (int tick = 0; tick < maxHitsPerTarget; tick++)
        {
            ProcessPeriodicHitTick();
            if (tick < maxHitsPerTarget - 1)
                yield return new WaitForSeconds(hitInterval);
        }

        yield return new WaitForSeconds(destroyDelayAfterHits);
        PlayerBulletPoolHelper.Release(gameObject);
    }

    private void ProcessPeriodicHitTick()
    {
        if (attack == null || hitCollider == null) return;

        ContactFilter2D filter = new ContactFilter2D().NoFilter();
        int overlapCount = Physics2D.OverlapCollider(hitCollider, filter, OverlapResults);

        HashSet<GameObject> hitThisTick = new HashSet<GameObject>();

        for (int i = 0; i < overlapCount; i++)
        {
            EnemyBase enemy = OverlapResults[i].GetComponentInParent<EnemyBase>();
            if (enemy == null) continue;

            GameObject target = enemy.gameObject;
            // An enemy made of several colliders still takes at most one hit per tick.
            if (!hitThisTick.Add(target)) continue;

            int previousHits = hitCountByTarget.TryGetValue(target, out int value) ? value : 0;
            if (previousHits >= maxHitsPerTarget) continue;

            // With the default values, the first hit an enemy accepts uses 1.5x. If
            // TryApplyBulletDamage returns false, the count stays the same and the next tick tries
            // the bonus again.
            float multiplier = previousHits == 0 ? firstHitBonusMultiplier : 1f;
            attack.SetHitPowerMultiplier(multiplier);
            attack.ResetHit(target);

            bool consumed = enemy.TryApplyBulletDamage(hitCollider);
            if (consumed)
                hitCountByTarget[target] = previousHits + 1;

            // Restoring 1 after each enemy keeps the bonus from carrying over to the next enemy or
            // to other hits.
            attack.SetHitPowerMultiplier(1f);
        }
    }

    private void OnDestroy()
    {
        CleanupHitRoutine();
        DG.Tweening.ShortcutExtensions.DOKill(transform, false);
        DG.Tweening.DOTween.Kill(gameObject, false);
    }

    private void FixedUpdate()
    {
        if (useFixedRotation) return;

        gamestatus = GameManager.Instance != null ? GameManager.Instance.GetGameState() : 0;
        GameObject player = GameManager.Instance != null ? PlayerAccess.GetGameObject() : GameObject.FindWithTag("Player");
        if (player != null)
        {
            Vector3 playerPosition = player.transform.position;
            AdjustRotation(playerPosition);
        }
    }

    public void SetFullPower(bool b)
    {
        fullPower = b;
    }

    public bool GetFullPower(bool b)
    {
        return fullPower;
    }

    public void SetFixedRotation(bool enabled)
    {
        useFixedRotation = enabled;
    }

    private void AdjustRotation(Vector3 playerPosition)
    {
        float duration = 1.0f;
        float upOffsetDegree = 90f;

        // Movement is measured from the position recorded on the previous call. Under 0.01 units,
        // the running tween is killed, the current angle is kept and the reference is updated.
        Vector3 playerMoveVector = playerPosition - savedPosition;
        if (playerMoveVector.magnitude < 0.01f)
        {
            DG.Tweening.ShortcutExtensions.DOKill(transform, false);
            savedPosition = playerPosition;
            return;
        }

        // Moving up (0,1) gives 90 − 90 = 0. Moving right (1,0) gives −90, which forward control
        // negates to 90.
        float moveDegree = Mathf.Atan2(playerMoveVector.y, playerMoveVector.x) * Mathf.Rad2Deg - upOffsetDegree;
        float degree;
        if (fowardControl)
            degree = -moveDegree;
        else
            degree = moveDegree;
        // While the player keeps moving, a new one-second eased tween toward the latest angle
        // starts every fixed step.
        transform.DORotate(new Vector3(0, 0, degree), duration).SetEase(Ease.OutQuad).SetUpdate(UpdateType.Fixed);

        savedPosition = playerPosition;
    }
}
