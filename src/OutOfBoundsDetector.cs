/*
 * Hands a 2D trigger entry by any collider tagged "Player" to its
 * PlayerEndingController.OnOutOfBounds, if that component exists.
 */
using UnityEngine;

/// <summary>
/// 範囲外トリガーの判定
/// </summary>
public class OutOfBoundsDetector : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            var controller = other.GetComponent<PlayerEndingController>();
            if (controller != null)
            {
                controller.OnOutOfBounds();
            }
        }
    }
}
