/*
 * Boss that never moves. StartAction finishes at once, and the dragon spawner object supplies all
 * attacks. Its health falls through normal player hits or through IndirectDamage, and both go
 * through EnemyBase.Damage.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// ステージ5のボス「ワダツミ」。EnemySetting の体力を持ち、プレイヤーの攻撃と水龍の連鎖破壊による間接ダメージを受け、
/// 体力が0になると他の敵と同じように撃破される（水龍のスポナーも一緒に消える）。
/// 水龍を生み出している間（スポナーが動いている間）は本体を狙わせない。
/// </summary>
public class BossWadatsumi : EnemyBase
{
    [Header("水龍")]
    [SerializeField]
    [Tooltip("水龍を生み出すスポナー（DragonBulletTrain）のオブジェクト。アクティブな間は出現中とみなす")]
    private GameObject dragonSpawner;

    /// <summary>
    /// 水龍を生み出している最中か
    /// </summary>
    public bool IsSpawning()
    {
        return dragonSpawner != null && dragonSpawner.activeInHierarchy;
    }

    /// <summary>
    /// ワダツミ自身は動かず、攻撃は水龍のスポナーに任せる
    /// </summary>
    protected override UniTask StartAction()
    {
        return UniTask.CompletedTask;
    }

    /// <summary>
    /// 水龍の頭を倒したときなど、直接の攻撃以外で受けるダメージ（体力は0未満にならない）
    /// </summary>
    public void IndirectDamage(float damage)
    {
        if (IsDead() || damage <= 0f)
        {
            return;
        }

        Debug.Log($"ワダツミに間接ダメージ {damage}（残り体力 {Mathf.Max(0f, hp - damage)}）");
        // Called while no player attack is pending, so a kill from here never counts as a convert
        // kill.
        Damage(damage);
    }
}
