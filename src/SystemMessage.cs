/*
 * Shows a transient text popup that scales in, holds, scales out and then destroys its own
 * GameObject. Show puts the text, and an optional font size, into the first TextMeshProUGUI among
 * the children, activates the object and builds a DOTween sequence that ends in RequestDestroy.
 * Disabling the object while it is showing also leads to RequestDestroy. Initialize lazily caches
 * the CanvasGroup and panel, and both Awake and Show call it. Flags stop Awake from hiding an
 * object that Show is activating, and stop a second destroy request.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class SystemMessage : MonoBehaviour
{
    private const float HiddenScale = 0f;
    private const float VisibleScale = 1f;

    [SerializeField, Tooltip("スケールアニメーション時間（秒）")]
    private float scaleDuration = 0.2f;

    [SerializeField, Tooltip("完全表示の維持時間（秒）")]
    private float holdDuration = 2f;

    [SerializeField, Tooltip("拡大アニメーションの Ease")]
    private Ease scaleInEase = Ease.OutBack;

    [SerializeField, Tooltip("縮小アニメーションの Ease")]
    private Ease scaleOutEase = Ease.InQuad;

    [SerializeField, Tooltip("入力ブロック等に使う CanvasGroup（フェードは行わない）")]
    private CanvasGroup canvasGroup;

    private TextMeshProUGUI messageText;
    private RectTransform panelTransform;
    private Tween showTween;
    private bool isInitialized;
    /// <summary>
    /// Set only while Show activates the object, so the Awake run by SetActive(true) skips
    /// HideImmediate instead of deactivating the popup at once.
    /// </summary>
    private bool suppressAutoHideOnAwake;
    private bool isShowing;
    private bool isDestroyScheduled;

    private void Awake()
    {
        Initialize();
        if (!suppressAutoHideOnAwake)
        {
            HideImmediate();
        }
    }

    private void OnDisable()
    {
        // A popup disabled mid-animation is destroyed rather than left frozen half-scaled.
        if (isShowing)
        {
            RequestDestroy();
        }
    }

    private void OnDestroy()
    {
        showTween?.Kill();
        showTween = null;
    }

    public void Show(string message)
    {
        ShowInternal(message, null);
    }

    public void Show(string message, float fontSize)
    {
        ShowInternal(message, fontSize);
    }

    private void ShowInternal(string message, float? fontSize)
    {
        Initialize();
        ApplyMessage(message, fontSize);

        // Killing the previous sequence lets a repeated Show restart the timing, and clearing
        // isDestroyScheduled lets RequestDestroy act for the new run.
        showTween?.Kill();
        showTween = null;
        isDestroyScheduled = false;

        suppressAutoHideOnAwake = true;
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        suppressAutoHideOnAwake = false;

        isShowing = true;
        ApplyVisibleInteractionState();

        if (panelTransform != null)
        {
            panelTransform.localScale = Vector3.zero;
        }

        // SetLink ties the sequence's life to this GameObject.
        Sequence sequence = DOTween.Sequence().SetLink(gameObject);
        if (panelTransform != null)
        {
            sequence.Append(panelTransform.DOScale(VisibleScale, scaleDuration).SetEase(scaleInEase));
        }

        // With the defaults, RequestDestroy runs after 0.2 + 2 + 0.2 = 2.4 seconds.
        sequence.AppendInterval(holdDuration);

        if (panelTransform != null)
        {
            sequence.Append(panelTransform.DOScale(HiddenScale, scaleDuration).SetEase(scaleOutEase));
        }

        sequence.OnComplete(RequestDestroy);

        showTween = sequence;
    }

    private void ApplyMessage(string message, float? fontSize)
    {
        if (messageText == null)
        {
            return;
        }

        messageText.text = message;

        if (fontSize.HasValue)
        {
            messageText.fontSize = fontSize.Value;
        }
    }

    private void Initialize()
    {
        if (isInitialized)
        {
            return;
        }

        if (canvasGroup == null)
        {
            // Uses an existing CanvasGroup if there is one, otherwise adds one, so later alpha and
            // raycast settings have a target.
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }

        ResolveMessageText();
        panelTransform = transform as RectTransform;
        isInitialized = true;
    }

    private void ResolveMessageText()
    {
        if (messageText != null)
        {
            return;
        }

        // Passing true includes inactive children, since the popup may still be inactive when
        // first initialized.
        messageText = GetComponentInChildren<TextMeshProUGUI>(true);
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

    private void RequestDestroy()
    {
        // Makes the method run once per Show, whether it is reached from the sequence completing
        // or from OnDisable.
        if (isDestroyScheduled)
        {
            return;
        }

        isDestroyScheduled = true;
        isShowing = false;

        showTween?.Kill();
        showTween = null;

        ResetVisualState();

        // When the object's scene is not loaded, the reset above still happens but Destroy is
        // skipped.
        if (!gameObject.scene.isLoaded)
        {
            return;
        }

        Destroy(gameObject);
    }

    private void ResetVisualState()
    {
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }

        if (panelTransform != null)
        {
            // A zero scale hides the panel while alpha stays 1, because this component never
            // fades.
            panelTransform.localScale = Vector3.zero;
        }
    }

    private void HideImmediate()
    {
        ResetVisualState();
        // HideImmediate is called only from Awake, so a popup already present at load starts
        // hidden until Show is called.
        gameObject.SetActive(false);
    }
}
