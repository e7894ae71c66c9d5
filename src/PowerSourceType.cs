/*
 * Chooses where attack power comes from; Tooltip sets each option's Inspector hover text.
 */
using UnityEngine;

public enum PowerSourceType
{
    [Tooltip("PlayerShotManagerから攻撃力を取得します")]
    PlayerShotManager,

    [Tooltip("このコンポーネントに設定された値を使用します")]
    Self
}
