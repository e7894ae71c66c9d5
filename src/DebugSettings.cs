/*
 * Holds global static flags for test play, such as the boss start phase, invincibility, skip mode
 * and admin unlock. They are reset to their defaults at SubsystemRegistration, which Unity runs
 * when Play mode starts and before the first scene loads, so values from a previous session in the
 * editor do not carry over. IsDebugActive is true in development builds and in the editor, or once
 * the admin unlock flag is set.
 */
using UnityEngine;

/// <summary>
/// テストプレイ用のパラメータを一箇所に制御：ゲームの開始地点、不死モードのオンオフ等
/// </summary>
public static class DebugSettings
{
    /// <summary>コマンド系テスト用の表示等を有効にするか</summary>
    public static bool IsDebugActive => IsAdminDebugUnlocked || Debug.isDebugBuild;

    /// <summary>
    /// Play モード開始時に呼ばれ、Static 変数を初期化します。
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStaticFields()
    {
        // ここに、リセットしたいStatic変数の初期値をすべて書く
        BossStartPhase = 1;
        // These assignments mirror the property initializers below. A new flag needs a reset line
        // here too, or it keeps its last value across sessions when statics are not reloaded.
        IsPlayerImmortal = false;
        IsBossWeakened = false;
        IsInfiniteKonBurst = false;
        IsInfiniteBomb = false;
        SelectedConvertShot = SHOT_TYPE.DOUJI;
        SkipModeSetting = SkipMode.None;
        SuppressNextBgm = false;
        // Clearing the unlock also turns IsDebugActive off again in non-debug builds.
        IsAdminDebugUnlocked = false;

        Debug.Log("[DebugSettings] PalyModeの実行でStatic変数がリセットされました！");
    }

    // ゲーム開始地点（ボス戦）
    public enum BossStartPhaseValue
    {
        /// <summary>ボス戦フェーズ1</summary>
        Phase1 = 1,
        /// <summary>ボス戦フェーズ2</summary>
        Phase2 = 2,
        /// <summary>ボス戦フェーズ3</summary>
        Phase3 = 3
    }

    // どこから開始するか
    public enum SkipMode
    {
        None = 0,
        SkipZako = 1,
        SkipZakoAndMidBoss = 2
    }

    /// <summary>ゲーム開始時のボスフェーズ </summary>
    public static int BossStartPhase { get; set; } = 1;

    /// <summary>プレイヤーが被弾または自弾死亡しないか</summary>
    public static bool IsPlayerImmortal { get; set; } = false;

    /// <summary>ボスを弱体化させるか</summary>
    public static bool IsBossWeakened { get; set; } = false;

    /// <summary>魂バースト発動中に魂が減らないか</summary>
    public static bool IsInfiniteKonBurst { get; set; } = false;

    /// <summary>ボムが無制限に使用できるか</summary>
    public static bool IsInfiniteBomb { get; set; } = false;

    /// <summary>改造時のショットタイプ</summary>
    public static SHOT_TYPE SelectedConvertShot { get; set; } = SHOT_TYPE.DOUJI;

    /// <summary>どこから開始か</summary>
    public static SkipMode SkipModeSetting { get; set; } = SkipMode.None;

    /// <summary>次のBGMを再生しないフラグ</summary>
    public static bool SuppressNextBgm { get; set; } = false;

    /// <summary>
    /// 権限昇格コードで昇格済みかを示すフラグ。
    /// 有効な場合は非デバッグビルドでも <see cref="IsDebugActive"/> が true になる。
    /// </summary>
    public static bool IsAdminDebugUnlocked { get; set; } = false;
}
