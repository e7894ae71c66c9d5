/*
 * Plays a one-shot warning gauge. Animate empties the fill and sets full opacity, fills the Image
 * over the given seconds with OutSine, then fades the CanvasGroup out in 0.2 s and destroys the
 * object. Awake must have cached both components first.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 溜め中に表示される警告ゲージのアニメーションを担当するクラス
/// </summary>
[RequireComponent(typeof(Image), typeof(CanvasGroup))]
public class ChargeWarningAnimation : MonoBehaviour
{
    private Image image;
    private CanvasGroup canvasGroup;

    private void Awake()
    {
        image = GetComponent<Image>();
        canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// アニメーションを実行し、指定時間でゲージが満タンになり、消えたら自身を破棄する
    /// </summary>
    /// <param name="duration">アニメーションにかける秒数</param>
    public void Animate(float duration)
    {
        // If either component is missing, the object is destroyed at once and no tween starts.
        if (image == null || canvasGroup == null)
        {
            Debug.LogError("必要なコンポーネントがアタッチされていません。", this);
            Destroy(gameObject);
            return;
        }

        // アニメーションの初期状態
        image.fillAmount = 0f;
        canvasGroup.alpha = 1f;

        // ゲージ(Fill Amount)を満タンにするアニメーション
        DOTweenModuleUI.DOFillAmount(image, 1f, duration)
            .SetEase(Ease.OutSine)
            .OnComplete(() => {
                // ゲージが満タンになったあとフェードアウト
                DOTweenModuleUI.DOFade(canvasGroup, 0f, 0.2f)
                    .OnComplete(() => {
                        // GameObjectを破棄する
                        if (gameObject != null)
                        {
                            Destroy(gameObject);
                        }
                    });
            });
    }
}
