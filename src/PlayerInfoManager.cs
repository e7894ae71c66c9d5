/// <summary>
/// プレイヤーの進行状況をシーンをまたいで保持する。
/// </summary>
public static class PlayerInfoManager
{
    // 新しい周回の初期値
    public const int DEFAULT_MAXHP = 6;
    public const int DEFAULT_BOMBNUM = 2;
    public const int DEFAULT_SHOT_LV = 1;     // eNormalShotLevel.Lv1
    public const int DEFAULT_SPEED_LV = 0;    // eSpeedLevel.Lv1
    public const bool DEFAULT_IS_SHIELD = false;

    // シーンをまたいで引き継ぐ自機の状態
    public static int g_MAXHP = DEFAULT_MAXHP;
    public static int g_CURRENTHP = DEFAULT_MAXHP;
    public static int g_KONNUM = 0;
    public static int g_BOMBNUM = DEFAULT_BOMBNUM;
    public static int g_SHOT_LV = DEFAULT_SHOT_LV;
    public static int g_SPEED_LV = DEFAULT_SPEED_LV;
    public static bool g_IS_SHIELD = DEFAULT_IS_SHIELD;
    public static SHOT_TYPE g_CONVERTSHOT = SHOT_TYPE.DOUJI;

    /// <summary>
    /// 自機の状態をまとめて書き込む
    /// </summary>
    public static void SetInfo(int maxHp, int currentHp, int konNum, int bombNum, int shotLv, int speedLv, bool isShield)
    {
        g_MAXHP = maxHp;
        g_CURRENTHP = currentHp;
        g_KONNUM = konNum;
        g_BOMBNUM = bombNum;
        g_SHOT_LV = shotLv;
        g_SPEED_LV = speedLv;
        g_IS_SHIELD = isShield;
    }

    /// <summary>ステージ（Max 以外の名前はシーン名と一致させる）</summary>
    public enum StageInfo
    {
        Stage01,
        Stage02,
        Stage03,
        Stage04,
        Stage05,
        Stage06,
        Max
    }
}
