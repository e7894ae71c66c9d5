/*
 * Shows a debug message by scaling the panel's RectTransform from zero up to full size, holding
 * it, scaling it back to zero, and then deactivating the GameObject. Show may be called while the
 * object is inactive: it activates the object, and a flag stops the Awake that activation can
 * trigger from hiding the panel again. Each call kills the running sequence first, so only the
 * latest message's timing and final hide apply. The CanvasGroup stays at full alpha with
 * interaction and raycasts off.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// 管理者デバッグ用メッセージパネルの表示制御。
/// <see cref="CanvasGroup"/> のアルファは変更しない（常時 <c>alpha = 1</c>）。
/// Scale の 0 ⇔ 1 で表示・非表示を切り替える（パネル root の <see cref="RectTransform"/> を対象とする）。
/// </summary>
public class AdminDebugMessagePanel : MonoBehaviour
{
    private const float HiddenScale = 0f;
    private const float VisibleScale = 1f;

    [SerializeField]
    [Tooltip("スケールアニメーション時間（秒）")]
    private float scaleDuration = 0.2f;

    [SerializeField]
    [Tooltip("完全表示の維持時間（秒）")]
    private float holdDuration = 2.0f;

    [SerializeField]
    [Tooltip("入力ブロック等に使う CanvasGroup（フェードは行わない）")]
    private CanvasGroup canvasGroup;

    [SerializeField]
    [Tooltip("拡大アニメーションの Ease")]
    private Ease scaleInEase = Ease.OutBack;

    [SerializeField]
    [Tooltip("縮小アニメーションの Ease")]
    private Ease scaleOutEase = Ease.InQuad;

    [SerializeField]
    [Tooltip("表示メッセージ用テキスト")]
    private TextMeshProUGUI messageText;

    private RectTransform panelTransform;
    private Tween showTween;
    private bool isInitialized;
    /// <summary>
    /// True only while Show activates the object. If that activation runs Awake for the first time,
    /// Awake skips HideImmediate, which would otherwise deactivate the panel at once.
    /// </summary>
    private bool suppressAutoHideOnAwake;

    private void Awake()
    {
        Initialize();
        if (!suppressAutoHideOnAwake)
        {
            HideImmediate();
        }
    }

    private void OnDestroy()
    {
        showTween?.Kill();
    }

    /// <summary>
    /// 指定メッセージを表示し、拡大 → 維持 → 縮小後に非表示にする。
    /// 再表示時は実行中のアニメーションをキャンセルしてから再生する。
    /// </summary>
    public void Show(string message)
    {
        Initialize();

        if (messageText != null)
        {
            messageText.text = message;
        }

        // Kill does not run the old sequence's OnComplete, so a message replaced mid-animation is
        // not hidden by the earlier sequence.
        showTween?.Kill();

        suppressAutoHideOnAwake = true;
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        suppressAutoHideOnAwake = false;

        ApplyVisibleInteractionState();
        if (panelTransform != null)
        {
            panelTransform.localScale = Vector3.zero;
        }

        // SetLink ties the sequence to this GameObject, so DOTween kills it when the object is
        // destroyed.
        var sequence = DOTween.Sequence().SetLink(gameObject);
        if (panelTransform != null)
        {
            sequence.Append(panelTransform.DOScale(VisibleScale, scaleDuration).SetEase(scaleInEase));
        }
        // With the default values the whole run lasts 0.2 + 2.0 + 0.2 = 2.4 seconds. When the
        // transform is not a RectTransform, only the hold interval runs before the hide.
        sequence.AppendInterval(holdDuration);
        if (panelTransform != null)
        {
            sequence.Append(panelTransform.DOScale(HiddenScale, scaleDuration).SetEase(scaleOutEase));
        }
        sequence.OnComplete(HideImmediate);

        showTween = sequence;
    }

    private void Initialize()
    {
        if (isInitialized)
        {
            return;
        }

        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }

        panelTransform = transform as RectTransform;
        isInitialized = true;
    }

    private void ApplyVisibleInteractionState()
    {
        if (canvasGroup == null)
        {
            return;
        }

        canvasGroup.alpha = 1f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

    private void HideImmediate()
    {
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }

        if (panelTransform != null)
        {
            panelTransform.localScale = Vector3.zero;
        }

        gameObject.SetActive(false);
    }
}
