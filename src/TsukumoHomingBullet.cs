/*
 * Keeps an Inspector-set damage value, 1 by default, for other code to read but never change.
 */
using UnityEngine;

/// <summary>
/// ツクモ戦の追尾弾。プレイヤーに当たったときのダメージ（威力）を持つ。
/// </summary>
public class TsukumoHomingBullet : MonoBehaviour
{
    [Header("弾の設定")]
    [SerializeField]
    [Tooltip("プレイヤーに与えるダメージ")]
    private int power = 1;

    /// <summary>
    /// 弾の威力（プレイヤーへのダメージ）を返す
    /// </summary>
    public int GetPower()
    {
        return power;
    }
}
