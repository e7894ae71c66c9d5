/*
 * Plays a warning-line animation once, on Start. It grows the UI element's X scale from 0 to 1 and
 * fills its Slider from 0 to 1, both with InOutCubic easing, and each tween plays twice.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DangerLine : MonoBehaviour
{
    public enum LINE_TYPE
    {
        Horizontal,	// 水平
        Vertical	// 垂直
    }

    public LINE_TYPE lineType;

    void Start()
    {
        // Each pass lasts 0.5 s, so the two passes take about 1 s in total.
        float time = 0.5f;
        int turnCount = 1 * 2;

        switch (lineType)
        {
            case LINE_TYPE.Horizontal:
                // X scale is zeroed first so the line starts at zero width, not at its authored
                // size.
                transform.GetComponent<RectTransform>().localScale = new Vector3(0, 1, 1);
                transform.GetComponent<RectTransform>().DOScaleX(1f, time)
                    .SetEase(Ease.InOutCubic).SetLoops(turnCount);
                Slider slider = GetComponent<Slider>();
                slider.value = 0;
                // DOTween.To drives Slider.value through getter and setter lambdas. With the
                // default restart looping, it jumps back to 0 before the second pass.
                DOTween.To(()=> slider.value, (num) => slider.value = num, 1f, time)
                    .SetEase(Ease.InOutCubic).SetLoops(turnCount);
                break;
            // Vertical and any unlisted value take this branch.
            case LINE_TYPE.Vertical:
            default:
                transform.GetComponent<RectTransform>().localScale = new Vector3(0, 1, 1);
                transform.GetComponent<RectTransform>().DOScaleX(1f, time)
                    .SetEase(Ease.InOutCubic).SetLoops(turnCount);
                Slider slider1 = GetComponent<Slider>();
                slider1.value = 0;
                DOTween.To(()=> slider1.value, (num) => slider1.value = num, 1f, time)
                    .SetEase(Ease.InOutCubic).SetLoops(turnCount);
                break;
        }   
    }

    void Update()
    {

    }
}
