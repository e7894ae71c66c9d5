/*
 * On each enable, turns the attached Image on, sets its alpha to zero and tweens it to fully
 * opaque over three seconds. The coroutine ends only when the tween's completion callback sets the
 * flag.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BackGroundFade : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    private void OnEnable()
    {
        StartCoroutine(StartFadeIn());
    }

    public IEnumerator StartFadeIn()
    {
        bool complete = false;
        float moveTime = 3.0f;

        var backFadeImage = GetComponent<Image>();
        backFadeImage.enabled = true;

        var bg = backFadeImage.color;
        // Only alpha is reset here; the colour channels are kept.
        bg.a = 0f;
        backFadeImage.color = bg;

        DOTween.Sequence()
        .Append(DOTween.ToAlpha(() => backFadeImage.color, color => backFadeImage.color = color, 1, moveTime)
        .OnStart(() => { })
        .OnComplete(() => complete = true));

        yield return new WaitUntil(() => complete == true);
    }
}
