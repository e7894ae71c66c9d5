using UnityEngine;

/// <summary>
/// 自機の体力と盾。Start で PlayerRuntimeState から値を受け取る。
/// </summary>
[DisallowMultipleComponent]
public class PlayerHealth : MonoBehaviour
{
    private PlayerSceneBindings sceneBindings;
    private int currentHealth;
    private int maxHealth;
    private bool isShielded;

    public bool IsHealthInitialized { get; private set; }

    public void ApplySceneBindings(PlayerSceneBindings bindings)
    {
        sceneBindings = bindings;
    }

    void Start()
    {
        PlayerRuntimeState state = PlayerAccess.GetRuntimeState();
        maxHealth = PlayerInfoStateSync.GetMaxHealth(state);
        currentHealth = PlayerInfoStateSync.GetCurrentHealth(state);
        isShielded = PlayerInfoStateSync.GetIsShielded(state);
        IsHealthInitialized = true;
    }

    public int GetCurrentHealth()
    {
        return currentHealth;
    }

    public int GetCurrentMaxHealth()
    {
        return maxHealth;
    }

    public bool GetIsShielded()
    {
        return isShielded;
    }
}
