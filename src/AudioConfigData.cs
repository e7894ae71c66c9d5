/*
 * Serializable container holding a single volume value, with no range enforced here.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioConfigData
{
    public float volume;
}
