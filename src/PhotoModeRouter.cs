/*
 * Forwards presses of the Cancel action to the assigned PhotoModeManager each frame.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// ギャラリー表示中のキャンセル入力を <see cref="PhotoModeManager.HandleCancelInput"/> へ振り分ける。
/// </summary>
public class PhotoModeRouter : MonoBehaviour
{
    [SerializeField]
    private PhotoModeManager photoModeManager;

    private InputAction _cancelAction; // Cancelアクション参照

    void OnEnable()
    {
        // Looks up the first PlayerInput in the scene on every enable; if none is found, Update
        // does nothing.
        PlayerInput playerInput = FindObjectOfType<PlayerInput>();
        if (playerInput != null)
        {
            _cancelAction = playerInput.actions["Cancel"];
        }
    }

    void Update()
    {
        if (_cancelAction != null && _cancelAction.WasPressedThisFrame())
        {
            photoModeManager.HandleCancelInput();
        }
    }
}
