/// <summary>
/// Lists expression entries grouped by character name and numbered from zero in declaration order,
/// so Max equals thirty-two, the entry count; inserting a member mid-list shifts every later value
/// and anything stored by number.
/// </summary>
public enum FaceType
{
    CHIHIME_NORMAL,
    CHIHIME_EXCITE,
    CHIHIME_SURPRISED,
    CHIHIME_JITOME,
    DODOME_NORMAL,
    HONEG_NORMAL,
    HONEG_EXCITE,
    HONEG_CONFUSE,
    DOUJI_NORMAL,
    DOUJI_ANGRY,
    DOUJI_SURPRISED,
    TSUKUMO_NORMAL, 
    TSUKUMO_ANGRY,
    TSUKUMO_CLOSEEYE,
    TSUKUMO_SMILE,
    KUCHINAWA_NORMAL,
    KUCHINAWA_CLOSEEYE,
    KUCHINAWA_SHINE,
    KURAMA_NORMAL,
    KURAMA_ANGRY,
    KURAMA_SMILE,
    KURAMA_CRY,
    WADATSUMI_NORMAL,
    WADATSUMI_DARKSMILE,
    WADATSUMI_CLOSEEYES,
    WADATSUMI_SURPRISED,
    WADATSUMI_CRY,
    HAKUMEN_NORMAL,     // 白面通常
    HAKUMEN_SMILE,      // 白面笑顔
    HAKUMEN_CLOSEEYES,  // 白面目閉じ
    HAKUMEN_SUGOMI,     // 白面凄み
    HAKUMEN_SURRENDERED, // 白面降参
    Max
}
