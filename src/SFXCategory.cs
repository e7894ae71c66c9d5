/// <summary>
/// SE の種類ごとの再生チャンネル（<see cref="AudioChannel"/> の値、int のまま PlaySFX に渡せる）
/// </summary>
public static class SFXCategory
{
    /// <summary>クチナワの妖術（蛇ビット）。妖術ショットと同じチャンネル</summary>
    public const int Kuchinawa = (int)AudioChannel.SFX_CONVERT_SHOT;
}
