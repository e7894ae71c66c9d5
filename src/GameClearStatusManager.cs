using UnityEngine;

/// <summary>
/// クリア状況（ギャラリー・ミュージック・激辛の解放、激辛クリア）を保持する。
/// 起動直後（BeforeSceneLoad）から参照されるため、シーンに置かず初回参照時に生成する。
/// </summary>
public class GameClearStatusManager
{
    private static GameClearStatusManager instance;

    public static GameClearStatusManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameClearStatusManager();
            }
            return instance;
        }
    }

    private bool isGalleryUnlocked;
    private bool isMusicUnlocked;
    private bool isHardModeUnlocked;
    private bool isHardModeCleared;

    public bool IsGalleryUnlocked() => isGalleryUnlocked;

    public bool IsMusicUnlocked() => isMusicUnlocked;

    public bool IsHardModeUnlocked() => isHardModeUnlocked;

    public bool IsHardModeCleared() => isHardModeCleared;

    /// <summary>
    /// 激辛モードのクリアを記録する（Determination のフルバージョンが解放される）。
    /// </summary>
    public void UnlockHardModeCleared()
    {
        isHardModeCleared = true;
    }

    /// <summary>
    /// 審査用ビルド向け：セーブデータに関係なく Gallery・Music・激辛を解放する（保存はしない）。
    /// </summary>
    public void ApplyReviewBuildMemoryUnlock()
    {
        isGalleryUnlocked = true;
        isMusicUnlocked = true;
        isHardModeUnlocked = true;
        Debug.Log("[GameClearStatusManager] 審査用ビルドのため Gallery・Music・激辛を解放しました。");
    }
}
