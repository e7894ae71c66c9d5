/*
 * Gives the player a short slowed-time window after a hit, in which pressing bomb cancels the hit.
 * TryStartGraceBomb checks the host and starts GraceBombCoroutine, which sets Time.timeScale to
 * the configured scale and counts real seconds. A press with a bomb in stock or a full gauge fires
 * the bomb; otherwise, when the window runs out, the host's OnGraceBombFailed applies the hit.
 * IsGraceBombActive stays true while the window is open so that collision handlers ignore further
 * contacts.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

[DisallowMultipleComponent]
public class GraceBombController : MonoBehaviour
{
    /// <summary>
    /// The host decides when a window is blocked, turns a collider into damage, applies a missed
    /// hit, and owns the laser-damage flag.
    /// </summary>
    public interface IGraceBombHost
    {
        bool ShouldBlockGraceBomb();

        int GetBulletPower(Collider2D collision);

        void OnGraceBombFailed(int power, Collider2D collision, GameObject collisionObject);

        bool IsTakingLaserDamage { get; set; }
    }

    public bool IsGraceBombActive { get; private set; }

    private float graceBombTimeWindow;
    private float graceBombTimeScale;
    private InputAction bombAction;
    private IGraceBombHost host;

    public void Bind(IGraceBombHost graceBombHost, InputAction bombInputAction, float timeWindow, float timeScale)
    {
        host = graceBombHost;
        bombAction = bombInputAction;
        graceBombTimeWindow = timeWindow;
        graceBombTimeScale = timeScale;
    }

    private void OnDisable()
    {
        // Deactivating the player stops the window's coroutine, so the slow motion it set is
        // undone here.
        if (IsGraceBombActive)
        {
            Time.timeScale = 1f;
            IsGraceBombActive = false;
        }
    }

    public void TryStartGraceBomb(Collider2D collision)
    {
        if (host == null || host.ShouldBlockGraceBomb() || IsGraceBombActive)
        {
            return;
        }

        StartCoroutine(GraceBombCoroutine(collision));
    }

    public void TryStartGraceBombForLaser(Collider2D collision)
    {
        // While laser damage is already ticking, a new laser contact opens no window.
        if (host.IsTakingLaserDamage)
        {
            return;
        }

        TryStartGraceBomb(collision);
    }

    private IEnumerator GraceBombCoroutine(Collider2D collision)
    {
        // Power and object are read at contact, before the window opens, and are passed unchanged
        // to the failure handler.
        int power = host.GetBulletPower(collision);
        GameObject collisionObject = collision.gameObject;

        IsGraceBombActive = true;
        Time.timeScale = graceBombTimeScale;

        // The timer advances by unscaled time, so the window lasts real seconds whatever the slow
        // scale is: a 0.5 s window at scale 0.1 still ends after 0.5 real seconds.
        float timer = 0f;
        bool bombPressed = false;

        while (timer < graceBombTimeWindow)
        {
            // Pauser disables this component, and OnDisable closes the window; the window waits
            // out the pause and opens again on resume.
            if (!enabled)
            {
                yield return new WaitUntil(() => enabled);
                IsGraceBombActive = true;
                Time.timeScale = graceBombTimeScale;
            }

            if (bombAction != null && bombAction.WasPressedThisFrame())
            {
                PlayerBombManager bombManager = PlayerAccess.GetBombManager();
                if (bombManager != null)
                {
                    // A press counts only with at least one bomb or a gauge of 1 or more;
                    // otherwise it is ignored and the window keeps running.
                    bool canManualBomb = bombManager.GetBombNum() > 0 || bombManager.GetKonburstGaugeValue() >= 1f;
                    if (canManualBomb)
                    {
                        bombPressed = true;
                        bombManager.ActivateBombOrKonburst();
                        break;
                    }
                }
            }

            timer += Time.unscaledDeltaTime;
            yield return null;
        }

        // Time scale goes back to 1 rather than to any earlier value.
        Time.timeScale = 1f;

        if (bombPressed)
        {
            Debug.Log("<color=yellow><b>喰らいボム成功！</b></color>");
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_BOMB, 39);
        }
        else
        {
            Debug.Log("喰らいボム失敗...");
            host.OnGraceBombFailed(power, collision, collisionObject);
        }

        // The flag is cleared only after the outcome is handled, so the failure handler still runs
        // while the window counts as active.
        IsGraceBombActive = false;
    }
}
