/*
 * Makes an object pop in every time it is enabled. Awake records its starting scale once, and each
 * OnEnable kills any leftover tween on the transform, sets the scale to zero and tweens it back to
 * that recorded scale.
 */
using UnityEngine;
using DG.Tweening; // DOTweenを使うために必要

public class UIActivationAnimator : MonoBehaviour
{
    [SerializeField, Tooltip("アニメーションの時間")]
    private float animationDuration = 0.3f;

    [SerializeField, Tooltip("アニメーションのイージング")]
    private Ease easeType = Ease.OutBack; // 少しバウンドする感じが楽

    private Vector3 originalScale;

    void Awake()
    {
        // 開始前に、オブジェクトの「本来の大きさ」を記憶しておく
        originalScale = transform.localScale;
    }

    void OnEnable()
    {
        // オブジェクトが有効になった瞬間にアニメーションを開始する

        // もし前回のアニメーションが残っていたら、強制的に停止する
        transform.DOKill();

        // まずはオブジェクトを大きさゼロから始める
        transform.localScale = Vector3.zero;

        // 記憶しておいた本来の大きさまで、指定した時間と動きで拡大する
        transform.DOScale(originalScale, animationDuration).SetEase(easeType);
    }
}
