using UnityEngine;

/// <summary>
/// ゲーム進行の管理（シーンごとのシングルトン）。
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    [SerializeField]
    [Tooltip("PlayerRoot 導入前のプレイヤー参照")]
    private GameObject player;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 旧来のプレイヤー参照（PlayerAccess のフォールバック用）
    /// </summary>
    public GameObject GetPlayerLegacy()
    {
        return player;
    }
}
