/// <summary>
/// 演出から直接指定する BGM の ID（<see cref="MusicList"/> の値、int のまま PlayBGM に渡せる）
/// </summary>
public static class BGM
{
    /// <summary>クラマ戦（Timeline と同期して流す曲）</summary>
    public const int Kurama_Boss_1 = (int)MusicList.BGM_12;
}
