/*
 * On every enable, clears the completion flag and tweens the local Z rotation to targetAngle over
 * the set duration with DOTween, setting the flag when the tween ends. Children poll GetOnComplete
 * and may clear the flag through SetOnComplete.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 子のハーフビーム（HalfBeamRotation）の親。開始角度まで回転し終えたことを子へ知らせる。
/// </summary>
public class RotateObject : MonoBehaviour
{
    [SerializeField, Tooltip("回転後の Z 角度")] private float targetAngle = 0f;
    [SerializeField, Tooltip("回転にかける時間（秒）")] private float duration = 1f;

    private bool onComplete = false;

    private void OnEnable()
    {
        onComplete = false;
        transform.DOLocalRotate(new Vector3(0f, 0f, targetAngle), duration).OnComplete(() => onComplete = true);
    }

    public bool GetOnComplete()
    {
        return onComplete;
    }

    public void SetOnComplete(bool value)
    {
        onComplete = value;
    }
}
