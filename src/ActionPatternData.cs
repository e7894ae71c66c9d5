/*
 * Serializable choice of an enemy movement type plus two target points. NaughtyAttributes ShowIf
 * shows each point in the inspector only when moveType matches its own type.
 */
using System;
using NaughtyAttributes;
using static EnemyBase;
using UnityEngine;

// この設定は敵の移動パターンを定義します。エディタでの利便性向上のため、動的にフィールドの表示・非表示を切り替えます。
[System.Serializable]
public class ActionPatternData
{
    /// <summary>
    /// Defaults to 反対側へ直進, so a new entry starts with both target fields hidden.
    /// </summary>
    [CustomLabel("行動タイプ")]
    public MOVE_TYPE moveType = MOVE_TYPE.反対側へ直進;

    // 指定地点へ突撃する場合にのみ、目標座標の入力欄を表示します。
    [AllowNesting]
    [CustomLabel("突撃する目標座標"), ShowIf("moveType", EnemyBase.MOVE_TYPE.指定地点へ突撃)]
    public Vector2 targetPosition;

    // テスト用の行動タイプの場合にのみ、目標座標の入力欄を表示します。
    [AllowNesting]
    [CustomLabel("テスト用目標座標"), ShowIf("moveType", EnemyBase.MOVE_TYPE.テスト用)]
    public Vector2 testTargetPosition;

}
