/*
 * Serializable description of one spawn in a wave. It sets a wait time, a fixed enemy or a random
 * pool, a movement pattern, a spawn position, a spawn method and a powerup drop. NaughtyAttributes
 * conditions decide which fields the inspector shows. IsDropTypeEnemy summarizes whether the event
 * involves an enemy type whose name ends in _ドロップ.
 */
using System.Collections.Generic;
using System.Linq; // LINQを使用するために必要
using NaughtyAttributes;
using UnityEngine;
using static EnemyBase;

[System.Serializable]
public class SpawnEvent
{
    public enum SpawnType
    {
        単体,
        編隊,//敵を固めている
        人形包囲陣,
        バースト
    }

    public enum FormationType
    {
        V字,
        単横陣,//横一列に並ぶ形
        単縦陣
    }

    public float waitTime;

    /// <summary>
    /// When true, IsDropTypeEnemy reads only the random list and ignores spawnType and enemyType.
    /// </summary>
    public bool isRandomEnemy;

    // 重み付けランダムの有効化フラグ
    public bool useWeightedRandom;

    // ランダム設定可な敵リスト
    public List<RandomEnemyEntry> ランダム設定可な敵リスト = new List<RandomEnemyEntry>();

    // バーストかつランダム設定可な敵リストが有効かどうかを判定
    public bool IsBurstAndHasRandomList => spawnType == SpawnType.バースト && ランダム設定可な敵リスト != null && ランダム設定可な敵リスト.Count > 0;

    // --- 移動パターン ---
    public ActionPatternData actionPattern;

    // --- 行動速度調整 ---
    [ShowIf("showTimeScaleSettings")]
    [HideIf("EC_IsFormationCircleJumpMove")]
    [Range(0.1f, 5.0f)]
    public float actionSpeedScale = 1f;

    // 行動パターンが「編隊部隊ジャンプ」の場合は非表示
    [HideIf("EC_IsFormationCircleJumpMove")]
    public bool showTimeScaleSettings;

    // --- 出現位置 ---
    public SpawnPositionData spawnPosition;

    // --- このイベントでドロップするパワーアップアイテム ---
    [HideIf("EC_IsFormationCircleJumpMove")]
    public ePowerupItems powerupItemToDrop; // 1つだけ設定するよう変更

    // --- 出現方法 ---
    [HideIf("EC_IsFormationCircleJumpMove")]
    public SpawnType spawnType;

    // 条件: NOT(行動が編隊部隊ジャンプ) AND bool("IsFormationSpawnType")
    [ShowIf(EConditionOperator.And, new string[] { "EC_IsNotFormationCircleJumpMove", "IsFormationSpawnType" })]
    public bool isDropFormation;

    public FormationType formationShape;

    /// <summary>
    /// The inspector keeps this between 3 and 5, and the default of 3 is the lower bound.
    /// </summary>
    [Range(3, 5)]
    public int formationCount = 3;
    // バースト設定
    public float burstDuration = 3f;
    public int burstCount = 100;
    public string specialMethodName;

    /// <summary>
    /// Defaults to 小鬼. IsDropTypeEnemy checks it only in its default branch: isRandomEnemy is false
    /// and spawnType is neither 編隊 nor バースト.
    /// </summary>
    public EnemyBase.ENEMY_TYPE enemyType = ENEMY_TYPE.小鬼;

    /// <summary>
    /// 選択されている敵が ..._ドロップ で終わるかどうかを返します。
    /// </summary>
    public bool IsDropTypeEnemy
    {
        get
        {
            // One matching entry is enough. If any entry's type name ends in _ドロップ, the result is
            // true.
            if (isRandomEnemy)
            {
                return ランダム設定可な敵リスト.Any(entry => entry.enemyType.ToString().EndsWith("_ドロップ"));
            }

            switch (spawnType)
            {
                case SpawnType.編隊:
                    // 編隊の場合は isDropFormation フラグの結果を採用
                    return isDropFormation;
                case SpawnType.バースト:
                    // バーストでランダムな敵リストが設定されている場合
                    if (IsBurstAndHasRandomList)
                    {
                        // This runs only when isRandomEnemy is false, so a burst still checks its
                        // random list without the random flag set.
                        return ランダム設定可な敵リスト.Any(entry => entry.enemyType.ToString().EndsWith("_ドロップ"));
                    }
                    return false; // ランダムリストがないバーストはドロップを持たない
                default:
                    // This covers 単体 and 人形包囲陣 spawns: an enemyType whose name ends in _ドロップ gives
                    // true, and any other name gives false.
                    return enemyType.ToString().EndsWith("_ドロップ");
            }
        }
    }

}
