using System;
using System.IO;
using UnityEngine;

/// <summary>
/// クリア状況（ノーマルクリア、ギャラリー・ミュージック・激辛の解放、激辛クリア）を保持し、セーブファイルに保存する。
/// 起動直後（BeforeSceneLoad）から参照されるため、シーンに置かず初回参照時に生成し、その時にセーブファイルを読み込む。
/// </summary>
public class GameClearStatusManager
{
    /// <summary>セーブファイルの形式番号（先頭に書く）</summary>
    private const int SaveFormatVersion = 1;

    private static GameClearStatusManager instance;

    public static GameClearStatusManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameClearStatusManager();
                instance.Load();
            }
            return instance;
        }
    }

    /// <summary>
    /// Play モード開始時にインスタンスを破棄し、次の参照でセーブファイルから読み直す。
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStaticFields()
    {
        instance = null;
    }

    private bool isGameCleared;
    private bool isGalleryUnlocked;
    private bool isMusicUnlocked;
    private bool isHardModeUnlocked;
    private bool isHardModeCleared;

    /// <summary>
    /// 直前に新しく解放された要素があるか（Conclusion シーンで解放通知を出す）。保存はしない。
    /// </summary>
    public bool JustUnlockedFeatures { get; set; }

    /// <summary>セーブファイルの場所（persistentDataPath 直下）</summary>
    private static string SaveFilePath => Path.Combine(Application.persistentDataPath, SaveDataFileNames.GameClearStatus);

    public bool IsGameCleared() => isGameCleared;

    public bool IsGalleryUnlocked() => isGalleryUnlocked;

    public bool IsMusicUnlocked() => isMusicUnlocked;

    public bool IsHardModeUnlocked() => isHardModeUnlocked;

    public bool IsHardModeCleared() => isHardModeCleared;

    /// <summary>
    /// ノーマルモードのクリアを記録する。
    /// </summary>
    public void UnlockGameClear()
    {
        isGameCleared = true;
    }

    /// <summary>
    /// ギャラリーを解放する。
    /// </summary>
    public void UnlockGallery()
    {
        isGalleryUnlocked = true;
    }

    /// <summary>
    /// ミュージックを解放する。
    /// </summary>
    public void UnlockMusic()
    {
        isMusicUnlocked = true;
    }

    /// <summary>
    /// 激辛モードを解放する。
    /// </summary>
    public void UnlockHardMode()
    {
        isHardModeUnlocked = true;
    }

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

    /// <summary>
    /// クリア・解放状況をすべて未達成に戻し、その状態を保存する。
    /// </summary>
    public void Reset()
    {
        isGameCleared = false;
        isGalleryUnlocked = false;
        isMusicUnlocked = false;
        isHardModeUnlocked = false;
        isHardModeCleared = false;
        JustUnlockedFeatures = false;
        Save();
    }

    /// <summary>
    /// 現在のクリア・解放状況をセーブファイルに書き込む。
    /// 書きかけのファイルが残らないよう、一時ファイルに書いてから置き換える。
    /// </summary>
    public void Save()
    {
        string path = SaveFilePath;
        string tempPath = path + ".tmp";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new BinaryWriter(File.Create(tempPath)))
            {
                writer.Write(SaveFormatVersion);
                writer.Write(isGameCleared);
                writer.Write(isGalleryUnlocked);
                writer.Write(isMusicUnlocked);
                writer.Write(isHardModeUnlocked);
                writer.Write(isHardModeCleared);
            }
            File.Move(tempPath, path, true);
            Debug.Log($"[GameClearStatusManager] クリア状況を保存しました。（{path}）");
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            Debug.LogError($"[GameClearStatusManager] クリア状況を保存できませんでした。: {e.Message}");
        }
    }

    /// <summary>
    /// セーブファイルを読み込む。ファイルが無ければ未達成のまま、読めなければ警告を出して未達成のままにする。
    /// </summary>
    private void Load()
    {
        string path = SaveFilePath;
        if (!File.Exists(path))
        {
            return;
        }

        try
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                int version = reader.ReadInt32();
                if (version != SaveFormatVersion)
                {
                    Debug.LogWarning($"[GameClearStatusManager] 未対応のセーブ形式です（{version}）。クリア状況は未達成として扱います。");
                    return;
                }

                bool gameCleared = reader.ReadBoolean();
                bool galleryUnlocked = reader.ReadBoolean();
                bool musicUnlocked = reader.ReadBoolean();
                bool hardModeUnlocked = reader.ReadBoolean();
                bool hardModeCleared = reader.ReadBoolean();

                // 全項目を読めた時だけ反映する（途中で壊れていたら何も変えない）
                isGameCleared = gameCleared;
                isGalleryUnlocked = galleryUnlocked;
                isMusicUnlocked = musicUnlocked;
                isHardModeUnlocked = hardModeUnlocked;
                isHardModeCleared = hardModeCleared;
            }
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            Debug.LogWarning($"[GameClearStatusManager] セーブファイルを読み込めませんでした。クリア状況は未達成として扱います。: {e.Message}");
        }
    }
}
