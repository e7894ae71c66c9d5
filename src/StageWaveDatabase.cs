/*
 * ScriptableObject asset holding one WaveData list for each of six stages and a separate list for
 * test mode. Each list appears under its own inspector header.
 */
using UnityEngine;
using System.Collections.Generic; // Listを使うために必要です

// この行がメニューに項目を追加します
[CreateAssetMenu(fileName = "StageWaveDatabase", menuName = "Chihime/Stage Wave Database", order = 1)]
public class StageWaveDatabase : ScriptableObject
{
    [Header("ステージ1")]
    public List<WaveData> stage1Waves;

    [Header("ステージ2")]
    public List<WaveData> stage2Waves;

    [Header("ステージ3")]
    public List<WaveData> stage3Waves;

    [Header("ステージ4")]
    public List<WaveData> stage4Waves;

    [Header("ステージ5")]
    public List<WaveData> stage5Waves;

    [Header("ステージ6")]
    public List<WaveData> stage6Waves;

    [Header("テストモード")]
    public List<WaveData> testModeWaves;
}
