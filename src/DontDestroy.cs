/*
 * Keeps a single instance of this GameObject alive across scene loads.
 */
using UnityEngine;

/// <summary>
/// シーンをまたいで保持され続けるオブジェクトに付与する処理
/// </summary>
public class DontDestroy : MonoBehaviour
{
    /// <summary>
    /// Holds the first instance to run Awake; any later one destroys its own GameObject before
    /// reaching DontDestroyOnLoad.
    /// </summary>
    public static DontDestroy Instance { get; private set; }
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // コピー。動的インスタンスを作成し、その新しいインスタンスをシーンに配置。
        Instantiate(gameObject);

        // Only the surviving instance is marked to persist across scene loads.
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        
    }
}
