/*
 * Hover feedback: OnOver resets the object to unit scale and springs it to 1.3 over 0.3 seconds,
 * and OnAway kills running tweens and eases it back to 1.0.
 */
using UnityEngine;
using DG.Tweening;

public class ButtonScaling : MonoBehaviour
{
    // Buttonにカーソルが重なると再生する
    public void OnOver()
    {
        transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        transform.DOScale(1.3f, 0.3f).SetEase(Ease.OutElastic);
    }
    
    // Buttonからカーソルが離れると再生する
    public void OnAway()
    {
        // 拡大中のTweenを止めてから縮める（止めないと後から終わる拡大が残る）
        transform.DOKill();
        var seqence = DOTween.Sequence();
        seqence.Append(transform.DOScale(1.0f, 0.2f)).SetEase(Ease.OutElastic);
    }
    

    //非表示
    void DestroyWindow()
    {
        Destroy(gameObject);
    }
}
