/*
 * On every enable, snaps the object to 15x scale, plays the card-focus UI sound and shrinks it to
 * unit scale over 0.4 seconds.
 */
using UnityEngine;
using DG.Tweening;

public class CursorScaling : MonoBehaviour
{
    // Fields
    private float initScale = 15f;
    private float duration = 0.4f;

    // General methods
    private void OnEnable()
    {
        transform.localScale = Vector3.one * this.initScale;
        SoundManager.Instance.PlaySFX((int)SoundManager.eSoundSfx.UI, (int)SoundManager.eUISfx.CardFocus);
        transform.DOScale( 1f, this.duration);
    }
}
