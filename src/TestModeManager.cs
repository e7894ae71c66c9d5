/*
 * Runs a standalone test mode. The first time the component is enabled, a coroutine resets the
 * time scale and tweens, flags test mode, fades in and re-arms the player from the shared runtime
 * state. It then waits up to five seconds for EnemyManager and for its loading to finish before
 * starting the configured test waves. Update watches the pause action: pressing it deletes all
 * enemies and asks SceneToggleManager to toggle test mode off. Disabling the component clears the
 * flags, so the next enable runs initialization again.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// TestModeを統括する項目です
/// </summary>
public class TestModeManager : MonoBehaviour
{
    /// <summary>
    /// This limit is measured in unscaled time, so it still holds if the time scale changes during
    /// the wait.
    /// </summary>
    private const float WaitForEnemyManagerTimeoutSeconds = 5f;

    [Header("InputSystemのポーズアクションを設定")]
    [SerializeField] InputActionProperty pauseAction;

    [Header("TestMode用の参照")]
    [SerializeField] private GameObject player;
    [SerializeField] private FadeIO fade;

    [Header("TestMode用Wave設定")]
    [SerializeField] private StageWaveDatabase stageWaveDatabase;

    private SceneToggleManager _toggleManager;
    private PlayerInput _playerInput;
    private float _activeTimer;
    private bool _isInitialized;
    private bool _hasStarted;

    private void OnEnable()
    {
        // OnDisable clears this flag, so each enable that follows a disable starts a fresh
        // initialization.
        if (_hasStarted) return;
        _hasStarted = true;
        StartCoroutine(TestModeInit());
    }

    IEnumerator TestModeInit()
    {
        // Test mode expects no GameManager in the scene. Finding one only logs an error, and
        // initialization continues.
        if (GameManager.Instance != null) Debug.LogError("【TestMode】GameManager.Instanceが存在します。GameManagerオブジェクトをobjectsToDisableInTestに追加してください。");
        Debug.Log($"【TestMode】開始時のTime.timeScale={Time.timeScale}");

        // 1. 共通ロジックの初期化
        _toggleManager = FindObjectOfType<SceneToggleManager>();

        // Sets time back to normal speed and resumes every paused DOTween tween, so the fade and
        // enemy motion can run.
        Time.timeScale = 1;
        DOTween.PlayAll();

        PlayerInfoManager.isTestModeActive = true;
        pauseAction.action?.Enable();

        if (player != null)
        {
            _playerInput = player.GetComponent<PlayerInput>();
        }
        else
        {
            _playerInput = FindObjectOfType<PlayerInput>();
            Debug.LogWarning("【TestModeManager】playerが未設定です。FindObjectOfTypeで代替しました。");
        }

        if (fade != null)
        {
            yield return StartCoroutine(fade.StartFadeIn(1f));
        }

        // 3. プレイヤー初期化
        PlayerBombManager playerBombManager = null;
        if (player != null)
        {
            player.GetComponent<PlayerShotManager>()?.EnableShot();
            playerBombManager = player.GetComponent<PlayerBombManager>();
            playerBombManager?.EnableBomb();
        }

        // Runs after shot and bomb are enabled, so health, bombs, shot level and speed level are
        // reapplied from the runtime state before the Konburst gauge is filled.
        ReinitializePlayerForFreshStart();
        if (playerBombManager == null)
        {
            // PlayerAccess is the fallback when no player is assigned or the player has no
            // PlayerBombManager.
            playerBombManager = PlayerAccess.GetBombManager();
        }
        playerBombManager?.SetKonburstGaugeMax();

        float waitTimer = 0f;
        // Checks once per frame. At 60 fps, five seconds is about 300 frames before giving up.
        while (EnemyManager.Instance == null && waitTimer < WaitForEnemyManagerTimeoutSeconds)
        {
            waitTimer += Time.unscaledDeltaTime;
            yield return null;
        }

        if (EnemyManager.Instance == null)
        {
            Debug.LogError("【TestMode】EnemyManager.Instance が見つかりません。敵出現処理を開始できません。");
            yield break;
        }

        // This wait has no time limit and lasts until EnemyManager reports that loading is
        // complete.
        yield return new WaitUntil(() => EnemyManager.Instance.GetIsCompleteLoading());

        if (stageWaveDatabase == null)
        {
            Debug.LogError("【TestMode】stageWaveDatabase が未設定です。TestModeManager の Inspector を確認してください。");
            yield break;
        }

        if (stageWaveDatabase.testModeWaves == null || stageWaveDatabase.testModeWaves.Count == 0)
        {
            Debug.LogError("【TestMode】testModeWaves が未設定または空です。StageWaveDatabase を確認してください。");
            yield break;
        }

        PlayerInfoManager.isTestModeActive = true;
        // The waves run as a coroutine on this component, so they stop if this GameObject is
        // deactivated or destroyed.
        StartCoroutine(EnemyManager.Instance.AppearEnemyForTestMode(stageWaveDatabase.testModeWaves));

        _activeTimer = 0f;
        _isInitialized = true;
        Debug.Log("【ログ】TestModeManager が初期化完了しました。");
    }

    private void ReinitializePlayerForFreshStart()
    {
        if (player == null)
        {
            return;
        }

        // Every component is optional, and the null-conditional calls skip any that are missing.
        PlayerRoot root = player.GetComponent<PlayerRoot>();
        root?.RefreshStateFromGlobal();

        PlayerRuntimeState state = PlayerAccess.GetRuntimeState();

        player.GetComponent<PlayerHealth>()?.ReapplyStateFromRuntime();
        player.GetComponent<PlayerBombManager>()?.ReapplyBombFromRuntime();
        player.GetComponent<PlayerShotManager>()?.SetNormalShotLevel(PlayerInfoStateSync.GetShotLevel(state));
        player.GetComponent<PlayerMovement>()?.SetSpeedLevel(PlayerInfoStateSync.GetSpeedLevel(state));
    }

    private void Update()
    {
        // ポーズ入力の処理
        if (pauseAction.action != null && pauseAction.action.WasPressedThisFrame())
        {
            Debug.Log("<color=orange>【TestMode】ポーズ入力を検知！セレクト画面へ帰還します。</color>");

            // 生存中の全敵を消去
            int clearedEnemyCount = 0;
            if (EnemyManager.Instance != null)
            {
                // The count is taken before deletion, so the log reports how many enemies were
                // removed.
                clearedEnemyCount = EnemyManager.Instance.GetEnemyObjectList().Count;
                EnemyManager.Instance.DeleteAllEnemy();
            }
            Debug.Log($"<color=red>【TestMode】残っていた敵 {clearedEnemyCount} 体を消去しました。</color>");

            // マネージャー経由で確実に自分を消す
            if (_toggleManager != null)
            {
                _toggleManager.ToggleTestMode();
            }
            return;
        }
        if (!_isInitialized)
        {
            return;
        }

        // Outside the TestMode scene the warm-up timer restarts. Inside it, the timer adds
        // unscaled time until it reaches 0.2 seconds and then stops growing.
        if (SceneManager.GetActiveScene().name != "TestMode")
        {
            _activeTimer = 0f;
            return;
        }
        if (_activeTimer < 0.2f)
        {
            _activeTimer += Time.unscaledDeltaTime;
            return;
        }
        }

    private void OnDisable()
    {
        // All three fields are reset so that re-enabling starts from scratch.
        _hasStarted = false;
        _isInitialized = false;
        _activeTimer = 0f;
    }
}
