/*
 * Serializable pairing of an enemy type with an integer weight for weighted random selection.
 */
using System;
using UnityEngine;

[Serializable]
public class RandomEnemyEntry
{
    [CustomLabel("敵の種類")]
    public EnemyBase.ENEMY_TYPE enemyType;

    [CustomLabel("出現の重み")]
    [Tooltip("値が大きいほど出現しやすくなります。デフォルトは1。")]
    public int weight = 1;
}
