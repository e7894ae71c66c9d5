using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BombFade : MonoBehaviour, IResettableEffect
{
    private void Start() { }

    private void Update() { }

    // フェードインを開始する
    public IEnumerator StartFadeIn(GameObject obj, float time)
    {
        if (obj == null)
        {
            yield break;
        }

        bool complete = false;

        // The overlay Image must be on this same GameObject; the method reads no Image from obj.
        Image fadeImage = this.GetComponent<Image>();
        fadeImage.enabled = true;

        Color color = fadeImage.color;
        color.a = 1f;
        fadeImage.color = color;

        // Tweens are targeted at this GameObject so ForceReset can kill them with
        // DOTween.Kill(gameObject).
        Sequence sequence = DOTween.Sequence();
        sequence.SetTarget(this.gameObject);
        sequence.Append(
                DOTween.ToAlpha(
                () => fadeImage.color,
                value => fadeImage.color = value,
                0,
                time
                )
             )
            .OnStart(() => { })
            .OnComplete(() => { complete = true; });

        // ForceReset completes the sequence when it kills it, so OnComplete still ends this wait.
        yield return new WaitUntil(() => complete);
    }

    // フェードアウトを開始する
    public IEnumerator StartFadeOut(GameObject obj, float time)
    {
        bool complete = false;

        Image fadeImage = this.GetComponent<Image>();
        fadeImage.enabled = true;

        Color color = fadeImage.color;
        color.a = 0;
        fadeImage.color = color;

        Sequence sequence = DOTween.Sequence();
        sequence.SetTarget(this.gameObject);
        sequence.Append(
                DOTween.ToAlpha(
                () => fadeImage.color,
                value => fadeImage.color = value,
                1,
                time
                )
             )
            .OnStart(() => { })
            .OnComplete(() => { complete = true; });

        // Same wait as the fade-in; a kill from ForceReset completes it and ends the wait.
        yield return new WaitUntil(() => complete);
    }

    // 自分自身を破棄する
    public IEnumerator DestroyObject()
    {
        if (this.gameObject == null)
        {
            yield break;
        }

        // DestroyImmediate with allowDestroyingAssets true removes the object in the same frame,
        // so nothing after this line should touch this component.
        DestroyImmediate(this.gameObject, true);
        yield return null;
    }

    public void ForceReset()
    {
        // Passing true jumps the tweens to their end values before killing them, so OnComplete
        // runs and a fade coroutine waiting on it goes on.
        DOTween.Kill(gameObject, true);

        Image fadeImage = GetComponent<Image>();
        if (fadeImage != null)
        {
            Color color = fadeImage.color;
            color.a = 0f;
            fadeImage.color = color;
            // Alpha is zeroed but the Image stays enabled, leaving a fully transparent overlay.
            fadeImage.enabled = true;
        }
    }
}
