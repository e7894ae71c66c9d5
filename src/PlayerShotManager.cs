using UnityEngine;

/// <summary>
/// 自機の通常弾。Start で PlayerRuntimeState からショットレベルを受け取る。
/// </summary>
[DisallowMultipleComponent]
public class PlayerShotManager : MonoBehaviour
{
    private PlayerSceneBindings sceneBindings;
    private int normalShotLevel;

    public bool IsShotLogicInitialized { get; private set; }

    public void ApplySceneBindings(PlayerSceneBindings bindings)
    {
        sceneBindings = bindings;
    }

    void Start()
    {
        normalShotLevel = PlayerInfoStateSync.GetShotLevel(PlayerAccess.GetRuntimeState());
        IsShotLogicInitialized = true;
    }

    public int GetNormalShotLevel()
    {
        return normalShotLevel;
    }
}
