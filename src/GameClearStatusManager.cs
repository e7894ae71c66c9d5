/*
 * Keeps five clear and unlock flags in a lazily created singleton and stores them in a small
 * binary file. The first read of Instance creates the object and loads the file. The unlock
 * methods change only memory, so nothing is written until Save or Reset runs. Save and Load handle
 * the same five booleans in the same fixed order, and the two must stay in step.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// クリア状況（ノーマルクリア、ギャラリー・ミュージック・激辛の解放、激辛クリア）を保持し、セーブファイルに保存する。
/// 起動直後（BeforeSceneLoad）から参照されるため、シーンに置かず初回参照時に生成し、その時にセーブファイルを読み込む。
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
        // Like the other unlock methods, this only changes memory; call Save to keep it.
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
        // Sets the flags in memory only, but any later Save or call that saves will write them to
        // the file.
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
        // JustUnlockedFeatures is cleared as well but is never part of the file.
        JustUnlockedFeatures = false;
        Save();
    }

    /// <summary>
    /// 現在のクリア・解放状況をセーブファイルに書き込む。
    /// </summary>
    public void Save()
    {
        string path = SaveFilePath;
        // Creates the folder if it is missing so File.Create can open the path.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // File.Create replaces any existing file; BinaryWriter writes each bool as one byte, five
        // bytes in all.
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write(isGameCleared);
            writer.Write(isGalleryUnlocked);
            writer.Write(isMusicUnlocked);
            writer.Write(isHardModeUnlocked);
            writer.Write(isHardModeCleared);
        }
        Debug.Log($"[GameClearStatusManager] クリア状況を保存しました。（{path}）");
    }

    /// <summary>
    /// セーブファイルを読み込む。ファイルが無ければ未達成のままにする。
    /// </summary>
    private void Load()
    {
        string path = SaveFilePath;
        // With no file every flag keeps its default of false.
        if (!File.Exists(path))
        {
            return;
        }

        using (var reader = new BinaryReader(File.OpenRead(path)))
        {
            // Read in exactly the order Save writes them.
            isGameCleared = reader.ReadBoolean();
            isGalleryUnlocked = reader.ReadBoolean();
            isMusicUnlocked = reader.ReadBoolean();
            isHardModeUnlocked = reader.ReadBoolean();
            isHardModeCleared = reader.ReadBoolean();
        }
    }
}
