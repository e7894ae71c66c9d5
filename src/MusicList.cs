/// <summary>
/// BGM の ID（AudioClipCatalog の musicClips に対応）
/// 名前は <see cref="SoundManager.PlayBGM(string, bool)"/> の曲名指定にも使う。
/// </summary>
public enum MusicList : int
{
    BGM_00 = 0,
    BGM_01,
    BGM_02,
    BGM_03,
    BGM_04,
    BGM_05,
    BGM_06,
    BGM_07,
    BGM_08,
    BGM_09,
    BGM_10,
    BGM_11,
    BGM_12,
    BGM_13,
    BGM_14,
    BGM_15,
    BGM_16,
    BGM_17,
    BGM_18,
    BGM_19,
    BGM_20,
    BGM_21,
    BGM_22,
    BGM_23,
    BGM_24,
    BGM_25,
    /// <summary>
    /// BGM の数（26）。常に最後に置く
    /// </summary>
    CLIP_MAX
}
