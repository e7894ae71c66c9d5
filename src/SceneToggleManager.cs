/*
 * Keeps a persistent singleton that loads the TestMode scene additively and hidden, then swaps
 * between it and the select scene when pause is pressed on the select screen. Entering test mode
 * snapshots the player stats, applies the selected shot type, stops combat effects and BGM, shows
 * the test scene and then switches the input action map one frame later. Leaving test mode
 * reverses these steps and restores the stats. The manager destroys itself as soon as the active
 * scene is neither of the two.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class SceneToggleManager : MonoBehaviour
{
    [Header("InputSystem設定")]
    [SerializeField] private PlayerInput playerInput;

    // ==========================================
    // GameFeatureGateから現在の切り替え先を動的に取得
    // ==========================================
    private string selectScene => GameFeatureGate.GetSelectConvertSceneName();
    
    [Header("Title_UIマップ内のポーズアクションを設定")]
    [SerializeField] private InputActionProperty selectPauseAction;
    [SerializeField] private string selectActionMap = "Title_UI";
    [SerializeField] private string testActionMap = "Player";

    [Header("TestModeシーンで初期状態で強制非アクティブにするオブジェクト名")]
    [SerializeField] private List<string> objectsToDisableInTest = new List<string>
    {
        "PauseCanvas", 
        "BombCollision", 
        "KonburstCollision"
    };

    private string testScene = "TestMode";
    private bool _isTestMode = false;

    // バックアップ変数
    private PlayerInfoManager.StageInfo _backupStageInfo;
    /// <summary>
    /// Set only by BackupPlayerStats, so RestorePlayerStats does nothing without a snapshot.
    /// </summary>
    private bool _hasStatsBackup = false;
    private int _backupMaxHp;
    private int _backupCurrentHp;
    private int _backupKonNum;
    private int _backupBombNum;
    private int _backupShotLv;
    private int _backupSpeedLv;
    private bool _backupIsShield;
    
    private static SceneToggleManager instance;
    /// <summary>
    /// Update does nothing until this is true.
    /// </summary>
    public bool IsLoaded { get; private set; }

    private void Awake() {
        if (instance != null && instance != this) {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }
    private void OnDestroy() {
        if (instance == this) {
            instance = null;
        }
    }
    private void Start() {
        // Destroy is deferred, so a duplicate destroyed in Awake must not run the setup below.
        if (instance != this) {
            return;
        }
        // Kept across loads so the additively loaded scenes can be swapped without losing the stat
        // backup.
        DontDestroyOnLoad(gameObject);

        if (playerInput == null) {
            playerInput = FindObjectOfType<PlayerInput>();
        }

        if(!SceneManager.GetSceneByName(testScene).isLoaded) {

            // Loaded additively, then hidden once loading completes, so the select scene stays
            // visible.
            SceneManager.LoadSceneAsync(
                testScene,
                LoadSceneMode.Additive
            ).completed += (op) => {

                IsLoaded = true;
                // This pass reaches listed objects at any depth, including inactive ones; the next
                // call only deactivates the scene's root objects.
                ApplyInitialObjectStates(testScene);
                SetSceneObjectsActive(testScene, false);

            };
            
        } else {

            // In this branch the test scene's objects are not hidden here.
            IsLoaded = true;

        }
        
    }

    private void Update() {

        if (!IsLoaded) {
            return;
        }

        string currentActive = SceneManager.GetActiveScene().name;

        // Any other active scene ends the manager's life.
        if (currentActive != selectScene && currentActive != testScene) {

            Debug.Log("<color=red>【ログ】本編シーンへの遷移を検知しました。SceneToggleManagerを自動破棄します。</color>");
            Destroy(gameObject);
            return;
        }

        if (currentActive == selectScene) {

            // The pause action is re-enabled every frame it is found disabled, so pause keeps
            // working after map switches.
            if (selectPauseAction.action != null && !selectPauseAction.action.enabled) {
                selectPauseAction.action.Enable();
            }

            // Pause is read only in the select scene; in the test scene, returning needs an
            // outside call to ToggleTestMode.
            if (selectPauseAction.action != null && selectPauseAction.action.WasPressedThisFrame()) {
                Debug.Log("<color=cyan>【ログ】セレクト画面でポーズ入力（Esc/パッド）を検知！ToggleTestModeを呼び出します。</color>");
                ToggleTestMode();
            }
        }

    }

    public void ToggleTestMode() {
        _isTestMode = !_isTestMode;
        // Published through a static flag that other code can read.
        PlayerInfoManager.isTestModeActive = _isTestMode;

        Debug.Log($"【ログ】ToggleTestModeが実行されました。目標モード: {(_isTestMode ? "TestMode" : selectScene)}");

        if (_isTestMode) {

            // Taken before the shot type is changed, so leaving test mode restores the earlier
            // stats.
            BackupPlayerStats();

            // TestModeへ入る前に、現在の2D選択UIで確定した魂バートを反映する。
            ISelectConvertSceneController selectController = SelectConvertSceneControllerLocator.FindActive();
            if (selectController != null) {
                // MenuIndex is cast straight to SHOT_TYPE, so menu order must match the enum
                // order.
                PlayerInfoStateSync.SetConvertShotType(
                    PlayerAccess.GetRuntimeState(),
                    (SHOT_TYPE)selectController.MenuIndex
                );
                Debug.Log($"<color=yellow>【TestMode】選択中の弾「{PlayerInfoManager.g_CONVERTSHOT}」をテストモードに適用しました！</color>");
            }

            StopTestModeCombatEffects();

            if (SoundManager.Instance != null) {
                // StopBGM stops whichever music channel is playing; Stop takes a channel, not a BGM id.
                SoundManager.Instance.StopBGM();
            }

            // 1. 選択シーンのオブジェクトを先に非表示
            SetSceneObjectsActive(selectScene, false);

            // 2. テストシーンのオブジェクトを表示
            SetSceneObjectsActive(testScene, true);

            // 3. アクションマップの切り替えも少し遅延
            StartCoroutine(DelaySwitchActionMap(testActionMap));
            
        } else {

            // ==========================================
            // BGM復旧
            // ==========================================
            PlayerInfoManager.isTestModeActive = false;
            StopTestModeCombatEffects();
            // Hide test first, then show select; showing select also makes it the active scene,
            // which keeps Update from destroying the manager.
            SetSceneObjectsActive(testScene, false);
            SetSceneObjectsActive(selectScene, true);

            // Overwrites any stat changes made during the test.
            RestorePlayerStats();

            if (SoundManager.Instance != null) {
                SoundManager.Instance.PlayBGM(SoundBGM.BGM_SELECT);
            }

            StartCoroutine(DelaySwitchActionMap(selectActionMap));
        }
    }

    private void StopTestModeCombatEffects() {
        // Each subsystem is null-checked, so missing managers are skipped.
        if (PlayerAccess.GetBombManager() != null) {
            PlayerAccess.GetBombManager().ForceStopAllEffects();
        }

        PlayerShotManager shotManager = PlayerAccess.GetShotManager();
        if (shotManager != null) {
            shotManager.ForceReset();
        }

        if (SoundManager.Instance != null) {
            SoundManager.Instance.StopPlayerCombatSfx();
        }
    }

    private void BackupPlayerStats() {
        _backupMaxHp = PlayerInfoManager.g_MAXHP;
        _backupCurrentHp = PlayerInfoManager.g_CURRENTHP;
        _backupKonNum = PlayerInfoManager.g_KONNUM;
        _backupBombNum = PlayerInfoManager.g_BOMBNUM;
        _backupShotLv = PlayerInfoManager.g_SHOT_LV;
        _backupSpeedLv = PlayerInfoManager.g_SPEED_LV;
        _backupIsShield = PlayerInfoManager.g_IS_SHIELD;
        _hasStatsBackup = true;
    }

    private void RestorePlayerStats() {
        if (!_hasStatsBackup) {
            return;
        }

        PlayerInfoManager.SetInfo(
            _backupMaxHp,
            _backupCurrentHp,
            _backupKonNum,
            _backupBombNum,
            _backupShotLv,
            _backupSpeedLv,
            _backupIsShield
        );
        // Cleared so a second restore without a new backup changes nothing.
        _hasStatsBackup = false;
    }

    // 1フレーム待ってからアクションマップを切り替えるコルーチン
    private System.Collections.IEnumerator DelaySwitchActionMap(string mapName) {
        // Waits one frame after the scene swap before touching input.
        yield return null;

        ISelectConvertSceneController selectController =
            SelectConvertSceneControllerLocator.FindActive();

        // The map is only switched when an active select controller provides a PlayerInput, and it
        // then replaces the stored one.
        if (selectController != null && selectController.SelectPlayerInput != null) {
            playerInput = selectController.SelectPlayerInput;

            if (playerInput != null) {
                playerInput.gameObject.SetActive(true);
                playerInput.enabled = true;

                playerInput.SwitchCurrentActionMap(mapName);

                if (playerInput.currentActionMap != null) {
                    playerInput.currentActionMap.Enable();
                }

                Debug.Log($"【ログ】セレクト画面への帰還に伴い、アクションマップを「{mapName}」に復旧しました。");
            }
        }
    }

    // シーンの初期ロード直後に、対象オブジェクトを強制的に消す
    private void ApplyInitialObjectStates(string sceneName) {

        Scene targetScene = SceneManager.GetSceneByName(sceneName);

        if (!targetScene.isLoaded) {
            return;
        }

        // This also returns assets and prefabs; the loaded-scene check below limits it to objects
        // in the target scene.
        GameObject[] allObjects = Resources.FindObjectsOfTypeAll<GameObject>();
        foreach (GameObject obj in allObjects) {

            if (obj.scene.isLoaded && obj.scene == targetScene) {

                // Matched by name, so every object with a listed name is disabled, wherever it
                // sits in the hierarchy.
                if (objectsToDisableInTest.Contains(obj.name)) {
                    obj.SetActive(false);
                    Debug.Log($"【ログ】初期化：{obj.name} を事前に無効化しました。");
                }
                
            }
        }
    }

    private void SetSceneObjectsActive(string sceneName, bool isActive) {

        Scene targetScene = SceneManager.GetSceneByName(sceneName);

        if (!targetScene.isLoaded) {
            return;
        }

        List<GameObject> rootObjects = new List<GameObject>();
        // Only root objects are toggled; children follow their root's state.
        targetScene.GetRootGameObjects(rootObjects);

        foreach (GameObject obj in rootObjects) {

            // SceneToggleManager自身を維持
            if (obj == gameObject) {
                continue;
            }

            // TestModeシーンが表示状態に切り替わるタイミングで、特定オブジェクトを強制的にOFFのまま維持する
            if (sceneName == testScene && isActive && objectsToDisableInTest.Contains(obj.name)) {
                obj.SetActive(false);
                continue;
            }

            // それ以外は通常通りオブジェクトのアクティブ状態を切り替える
            obj.SetActive(isActive);
        }

        // The most recently shown scene becomes the active scene, which is what Update checks.
        if (isActive) {
            SceneManager.SetActiveScene(targetScene);
        }
    }
}
