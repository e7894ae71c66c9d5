/*
 * Holds the single player root: it owns the PlayerRuntimeState, wires up the input handler and
 * scene bindings, and carries state across scenes through PlayerInfoStateSync. Awake settles
 * duplicates, builds the state from the global store or from defaults, then resolves components
 * and initializes input. OnDestroy gathers values from the player components and writes them back
 * to the global store, unless a one-shot suppress flag or the TestMode scene blocks it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// プレイヤー統合の親ルート。単一プレイヤー自機を前提としたシングルトン集約点。
/// </summary>
[DefaultExecutionOrder(-50)]
[DisallowMultipleComponent]
public class PlayerRoot : MonoBehaviour
{
    private static PlayerRoot instance;

    [SerializeField]
    [Tooltip("プレイヤー設定 ScriptableObject")]
    private PlayerConfig config;

    [SerializeField]
    [Tooltip("入力ハンドラ（同一 GameObject）")]
    private PlayerInputHandler inputHandler;

    [SerializeField]
    [Tooltip("シーン外参照（同一 GameObject）")]
    private PlayerSceneBindings sceneBindings;

    [SerializeField]
    [Tooltip("起動時に PlayerInfoManager から状態を復元するか")]
    private bool restoreStateOnAwake = true;

    private PlayerRuntimeState runtimeState;

    /// <summary>
    /// シーン上のプレイヤー統合。未登録時は null。
    /// </summary>
    public static PlayerRoot Instance => instance;

    public PlayerConfig Config => config;

    public PlayerRuntimeState RuntimeState => runtimeState;

    public PlayerInputHandler InputHandler => inputHandler;

    public PlayerSceneBindings SceneBindings => sceneBindings;

    /// <summary>
    /// 委譲先 MonoBehaviour（移動・ショット・被弾・ボム）の GetComponent に使う GameObject。
    /// </summary>
    public GameObject PlayerGameObject => gameObject;

    private const string TestModeSceneName = "TestMode";

    private void Awake()
    {
        // When two roots meet, the one in the active scene wins: a root left in a scene that is
        // not active gives way to the new one, and otherwise the newcomer destroys itself.
        if (instance != null && instance != this)
        {
            Scene activeScene = SceneManager.GetActiveScene();
            if (gameObject.scene == activeScene && instance.gameObject.scene != activeScene)
            {
                PlayerRoot staleInstance = instance;
                // Clearing instance first means the stale root's OnDestroy, which runs later, sees
                // instance != itself and skips its push, so it cannot overwrite global state or
                // null out the new instance.
                instance = null;
                Destroy(staleInstance.gameObject);
            }
            else
            {
                Debug.LogWarning("[PlayerRoot] 重複インスタンスを破棄します。");
                Destroy(gameObject);
                return;
            }
        }

        instance = this;
        // A fresh state is built on every Awake; values persist between scenes only through the
        // global store.
        runtimeState = new PlayerRuntimeState();

        if (restoreStateOnAwake)
        {
            PlayerInfoStateSync.RestoreFromGlobal(runtimeState);
        }
        else
        {
            runtimeState.ApplyDefaults();
        }

        CacheComponentsIfNeeded();
        inputHandler?.Initialize();
    }

    private void OnDestroy()
    {
        if (instance != this)
        {
            return;
        }

        // The suppress flag is read and then cleared, so it blocks only this one destroy.
        bool suppressPush = PlayerInfoStateSync.SuppressPushToGlobalOnDestroy;
        PlayerInfoStateSync.SuppressPushToGlobalOnDestroy = false;

        if (gameObject.scene.name == TestModeSceneName)
        {
            suppressPush = true;
        }

        if (!suppressPush)
        {
            // Components are synced into the state first, so the push writes the values they hold
            // at destroy time rather than those loaded in Awake.
            PlayerInfoStateSync.SyncFacadesToRuntimeState(gameObject, runtimeState);
            PlayerInfoStateSync.PushToGlobal(runtimeState);
        }

        instance = null;
    }

    /// <summary>
    /// PlayerInfoManager の各フィールドから RuntimeState を復元する。
    /// </summary>
    public void RefreshStateFromGlobal()
    {
        PlayerInfoStateSync.RestoreFromGlobal(runtimeState);
    }

    /// <summary>
    /// RuntimeState の値を PlayerInfoManager に書き戻す。
    /// </summary>
    public void PushStateToGlobal()
    {
        PlayerInfoStateSync.PushToGlobal(runtimeState);
    }

    /// <summary>
    /// PlayerSceneBindings の未アサイン項目を確認する。
    /// </summary>
    public bool ValidateSceneBindings()
    {
        if (sceneBindings == null)
        {
            Debug.LogWarning("[PlayerRoot] PlayerSceneBindings が未設定です。");
            return false;
        }

        return sceneBindings.ValidateReferences();
    }

    private void CacheComponentsIfNeeded()
    {
        if (inputHandler == null)
        {
            inputHandler = GetComponent<PlayerInputHandler>();
        }

        if (sceneBindings == null)
        {
            sceneBindings = GetComponent<PlayerSceneBindings>();
        }

        // PlayerBindingsBootstrap is added at runtime when missing, so the object always ends up
        // carrying one.
        if (GetComponent<PlayerBindingsBootstrap>() == null)
        {
            gameObject.AddComponent<PlayerBindingsBootstrap>();
        }

        if (config == null)
        {
            Debug.LogWarning("[PlayerRoot] PlayerConfig が未設定です。Inspector からアサインしてください。");
        }
    }
}
