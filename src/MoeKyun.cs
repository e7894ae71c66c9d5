/*
 * Each enable pops the object from zero to unit scale in 0.2 seconds, then shrinks it back to zero
 * over another 0.2 seconds.
 */
using UnityEngine;
using DG.Tweening;

public class MoeKyun : MonoBehaviour
{
    readonly float duration = 0.2f;


    // General methods
    private void OnEnable()
    {
        this.transform.localScale = new Vector3(0f, 0f, 0f);
        this.transform.DOScale(new Vector3(1f, 1f, 1f), this.duration).OnComplete(() => { this.transform.DOScale(new Vector3(0, 0, 0), this.duration); });
    }

    private void Update()
    {
    }
}
