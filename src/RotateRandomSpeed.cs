using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// Spins about Z at rotateAngle degrees per second times rotateSpeed.
/// </summary>
public class RotateRandomSpeed : MonoBehaviour
{
    [SerializeField, CustomLabel("１秒間に回転する角度（度）")]
    private float rotateAngle;

    [SerializeField, CustomLabel("回転速度倍率(倍)")]
    private float rotateSpeed;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
    }

    // Update is called every frame, if the MonoBehaviour is enabled.
    void Update()
    {
        // For example 90 degrees with a multiplier of 2 turns 180 degrees per second.
        transform.Rotate(0.0f, 0.0f, rotateAngle * Time.deltaTime * rotateSpeed);
    }
}
