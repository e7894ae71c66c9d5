/*
 * Keeps track of whether the player is held in a bubble, counts the left/right struggle inputs
 * that free them, and gives a timed immunity after release during which the sprite is drawn at
 * half alpha. Bind must supply the icon, the required count, the immunity length, the move action
 * and the sprite renderer before the other methods are used. Initialize hides the icon, and
 * EnableStruggleInput subscribes OnStruggleInput. A trap is set with SetTrappedState(true,
 * bubble), and once the count is reached the handler asks that bubble to release the player.
 * SetTrappedState(false) starts the immunity, while ClearTrappedStateWithoutImmunity and
 * ReleaseFromBubbleCompletely reset everything and end any immunity at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

[DisallowMultipleComponent]
public class BubbleTrapController : MonoBehaviour
{
    private GameObject struggleIcon;
    private int requiredStruggleCount;
    private float bubbleImmunityDuration;
    private InputActionReference moveActionReference;
    private SpriteRenderer spriteRenderer;

    private bool isTrappedInBubble;
    private bool isImmuneToBubbleTrap;
    private int struggleCount;
    private SimpleBubbleBullet currentBubble;
    /// <summary>
    /// Sign of the last counted horizontal push, or 0 before any push. A push counts only when its
    /// sign differs from this, so holding one direction counts once and each left/right flip counts
    /// again.
    /// </summary>
    private float lastInputDirection;
    /// <summary>
    /// Handle of the running immunity coroutine, kept so a new release or a cancel can stop it;
    /// null when none runs.
    /// </summary>
    private Coroutine bubbleImmunityCoroutine;

    public bool IsTrappedInBubble => isTrappedInBubble;

    public bool IsImmuneToBubbleTrap => isImmuneToBubbleTrap;

    public SimpleBubbleBullet CurrentBubble => currentBubble;

    public void Bind(GameObject struggleIconObject, int struggleCountRequired, float immunityDuration,
        InputActionReference moveAction, SpriteRenderer playerSpriteRenderer)
    {
        struggleIcon = struggleIconObject;
        requiredStruggleCount = struggleCountRequired;
        bubbleImmunityDuration = immunityDuration;
        moveActionReference = moveAction;
        spriteRenderer = playerSpriteRenderer;
    }

    public void Initialize()
    {
        if (struggleIcon != null)
        {
            struggleIcon.SetActive(false);
        }
    }

    public void EnableStruggleInput()
    {
        if (moveActionReference == null)
        {
            return;
        }

        // Each call adds one more subscription, so each call should be paired with one
        // DisableStruggleInput. That method only unsubscribes and leaves the action enabled.
        moveActionReference.action.Enable();
        moveActionReference.action.performed += OnStruggleInput;
    }

    public void DisableStruggleInput()
    {
        if (moveActionReference == null)
        {
            return;
        }

        moveActionReference.action.performed -= OnStruggleInput;
    }

    public void CancelBubbleImmunity()
    {
        if (bubbleImmunityCoroutine != null)
        {
            StopCoroutine(bubbleImmunityCoroutine);
            bubbleImmunityCoroutine = null;
        }

        isImmuneToBubbleTrap = false;
        // Stopping the coroutine skips its own colour restore, so alpha is set back to 1 here.
        RestoreFullOpacity();
    }

    public void ClearTrappedStateWithoutImmunity()
    {
        isTrappedInBubble = false;
        currentBubble = null;
        struggleCount = 0;
        lastInputDirection = 0f;

        if (struggleIcon != null)
        {
            struggleIcon.SetActive(false);
        }

        // This also ends any immunity already running, so the player can be trapped again straight
        // away.
        CancelBubbleImmunity();
    }

    public void ResetForContinue()
    {
        ReleaseFromBubbleCompletely();
    }

    public void ReleaseFromBubbleCompletely()
    {
        if (currentBubble != null)
        {
            // The bubble is told to let go before the local state is cleared, because clearing
            // drops the only reference to it.
            currentBubble.ReleasePlayerForExternalRevive();
        }

        ClearTrappedStateWithoutImmunity();
        gameObject.layer = LayerMask.NameToLayer("Default");
    }

    public void RestoreFullOpacity()
    {
        if (spriteRenderer == null)
        {
            return;
        }

        Color color = spriteRenderer.color;
        spriteRenderer.color = new Color(color.r, color.g, color.b, 1f);
    }

    public void SetTrappedState(bool isTrapped, SimpleBubbleBullet bubble = null)
    {
        isTrappedInBubble = isTrapped;

        if (isTrapped)
        {
            currentBubble = bubble;
            // A new trap starts counting from zero, and a direction of 0 lets the first strong
            // push either way count.
            struggleCount = 0;
            lastInputDirection = 0f;

            if (struggleIcon != null)
            {
                struggleIcon.SetActive(true);
            }
        }
        else
        {
            currentBubble = null;

            if (struggleIcon != null)
            {
                struggleIcon.SetActive(false);
            }

            // Only release through this path grants immunity, using the duration given to Bind.
            StartBubbleTrapImmunity(bubbleImmunityDuration);
        }

        Debug.Log($"プレイヤーの泡捕獲状態が {isTrapped} に設定されました。");
    }

    private void StartBubbleTrapImmunity(float duration)
    {
        if (bubbleImmunityCoroutine != null)
        {
            StopCoroutine(bubbleImmunityCoroutine);
            // 半透明のまま次の無敵が元の色として取り込まないように戻す
            RestoreFullOpacity();
        }

        bubbleImmunityCoroutine = StartCoroutine(BubbleTrapImmunityCoroutine(duration));
    }

    private IEnumerator BubbleTrapImmunityCoroutine(float duration)
    {
        isImmuneToBubbleTrap = true;
        Debug.Log($"泡に対する無敵を開始しました。持続時間: {duration}秒");

        // The colour taken here is restored at the end of the wait, so it must be fully opaque
        // when the coroutine starts.
        Color originalColor = spriteRenderer.color;
        spriteRenderer.color = new Color(originalColor.r, originalColor.g, originalColor.b, 0.5f);

        yield return new WaitForSeconds(duration);

        spriteRenderer.color = originalColor;
        isImmuneToBubbleTrap = false;
        Debug.Log("泡に対する無敵が終了しました。");
        bubbleImmunityCoroutine = null;
    }

    private void OnStruggleInput(InputAction.CallbackContext context)
    {
        if (!isTrappedInBubble || currentBubble == null)
        {
            return;
        }

        // Only the x part of the move value is read; vertical input never counts as a struggle.
        float inputValue = context.ReadValue<Vector2>().x;

        // With a required count of 4, the inputs right, left, right, left count 1 to 4 and release
        // on the fourth, while right, right counts only 1. Inputs of 0.5 or less are ignored and
        // leave the last direction as it is.
        if (Mathf.Abs(inputValue) > 0.5f && Mathf.Sign(inputValue) != lastInputDirection)
        {
            lastInputDirection = Mathf.Sign(inputValue);
            struggleCount++;
            Debug.Log($"Struggle Count: {struggleCount}/{requiredStruggleCount}");

            if (struggleCount >= requiredStruggleCount)
            {
                currentBubble.ForceReleasePlayer();
            }
        }
    }
}
