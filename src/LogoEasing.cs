/*
 * Plays a three-step title-logo intro as a coroutine: the logo slides to anchored position (-246,
 * 105), rotates to 45 degrees, then back to 0, and the first two steps start with a sound effect.
 * Callers can yield on EasingTitlelogo to wait for the whole intro.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class LogoEasing : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public IEnumerator EasingTitlelogo()
    {
        var seqence = DOTween.Sequence();
        // The final tween's OnComplete sets this flag, and the WaitUntil below checks it every
        // frame, so the coroutine ends only after the last rotation.
        var isComplete = false;
        seqence
            .Append(GetComponent<RectTransform>().DOAnchorPos(new Vector2(-246f, 105f), 0.5f).SetEase(Ease.InOutQuint).OnStart(() => SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, 1)))
            .Append(transform.DOLocalRotate(new Vector3(0f, 0f, 45f), 1.0f).SetEase(Ease.OutExpo).OnStart(() => SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, 3)))
            .Append(transform.DOLocalRotate(new Vector3(0f, 0f, 0f), 0.5f).SetEase(Ease.InExpo).OnComplete(() => isComplete = true));
        yield return new WaitUntil(() => isComplete == true);
    }
}
