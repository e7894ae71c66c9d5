/*
 * Draws a fan-shaped gauge by mapping an angle in degrees to the Image fill amount (angle / 360)
 * and rotating by minus half that angle. ShowStatic sets both at once, while AnimateAngle and
 * ShowAnimation tween fill and rotation together with OutQuad over one duration. UpdateDirection
 * turns the fan towards a vector. The public methods rely on Awake having cached the Image and
 * RectTransform.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ChargeIndicator : MonoBehaviour
{
    private Image indicatorImage;
    private RectTransform rectTransform;

    private void Awake()
    {
        indicatorImage = GetComponent<Image>();
        rectTransform = GetComponent<RectTransform>();
    }

    /// <summary>
    /// 静的に表示する
    /// </summary>
    public void ShowStatic(float angle, float initialRotationZ = 0f)
    {
        // 90 degrees gives a fill of 0.25; the Image keeps fill within 0 to 1, so spans past 360
        // show as full.
        indicatorImage.fillAmount = angle / 360f;
        // Rotates back by half the span: a span of 90 gives -45, and then initialRotationZ is
        // added.
        float rotationZ = -(angle) / 2f;
        rectTransform.localRotation = Quaternion.Euler(0, 0, rotationZ + initialRotationZ);
    }

    /// <summary>
    /// 扇の角度を滑らかに変化させつつ、その中心が移動先を向くようにする
    /// </summary>
    public void AnimateAngle(float targetAngle, float duration)
    {
        float targetFillAmount = targetAngle / 360f;

        // 現在の中心角度を維持するための移動後の目標Z回転を算出（現在の中心 - (角度差 / 2)）
        float centerZ = rectTransform.localRotation.eulerAngles.z;
        // Target span minus current span; growing from 90 to 150 gives 60, so Z falls by 30 and
        // the centre stays where it was.
        float diff = targetAngle - (indicatorImage.fillAmount * 360f);
        // eulerAngles.z is read back in the 0 to 360 range, so -45 appears as 315, and
        // RotateMode.Fast takes the shorter way. The fill is read at call time, so a call during a
        // running tween measures from its current value.
        float targetRotationZ = centerZ - (diff / 2f);

        // 角度（Fill Amount）の変化をDOTweenで作成・実行
        DOTween.To(() => indicatorImage.fillAmount, x => indicatorImage.fillAmount = x, targetFillAmount, duration)
            .SetEase(Ease.OutQuad).SetTarget(transform);

        // 回転の変化をDOTweenで作成・実行
        rectTransform.DOLocalRotate(new Vector3(0, 0, targetRotationZ), duration, RotateMode.Fast)
            .SetEase(Ease.OutQuad);
    }

    /// <summary>
    /// 角度依存の表示アニメーション（ダッシュ機能開放用）
    /// </summary>
    public void ShowAnimation(float startAngle, float endAngle, float duration, bool flipY, System.Action onComplete = null)
    {
        // flipYの場合は180度回転した状態で表示する
        float flipOffset = flipY ? 180f : 0f;

        // 初期状態の角度をセット
        float startFillAmount = startAngle / 360f;
        // flipY adds half a turn. For example, a startAngle of 60 with flipY gives -30 + 180 =
        // 150.
        float startRotationZ = -(startAngle) / 2f + flipOffset;
        indicatorImage.fillAmount = startFillAmount;
        rectTransform.localRotation = Quaternion.Euler(0, 0, startRotationZ);

        float endFillAmount = endAngle / 360f;
        float endRotationZ = -(endAngle) / 2f + flipOffset;

        // 角度(Fill Amount)の変化をDOTweenで作成・実行
        // Fill の Tween も transform を対象にし、Hide で回転と一緒に止める（止めれば onComplete も呼ばない）
        DOTween.To(() => indicatorImage.fillAmount, x => indicatorImage.fillAmount = x, endFillAmount, duration)
            .SetEase(Ease.OutQuad).SetTarget(transform)
            .OnComplete(() => onComplete?.Invoke());

        // 回転の変化をDOTweenで作成・実行
        rectTransform.DOLocalRotate(new Vector3(0, 0, endRotationZ), duration, RotateMode.Fast)
            .SetEase(Ease.OutQuad);
    }

    /// <summary>
    /// 即時削除する
    /// </summary>
    public void Hide()
    {
        DOTween.Kill(transform);
        Destroy(gameObject);
    }

    public void UpdateDirection(Vector3 direction)
    {
        // 上方向(0,1,0)を基準に、方向ベクトルへの符号付き角度を計算
        float angle = Vector3.SignedAngle(Vector3.up, direction, Vector3.forward);
        // FillAmountを考慮して、常に上方向を中心にするための補正
        float correctionAngle = -(indicatorImage.fillAmount * 360f) / 2f;

        // Measures the angle from up towards direction around +Z, so (1,0,0) gives -90. With a
        // fill of 0.25 the correction is -45, giving a Z of -135. This tween sets world rotation,
        // not local rotation.
        rectTransform.DORotate(new Vector3(0f, 0f, angle + correctionAngle), 0.1f)
            .SetEase(Ease.OutSine);
    }
}
