/*
 * Holds the per-scene game state, pause and continue flow behind a static Instance that Awake sets
 * and OnDestroy clears only while it still points at this object. SetGameState stores the state
 * and raises GameStateChanged with its int value, and GetGameState returns the same int, so
 * callers compare against the enum cast to int. Update reads the Pause action each frame and
 * toggles through SetPause, which saves Time.timeScale before freezing so resuming restores it.
 * After the player dies, ShowContinueAsync freezes time and awaits the continue UI, then either
 * spends a continue and drains the souls, or goes through GiveUpAsync to the title scene.
 */
using System;
using System.Collections;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// ゲーム進行の管理（シーンごとのシングルトン）。
/// ゲームの状態・ポーズ・自機死亡後のコンティニューを扱う。
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>ゲームの状態（int として扱う。0:ザコ戦 1:ボス戦 2:イベント）</summary>
    public enum GameState
    {
        /// <summary>
        /// GameMain casts to 0. Zako aliases it, so both names become 0; BeforeBossStaging is 1 and
        /// Event is 2.
        /// </summary>
        GameMain,
        /// <summary>ザコ戦（GameMain と同じ状態）</summary>
        Zako = GameMain,
        BeforeBossStaging,
        Event
    }

    public static GameManager Instance { get; private set; }

    /// <summary>ショップからコンバートショット選択に来たか（選択後の遷移で1度だけ使って戻す）</summary>
    public static bool fromShopFlagForConvertSelect = false;

    /// <summary>ゲームの状態が変わったときに新しい状態を通知する</summary>
    public static event Action<int> GameStateChanged;

    [SerializeField]
    [Tooltip("PlayerRoot 導入前のプレイヤー参照")]
    private GameObject player;

    [SerializeField]
    [Tooltip("シーン開始時のゲームの状態")]
    private GameState gameState = GameState.GameMain;

    [SerializeField]
    [Tooltip("ポーズ入力を読む PlayerInput（自機）")]
    private PlayerInput playerInput;

    [SerializeField]
    [Tooltip("明るさを変える背景")]
    private SpriteRenderer backGroundRenderer;

    [SerializeField]
    [Tooltip("背景の明るさを変える時間（秒）")]
    private float backGroundFadeDuration = 1f;

    [SerializeField]
    [Tooltip("死亡時のコンティニュー UI")]
    private ContinueUIManager continueUIManager;

    [SerializeField]
    [Tooltip("ゲームオーバー表示からタイトルへ戻るまでの時間（秒）")]
    private float gameOverDuration = 3f;

    private InputAction pauseAction;
    private bool pauseSwitch;
    /// <summary>
    /// Starts at 1, so a resume with no earlier pause returns to normal speed.
    /// </summary>
    private float timeScaleBeforePause = 1f;

    void Awake()
    {
        // Each Awake overwrites Instance, so the newest GameManager in the loaded scene is the one
        // other code reaches.
        Instance = this;
        if (playerInput != null)
        {
            // If the action map has no Pause action, FindAction gives null and Update never
            // toggles pause.
            pauseAction = playerInput.actions.FindAction("Pause");
        }
    }

    void Update()
    {
        if (pauseAction != null && pauseAction.WasPressedThisFrame())
        {
            // Each press flips the current state, so the same button both pauses and resumes.
            SetPause(!pauseSwitch);
        }
    }

    void OnDestroy()
    {
        // Cleared only while it still refers to this object, so an Instance set by a newer Awake
        // is left in place.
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

    public int GetGameState()
    {
        return (int)gameState;
    }

    /// <summary>
    /// ゲームの状態を変えて通知する
    /// </summary>
    public void SetGameState(GameState state)
    {
        gameState = state;
        // Listeners get the int form; for example, Event arrives as 2.
        GameStateChanged?.Invoke((int)state);
    }

    /// <summary>
    /// 背景の明るさ（1 で元の色）を時間をかけて変える
    /// </summary>
    public IEnumerator ChangeBackGroundBrightness(float brightness)
    {
        if (backGroundRenderer == null)
        {
            yield break;
        }

        // Only RGB is scaled and alpha is kept; brightness 0.5 gives (0.5, 0.5, 0.5, a), and 1
        // returns to white, the unmodified sprite colour.
        Color color = new Color(brightness, brightness, brightness, backGroundRenderer.color.a);
        // WaitForCompletion lets the calling coroutine yield until the tween reaches the target
        // colour.
        yield return backGroundRenderer.DOColor(color, backGroundFadeDuration).WaitForCompletion();
    }

    public bool GetPauseSwitch()
    {
        return pauseSwitch;
    }

    /// <summary>
    /// Pauser の付いたオブジェクトを止める・再開する（ポーズ中はゲーム時間も止め、解除で元の速さに戻す）
    /// </summary>
    public void SetPause(bool isPause)
    {
        pauseSwitch = isPause;
        StageCameraQualityController.NotifyPauseStateChanged(isPause);
        if (isPause)
        {
            Pauser.Pause();
            // Saved before zeroing, so a slowed speed such as 0.1 comes back as 0.1 on resume
            // rather than 1.
            timeScaleBeforePause = Time.timeScale;
            Time.timeScale = 0f;
            Debug.Log("ポーズ");
            return;
        }

        Pauser.Resume();
        // Resume order is Pauser first, then the saved speed, then input re-subscription below.
        Time.timeScale = timeScaleBeforePause;
        // Pauser が無効化した入力ハンドラは購読が外れるので、再開時に購読し直す
        PlayerAccess.GetRoot()?.InputHandler?.StartListening();
        Debug.Log("ポーズ解除");
    }

    /// <summary>
    /// 自機死亡後にコンティニュー画面を出す。true: コンティニュー / false: あきらめる
    /// </summary>
    public async UniTask<bool> ShowContinueAsync(Transform playerTransform, CancellationToken ct)
    {
        if (continueUIManager == null)
        {
            Debug.LogWarning("[GameManager] ContinueUIManager が未設定です。");
            await GiveUpAsync(ct);
            return false;
        }

        // コンティニュー画面の間はゲームを止める（画面の演出は時間停止の影響を受けない）
        Time.timeScale = 0f;
        // ShowAsync resolves true for continue and false for giving up; time stays at 0 while it
        // waits.
        bool isContinue = await continueUIManager.ShowAsync(ct);
        if (!isContinue)
        {
            await GiveUpAsync(ct);
            return false;
        }

        // イージー以外はコンティニュー残数を消費する
        if (PlayerInfoManager.g_gameMode != PlayerInfoManager.GameMode.Easy)
        {
            // Easy mode continues cost nothing; in other modes the shared static counter drops by
            // one, and the log below reports it.
            PlayerInfoManager.g_continueCount--;
        }

        // 集めた魂を自機に吸収させ、所持数を空にする
        int souls = MoneyManager.Instance != null ? MoneyManager.Instance.GetMoney() : 0;
        // The effect gets the total read before it is cleared, so, for example, 1200 souls are
        // shown flowing in, and then both the stored count and the display are set to 0.
        await continueUIManager.PlaySoulAbsorptionEffect(playerTransform, souls, ct);
        MoneyManager.Instance?.SetMoneyAndTarget(0);
        // Sets normal speed directly, not any value saved by SetPause.
        Time.timeScale = 1f;
        Debug.Log($"コンティニュー（残り{PlayerInfoManager.g_continueCount}）");
        return true;
    }

    /// <summary>
    /// ゲームオーバーを表示し、周回をはじめからにしてタイトルへ戻る
    /// </summary>
    private async UniTask GiveUpAsync(CancellationToken ct)
    {
        Debug.Log("ゲームオーバー");
        // Live player bullets are pooled or destroyed before the game-over object is shown.
        OnScreenPlayerBulletRegistry.ReturnOrDestroyAllRegistered();
        GameObject gameOverObject = PlayerAccess.GetRoot()?.SceneBindings?.GameOverObject;
        if (gameOverObject != null)
        {
            gameOverObject.SetActive(true);
        }

        // Unscaled delay, so the wait still runs while timeScale is 0 as it is coming from the
        // continue screen; cancelling ct stops here and skips the reset and the scene load.
        await UniTask.Delay(TimeSpan.FromSeconds(gameOverDuration), DelayType.UnscaledDeltaTime, cancellationToken: ct);
        // 体力 0 の状態を次の周回に持ち越さない
        PlayerInfoStateSync.SuppressPushToGlobalOnDestroy = true;
        PlayerInfoManager.ResetInfo();
        Time.timeScale = 1f;
        // Loads Title directly, without preloading; LoadingScene.Instance must exist in the scene.
        LoadingScene.Instance.LoadNextScene("Title");
    }
}
