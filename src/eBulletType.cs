/// <summary>
/// クラマ戦で使う弾の種類（EnemyManager の弾プレハブリストの番号。<see cref="BULLET_TYPE"/> と同じ並び）
/// </summary>
public enum eBulletType : int
{
    /// <summary>
    /// Every member copies its number from BULLET_TYPE. Reordering BULLET_TYPE therefore changes
    /// these values too, and a cast between the two enums keeps the same member.
    /// </summary>
    NORMAL = (int)BULLET_TYPE.Snipe_Normal,                     // 狙い撃ちの通常弾
    BEAM_STAR = (int)BULLET_TYPE.Wildly_Long,                   // 扇状に撃つ長い弾（カラオケ十字架弾の元にもなる）
    CLAMA_499 = (int)BULLET_TYPE.Stage04_PenLightBullet_B,      // 曲がるペンライト弾（TurnBullet）
    CLAMA_PENLLIGHT_B = (int)BULLET_TYPE.Stage04_PenLightBullet_C,  // 投げるペンライト（ThrowRandomPenLight）
    CLAMA_PENLLIGHT_D = (int)BULLET_TYPE.Stage04_PenLightBullet_D,  // 狙い撃ちのペンライト（ThrowBeamPenLight）
    /// <summary>
    /// フェーズ3の音符弾7種（Kurama_Sound_Bullet01～07 の連番）
    /// </summary>
    CLAMA_P3_C = (int)BULLET_TYPE.Kurama_Sound_Bullet01,
    /// <summary>
    /// These members are consecutive only while Kurama_Sound_Bullet01 to 07 stay consecutive in
    /// BULLET_TYPE, since the values here simply copy theirs.
    /// </summary>
    CLAMA_P3_G = (int)BULLET_TYPE.Kurama_Sound_Bullet02,
    CLAMA_P3_S = (int)BULLET_TYPE.Kurama_Sound_Bullet03,
    CLAMA_P3_L = (int)BULLET_TYPE.Kurama_Sound_Bullet04,
    CLAMA_P3_Y = (int)BULLET_TYPE.Kurama_Sound_Bullet05,
    CLAMA_P3_N = (int)BULLET_TYPE.Kurama_Sound_Bullet06,
    CLAMA_P3_H = (int)BULLET_TYPE.Kurama_Sound_Bullet07,
    CLAMA_P3_RISETTER = (int)BULLET_TYPE.Kurama_Berserk_Bullet, // 狂気弾（KuramaPhase3Bullet）
}
