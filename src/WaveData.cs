/*
 * Asset wrapping a list of SpawnEvent. The list starts empty rather than null.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "WaveData", menuName = ("ScriptableObject/WaveData"), order = 0)]
public class WaveData : ScriptableObject
{
    public List<SpawnEvent> spawnEvents = new List<SpawnEvent>();
}
