/// <summary>
/// BGM の ID（AudioClipCatalog の musicClips に対応）
/// </summary>
public enum MusicList : int
{
    /// <summary>
    /// CLIP_MAX is the BGM count (26); keep it last.
    /// </summary>
    CLIP_MAX = 26
}
