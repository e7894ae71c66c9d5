/// <summary>
/// 演出用 SE を鳴らすチャンネル（<see cref="AudioChannel"/> の値、int のまま PlaySFX に渡せる）
/// </summary>
public static class SFX
{
    /// <summary>手拍子（ステージ上の演出として敵 SE のチャンネルで鳴らす）</summary>
    public const int SE_Hand_Clap = (int)AudioChannel.SFX_ENEMY;

    /// <summary>楽曲の演出 SE（アルペジオなど。敵 SE のチャンネルで鳴らす）</summary>
    public const int SE_Track_Collection = (int)AudioChannel.SFX_ENEMY;
}
