/*
 * Destroys the death effect object after period over play speed, 0.583 / 2 ≈ 0.29 s from Start.
 */
using UnityEngine;

/// <summary>
/// プレイヤー死亡演出エフェクト。一定時間後に自身を破棄する。
/// </summary>
public class EffectPlayerDeath : MonoBehaviour
{
    private const float effectPeriod = 0.583f;
    private const float playSpeed = 2f;

    void Start()
    {
        Destroy(gameObject, effectPeriod / playSpeed);
    }

    void Update()
    {

    }
}
