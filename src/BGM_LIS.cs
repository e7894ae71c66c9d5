/// <summary>
/// ハクメン戦の BGM（<see cref="MusicList"/> の値、int にキャストして CrossFadeBGM に渡す）
/// </summary>
public enum BGM_LIS : int
{
    COLLABO = (int)MusicList.BGM_14,     // フェーズ1：クチナワとの共闘
    HAKUMEN = (int)MusicList.BGM_15,     // フェーズ2：ハクメン単独
    FINAL = (int)MusicList.BGM_16,       // フェーズ3：耐久戦
}
