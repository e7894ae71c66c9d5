/*
 * Plays the title intro in order: it waits for the logo easing, then runs the visual fade-in and
 * slide together, and finishes only when both are done.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// タイトルを開いたときの導入演出。ロゴの動きが終わるのを待ち、ビジュアルをスライドさせながらフェードインさせて、両方の終わりを待つ
/// </summary>
public class TitleIntro : MonoBehaviour
{
    [SerializeField] private LogoEasing logoEasing;
    [SerializeField] private VisualEasing visualEasing;
    [SerializeField] private VisualFadeIn visualFadeIn;

    IEnumerator Start()
    {
        yield return logoEasing.EasingTitlelogo();
        // Started as its own coroutine so the fade runs alongside the slide. Yielding it at the
        // end waits for the fade if it lasts longer.
        Coroutine fadeIn = StartCoroutine(visualFadeIn.FadeInTitleVisual());
        yield return visualEasing.EasingTitleVisual();
        yield return fadeIn;
    }
}
