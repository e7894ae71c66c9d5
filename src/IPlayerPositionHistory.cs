using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// プレイヤーの座標履歴を取得するインターフェース
/// </summary>
public interface IPlayerPositionHistory
{
    /// <summary>
    /// プレイヤーの座標履歴を取得
    /// </summary>
    /// <returns>座標履歴のリスト</returns>
    List<Vector3> GetPositionHistory();
}
