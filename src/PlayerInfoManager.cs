/// <summary>
/// プレイヤーの進行状況をシーンをまたいで保持する。
/// </summary>
public static class PlayerInfoManager
{
    // 新しい周回の初期値
    public const int DEFAULT_MAXHP = 6;
    /// <summary>
    /// ResetInfo writes these DEFAULT_ values back, and the g_ fields below start from the same
    /// values, so a freshly started game matches one that was just reset.
    /// </summary>
    public const int DEFAULT_BOMBNUM = 2;
    public const int DEFAULT_SHOT_LV = 1;     // eNormalShotLevel.Lv1
    public const int DEFAULT_SPEED_LV = 0;    // eSpeedLevel.Lv1
    public const bool DEFAULT_IS_SHIELD = false;

    // シーンをまたいで引き継ぐ自機の状態
    public static int g_MAXHP = DEFAULT_MAXHP;
    /// <summary>
    /// Starts equal to the max value, so a new run begins at full health.
    /// </summary>
    public static int g_CURRENTHP = DEFAULT_MAXHP;
    public static int g_KONNUM = 0;
    public static int g_BOMBNUM = DEFAULT_BOMBNUM;
    public static int g_SHOT_LV = DEFAULT_SHOT_LV;
    public static int g_SPEED_LV = DEFAULT_SPEED_LV;
    public static bool g_IS_SHIELD = DEFAULT_IS_SHIELD;
    /// <summary>
    /// SetInfo does not touch this field; only ResetInfo sets it back to DOUJI.
    /// </summary>
    public static SHOT_TYPE g_CONVERTSHOT = SHOT_TYPE.DOUJI;

    // 周回の進行（ステージ・難易度・コンティニュー残数・テストモード）
    public const int DEFAULT_CONTINUE_COUNT = 3;
    /// <summary>
    /// ResetInfoStage sets this back to Stage01, and ResetInfo calls ResetInfoStage.
    /// </summary>
    public static StageInfo stageInfo = StageInfo.Stage01;
    public static GameMode g_gameMode = GameMode.Normal;
    /// <summary>
    /// ResetInfo restores this count, but ResetInfoStage does not.
    /// </summary>
    public static int g_continueCount = DEFAULT_CONTINUE_COUNT;
    /// <summary>
    /// None of the reset methods change this flag or g_gameMode, so both carry over into a new run.
    /// </summary>
    public static bool isTestModeActive = false;

    /// <summary>難易度が変わったときに通知する</summary>
    public static event System.Action<GameMode> OnDifficultyChanged;

    /// <summary>
    /// 自機の状態をまとめて書き込む
    /// </summary>
    public static void SetInfo(int maxHp, int currentHp, int konNum, int bombNum, int shotLv, int speedLv, bool isShield)
    {
        // Values are stored as given, with no range check.
        g_MAXHP = maxHp;
        g_CURRENTHP = currentHp;
        g_KONNUM = konNum;
        g_BOMBNUM = bombNum;
        g_SHOT_LV = shotLv;
        g_SPEED_LV = speedLv;
        g_IS_SHIELD = isShield;
    }

    /// <summary>
    /// 難易度を変更して通知する
    /// </summary>
    public static void SetGameMode(GameMode mode)
    {
        // The field is set before the event fires, so a handler that reads g_gameMode sees the new
        // mode. The event fires even when the mode is unchanged.
        g_gameMode = mode;
        OnDifficultyChanged?.Invoke(mode);
    }

    /// <summary>
    /// 周回をはじめからにする（自機の状態・妖術・コンティニュー残数・ステージ）
    /// </summary>
    public static void ResetInfo()
    {
        // Current HP is given DEFAULT_MAXHP, so the player starts at full health.
        SetInfo(DEFAULT_MAXHP, DEFAULT_MAXHP, 0, DEFAULT_BOMBNUM, DEFAULT_SHOT_LV, DEFAULT_SPEED_LV, DEFAULT_IS_SHIELD);
        g_CONVERTSHOT = SHOT_TYPE.DOUJI;
        g_continueCount = DEFAULT_CONTINUE_COUNT;
        ResetInfoStage();
    }

    /// <summary>
    /// ステージの進行を最初のステージに戻す
    /// </summary>
    public static void ResetInfoStage()
    {
        stageInfo = StageInfo.Stage01;
    }

    /// <summary>難易度</summary>
    public enum GameMode
    {
        /// <summary>
        /// Easy, Normal and Hard take the default values 0, 1 and 2.
        /// </summary>
        Easy,
        Normal,
        Hard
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
        /// <summary>
        /// Max takes the value 6, one past Stage06.
        /// </summary>
        Max
    }
}
