/*
 * Shows the sprite and position offset for the current difficulty mode, and swaps them when the
 * mode-changed event fires while the object is enabled. UpdateDisplay picks the sprite and offset
 * and sets a flag. LateUpdate then calls ApplyPosition, which places the image at its base
 * anchored position plus the offset.
 */
using UnityEngine;
using UnityEngine.UI;

public class DifficultyDisplay : MonoBehaviour
{
    [Header("難易度別画像")]
    [SerializeField, Tooltip("Easy (SWEET) モードの画像")]
    private Sprite sweetSprite;

    [SerializeField, Tooltip("Easy画像の表示位置補正 (X, Y)")]
    private Vector2 sweetOffset;

    [SerializeField, Tooltip("Normal (MILD) モードの画像")]
    private Sprite mildSprite;

    [SerializeField, Tooltip("Normal画像の表示位置補正 (X, Y)")]
    private Vector2 mildOffset;

    [SerializeField, Tooltip("Hard (GEKIKARA) モードの画像")]
    private Sprite gekikaraSprite;

    [SerializeField, Tooltip("Hard画像の表示位置補正 (X, Y)")]
    private Vector2 gekikaraOffset;

    [Header("UI設定")]
    [SerializeField, Tooltip("画像を表示するImageコンポーネント（空欄ならこのオブジェクトのImageを使用）")]
    private Image targetImage;

    /// <summary>
    /// This is the base anchored position without any offset. Offsets are added to it and never
    /// accumulate.
    /// </summary>
    private Vector2 initialPosition;
    private bool isInitialized = false;

    private Vector2 currentOffset = Vector2.zero;
    /// <summary>
    /// Records the local position right after this script last moved the image, so its own moves
    /// can be told apart from moves made elsewhere.
    /// </summary>
    private Vector3 lastSetLocalPosition;
    private bool needsPositionApply = false;

    private void Awake()
    {
        if (targetImage == null)
        {
            targetImage = GetComponent<Image>();
        }

        if (targetImage != null)
        {
            initialPosition = targetImage.rectTransform.anchoredPosition;
            lastSetLocalPosition = targetImage.transform.localPosition;
        }
        isInitialized = true;
    }

    private void OnEnable()
    {
        if (!isInitialized) Awake();

        // 難易度変更イベントを購読する
        PlayerInfoManager.OnDifficultyChanged += UpdateDisplay;

        // 有効化された時にこのフレーム内で位置適用を強制する
        needsPositionApply = true;

        // 有効化されたタイミングの最新設定で更新
        UpdateDisplay(PlayerInfoManager.g_gameMode);
    }

    private void OnDisable()
    {
        // イベントの購読を解除する
        PlayerInfoManager.OnDifficultyChanged -= UpdateDisplay;
    }

    private void LateUpdate()
    {
        // LateUpdate内でも、ターゲット目標地点と現在の位置がズレている場合は同期を試みる（強制上書き対策）
        if (targetImage == null) return;

        RectTransform rt = targetImage.rectTransform;
        Vector2 targetPosition = initialPosition + currentOffset;

        // 目標座標への同期チェック & 強制適用スイッチの確認
        if (needsPositionApply || Vector2.Distance(rt.anchoredPosition, targetPosition) > 0.001f)
        {
            ApplyPosition();
            needsPositionApply = false;
        }
    }

    /// <summary>
    /// 難易度に応じてUI(画像と座標)を更新する
    /// </summary>
    private void UpdateDisplay(PlayerInfoManager.GameMode mode)
    {
        if (targetImage == null) return;

        // The offset resets first, so an unlisted mode keeps the current sprite and sits at the
        // base position.
        currentOffset = Vector2.zero; // デフォルトはオフセットなし

        switch (mode)
        {
            case PlayerInfoManager.GameMode.Easy:
                if (sweetSprite != null) targetImage.sprite = sweetSprite;
                currentOffset = sweetOffset;
                break;
            case PlayerInfoManager.GameMode.Normal:
                if (mildSprite != null) targetImage.sprite = mildSprite;
                currentOffset = mildOffset;
                break;
            case PlayerInfoManager.GameMode.Hard:
                if (gekikaraSprite != null) targetImage.sprite = gekikaraSprite;
                currentOffset = gekikaraOffset;
                break;
        }

        // 画像の比率を維持するための設定(推奨)
        if (targetImage != null)
        {
            targetImage.preserveAspect = true;
        }

        // 次のApplyPosition実行時に絶対に適用されるようにフラグを立てる
        needsPositionApply = true;
    }

    /// <summary>
    /// 算出された最終位置をRectTransformに適用する
    /// </summary>
    private void ApplyPosition()
    {
        if (targetImage == null) return;

        RectTransform rt = targetImage.rectTransform;
        if (rt != null)
        {
            // シーン側で変更された場合のみ新しい初期位置として記憶する
            if (Vector3.Distance(rt.localPosition, lastSetLocalPosition) > 0.001f)
            {
                initialPosition = rt.anchoredPosition;
            }

            Vector2 targetPosition = initialPosition + currentOffset;

            // 目的の座標と違っていれば無条件に強制上書きする
            if (Vector2.Distance(rt.anchoredPosition, targetPosition) > 0.001f)
            {
                rt.anchoredPosition = targetPosition;
                // Stored after each write, so the next comparison recognises this position as the
                // script's own.
                lastSetLocalPosition = rt.localPosition;
            }
        }
    }
}
