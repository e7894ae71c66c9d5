/*
 * Supplies power and hit rules for a konburst attack, reading power from the bomb manager on every
 * call (0 when none is reachable). It registers with the on-screen bullet registry while enabled
 * and clears its per-target records on both enable and disable, so pooled reuse starts fresh.
 * CanDamage picks its rule from the player's current convert shot type, not from this component's
 * characterType. For Kuchinawa it allows repeated hits within a one-second window per target;
 * otherwise piercing attacks hit each target once.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

/// <summary>
/// 魂バースト攻撃の判定・ダメージ量を管理する
/// </summary>
/// <remarks>
/// 魂バースト用の弾につけることで、ダメージ計算ができます。
/// <para>注意: <br/>
/// このスクリプトを付けるだけでは「魂バースト攻撃」になりません。 <br/>
/// 「PlayerAttackCollider.cs」をつけることで、この攻撃の判定が使用できます。
/// </para>
/// </remarks>
public class PlayerAttack_Konburst : MonoBehaviour, IPlayerAttack
{
    [Tooltip("この魂バーストがどのキャラクターのものかを設定します。")]
    [SerializeField] private SHOT_TYPE characterType;

    [Header("クラマ魂バースト 専用設定")]
    [ShowIf(nameof(IsKuramaKonburst))] // characterTypeがKURAMAの時だけインスペクターに表示
    [Tooltip("ボスや中ボスに持続ダメージを与える際のダメージ倍率。0.2倍にしたい場合は0.2と入力します。")]
    [SerializeField] private float bossDamageMultiplier = 0.2f; // ボスへのダメージ倍率

    [Tooltip("この攻撃は一度ヒットしたら消滅しますか？\n爆発やレーザーなど、判定が持続する攻撃の場合はfalseにしてください。")]
    [SerializeField] private bool isSingleHit = false;

    private List<GameObject> damagedTargets;
    /// <summary>
    /// Per-target time of first hit, read by CanDamage only while the convert shot type is
    /// Kuchinawa.
    /// </summary>
    private Dictionary<GameObject, float> firstHitTimes; // クチナワ用：最初に当たった時間を記録

    private void Awake()
    {
        if (!isSingleHit && damagedTargets == null)
            damagedTargets = new List<GameObject>();
        
        if (firstHitTimes == null)
            firstHitTimes = new Dictionary<GameObject, float>();
    }

    private void OnEnable()
    {
        OnScreenPlayerBulletRegistry.Register(this);
        damagedTargets?.Clear(); // 再利用時にリストをリセット
        firstHitTimes.Clear();   // 再利用時にリセット
    }

    private void OnDisable()
    {
        OnScreenPlayerBulletRegistry.Unregister(this);
        damagedTargets?.Clear();
        firstHitTimes.Clear();
    }

    private bool IsKuramaKonburst() => characterType == SHOT_TYPE.KURAMA;

    /// <summary>攻撃力を返します</summary>
    public float GetPower()
    {
        return PlayerAccess.GetBombManager()?.GetKonburstShotPower() ?? 0f;
    }

    public PlayerAttackType GetAttackType() => PlayerAttackType.Konburst;

    public float GetPower(GameObject target)
    {
        float power = PlayerAccess.GetBombManager()?.GetKonburstShotPower() ?? 0f;
        // クラマ魂バーストで攻撃対象がボス・中ボスなら倍率を掛ける
        if (IsKuramaKonburst())
        {
            // Example: power 50 against a boss or mid-boss with multiplier 0.2 deals 10, while
            // other characters and ordinary enemies take the full 50.
            if (target.GetComponent<BossBase>() != null ||
                (target.GetComponent<EnemyBase>() != null && target.GetComponent<EnemyBase>().isMidBoss == EnemyBase.IS_MID_BOSS.Yes))
            {
                return power * bossDamageMultiplier;
            }
        }
        return power;
    }

    /// <summary>
    /// 攻撃の特性に応じたダメージを与えるかの判定
    /// </summary>
    public bool CanDamage(GameObject target)
    {
        var sharedState = PlayerAccess.GetRuntimeState();
        var convertType = PlayerInfoStateSync.GetConvertShotType(sharedState);
        if (convertType == SHOT_TYPE.KUCHINAWA)
        {
            // クチナワ魂バーストのみ、初回ヒットから1秒以内はダメージを与え続ける
            if (!firstHitTimes.ContainsKey(target))
            {
                firstHitTimes.Add(target, Time.time);
                return true;
            }
            // Example: a first hit at 3.0 s allows damage at 3.9 s but not at 4.0 s, and the
            // target then stays blocked until the dictionary is cleared on enable or disable.
            return (Time.time - firstHitTimes[target]) < 1f; // 1秒以内ならtrue
        }

        // 単発判定の場合は再ヒットチェックを行わない
        if (isSingleHit)
        {
            return true;
        }

        // 持続型は一度当たった敵にはこれ以上ダメージを与えない
        if (damagedTargets != null && damagedTargets.Contains(target))
        {
            return false;
        }
        // With isSingleHit false the list exists from Awake, so each target passes here once per
        // activation.
        damagedTargets?.Add(target);
        return true;
    }

    /// <summary>
    /// ヒットした際にオブジェクトを消滅させるかどうか
    /// </summary>
    /// <returns> true: 単発、設置型 /false: 持続型</returns>
    public bool ShouldDestroyOnHit() => isSingleHit;
}
