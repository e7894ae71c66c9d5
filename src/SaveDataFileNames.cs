/// <summary>
/// セーブファイル名を一元管理するユーティリティクラス。
/// ゲーム内で永続化するファイル名をここに定義する。
/// </summary>
public static class SaveDataFileNames
{
    /// <summary>ゲームクリア状態セーブファイル名</summary>
    public const string GameClearStatus = "game_clear_status.sav";

    /// <summary>キーコンフィグ永続化ファイル名</summary>
    public const string KeyConfigOverrides = "key_config_overrides.sav";

    /// <summary>BGM設定永続化ファイル名</summary>
    public const string BgmConfig = "bgm_config.sav";

    /// <summary>SE設定永続化ファイル名</summary>
    public const string SfxConfig = "sfx_config.sav";

    // -------------------------------------------------------------------------
    // 旧 JSON 形式ファイル名
    // -------------------------------------------------------------------------

    /// <summary>旧ゲームクリア状態 JSON ファイル名</summary>
    public const string LegacyGameClearStatus = "game_clear_status.json";

    /// <summary>旧キーコンフィグ JSON ファイル名</summary>
    public const string LegacyKeyConfigOverrides = "key_config_overrides.json";

    /// <summary>旧BGM設定 JSON ファイル名</summary>
    public const string LegacyBgmConfig = "bgm_config.json";

    /// <summary>旧SE設定 JSON ファイル名</summary>
    public const string LegacySfxConfig = "sfx_config.json";
}
