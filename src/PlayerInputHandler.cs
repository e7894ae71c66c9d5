/*
 * Turns the PlayerInput component's Move, Shot, ConvertShot and Bomb actions into C# events for
 * the rest of the player code. Initialize looks up the actions once. StartListening and
 * StopListening attach and detach the handlers as a pair, guarded by isListening, and OnDisable
 * also detaches them. Shot and bomb input can each be switched off: the flag stops event
 * forwarding, and the same call disables the InputAction itself, while move input is never gated.
 * Move values are cached in CurrentMoveValue so callers can poll instead of subscribing.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// プレイヤー入力の一元化クラス。
/// Input System の PlayerInput アクションを購読し、移動・ショット・ボム等を通知する。
/// </summary>
[DisallowMultipleComponent]
public class PlayerInputHandler : MonoBehaviour
{
    [SerializeField]
    [Tooltip("同一 GameObject の PlayerInput")]
    private PlayerInput playerInput;

    private InputAction moveAction;
    private InputAction shotAction;
    private InputAction convertShotAction;
    private InputAction bombAction;

    private bool isListening;
    private bool isShotInputEnabled = true;
    private bool isBombInputEnabled = true;

    public event Action<Vector2> OnMove;

    public event Action<InputAction.CallbackContext> OnShotStarted;

    public event Action<InputAction.CallbackContext> OnShotCanceled;

    public event Action<InputAction.CallbackContext> OnConvertShotStarted;

    public event Action<InputAction.CallbackContext> OnConvertShotCanceled;

    public event Action<InputAction.CallbackContext> OnBombPerformed;

    /// <summary>
    /// 移動入力の最新値。
    /// </summary>
    public Vector2 CurrentMoveValue { get; private set; }

    public bool IsInitialized { get; private set; }

    /// <summary>
    /// 入力アクションを解決する。PlayerRoot.Awake から呼ぶ。
    /// </summary>
    public void Initialize()
    {
        if (playerInput == null)
        {
            playerInput = GetComponent<PlayerInput>();
        }

        // Without a PlayerInput, IsInitialized stays false, so each later StartListening call
        // retries Initialize and then returns because moveAction is still null.
        if (playerInput == null)
        {
            Debug.LogError("[PlayerInputHandler] PlayerInput が見つかりません。");
            return;
        }

        // throwIfNotFound makes a missing action name throw here, leaving IsInitialized false and
        // keeping any actions already resolved above it.
        moveAction = playerInput.actions.FindAction(PlayerInputActions.Move, throwIfNotFound: true);
        shotAction = playerInput.actions.FindAction(PlayerInputActions.Shot, throwIfNotFound: true);
        convertShotAction = playerInput.actions.FindAction(PlayerInputActions.ConvertShot, throwIfNotFound: true);
        bombAction = playerInput.actions.FindAction(PlayerInputActions.Bomb, throwIfNotFound: true);
        IsInitialized = true;
    }

    /// <summary>
    /// イベント購読を開始する（通常ゲームプレイ時）。
    /// </summary>
    public void StartListening()
    {
        if (!IsInitialized)
        {
            Initialize();
        }

        // The isListening guard stops repeated calls from adding the handlers twice, which would
        // raise each event twice per input.
        if (isListening || moveAction == null)
        {
            return;
        }

        moveAction.performed += HandleMovePerformed;
        moveAction.canceled += HandleMoveCanceled;
        shotAction.started += HandleShotStarted;
        shotAction.canceled += HandleShotCanceled;
        convertShotAction.started += HandleConvertShotStarted;
        convertShotAction.canceled += HandleConvertShotCanceled;
        bombAction.performed += HandleBombPerformed;

        isListening = true;
    }

    /// <summary>
    /// イベント購読を解除する（タイトル・リザルト時等）。
    /// </summary>
    public void StopListening()
    {
        if (!isListening || moveAction == null)
        {
            return;
        }

        moveAction.performed -= HandleMovePerformed;
        moveAction.canceled -= HandleMoveCanceled;
        shotAction.started -= HandleShotStarted;
        shotAction.canceled -= HandleShotCanceled;
        convertShotAction.started -= HandleConvertShotStarted;
        convertShotAction.canceled -= HandleConvertShotCanceled;
        bombAction.performed -= HandleBombPerformed;

        isListening = false;
        // The cached move value is reset without raising OnMove, so subscribers are not told that
        // movement went neutral.
        CurrentMoveValue = Vector2.zero;
    }

    /// <summary>
    /// ショット・魂ショット入力の有効/無効（脱力・死亡等）。
    /// </summary>
    public void SetShotInputEnabled(bool enabled)
    {
        isShotInputEnabled = enabled;
        // Before Initialize the actions are null and only the flag is stored; ApplyShotInputState
        // can push it onto the actions later.
        ApplyShotActionEnableState(shotAction, enabled);
        ApplyShotActionEnableState(convertShotAction, enabled);
    }

    public bool IsShotInputEnabled => isShotInputEnabled;

    /// <summary>
    /// ボム入力の有効/無効（警告状態・演出中等）。
    /// </summary>
    public void SetBombInputEnabled(bool enabled)
    {
        isBombInputEnabled = enabled;
        if (bombAction != null)
        {
            if (enabled)
            {
                bombAction.Enable();
            }
            else
            {
                bombAction.Disable();
            }
        }
    }

    /// <summary>
    /// 現在のボム入力フラグを InputAction に反映する（外部からアクションを有効化した後に呼ぶ）。
    /// </summary>
    public void ApplyBombInputState()
    {
        SetBombInputEnabled(isBombInputEnabled);
    }

    public bool IsBombInputEnabled => isBombInputEnabled;

    /// <summary>
    /// 現在のショット入力フラグをアクションに反映する。
    /// </summary>
    public void ApplyShotInputState()
    {
        SetShotInputEnabled(isShotInputEnabled);
    }

    public InputAction GetMoveAction()
    {
        return moveAction;
    }

    public InputAction GetShotAction()
    {
        return shotAction;
    }

    public InputAction GetConvertShotAction()
    {
        return convertShotAction;
    }

    public InputAction GetBombAction()
    {
        return bombAction;
    }

    /// <summary>
    /// Detaching here stops a disabled object from receiving callbacks; nothing in this class
    /// reattaches on enable, so StartListening has to be called again.
    /// </summary>
    private void OnDisable()
    {
        StopListening();
    }

    private void HandleMovePerformed(InputAction.CallbackContext context)
    {
        // performed fires on each value change, so CurrentMoveValue tracks the latest vector, e.g.
        // (1, 0) while holding right.
        CurrentMoveValue = context.ReadValue<Vector2>();
        OnMove?.Invoke(CurrentMoveValue);
    }

    private void HandleMoveCanceled(InputAction.CallbackContext context)
    {
        // canceled fires when the control returns to rest, so the value is forced to zero rather
        // than read from the context.
        CurrentMoveValue = Vector2.zero;
        OnMove?.Invoke(CurrentMoveValue);
    }

    private void HandleShotStarted(InputAction.CallbackContext context)
    {
        // The flag is checked even though SetShotInputEnabled disables the action, because the
        // action is exposed and can be enabled elsewhere while the flag stays false; canceled is
        // dropped too, so a release during the off period is never reported.
        if (!isShotInputEnabled)
        {
            return;
        }

        OnShotStarted?.Invoke(context);
    }

    private void HandleShotCanceled(InputAction.CallbackContext context)
    {
        if (!isShotInputEnabled)
        {
            return;
        }

        OnShotCanceled?.Invoke(context);
    }

    private void HandleConvertShotStarted(InputAction.CallbackContext context)
    {
        if (!isShotInputEnabled)
        {
            return;
        }

        OnConvertShotStarted?.Invoke(context);
    }

    private void HandleConvertShotCanceled(InputAction.CallbackContext context)
    {
        if (!isShotInputEnabled)
        {
            return;
        }

        OnConvertShotCanceled?.Invoke(context);
    }

    private static void ApplyShotActionEnableState(InputAction action, bool enabled)
    {
        if (action == null)
        {
            return;
        }

        if (enabled)
        {
            action.Enable();
        }
        else
        {
            action.Disable();
        }
    }

    /// <summary>
    /// Bomb listens to performed rather than started, so it reacts once the action's interaction
    /// completes; shots use started and canceled to track press and release.
    /// </summary>
    private void HandleBombPerformed(InputAction.CallbackContext context)
    {
        if (!isBombInputEnabled)
        {
            return;
        }

        OnBombPerformed?.Invoke(context);
    }
}
