/*
 * Makes a UI element pulse forever: in Start it snaps to minScale, then tweens linearly to
 * maxScale and back with DOTween's infinite Yoyo loop.
 */
using UnityEngine;
using DG.Tweening;    

public class RepeatScaling : MonoBehaviour
{
    [SerializeField] private float maxScale = 1.2f;   // 最大倍率
    [SerializeField] private float minScale = 0.8f;   // 最小倍率
    /// <summary>
    /// With Yoyo, each loop covers one direction, so a full out-and-back takes twice this value.
    /// </summary>
    [SerializeField] private float duration = 0.5f;   // 往復時間

    void Start()
    {
        // 初期スケールを設定
        GetComponent<RectTransform>().localScale = new Vector3(minScale, minScale, minScale);

        // DOTweenで拡大→縮小を無限ループ
        GetComponent<RectTransform>().DOScale(maxScale, duration)
            .SetEase(Ease.Linear) // 等速
            .SetLoops(-1, LoopType.Yoyo); // 無限ループ＋往復
    }

    void Update()
    {
        
    }
}
