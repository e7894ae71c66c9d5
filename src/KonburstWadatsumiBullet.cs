/*
 * Acts as a pickup: the first Player trigger plays a sound, starts the bomb manager's Wadatsumi
 * slot sequence and destroys the pickup.
 */
using UnityEngine;

// 綿積み「千把扱き箱」で生まれたボムを拾ってスロットを回す
public class KonburstWadatsumiBullet : MonoBehaviour
{
    private bool isCollected = false;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (isCollected)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            // This is set before Destroy because destruction waits until the end of the frame, and
            // another Player contact in that time would start the sequence again.
            isCollected = true;
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_SYSTEM2, 37);

            PlayerAccess.GetBombManager().StartWadatsumiSlotSequence();

            Destroy(gameObject);
        }
    }
}
