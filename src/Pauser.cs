/*
 * Pauses and resumes whole object hierarchies. Each Pauser adds itself to a static list on Awake
 * and removes itself on OnDestroy. The static Pause and Resume walk that list, and StaticIsPause
 * mirrors the last call. Each instance records which behaviours and 2D rigidbodies were active
 * when paused, so resuming re-enables only those.
 */
using System.Collections.Generic;
using UnityEngine;
using VFX = UnityEngine.VFX;

/// <summary>
/// Pauser. Componentsをポーズする
/// </summary>
public class Pauser : MonoBehaviour
{
    static List<Pauser> targets = new List<Pauser>();
    public static bool StaticIsPause = false;

    Behaviour[] pauseBehavs = null;
    Rigidbody2D[] pauseRB = null;
    bool isPause = false;

    void Awake()
    {
        targets.Add(this);
    }
    void OnDestroy()
    {
        targets.Remove(this);
    }

    void OnPause()
    {
        // Without this guard, a second pause would record an empty set of enabled components and
        // the first set could not be restored.
        if (isPause) return;
        // Components already disabled at pause time are not recorded, so they stay disabled after
        // OnResume.
        pauseBehavs = System.Array.FindAll(GetComponentsInChildren<Behaviour>(), obj => obj.enabled == true);
        pauseRB = System.Array.FindAll(GetComponentsInChildren<Rigidbody2D>(), obj => obj.simulated == true);
        foreach (var obj in pauseBehavs)
        {
            // VisualEffect components stay enabled and are paused through their pause flag below.
            if (obj != null && !(obj is VFX.VisualEffect))
            {
                obj.enabled = false;
            }
        }

        foreach (var obj in GetComponentsInChildren<VFX.VisualEffect>())
        {
            obj.pause = true;
        }

        foreach (var obj in pauseRB)
        {
            if (obj != null)
            {
                obj.simulated = false;
            }
        }
        isPause = true;
    }
    void OnResume()
    {
        if (!isPause) return;
        foreach (var obj in pauseBehavs)
        {
            if (obj != null)
            {
                obj.enabled = true;
            }
        }

        // VisualEffects are found again rather than recorded, so every one under the object is
        // unpaused.
        foreach (var obj in GetComponentsInChildren<VFX.VisualEffect>())
        {
            obj.pause = false;
        }

        foreach (var obj in pauseRB)
        {
            if (obj != null)
            {
                obj.simulated = true;
            }
        }

        pauseBehavs = null;
        pauseRB = null;
        isPause = false;
    }

    /// <summary>
    /// 全AppObjectPauserをポーズする
    /// </summary>
    public static void Pause()
    {
        foreach (var p in targets)
        {
            if (p != null)
            {
                p.OnPause();
            }
        }

        StaticIsPause = true;
    }

    /// <summary>
    /// 全AppObjectPauserをレジュームする
    /// </summary>
    public static void Resume()
    {
        foreach (var p in targets)
        {
            if (p != null)
            {
                p.OnResume();
            }
        }

        StaticIsPause = false;
    }
}
