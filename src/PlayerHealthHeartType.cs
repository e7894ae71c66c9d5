/// <summary>
/// プレイヤーヘルスUI: 盾と耐久のハートスロットに何を表示するか
/// </summary>
public enum PlayerHealthHeartType
{
    /// <summary>耐久: 半分</summary>
    Half,
    /// <summary>耐久: 満タン</summary>
    Full,
    /// <summary>盾: なし</summary>
    ShieldNone,
    /// <summary>盾: 半分</summary>
    ShieldHalf,
    /// <summary>盾: 満タン</summary>
    ShieldFull,
    /// <summary>
    /// Max is 5, the number of heart kinds; keep it last.
    /// </summary>
    Max
}
