/// <summary>
/// SE の ID（AudioClipCatalog の sfxClips に対応）
/// </summary>
public enum SFXList : int
{
    /// <summary>
    /// CLIP_MAX is the SE count (123); keep it last.
    /// </summary>
    CLIP_MAX = 123
}
