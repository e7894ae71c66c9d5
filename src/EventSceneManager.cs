/*
 * Holds this scene's boss object behind a per-scene static Instance that other code reads through
 * GetBossObject.
 */
using UnityEngine;

/// <summary>
/// ボス戦の演出シーンの管理（シーンごとのシングルトン）。そのステージのボスを保持する。
/// </summary>
public class EventSceneManager : MonoBehaviour
{
    public static EventSceneManager Instance { get; private set; }

    [Header("ボス")]
    [SerializeField]
    [Tooltip("このステージのボスのオブジェクト")]
    private GameObject bossObject;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        // Cleared only while it still points here, so a newer scene's instance is kept.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// このステージのボスを返す（未設定・破棄済みなら null）
    /// </summary>
    public GameObject GetBossObject()
    {
        return bossObject;
    }
}
