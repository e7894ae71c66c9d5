using UnityEngine;

/// <summary>
/// ステージ5のボス「ワダツミ」。体力を持ち、水龍の連鎖破壊による間接ダメージを受ける。
/// 水龍を生み出している間（スポナーが動いている間）は本体を狙わせない。
/// </summary>
public class BossWadatsumi : MonoBehaviour
{
    [Header("体力")]
    [SerializeField]
    [Tooltip("現在の体力")]
    private float hp = 1000f;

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
    /// 水龍の頭を倒したときなど、直接の攻撃以外で受けるダメージ（体力は0未満にならない）
    /// </summary>
    public void IndirectDamage(float damage)
    {
        if (hp <= 0f || damage <= 0f)
        {
            return;
        }

        hp = Mathf.Max(0f, hp - damage);
        Debug.Log($"ワダツミに間接ダメージ {damage}（残り体力 {hp}）");
    }
}
