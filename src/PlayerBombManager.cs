/*
 * Facade on the player that owns the bomb count and the soul-burst gauge. BombKonburstLogic holds
 * counts and permission, BombKonburstView draws icons and the gauge, and BombKonburstOrchestrator
 * plays the effects, calling back through the IBombKonburstHost members exposed here. Start binds
 * runtime state to the logic before reading the bomb count, then gives the view and orchestrator
 * the scene bindings received earlier through ApplySceneBindings. A bomb input fires a soul burst
 * when the gauge is full and otherwise spends one stocked bomb, and the can-bomb flag stays false
 * until EnableBomb or ForceStopAllEffects sets it back.
 */
using System;
using System.Collections;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 自機のボム（ファサード）。ボム数と魂バーストゲージのロジック・View・演出（BombKonburstOrchestrator）を束ね、
/// ボム入力でストックを使うボム、またはゲージ MAX で妖術ごとの魂バーストを発動する。
/// 値は Start で PlayerRuntimeState から受け取る。
/// </summary>
[DisallowMultipleComponent]
public class PlayerBombManager : MonoBehaviour, BombKonburstOrchestrator.IBombKonburstHost
{
    [SerializeField] private BombKonburstView bombKonburstView;
    [SerializeField] private BombKonburstOrchestrator bombKonburstOrchestrator;
    [SerializeField] private KuchinawaSnakeBitManager snakeBitManager;

    [Header("ボム演出")]
    [SerializeField] private GameObject whiteOutImage;
    [SerializeField] private GameObject honeGBoomPrefab;
    [SerializeField] private GameObject bombBoomPrefab;
    [SerializeField] private GameObject bombParticlePrefab;

    [Header("魂バースト演出")]
    [SerializeField] private GameObject konburstCutinPrefab;
    [SerializeField] private GameObject doujiKonburstPrefab;
    [SerializeField] private GameObject tsukumoKonburstPrefab;
    [SerializeField] private GameObject kuchinawaKonburstPrefab;
    [SerializeField] private GameObject[] kuramaSoulBurstIconPrefabs;
    [SerializeField] private GameObject wadatsumiTamatebakoPrefab;
    [SerializeField] private ReelManager wadatsumiReelManager;
    [SerializeField] private GameObject hakumenClonePrefab;

    [Header("ボム UI")]
    [SerializeField] private GameObject bombIconPrefab;
    [SerializeField] private Sprite gaugeDefaultSprite;

    [Header("コンバートショット")]
    [SerializeField] private ConvertShotData convertShotData;

    /// <summary>ボム演出の開始・終了を通知する（BombResistant など）</summary>
    public static event Action OnBombStart;
    /// <summary>
    /// Raised only through InvokeOnBombEnd.
    /// </summary>
    public static event Action OnBombEnd;

    /// <summary>
    /// Created with the component, so BombLogic exists before Start, but its values are bound only
    /// in Start.
    /// </summary>
    private readonly BombKonburstLogic bombKonburstLogic = new BombKonburstLogic();
    private PlayerSceneBindings sceneBindings;
    private PlayerInputHandler inputHandler;
    private PlayerConfig config;

    /// <summary>
    /// Becomes true once the logic has its runtime state, limits and bomb count.
    /// </summary>
    public bool IsBombInitialized { get; private set; }

    public Transform PlayerTransform => transform;

    public PlayerHealth PlayerHealth => PlayerAccess.GetHealth();

    public BombKonburstLogic BombLogic => bombKonburstLogic;

    public KuchinawaSnakeBitManager SnakeBitManager => snakeBitManager;

    public PlayerShotManager PlayerShotManager => PlayerAccess.GetShotManager();

    /// <summary>
    /// Must run before Start for the view and orchestrator to get scene UI; after that the stored
    /// bindings are used only by ForceStopAllEffects.
    /// </summary>
    public void ApplySceneBindings(PlayerSceneBindings bindings)
    {
        sceneBindings = bindings;
    }

    void Start()
    {
        PlayerRoot root = PlayerAccess.GetRoot();
        config = root != null ? root.Config : null;
        // Without a PlayerRoot, falls back to a PlayerInputHandler on this object.
        inputHandler = root != null ? root.InputHandler : GetComponent<PlayerInputHandler>();
        if (inputHandler != null)
        {
            // Subscribed through a lambda that ignores its argument, so this handler cannot be
            // unsubscribed later.
            inputHandler.OnBombPerformed += _ => OnBombInput();
        }

        PlayerRuntimeState state = PlayerAccess.GetRuntimeState();
        bombKonburstLogic.BindRuntimeState(state);
        // Without config, the fallbacks are at most 5 bombs and a bomb power of 0.
        bombKonburstLogic.Bind(convertShotData, config != null ? config.BombMaxNum : 5, config != null ? config.BombPower : 0f);
        bombKonburstLogic.InitializeBombCount(PlayerInfoStateSync.GetBombCount(state));
        bombKonburstLogic.SetCanBomb(true);
        bombKonburstLogic.SyncInfiniteBomb(DebugSettings.IsInfiniteBomb);
        IsBombInitialized = true;

        if (bombKonburstView != null)
        {
            // The icon count comes from the logic's maximum, so the view must be bound after the
            // logic above.
            bombKonburstView.Bind(bombIconPrefab,
                sceneBindings != null ? sceneBindings.BombIconRoot : null,
                bombKonburstLogic.GetBombMaxNum(),
                sceneBindings != null ? sceneBindings.KonburstSlider : null,
                sceneBindings != null ? sceneBindings.KonburstLamp : null,
                sceneBindings != null ? sceneBindings.KonburstGaugeFill : null,
                gaugeDefaultSprite,
                config != null ? config.KonburstThreshold : 0.999f);
            // Icons are built before the first UpdateBombIcon so there are images to show the
            // count.
            bombKonburstView.BuildBombIcons();
            bombKonburstView.InitializeGaugeVisual();
            bombKonburstView.UpdateBombIcon(bombKonburstLogic.GetBombNum());
        }

        if (bombKonburstOrchestrator != null)
        {
            // Passes this object as host along with every effect prefab and tuning value, with
            // fallbacks such as a 5-second burst when config is missing.
            bombKonburstOrchestrator.Bind(this,
                sceneBindings != null ? sceneBindings.BombFadeObject : null,
                sceneBindings != null && sceneBindings.BombFadeCanvas != null ? sceneBindings.BombFadeCanvas.transform : null,
                sceneBindings != null && sceneBindings.MainCanvas != null ? sceneBindings.MainCanvas.transform : null,
                sceneBindings != null ? sceneBindings.BombCollision : null,
                sceneBindings != null ? sceneBindings.KonBurstCollision : null,
                whiteOutImage, honeGBoomPrefab, bombBoomPrefab, bombParticlePrefab,
                konburstCutinPrefab, doujiKonburstPrefab, tsukumoKonburstPrefab, kuchinawaKonburstPrefab,
                config != null ? config.KonburstDuration : 5f,
                kuramaSoulBurstIconPrefabs,
                config != null ? config.KuramaEffectRadius : 3f,
                config != null ? config.KuramaIconsPerSecond : 10,
                config != null ? config.KuramaIconGenerationDuration : 4f,
                config != null ? config.KuramaIconCollectDuration : 0.3f,
                wadatsumiTamatebakoPrefab, wadatsumiReelManager, convertShotData, hakumenClonePrefab);
        }
    }

    private void OnBombInput()
    {
        // 喰らいボムの受付中は GraceBombController が同じ入力を受け取る
        PlayerHealth health = PlayerAccess.GetHealth();
        // Ignored with no health, while dead, or while the grace-bomb window is open, so one press
        // is never used twice.
        if (health == null || health.IsDeath || (health.GraceBomb != null && health.GraceBomb.IsGraceBombActive))
        {
            return;
        }

        // Pre-check only: either a stocked bomb or a gauge at 1 or more; ActivateBombOrKonburst
        // then decides which one fires.
        if (bombKonburstLogic.GetCanBomb() && (GetBombNum() > 0 || GetKonburstGaugeValue() >= 1f))
        {
            ActivateBombOrKonburst();
        }
    }

    public int GetBombNum()
    {
        return bombKonburstLogic.GetBombNum();
    }

    public float GetKonburstGaugeValue()
    {
        return bombKonburstView != null ? bombKonburstView.GetGaugeValue() : 0f;
    }

    /// <summary>
    /// 魂バーストゲージが MAX なら妖術ごとの魂バースト、そうでなければボムを1つ使って演出を流す
    /// </summary>
    public void ActivateBombOrKonburst()
    {
        if (!bombKonburstLogic.GetCanBomb())
        {
            return;
        }

        // ザコ戦（下向きに撃つ）では演出を上下反転する
        bool flipY = PlayerShotManager == null || PlayerShotManager.GameStatus == (int)GameManager.GameState.GameMain;
        // flipY is true when there is no shot manager or the status is GameMain (0), so in boss
        // state 1 the effects play unflipped. A full gauge takes priority over stocked bombs.
        if (bombKonburstView != null && bombKonburstView.IsKonburstGaugeMax())
        {
            // With the infinite soul-burst debug setting, the gauge stays full and can fire again.
            if (!DebugSettings.IsInfiniteKonBurst)
            {
                bombKonburstView.ResetGaugeVisual();
            }

            // Blocks further bombs until EnableBomb or ForceStopAllEffects; the burst runs as a
            // coroutine on this object, so StopAllCoroutines here stops it.
            bombKonburstLogic.SetCanBomb(false);
            // The burst type follows the current convert shot held in the runtime state.
            SHOT_TYPE shotType = PlayerInfoStateSync.GetConvertShotType(PlayerAccess.GetRuntimeState());
            Debug.Log($"魂バースト発動！（{shotType}）");
            StartCoroutine(KonBurst(shotType, flipY));
            return;
        }

        // TryConsumeBomb receives the infinite-bomb flag and may refuse; if it does, nothing
        // changes and can-bomb stays true.
        if (GetBombNum() <= 0 || !bombKonburstLogic.TryConsumeBomb(DebugSettings.IsInfiniteBomb))
        {
            return;
        }

        bombKonburstLogic.SetCanBomb(false);
        // Icons are refreshed after the bomb is spent, so 3 bombs become 2 icons.
        bombKonburstView?.UpdateBombIcon(GetBombNum());
        Debug.Log($"ボム発動！（残り{GetBombNum()}）");
        StartCoroutine(BombAnimation());
    }

    private IEnumerator KonBurst(SHOT_TYPE shotType, bool flipY)
    {
        // Every shot type without its own case goes to HakumenKonBurst.
        switch (shotType)
        {
            case SHOT_TYPE.DOUJI:
                // Each case hands back the orchestrator's enumerator for StartCoroutine to run;
                // the switch itself never yields.
                return DoujiKonBurst(flipY);
            case SHOT_TYPE.TSUKUMO:
                return TsukumoKonBurst(flipY);
            case SHOT_TYPE.KUCHINAWA:
                return KuchinawaKonBurst(flipY);
            case SHOT_TYPE.KURAMA:
                return KuramaKonBurst(flipY);
            case SHOT_TYPE.WADATSUMI:
                return WadatsumiKonBurst(flipY);
            default:
                return bombKonburstOrchestrator.HakumenKonBurst(flipY);
        }
    }

    public IEnumerator BombAnimation(Ease honeGEase = Ease.OutBack, Ease bombEase = Ease.InCirc)
    {
        return bombKonburstOrchestrator.BombAnimation(honeGEase, bombEase);
    }

    public IEnumerator DoujiKonBurst(bool flipY)
    {
        return bombKonburstOrchestrator.DoujiKonBurst(flipY);
    }

    public IEnumerator TsukumoKonBurst(bool flipY)
    {
        return bombKonburstOrchestrator.TsukumoKonBurst(flipY);
    }

    public IEnumerator KuchinawaKonBurst(bool flipY)
    {
        return bombKonburstOrchestrator.KuchinawaKonBurst(flipY);
    }

    public IEnumerator KuramaKonBurst(bool flipY)
    {
        return bombKonburstOrchestrator.KuramaKonBurst(flipY);
    }

    public IEnumerator WadatsumiKonBurst(bool flipY)
    {
        return bombKonburstOrchestrator.WadatsumiKonBurst(flipY);
    }

    public UniTask PlayKuramaSoulBurstEffect()
    {
        return bombKonburstOrchestrator.PlayKuramaSoulBurstEffect();
    }

    public void StartWadatsumiSlotSequence()
    {
        bombKonburstOrchestrator.StartWadatsumiSlotSequence();
    }

    public void NotifySlotSequenceFinished()
    {
        bombKonburstOrchestrator.NotifySlotSequenceFinished();
    }

    public int GetWadatsumiHealOnRedHeart()
    {
        return bombKonburstLogic.GetWadatsumiHealOnRedHeart();
    }

    public void InvokeOnBombStart()
    {
        OnBombStart?.Invoke();
    }

    public void InvokeOnBombEnd()
    {
        OnBombEnd?.Invoke();
    }

    /// <summary>実行時状態からボム数を読み直して表示し直す（テストモード開始時など）</summary>
    public void ReapplyBombFromRuntime()
    {
        // Reads the count with the same helper Start uses, then refreshes the icons to match.
        bombKonburstLogic.InitializeBombCount(PlayerInfoStateSync.GetBombCount(PlayerAccess.GetRuntimeState()));
        bombKonburstView?.UpdateBombIcon(GetBombNum());
    }

    /// <summary>ボムを使える状態に戻す</summary>
    public void EnableBomb()
    {
        bombKonburstLogic.SetCanBomb(true);
        // Also turns the bomb input back on, which BeginDeathFromDamage in PlayerHealth turns off.
        inputHandler?.SetBombInputEnabled(true);
    }

    /// <summary>
    /// ボム・魂バーストの演出をすべて止めて後片付けする（無敵・ボム禁止・隠したオブジェクトも戻す）
    /// </summary>
    public void ForceStopAllEffects()
    {
        // Stops this object's coroutines first, including the burst or bomb routine started here;
        // the orchestrator's coroutines are stopped separately below.
        StopAllCoroutines();
        if (bombKonburstOrchestrator != null)
        {
            bombKonburstOrchestrator.StopAllCoroutines();
            bombKonburstOrchestrator.CancelKuramaEffect();
            bombKonburstOrchestrator.DestroyAllSpawnedEffects();
            bombKonburstOrchestrator.HideWadatsumiSlot();
            bombKonburstOrchestrator.ResetHakumenClones();
        }

        if (sceneBindings != null)
        {
            // The hit areas are turned off directly, because the routines that would hide them
            // have been stopped.
            sceneBindings.BombCollision?.SetActive(false);
            sceneBindings.KonBurstCollision?.SetActive(false);
        }

        // Ends invincibility, which also stops any blinking and shows the sprite.
        PlayerAccess.GetHealth()?.SetSuperMode(false);
        bombKonburstLogic.SetCanBomb(true);
        // Raises OnBombEnd even when no effect was running, so listeners can get an extra end.
        InvokeOnBombEnd();
    }

    /// <summary>魂バーストゲージを MAX にする</summary>
    public void SetKonburstGaugeMax()
    {
        // Changes only the view, which ActivateBombOrKonburst checks, so the next input becomes a
        // soul burst.
        bombKonburstView?.ApplyGaugeMaxVisual();
    }

    /// <summary>
    /// コンバートショットの命中で魂バーストゲージを増やす（最大溜めか半溜めかで増加量が変わる）
    /// </summary>
    public void PlusKonburstGauge(bool full)
    {
        // The logic works out the increase from a full or half charge and may return false, in
        // which case the gauge is left unchanged.
        if (bombKonburstView != null && bombKonburstLogic.TryCalculateGaugeIncrease(full, DebugSettings.IsInfiniteKonBurst, out float increase))
        {
            bombKonburstView.AddGaugeValue(increase);
        }
    }

    /// <summary>ボムを1つ増やす（上限は PlayerConfig.BombMaxNum）</summary>
    public void AddBomb()
    {
        // AddBomb returns the new count, already capped, and the icons show it.
        bombKonburstView?.UpdateBombIcon(bombKonburstLogic.AddBomb());
    }

    /// <summary>ボム1発の威力</summary>
    public float GetBombPower()
    {
        return bombKonburstLogic.GetBombPower();
    }

    /// <summary>魂バースト弾の威力（現在の妖術）</summary>
    public float GetKonburstShotPower()
    {
        return bombKonburstLogic.GetKonburstShotPower();
    }
}
