/*
 * Coroutines that move two UI bands mirror-wise with DOTween, the upper band to +posY and the
 * lower band to -posY. Callers yield OpenScroll or CloseScroll to wait until the move finishes.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 画面の上下の帯が開く・閉じるアニメーション（シーンの始まりと終わり）。
/// </summary>
public class ScrollAnimation : MonoBehaviour
{
    [SerializeField, Tooltip("上の帯")] private RectTransform upperBand;
    [SerializeField, Tooltip("下の帯")] private RectTransform lowerBand;
    [SerializeField, Tooltip("閉じたときの帯の位置（上の帯、下の帯は上下反転）")] private float closedPosY = 270f;
    [SerializeField, Tooltip("開いたときの帯の位置（画面外）")] private float openedPosY = 810f;
    [SerializeField, Tooltip("開閉にかける時間（秒）")] private float duration = 0.5f;

    /// <summary>帯を画面外へ開く</summary>
    public IEnumerator OpenScroll()
    {
        yield return MoveBands(openedPosY);
    }

    /// <summary>帯を閉じて画面を覆う</summary>
    public IEnumerator CloseScroll()
    {
        yield return MoveBands(closedPosY);
    }

    private IEnumerator MoveBands(float posY)
    {
        // The lower tween is not awaited. Both tweens start in the same frame with the same
        // duration, so waiting on the upper one covers both.
        lowerBand.DOAnchorPos(new Vector2(lowerBand.anchoredPosition.x, -posY), duration);
        yield return upperBand.DOAnchorPos(new Vector2(upperBand.anchoredPosition.x, posY), duration).WaitForCompletion();
    }
}
