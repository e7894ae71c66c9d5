/*
 * Keeps a spawned bullet pinned to a snake's launch point and handles its turning. LateUpdate runs
 * at execution order 100, so this happens after most other scripts have moved it each frame. The
 * bullet either faces a locked aim position or keeps a fixed world rotation. The owning snake is
 * told exactly once that the bullet is gone. Initialize must run first, because until it does
 * there is no owner and no target.
 */
using UnityEngine;

[DefaultExecutionOrder(100)]
public class KuchinawaSnakeBitBulletLink : MonoBehaviour
{
    private KuchinawaSnakeBit owner;
    private Transform followTarget;
    private Quaternion fallbackWorldRotation;
    private Vector3 lockedAimPosition;
    private bool hasLockedAim;
    private bool hasNotifiedOwner;

    public void Initialize(
        KuchinawaSnakeBit snake,
        Transform launchTransform,
        Quaternion worldRotation,
        Vector3 aimPosition,
        bool useLockedAim)
    {
        owner = snake;
        followTarget = launchTransform;
        fallbackWorldRotation = worldRotation;
        lockedAimPosition = aimPosition;
        hasLockedAim = useLockedAim;
        hasNotifiedOwner = false;
    }

    public void NotifyBulletReleased()
    {
        NotifyOwnerIfNeeded();
    }

    private void OnDisable()
    {
        NotifyOwnerIfNeeded();
    }

    private void LateUpdate()
    {
        if (followTarget != null)
        {
            transform.position = followTarget.position;
        }

        if (hasLockedAim)
        {
            Vector3 toAim = lockedAimPosition - transform.position;
            if (toAim.sqrMagnitude > 0.0001f)
            {
                // Bullet sprites treat local down as forward, so rotating down onto the aim
                // direction faces the bullet at the target. An aim point within 0.01 units
                // (sqrMagnitude 0.0001) falls through to the fallback rotation.
                transform.rotation = Quaternion.FromToRotation(Vector3.down, toAim.normalized);
                return;
            }
        }

        transform.rotation = fallbackWorldRotation;
    }

    private void OnDestroy()
    {
        NotifyOwnerIfNeeded();
    }

    private void NotifyOwnerIfNeeded()
    {
        // Release, disable and destroy can all reach here. The flag and the cleared owner make
        // only the first call count.
        if (hasNotifiedOwner || owner == null)
        {
            return;
        }

        hasNotifiedOwner = true;
        owner.ConsumeOnBulletDestroyed();
        owner = null;
        followTarget = null;
    }
}
