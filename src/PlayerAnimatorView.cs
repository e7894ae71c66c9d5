/*
 * Chooses which animator controller drives the player sprite from facing, damage, shield and
 * horizontal movement, and plays a two-stage death animation. Bind supplies the animator, sixteen
 * controllers and the PlayerMovement. UpdateSpriteForGameState sends the work to a front or back
 * helper, and both helpers apply the same checks in the same order: damage first, then locked
 * movement, then horizontal direction.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

[DisallowMultipleComponent]
public class PlayerAnimatorView : MonoBehaviour
{
    /// <summary>
    /// This field is serialized, but Bind overwrites it, even with null. A null animator makes both
    /// public methods return without doing anything.
    /// </summary>
    [SerializeField] private Animator animator;

    private RuntimeAnimatorController animPlayerFront;
    private RuntimeAnimatorController animPlayerFrontLeft;
    private RuntimeAnimatorController animPlayerFrontRight;
    private RuntimeAnimatorController animPlayerFrontDamage;
    private RuntimeAnimatorController animPlayerBack;
    private RuntimeAnimatorController animPlayerBackLeft;
    private RuntimeAnimatorController animPlayerBackRight;
    private RuntimeAnimatorController animPlayerBackDamage;
    private RuntimeAnimatorController animPlayerDeath1;
    private RuntimeAnimatorController animPlayerDeath2;
    private RuntimeAnimatorController animPlayerShieldFront;
    private RuntimeAnimatorController animPlayerShieldFrontLeft;
    private RuntimeAnimatorController animPlayerShieldFrontRight;
    private RuntimeAnimatorController animPlayerShieldBack;
    private RuntimeAnimatorController animPlayerShieldBackLeft;
    private RuntimeAnimatorController animPlayerShieldBackRight;
    /// <summary>
    /// Supplies CanMove and the horizontal direction. If this is null, the player is treated as
    /// able to move with no horizontal input, so the straight pose is shown.
    /// </summary>
    private PlayerMovement playerMovement;

    public void Bind(
        Animator targetAnimator,
        RuntimeAnimatorController playerFront,
        RuntimeAnimatorController playerFrontLeft,
        RuntimeAnimatorController playerFrontRight,
        RuntimeAnimatorController playerFrontDamage,
        RuntimeAnimatorController playerBack,
        RuntimeAnimatorController playerBackLeft,
        RuntimeAnimatorController playerBackRight,
        RuntimeAnimatorController playerBackDamage,
        RuntimeAnimatorController playerDeath1,
        RuntimeAnimatorController playerDeath2,
        RuntimeAnimatorController playerShieldFront,
        RuntimeAnimatorController playerShieldFrontLeft,
        RuntimeAnimatorController playerShieldFrontRight,
        RuntimeAnimatorController playerShieldBack,
        RuntimeAnimatorController playerShieldBackLeft,
        RuntimeAnimatorController playerShieldBackRight,
        PlayerMovement movement)
    {
        animator = targetAnimator;
        animPlayerFront = playerFront;
        animPlayerFrontLeft = playerFrontLeft;
        animPlayerFrontRight = playerFrontRight;
        animPlayerFrontDamage = playerFrontDamage;
        animPlayerBack = playerBack;
        animPlayerBackLeft = playerBackLeft;
        animPlayerBackRight = playerBackRight;
        animPlayerBackDamage = playerBackDamage;
        animPlayerDeath1 = playerDeath1;
        animPlayerDeath2 = playerDeath2;
        animPlayerShieldFront = playerShieldFront;
        animPlayerShieldFrontLeft = playerShieldFrontLeft;
        animPlayerShieldFrontRight = playerShieldFrontRight;
        animPlayerShieldBack = playerShieldBack;
        animPlayerShieldBackLeft = playerShieldBackLeft;
        animPlayerShieldBackRight = playerShieldBackRight;
        playerMovement = movement;
    }

    public void UpdateSpriteForGameState(bool facingFront, bool isDamaged, bool isShielded)
    {
        if (animator == null)
        {
            return;
        }

        if (facingFront)
        {
            ApplyFrontSprite(isDamaged, isShielded);
        }
        else
        {
            ApplyBackSprite(isDamaged, isShielded);
        }
    }

    /// <summary>
    /// Shows the first death controller for 0.8 s and then the second for 1 s, 1.8 s in all. The
    /// delays use scaled time on Update, so a slowed time scale stretches them. Cancelling the
    /// token throws OperationCanceledException out of the await and skips the remaining swap.
    /// </summary>
    public async UniTask PlayDeathAnimationSequence(CancellationToken cancellationToken)
    {
        if (animator == null)
        {
            return;
        }

        animator.runtimeAnimatorController = animPlayerDeath1;
        await UniTask.Delay(TimeSpan.FromSeconds(0.8f), false, PlayerLoopTiming.Update, cancellationToken);
        animator.runtimeAnimatorController = animPlayerDeath2;
        await UniTask.Delay(TimeSpan.FromSeconds(1f), false, PlayerLoopTiming.Update, cancellationToken);
    }

    private void ApplyFrontSprite(bool isDamaged, bool isShielded)
    {
        // Damage wins over shield: a damaged, shielded player shows the plain damage controller,
        // since no shielded damage variant exists.
        if (isDamaged)
        {
            animator.runtimeAnimatorController = animPlayerFrontDamage;
            return;
        }

        // While movement is locked, the leaning poses are skipped and the straight pose is shown,
        // with the shield variant if shielded.
        if (playerMovement != null && !playerMovement.CanMove)
        {
            animator.runtimeAnimatorController = isShielded ? animPlayerShieldFront : animPlayerFront;
            return;
        }

        // Only 1 (right) and -1 (left) pick a leaning pose; any other value falls to the straight
        // pose. For example, horizontal 1 with isShielded true selects animPlayerShieldFrontRight.
        int horizontal = playerMovement != null ? playerMovement.GetHorizontalCheck() : 0;
        if (horizontal == 1)
        {
            animator.runtimeAnimatorController = isShielded ? animPlayerShieldFrontRight : animPlayerFrontRight;
        }
        else if (horizontal == -1)
        {
            animator.runtimeAnimatorController = isShielded ? animPlayerShieldFrontLeft : animPlayerFrontLeft;
        }
        else
        {
            animator.runtimeAnimatorController = isShielded ? animPlayerShieldFront : animPlayerFront;
        }
    }

    /// <summary>
    /// Mirrors ApplyFrontSprite using the back-facing controllers, so a change to one order of
    /// checks usually needs the same change in the other.
    /// </summary>
    private void ApplyBackSprite(bool isDamaged, bool isShielded)
    {
        if (isDamaged)
        {
            animator.runtimeAnimatorController = animPlayerBackDamage;
            return;
        }

        if (playerMovement != null && !playerMovement.CanMove)
        {
            animator.runtimeAnimatorController = isShielded ? animPlayerShieldBack : animPlayerBack;
            return;
        }

        int horizontal = playerMovement != null ? playerMovement.GetHorizontalCheck() : 0;
        if (horizontal == 1)
        {
            animator.runtimeAnimatorController = isShielded ? animPlayerShieldBackRight : animPlayerBackRight;
        }
        else if (horizontal == -1)
        {
            animator.runtimeAnimatorController = isShielded ? animPlayerShieldBackLeft : animPlayerBackLeft;
        }
        else
        {
            animator.runtimeAnimatorController = isShielded ? animPlayerShieldBack : animPlayerBack;
        }
    }
}
