using UnityEngine;

/// <summary>
/// 自機のボム。Start で PlayerRuntimeState からボム所持数を受け取る。
/// </summary>
[DisallowMultipleComponent]
public class PlayerBombManager : MonoBehaviour
{
    private PlayerSceneBindings sceneBindings;
    private int bombNum;

    public bool IsBombInitialized { get; private set; }

    public void ApplySceneBindings(PlayerSceneBindings bindings)
    {
        sceneBindings = bindings;
    }

    void Start()
    {
        bombNum = PlayerInfoStateSync.GetBombCount(PlayerAccess.GetRuntimeState());
        IsBombInitialized = true;
    }

    public int GetBombNum()
    {
        return bombNum;
    }
}
