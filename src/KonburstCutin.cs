/*
 * Plays a cut-in each time the object is enabled. It starts at X 1140 with height scaled to 0.2,
 * slides to X -59.25 in 0.4 s, grows to full scale in 0.4 s, waits 0.5 s, then fades the Image
 * from opaque to transparent over 1 s.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KonburstCutin : MonoBehaviour
{
    // The cut-in is reused from the pool, so it starts over every time it is shown.
    void OnEnable()
    {
        var rectTran = GetComponent<RectTransform>();
        rectTran.anchoredPosition = new Vector3(1140, 0, 0);
        transform.localScale = new Vector3(1, 0.2f, 1);
        StartCoroutine(CutinAnimation());
    }

    // Update is called once per frame
    void Update()
    {
    }

    private IEnumerator CutinAnimation()
    {
        GetComponent<RectTransform>().DOAnchorPos(new Vector3(-59.25f, 0), 0.4f)
            .SetEase(Ease.InExpo);

        // Each wait matches the length of the tween before it, so the steps run one after another.
        yield return new WaitForSeconds(0.4f);

        GetComponent<RectTransform>().DOScale(1, 0.4f)
            .SetEase(Ease.InExpo);

        yield return new WaitForSeconds(0.4f);

        yield return new WaitForSeconds(0.5f);

        var FadeImage = GetComponent<UnityEngine.UI.Image>();
        FadeImage.enabled = true;
        Color imageColor = FadeImage.color;
        imageColor.a = 1;
        FadeImage.color = imageColor;
        DOTween.ToAlpha(() => FadeImage.color, color => FadeImage.color = color, 0, 1);

        yield return new WaitForSeconds(1);
    }
}
