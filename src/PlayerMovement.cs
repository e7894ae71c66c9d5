using UnityEngine;

/// <summary>
/// 自機の移動。Start で PlayerRuntimeState からスピードレベルを受け取る。
/// </summary>
[DisallowMultipleComponent]
public class PlayerMovement : MonoBehaviour
{
    private PlayerSceneBindings sceneBindings;
    private int speedLevel;

    public bool IsMovementLogicInitialized { get; private set; }

    public void ApplySceneBindings(PlayerSceneBindings bindings)
    {
        sceneBindings = bindings;
    }

    void Start()
    {
        speedLevel = PlayerInfoStateSync.GetSpeedLevel(PlayerAccess.GetRuntimeState());
        IsMovementLogicInitialized = true;
    }

    public int GetSpeedLevel()
    {
        return speedLevel;
    }
}
