/// <summary>
/// 新ショット取得（ConvertShotSelect）から次シーンまでの遷移。UI は ConvertShotSelectView に分離し、
/// PlayerInfoStateSync・PlayerInfoManager はここでだけ扱う。
/// </summary>
public static class ConvertShotSelectFlow
{
    /// UI の選択結果を PlayerInfoStateSync に反映する。
    public static void ApplySelectedShot(SHOT_TYPE selectedShot)
    {
        // Writes the choice into the runtime state from PlayerAccess; this does not change scenes,
        // which LoadNextSceneAfterSelection does separately.
        PlayerInfoStateSync.SetConvertShotType(PlayerAccess.GetRuntimeState(), selectedShot);
    }

    /// 現在の stageInfo から、フロー完了後に戻る先の GameScene 名を返す。
    public static string ResolveNextStageSceneName()
    {
        // Maps PlayerInfoManager.stageInfo to the scene to load next; Stage01 goes to the Intro
        // scene, not a Stage01 scene, while Stage03, for example, yields "Stage03".
        switch (PlayerInfoManager.stageInfo)
        {
            case PlayerInfoManager.StageInfo.Stage01:
                return nameof(GameScene.Intro);
            case PlayerInfoManager.StageInfo.Stage02:
                return nameof(GameScene.Stage02);
            case PlayerInfoManager.StageInfo.Stage03:
                return nameof(GameScene.Stage03);
            case PlayerInfoManager.StageInfo.Stage04:
                return nameof(GameScene.Stage04);
            case PlayerInfoManager.StageInfo.Stage05:
                return nameof(GameScene.Stage05);
            case PlayerInfoManager.StageInfo.Stage06:
                return nameof(GameScene.Stage06);
            // Any other stage value is logged as an error and falls back to the Title scene, so a
            // name is still returned.
            default:
                UnityEngine.Debug.LogError($"【エラー】想定外のステージ情報です: {PlayerInfoManager.stageInfo}");
                return nameof(GameScene.Title);
        }
    }

    /// stageInfo に基づき次シーンへ遷移する（従来の「次へ」ボタンと同等）。
    public static void LoadNextSceneAfterSelection()
    {
        // The shop-origin flag is cleared on the way out, so it is false once this flow has moved
        // on.
        if (GameManager.fromShopFlagForConvertSelect)
        {
            GameManager.fromShopFlagForConvertSelect = false;
        }

        // Music stops before the scene change; this is skipped when no SoundManager instance
        // exists.
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.Stop((int)AudioChannel.MUSIC);
        }

        string nextSceneName = ResolveNextStageSceneName();
        // Every shown case returns a nameof value, so this check passes for each of them.
        if (!string.IsNullOrEmpty(nextSceneName))
        {
            LoadingScene.Instance.LoadNextScene(nextSceneName);
        }
    }
}
