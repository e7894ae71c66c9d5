/// <summary>
/// 場面ごとの BGM の ID（AudioClipCatalog の musicClips に対応、int のまま PlayBGM に渡せる）
/// </summary>
public static class SoundBGM
{
    /// <summary>魂バート弾選択画面（SelectConvertTrialManager が流す曲）</summary>
    public const int BGM_SELECT = (int)MusicList.BGM_04;
}
