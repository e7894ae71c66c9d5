/*
 * Answers feature questions from the BuildVariantConfig handed once to Initialize. Before that
 * call every query returns its closed default: null, false, or the regular scene name.
 * BuildVariantBootstrap is expected to call Initialize at startup, before the queries are used.
 */
using UnityEngine;

/// <summary>
/// 適用中のビルド種別（製品版 / 体験版 / 審査用）に応じて機能の可否を答える窓口。
/// 起動時に <see cref="BuildVariantBootstrap"/> から初期化される。
/// </summary>
public static class GameFeatureGate
{
    private const string SelectConvertSceneName = "SelectConvert";
    private const string SelectConvertTrialSceneName = "SelectConvertTrial";

    /// <summary>適用中のビルド種別設定（初期化前は null）</summary>
    private static BuildVariantConfig currentConfig;

    /// <summary>
    /// 起動時にビルド種別設定を反映する。
    /// </summary>
    public static void Initialize(BuildVariantConfig config)
    {
        currentConfig = config;
        Debug.Log($"[GameFeatureGate] ビルド種別 {config.VariantType} を適用しました。（最終ステージ: {config.MaxPlayableStage}）");
    }

    /// <summary>Splash で入力する管理コマンド（初期化前は null）</summary>
    public static string GetAdminDebugCode()
    {
        return currentConfig != null ? currentConfig.AdminDebugCode : null;
    }

    /// <summary>管理コマンドの入力を受け付けるか（コードが設定されているときのみ）</summary>
    public static bool IsAdminDebugCommandAllowed()
    {
        // A code that is empty or only whitespace counts as unset, so the command stays off.
        return !string.IsNullOrWhiteSpace(GetAdminDebugCode());
    }

    /// <summary>指定した魂バースト弾を選択できるか（初期化前は false）</summary>
    public static bool IsConvertShotAllowed(SHOT_TYPE shotType)
    {
        return currentConfig != null && currentConfig.IsConvertShotAllowed(shotType);
    }

    /// <summary>ビルドで遊べる最後のステージか（初期化前は false）</summary>
    public static bool IsLastPlayableStage(PlayerInfoManager.StageInfo stage)
    {
        // Exact match only: a stage before MaxPlayableStage is never reported as the last one.
        return currentConfig != null && currentConfig.MaxPlayableStage == stage;
    }

    /// <summary>魂バースト弾選択シーン名（体験版は専用シーン）</summary>
    public static string GetSelectConvertSceneName()
    {
        // Only the Trial variant gets the trial scene; every other variant, and an uninitialized
        // gate, gets the regular one.
        if (currentConfig != null && currentConfig.VariantType == BuildVariantType.Trial)
        {
            return SelectConvertTrialSceneName;
        }

        return SelectConvertSceneName;
    }
}
