/*
 * Supplies power and hit rules for a convert bullet. On each enable it resets its hit lists and
 * multiplier and registers with the on-screen bullet registry. It then takes its power from the
 * shot manager or from its own selfPower. Unless it carries a Kuchinawa bullet component, it asks
 * every overlapping EnemyBase to take initial damage. Piercing bullets (isSingleHit false)
 * remember damaged targets, so CanDamage passes once per target until ResetHit removes it, and
 * gauge awards are limited to one per target except for Kuchinawa bullets.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

/// <summary>
/// 魂バート弾の攻撃力を取得する
/// </summary>
public class PlayerAttack_ConvertBullet : MonoBehaviour, IPlayerAttack
{
    /// <summary>クチナワ魂バート弾かどうか（判定用）</summary>
    private bool IsKuchinawaBullet() => characterType == SHOT_TYPE.KUCHINAWA;

    [Tooltip("この魂バート弾がどのキャラクターのものかを設定します。")]
    [SerializeField] private SHOT_TYPE characterType;

    [Tooltip("攻撃力の取得元を選択します")]
    [SerializeField] private PowerSourceType powerSource;

    [Tooltip("PowerSourceTypeがSelfの場合の攻撃力")]
    [SerializeField] private float selfPower = 10f;

    [Tooltip("この攻撃は一度ヒットしたら消滅しますか？\n爆発やレーザーなど、判定が持続する攻撃の場合はfalseにしてください。")]
    [SerializeField] private bool isSingleHit = true;

    [Header("クチナワ魂バート弾 専用設定")]
    [ShowIf(nameof(IsKuchinawaBullet))]
    [Tooltip("ボスや中ボスに持続ダメージを与える際のダメージ倍率。1/10にしたい場合は0.1と入力します。")]
    [SerializeField] private float bossDamageMultiplier = 0.1f; // ボスへのダメージ倍率

    // BulletMoversのSetHitPowerMultiplierから設定される一時的な倍率
    private float _hitPowerMultiplier = 1f;

    /// <summary>
    /// Set in OnEnable or overwritten later through SetPower, and returned unscaled by GetPower().
    /// </summary>
    private float _power;

    private List<GameObject> damagedTargets;
    private List<GameObject> gaugeAwardedTargets;
    /// <summary>OverlapCollider 用。NoFilter と同等の設定。</summary>
    private static readonly ContactFilter2D OverlapContactFilter = CreateOverlapContactFilter();
    /// <summary>
    /// Static buffer shared by all instances; OverlapCollider writes at most 16 results into it, so
    /// further overlaps at spawn are not examined.
    /// </summary>
    private static readonly Collider2D[] OverlapBuffer = new Collider2D[16];
    private Collider2D selfCollider;

    /// <summary>Convert 専用のスポーン重複チェックを完全にスキップするかどうか</summary>
    private bool skipSpawnOverlapCheck;

    public void SetHitPowerMultiplier(float multiplier) => _hitPowerMultiplier = multiplier;

    private void Awake() {
        // Single-hit bullets need no hit list, since CanDamage returns true for them before
        // touching it.
        if (!isSingleHit && damagedTargets == null)
            damagedTargets = new List<GameObject>();

        if (gaugeAwardedTargets == null)
            gaugeAwardedTargets = new List<GameObject>();

            // Cached here because OnEnable runs after Awake and reads both this collider and the
            // skip flag.
            selfCollider = GetComponent<Collider2D>();

            // クチナワ・半クチナワ魂バート弾はスポーン時の重複チェックを行わない
            skipSpawnOverlapCheck =
                GetComponent<ConvertKuchinawaBullet>() != null ||
                GetComponent<ConvertKuchinawaBullet_Half>() != null;
        }

    private static ContactFilter2D CreateOverlapContactFilter()
    {
        ContactFilter2D filter = default;
        // NoFilter turns off layer, depth and normal-angle filtering and includes triggers, so
        // every overlapping collider is returned.
        filter.NoFilter();
        return filter;
    }

    private void OnEnable()
    {
        OnScreenPlayerBulletRegistry.Register(this);

        if (!isSingleHit)
        {
            if (damagedTargets == null)
            {
                damagedTargets = new List<GameObject>();
            }
            else
            {
                damagedTargets.Clear();
            }
        }
        gaugeAwardedTargets.Clear();
        _hitPowerMultiplier = 1f; // 再利用時に倍率をリセット

        // --- 攻撃力取得ロジック ---
        switch (powerSource)
        {
            // With no shot manager the power falls back to 0; a source value not listed here
            // leaves _power as it was.
            case PowerSourceType.PlayerShotManager:
                _power = PlayerAccess.GetShotManager()?.GetConvertShotPower() ?? 0f;
                break;
            case PowerSourceType.Self:
                _power = selfPower;
                break;
        }
        // -------------------------

        // Convert 専用：生成時に敵と重なっていれば初期ダメージを与える
        if (skipSpawnOverlapCheck)
        {
            return; // クチナワ・半クチナワは対象外
        }
        
        if (selfCollider == null)
        {
            return;
        }

        // Each overlapping collider that has an EnemyBase gets TriggerInitialDamage with this
        // bullet's collider; colliders without one are ignored.
        int overlapCount = Physics2D.OverlapCollider(selfCollider, OverlapContactFilter, OverlapBuffer);
        for (int i = 0; i < overlapCount; i++)
        {
            var overlappedCollider = OverlapBuffer[i];
            
            if (overlappedCollider == null)
            {
                continue;
            }
            
            if (overlappedCollider.TryGetComponent<EnemyBase>(out var enemy))
            {
                enemy.TriggerInitialDamage(selfCollider);
            }
        }
    }

    private void OnDisable()
    {
        OnScreenPlayerBulletRegistry.Unregister(this);
        damagedTargets?.Clear();
        gaugeAwardedTargets?.Clear();
        _hitPowerMultiplier = 1f; // 解放時もリセット
    }

    /// <summary>攻撃力を返します</summary>
    public float GetPower() => _power;

    public void SetPower(float power) => _power = power;

    /// <summary>ターゲットに応じて攻撃力を返します</summary>
    public float GetPower(GameObject target)
    {
        // クチナワの魂バート弾はターゲットを判別する必要あり
        if (IsKuchinawaBullet())
        {
            // BulletMoversのSetHitPowerMultiplierで設定された補正を適用
            float finalPower = _power * _hitPowerMultiplier;
            
            // Example: _power 20 with a hit multiplier of 1.5 gives 30, and against a boss with
            // bossDamageMultiplier 0.1 the hit deals 3. Mid-boss status is read from
            // EnemyBase.isMidBoss.
            if (target.GetComponent<BossBase>() != null ||
                (target.GetComponent<EnemyBase>() != null &&
                 target.GetComponent<EnemyBase>().isMidBoss == EnemyBase.IS_MID_BOSS.Yes) ||
                target.GetComponent<DragonBulletHealth>() != null)
            {
                return finalPower * bossDamageMultiplier;
            }
            return finalPower;
        }
        else
        {
            // ソウル、クラマ、クシナダの場合は変更なしでリターンで良い
            return _power;
        }
    }

    public PlayerAttackType GetAttackType() => PlayerAttackType.Convert;

    public bool CanDamage(GameObject target)
    {
        // 単発ヒット（貫通無し）の場合は、再ヒットチェックをスキップしてそのまま処理をさせる
        if (isSingleHit)
        {
            return true;
        }

        // ダメージを与えられるかのチェック
        if (damagedTargets == null)
        {
            // Creates the list when it does not exist yet, so the lookup below never meets null.
            damagedTargets = new List<GameObject>();
        }

        // A target hit once stays blocked until ResetHit removes it or the bullet is disabled.
        if (damagedTargets.Contains(target))
        {
            return false; // すでに攻撃済みなのでfalseを返し、PlayerAttackCollider側にダメージ処理が終了したことを伝える
        }

        if (!damagedTargets.Contains(target)) damagedTargets.Add(target);
        return true;
    }
    
    /// <summary>
    /// ヒットした際にオブジェクトを消滅させるかどうか
    /// </summary>
    public bool ShouldDestroyOnHit() => isSingleHit;

    /// <summary>
    /// 親から再ヒットチェックをリセット
    /// </summary>
    public void ResetHit(GameObject target)
    {
        // Single-hit bullets have no list, so there is nothing to reset.
        if (damagedTargets == null) return;
        damagedTargets.Remove(target);
    }

    /// <summary>魂バースト加算は対象ごとに最大1回（継続的に当たり続ける弾による連続加算の防止）</summary>
    public bool CanAwardGauge(GameObject target)
    {
        // Kuchinawa bullets skip the once-per-target record and may award gauge on every call.
        if (IsKuchinawaBullet()) return true;
        if (gaugeAwardedTargets.Contains(target)) return false;
        gaugeAwardedTargets.Add(target);
        return true;
    }
}
