using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VisualFadeIn : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public IEnumerator FadeInTitleVisual()
	{
		bool complete = false;

		var FadeImage = GetComponent<Image>();
		FadeImage.enabled = true;

		// Alpha starts at 0 so the fade always runs from transparent, whatever the image held
		// before.
		Color imageColer = FadeImage.color;
		imageColer.a = 0;
		FadeImage.color = imageColer;

		DOTween.Sequence()
		.Append(DOTween.ToAlpha(() => FadeImage.color, color => FadeImage.color = color, 1, 0.5f))
		.OnStart(() => { })
		.OnComplete(() => complete = true);

		// Yields until the 0.5 s fade to full opacity has finished.
		yield return new WaitUntil(() => complete == true);
	}
}
