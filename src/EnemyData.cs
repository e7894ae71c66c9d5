/*
 * Serializable settings for one enemy type: its type ID, its prefab and its Hp, Attack and Money
 * numbers.
 */
using UnityEngine;
using System;
using static EnemyBase;

// 敵1体の設定
[Serializable]
public class EnemyData
{
    [Tooltip("敵の種類。このIDはエディタによって自動で割り当てられ、変更できません。")]
    [CustomLabel("敵の種類")]
    public EnemyBase.ENEMY_TYPE enemyType;

    [Tooltip("この敵タイプのプレハブ。")]
    [CustomLabel("この敵タイプのプレハブ")]
    public GameObject prefab;

    /// <summary>
    /// Hp is a float, while Attack and Money are whole numbers.
    /// </summary>
    public float Hp;
    public int Attack;
    public int Money;
}
