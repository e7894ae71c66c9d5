/*
 * Serializable spawn-location settings. positionType selects a fixed coordinate, a spawner ID or a
 * random spawner, and NaughtyAttributes shows only the matching input. An offset and an optional
 * random range are labelled as adjustments to that base point.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using static EnemyBase;

#region 敵の出現位置設定クラス (Enemy Spawn Position Settings Class)
[Serializable]
public class SpawnPositionData
{
    public enum PositionType
    {
        座標を指定,
        スポナーIDを指定,
        ランダムなスポナーから出現
    }

    [CustomLabel("出現位置の指定方法")]
    public PositionType positionType;

    // IsSpawnerIdType プロパティ
    bool IsSpawnerIdType => positionType == PositionType.スポナーIDを指定;

    // --- 座標を直接指定する場合 ---
    [AllowNesting, ShowIf("positionType", PositionType.座標を指定), CustomLabel("出現させるX, Y座標。")]
    public Vector2 position = new Vector2(0f, -6.5f);

    // --- スポナーIDを指定する場合 ---
    [AllowNesting, ShowIf("positionType", PositionType.スポナーIDを指定)]
    [Tooltip("基準スポナーのID (0-11)")]
    [CustomLabel("ID")]
    public int spawnerId = 5;

    // IDを複数指定するリスト (主にバーストで使用  --行動パターンのスポナーID設定から読まれるようになったー)
    [HideInInspector, AllowNesting, CustomLabel("スポナーIDリスト (バースト用)")]
    public List<int> spawnerIds = new List<int>();

    /// <summary>
    /// It has no ShowIf condition, so it stays visible for every position type.
    /// </summary>
    [CustomLabel("基準位置からの調整値")]
    public Vector2 offset = Vector2.zero;

    // --- ランダムに出現させる場合 ---
    [CustomLabel("ランダムな範囲にするか")]
    public bool isRandom;

    /// <summary>
    /// It is visible only while isRandom is checked, and both axes default to zero.
    /// </summary>
    [AllowNesting, ShowIf("isRandom"), CustomLabel("基準からのランダムの最大範囲。")]
    public Vector2 randomRange = Vector2.zero;
}
#endregion
