/// <summary>
/// 名前で指定する SE の番号（int のまま PlaySFX に渡せる）
/// </summary>
public static class SFXName
{
    /// <summary>単発の SE を鳴らすチャンネル（泡・龍の演出。敵弾と同じチャンネル）</summary>
    public const int SFXOnePart = (int)AudioChannel.ENEMY_SHOT;

    /// <summary>クチナワの蛇ビット出現音（AudioClipCatalog 上の SFX ID）</summary>
    public const int se_kuchinawa_snake_bit_ready = 25;
}
