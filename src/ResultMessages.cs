/*
 * Asset holding one result-screen message per stage in list order, edited as multi-line text in
 * the inspector.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

/// <summary>
/// リザルトシーンで表示する骨Gのメッセージを管理するScriptableObjectです。
/// </summary>
[CreateAssetMenu(fileName = "ResultMessages", menuName = "ScriptableObjects/ResultMessages", order = 1)]
public class ResultMessages : ScriptableObject
{
    [InfoBox("※全角で1行25文字まで入ります。")]
    [TextArea(3, 10)]
    [Tooltip("ステージごとの骨Gのメッセージ。Stage01, 02...の順に設定します。")]
    public List<string> messages;
}
