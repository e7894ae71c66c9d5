/*
 * Keeps a UI element over a world object. Each LateUpdate projects the target's position plus a
 * world-space offset to the screen with the main camera, then converts that point into the parent
 * canvas's local space. Nothing moves until SetTarget supplies a target, and the camera and canvas
 * are looked up once in Start.
 */
using UnityEngine;

public class UIFollowTarget : MonoBehaviour
{
    private Transform targetToFollow;

    [SerializeField, Tooltip("ターゲットの位置からのオフセット（UIの位置調整用）")]
    private Vector3 offset;

    private RectTransform rectTransform;
    private Camera mainCamera;
    private Canvas parentCanvas;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        mainCamera = Camera.main;
        parentCanvas = GetComponentInParent<Canvas>();
    }

    // 外部からターゲットを受け取る
    public void SetTarget(Transform newTarget)
    {
        targetToFollow = newTarget;
    }

    // LateUpdateは、全ての移動処理が終わってから毎フレーム実行される
    void LateUpdate()
    {
        // もしターゲットがいなければ、何もしない
        if (targetToFollow == null || mainCamera == null || parentCanvas == null) {
            return;
        }

        // Converting to Vector2 drops the depth value returned by WorldToScreenPoint.
        Vector2 screenPoint = mainCamera.WorldToScreenPoint(targetToFollow.position + offset);
        Vector2 localPoint;

        // スクリーン座標を、UIキャンバス上のローカル座標に変換
        bool hasPoint = RectTransformUtility.ScreenPointToLocalPointInRectangle(
            parentCanvas.transform as RectTransform,
            screenPoint, 
            parentCanvas.worldCamera, 
            out localPoint
        );

        // 変換できめであれば、ポジションを変更する
        if (hasPoint)
        {
            rectTransform.anchoredPosition = localPoint;
        }
    }
}
