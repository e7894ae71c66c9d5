/// <summary>
/// プレイヤー攻撃の種類（Normal / Convert / Konburst / Bomb）
/// </summary>
public enum PlayerAttackType
{
    /// <summary>
    /// Normal is 0, so it is the default for an unset attack type.
    /// </summary>
    Normal,
    Convert,
    Konburst,
    Bomb
}
