/*
 * ScriptableObject asset holding a list of StageData. Each StageData pairs an inspector name with
 * a list of EnemyData, one per enemy type that can appear in that stage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/Enemy Setting", fileName = ("EnemySetting"))]
public class EnemySetting : ScriptableObject
{
    [Header("ステージごとの設定")]
    [Tooltip("各ステージで出現する敵のプレハブを登録します。")]
    public List<StageData> allStageData;
}

// ステージ1つに対する部隊編成の設定

[Serializable]
public class StageData
{
    [Tooltip("管理用のステージ名です。インスペクター上での識別に使います。")]
    [CustomLabel("管理用ステージ名")]
    public string Name;

    [Tooltip("このステージで出現する敵の種類を登録します。")]
    public List<EnemyData> enemyDartaList;
}
