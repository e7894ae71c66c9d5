using UnityEngine;
using DG.Tweening;

public class LogoScaling : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // 等倍から縮小するスケール演出をループさせる
        transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        // The loop repeats forever, and each 0.35 s cycle restarts from scale 1.
        transform.DOScale(0.9f, 0.35f).SetEase(Ease.OutElastic).SetLoops(-1);
    }
}
