/*
 * Deletes the player log files from Application.persistentDataPath one at a time. It skips files
 * that do not exist and logs a warning instead of throwing when a file cannot be removed.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// 永続化データフォルダに書き出されるプレイヤーログ（Player.log / Player-prev.log）を削除するユーティリティ。
/// フォルダを開いたときにセーブデータだけが見えるようにする。
/// </summary>
public static class PersistentDataPlayerLogCleaner
{
    /// <summary>削除するプレイヤーログのファイル名</summary>
    private static readonly string[] PlayerLogFileNames = { "Player.log", "Player-prev.log" };

    public static void DeletePlayerLogs()
    {
        foreach (string fileName in PlayerLogFileNames)
        {
            // Only these fixed names directly under the persistent data folder are touched.
            string path = Path.Combine(Application.persistentDataPath, fileName);
            if (!File.Exists(path))
            {
                continue;
            }

            // Only IO and access errors are caught; any other exception propagates to the caller
            // and stops the loop.
            try
            {
                File.Delete(path);
                Debug.Log($"[PersistentDataPlayerLogCleaner] {fileName} を削除しました。");
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // 実行中のプレイヤーが書き込み中のログは消せないことがある
                Debug.LogWarning($"[PersistentDataPlayerLogCleaner] {fileName} を削除できませんでした。: {e.Message}");
            }
        }
    }
}
