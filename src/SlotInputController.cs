/*
 * Starts a reel spin on the frame a button action is pressed. An action assigned in the Inspector
 * is used as-is; otherwise Awake creates a Space-key action. The action is enabled and disabled
 * together with this component.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class SlotInputController : MonoBehaviour
{
    [SerializeField] ReelManager reelManager;

    [Header("InputSystemのスピンアクション（未設定時は Space キー）")]
    [SerializeField]
    InputActionProperty spinAction;

    InputAction resolvedSpinAction;
    bool ownsFallbackAction;

    const string DefaultSpinBindingPath = "<Keyboard>/space";

    void Awake()
    {
        if (spinAction.action != null)
        {
            resolvedSpinAction = spinAction.action;
        }
        else
        {
            resolvedSpinAction = new InputAction("SlotSpin", InputActionType.Button, DefaultSpinBindingPath);
            ownsFallbackAction = true;
        }
    }

    void OnEnable()
    {
        resolvedSpinAction?.Enable();
    }

    void OnDisable()
    {
        resolvedSpinAction?.Disable();
    }

    void OnDestroy()
    {
        // Only the fallback action created here is disposed; an assigned action is left to its
        // owner.
        if (ownsFallbackAction && resolvedSpinAction != null)
        {
            resolvedSpinAction.Dispose();
            resolvedSpinAction = null;
        }
    }

    void Update()
    {
        if (resolvedSpinAction == null)
            return;

        if (!resolvedSpinAction.WasPressedThisFrame())
            return;

        if (reelManager == null) return;

        reelManager.StartSpin();
    }
}
