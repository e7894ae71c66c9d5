/*
 * Drives a beam visual effect that waits until its parent RotateObject reports completion, then
 * changes colour once and spins about z with a DOTween rotation in the chosen direction. When that
 * rotation finishes, its OnComplete lambda sets a direction flag, and from then on every Update
 * clears the parent's completion flag. isFirst limits the colour change and spin start to one per
 * enable, and OnEnable resets every flag and the start angle. The object needs a parent that
 * carries RotateObject and a VisualEffect exposing "BeamColor".
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class HalfBeamRotation : MonoBehaviour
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

    bool isFirst;
    bool onCompletedL;
    bool onCompletedR;

    int power = 1;


    // General methods

    private void OnEnable()
    {
        this.isFirst = true;

        this.onCompletedL = false;
        this.onCompletedR = false;

        transform.eulerAngles = new Vector3(0, 0, this.init_angle);

        var effect = GetComponent<UnityEngine.VFX.VisualEffect>();
        var color = new Color(24.75472f, 9.458171f, 23.32877f, 1);
        effect.SetVector4("BeamColor", color);
    }

    /// <summary>
    /// The coroutine only starts the tween and then waits rotationTime, with nothing after the
    /// wait, so the tween's callbacks, not the coroutine, set the flags.
    /// </summary>
    private IEnumerator RotationHalfBeam()
    {
        if (this.rotationDirection == eRotationDirection.Clockwise)
        {
            // Each loop lasts rotationTime, so the defaults of one loop at 5 seconds complete
            // after 5 seconds and then set the flag.
            this.transform.DOLocalRotate(new Vector3(0, 0, 0), this.rotationTime, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear).SetLoops(this.loop_num, LoopType.Restart).OnComplete(() => {
                    this.onCompletedR = true;
                });
        }
        else
        {
            // With FastBeyond360, rotating to 360 is taken as a full turn rather than the shortest
            // path.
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
        // The parent's RotateObject is looked up on every frame, and isFirst keeps this branch to
        // a single run.
        if (this.transform.parent.GetComponent<RotateObject>().GetOnComplete() && this.isFirst)
        {
            var effect = GetComponent<UnityEngine.VFX.VisualEffect>();
            var color = new Color(9.461227f, 12.28444f, 24.75471f, 1);
            effect.SetVector4("BeamColor", color);

            this.isFirst = false;
            this.StartCoroutine(this.RotationHalfBeam());
        }

        // Either flag is enough: this beam turns one way only, so the parent flag is cleared once
        // its own tween has finished.
        if(this.onCompletedL || this.onCompletedR)
        {
            // This runs on every frame after completion, not just once.
            this.transform.parent.GetComponent<RotateObject>().SetOnComplete(false);
        }
    }

    // Custom methods
    public int GetPower()
    {
        return power;
    }
}
