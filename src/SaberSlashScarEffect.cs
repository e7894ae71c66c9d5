/*
 * Shows a slash scar sprite at a given angle and scale, holds it fully opaque, fades it out, and
 * then destroys the object. Each instance adds itself to a static list on Awake and removes itself
 * on destroy, so DestroyAllActive can clear every scar at once.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SaberSlashScarEffect : MonoBehaviour
{
    /// <summary>
    /// Shared by all scars. isTracked keeps each instance in the list at most once.
    /// </summary>
    private static readonly List<SaberSlashScarEffect> ActiveInstances = new List<SaberSlashScarEffect>();

    [SerializeField, Tooltip("表示を維持する時間（秒）")]
    private float holdDuration = 0.05f;

    [SerializeField, Tooltip("フェードアウト時間（秒）")]
    private float fadeDuration = 0.25f;

    [SerializeField, Tooltip("フェードアウトの Ease")]
    private Ease fadeEase = Ease.OutQuad;

    private SpriteRenderer spriteRenderer;
    private Tween fadeTween;
    private bool isTracked;

    public static void DestroyAllActive()
    {
        for (int i = ActiveInstances.Count - 1; i >= 0; i--)
        {
            SaberSlashScarEffect instance = ActiveInstances[i];
            if (instance != null)
            {
                Destroy(instance.gameObject);
            }
        }

        // Destroy is deferred to the end of the frame, so the list is cleared here. The later
        // OnDestroy removals then find nothing and do nothing.
        ActiveInstances.Clear();
    }

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        RegisterActiveInstance();
    }

    private void OnDestroy()
    {
        fadeTween?.Kill();
        UnregisterActiveInstance();
    }

    public void Play(float angleDegrees, float scale)
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        transform.rotation = Quaternion.Euler(0f, 0f, angleDegrees);
        transform.localScale = Vector3.one * scale;

        Color color = spriteRenderer.color;
        color.a = 1f;
        spriteRenderer.color = color;

        // Kills any running fade, so calling Play again restarts the hold and fade from full
        // alpha.
        fadeTween?.Kill();

        // SetUpdate(true) keeps running when the time scale is zero, and SetLink kills the
        // sequence if the object is destroyed first. With the default values the scar lives 0.05 +
        // 0.25 = 0.3 seconds.
        fadeTween = DOTween.Sequence()
            .SetUpdate(true)
            .SetLink(gameObject)
            .AppendInterval(holdDuration)
            .Append(spriteRenderer.DOFade(0f, fadeDuration).SetEase(fadeEase).SetUpdate(true))
            .OnComplete(() => Destroy(gameObject));
    }

    private void RegisterActiveInstance()
    {
        if (isTracked)
        {
            return;
        }

        ActiveInstances.Add(this);
        isTracked = true;
    }

    private void UnregisterActiveInstance()
    {
        if (!isTracked)
        {
            return;
        }

        ActiveInstances.Remove(this);
        isTracked = false;
    }
}
