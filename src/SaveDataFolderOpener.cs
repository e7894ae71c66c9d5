/*
 * Opens the persistent data folder in the file explorer, first creating it if missing and deleting
 * player logs.
 */
using System.Diagnostics;
using System.IO;
using UnityEngine;

/// <summary>
/// 永続化データフォルダをエクスプローラーで開くユーティリティ
/// </summary>
public static class SaveDataFolderOpener
{
    public static void Open()
    {
        string path = Application.persistentDataPath;

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        PersistentDataPlayerLogCleaner.DeletePlayerLogs();

        // Converts slashes to the platform separator and quotes the path so spaces survive.
        string windowsPath = path.Replace('/', Path.DirectorySeparatorChar);
        Process.Start("explorer.exe", "\"" + windowsPath + "\"");
    }
}
