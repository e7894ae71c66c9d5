/*
 * Fades the attached Image from fully opaque to transparent with a DOTween tween that callers can
 * yield on.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 画面のフェードイン・フェードアウト（シーン上の参照先）。同じ GameObject の Image を使う。
/// </summary>
public class FadeIO : MonoBehaviour
{
    /// <summary>
    /// 黒から透明へフェードインする
    /// </summary>
    public IEnumerator StartFadeIn(float time)
    {
        Image fadeImage = GetComponent<Image>();
        fadeImage.enabled = true;

        Color color = fadeImage.color;
        // Only alpha is forced to 1; the Image's own color is kept.
        color.a = 1f;
        fadeImage.color = color;

        yield return fadeImage.DOFade(0f, time).WaitForCompletion();
    }
}
