/// <summary>
/// 場面ごとの BGM の ID（AudioClipCatalog の musicClips に対応、int のまま PlayBGM に渡せる）
/// </summary>
public static class SoundBGM
{
    /// <summary>ステージ1のボス戦（クラマ戦）</summary>
    public const int BGM_STAGE1_BOSS = BGM.Kurama_Boss_1;

    /// <summary>魂バート選択画面（SelectConvertTrialManager が流す曲）</summary>
    public const int BGM_SELECT = (int)MusicList.BGM_04;
}
