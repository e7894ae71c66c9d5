/*
 * Puts tempController on this object's Animator for a given number of seconds, then restores the
 * controller captured in Awake; callers must run SwapForSeconds with StartCoroutine.
 */
using System.Collections;
using UnityEngine;

public class TemporaryAnimatorSwapper : MonoBehaviour
{
    [SerializeField] private RuntimeAnimatorController tempController;
    private RuntimeAnimatorController defaultController;
    private Animator animator;

    void Awake()
    {
        animator = GetComponent<Animator>();
        defaultController = animator.runtimeAnimatorController;
    }

    public IEnumerator SwapForSeconds(float duration)
    {
        animator.runtimeAnimatorController = tempController;
        yield return new WaitForSeconds(duration);
        animator.runtimeAnimatorController = defaultController;
    }
}
