/*
 * Named zoom destination: a 2D position and the camera size after zooming in.
 */
using System;
using UnityEngine;

[Serializable]
public class ZoomTarget
{
    [Tooltip("ズームイン先を識別するための名前")]
    public string name;

    [Tooltip("ズームイン先の座標")]
    public Vector2 position;

    [Tooltip("ズームイン後のカメラサイズ")]
    public float size = 2f;
}
