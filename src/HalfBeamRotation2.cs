/*
 * Runs the same beam as HalfBeamRotation, but starts spinning as soon as it is enabled instead of
 * waiting on the parent, and never changes colour. OnEnable resets the direction flags, sets the
 * start angle and beam colour, and starts the coroutine that launches a looped linear DOTween z
 * rotation. When that tween completes, its callback sets a flag, and each later Update clears the
 * parent RotateObject's completion flag.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class HalfBeamRotation2 : MonoBehaviour
{
    public enum eRotationDirection
    {
        Clockwise,
        CounterClockwise,
    }
    public eRotationDirection rotationDirection;

    [SerializeField] private float init_angle;
    [SerializeField] private float rotationTime = 5;
    [SerializeField] private int loop_num = 1;

    bool onCompletedL;
    bool onCompletedR;

    // General methods
    private void OnEnable()
    {
        this.onCompletedL = false;
        this.onCompletedR = false;

        // The start angle is set in world space, while the tween below rotates in local space.
        transform.eulerAngles = new Vector3(0, 0, this.init_angle);

        var effect = GetComponent<UnityEngine.VFX.VisualEffect>();
        var color = new Color(24.75472f, 9.458171f, 23.32877f, 1);
        effect.SetVector4("BeamColor", color);
        // Because the spin starts here, each re-enable launches a new tween from init_angle.
        this.StartCoroutine(this.RotationHalfBeam());
    }

    private IEnumerator RotationHalfBeam()
    {
        if (this.rotationDirection == eRotationDirection.Clockwise)
        {
            // The tween lasts loop_num times rotationTime; with the defaults that is 5 seconds
            // before the flag is set.
            this.transform.DOLocalRotate(new Vector3(0, 0, 0), this.rotationTime, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear).SetLoops(this.loop_num, LoopType.Restart).OnComplete(() => {
                    this.onCompletedR = true;
                });
        }
        else
        {
            this.transform.DOLocalRotate(new Vector3(0, 0, 360), this.rotationTime, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear).SetLoops(this.loop_num, LoopType.Restart).OnComplete(() =>
                {
                    this.onCompletedL = true;
                });
        }
        yield return new WaitForSeconds(this.rotationTime);
    }

    private void Update()
    {
        // Either direction flag is enough; a single instance sets only one of them.
        if (this.onCompletedL || this.onCompletedR)
        {
            this.transform.parent.GetComponent<RotateObject>().SetOnComplete(false);
        }
    }
}
