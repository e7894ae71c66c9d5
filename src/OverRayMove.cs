/*
 * Scrolls a UI element down at scrollSpeed units per second and, once its anchored y reaches
 * -1400, moves it back up to y 1400 so the scroll repeats.
 */
using UnityEngine;
using DG.Tweening;

public class OverRayMove : MonoBehaviour
{
    [SerializeField] private float scrollSpeed = 1f;

    void Start()
    {
    }

    void Update()
    {
        RectTransform rt = GetComponent<RectTransform>();

        rt.anchoredPosition += new Vector2(0, -scrollSpeed) * Time.deltaTime;
        
        //下まで来たら上にポップ
        if(rt.anchoredPosition.y <= -1400f)
        {
            rt.anchoredPosition = new Vector2(-58f, 1400);
        }
    }
}
