/*
 * Cycles the Image's color through the gradient, restarting each tween on completion, so it
 * repeats until the tween is killed.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ColorAnimation : MonoBehaviour
{
    [SerializeField] private Gradient target; // GradientModeをBlendにすると滑らかに色を変えられる
    [SerializeField] private float duration = 0.5f;


    void Start()
    {
        ColorChange();
    }

    void Update()
    {

    }

    void ColorChange()
    {
        DG.Tweening.DOTweenModuleUI.DOGradientColor(GetComponent<Image>(), target, duration).OnComplete(ColorChange);
    }
    
}
