/*
 * Fires the player's shots and hosts the convert-shot state machine. Start resolves the config and
 * input handler, turns press and release into isShotHeld, and reads the shot level from the
 * runtime state. It then builds the shot UI, creates one strategy per SHOT_TYPE and binds the
 * ConvertShotStateMachine with this component as its host. Each Update, unless shooting is
 * forbidden, steps the state machine and then counts shotTimer down, firing a normal bullet
 * whenever the shot is held and the timer has run out. Level changes are written back through
 * PlayerInfoStateSync. The host properties give the state machine and strategies access to
 * prefabs, input actions, fire points and the active-charge counters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// 自機の射撃（ファサード）。ショット入力の間、通常弾を一定間隔で撃ち、ショットレベルの UI を更新する。
/// コンバートショット（溜め撃ち）は ConvertShotStateMachine のホストとして妖術ごとのストラテジーで撃ち分ける。
/// 値は Start で PlayerRuntimeState から受け取る。
/// </summary>
[DisallowMultipleComponent]
public class PlayerShotManager : MonoBehaviour, ConvertShotStateMachine.IConvertShotHost
{
    /// <summary>
    /// Only LevelupNormalShot and MaximizePower check this cap; SetNormalShotLevel accepts any
    /// value.
    /// </summary>
    private const int MaxNormalShotLevel = 3;

    [Header("通常弾")]
    [SerializeField] private GameObject normalBulletPrefab;
    [SerializeField] private Transform firePoint;

    [Header("見た目")]
    [SerializeField] private PlayerShotView shotView;
    [SerializeField] private GameObject shotPowerIconPrefab;
    [SerializeField] private GameObject normalShotLevelUpEffectPrefab;
    [SerializeField] private GameObject konFieldObject;
    [SerializeField] private GameObject gaugeSlider1;
    [SerializeField] private GameObject gaugeSlider2;

    [Header("コンバートショット")]
    [SerializeField] private ConvertShotData convertShotData;
    [SerializeField] private bool enableFocusCharge = true;
    [SerializeField] private GameObject chargeIndicatorPrefab;
    [SerializeField, Tooltip("ハクメンの弾の発射位置")] private Transform firePoint1;
    [SerializeField] private GameObject doujiBulletPrefab;
    [SerializeField] private GameObject tsukumoBulletPrefab;
    [SerializeField] private GameObject kuchinawaSnakeBitPrefab;
    [SerializeField] private GameObject kuchinawaFullBulletPrefab;
    [SerializeField] private GameObject kuchinawaSaberSlashPrefab;
    [SerializeField] private GameObject kuchinawaSaberScarPrefab;
    [SerializeField] private GameObject[] kuramaFullBulletPrefabs;
    [SerializeField] private GameObject kuramaHalfBulletPrefab;
    [SerializeField] private GameObject wadatsumiFullBulletPrefab;
    [SerializeField] private GameObject wadatsumiHalfBulletPrefab;
    [SerializeField] private ConvertWadatsumiSettings wadatsumiSettings;
    [SerializeField] private GameObject hakumenFullBulletPrefab;
    [SerializeField] private GameObject hakumenHalfBulletPrefab;
    [SerializeField] private KuchinawaSnakeBitManager snakeBitManager;

    /// <summary>通常弾を1発撃つたびに通知する</summary>
    public static event Action OnNormalShotFired;

    private PlayerSceneBindings sceneBindings;
    private PlayerInputHandler inputHandler;
    private PlayerConfig config;
    private int normalShotLevel;
    /// <summary>
    /// Set by the input lambdas in Start. It is cleared when shot input is disabled and in
    /// ForceReset.
    /// </summary>
    private bool isShotHeld;
    /// <summary>
    /// While true, Update skips both the convert-shot processing and normal fire.
    /// </summary>
    private bool isShotForbidden;
    /// <summary>
    /// Counts down every frame and starts at 0, so the first press fires at once. After each shot
    /// it is set back to the interval; with 0.05 s at 60 fps it reaches zero after about three
    /// frames.
    /// </summary>
    private float shotTimer;

    private readonly ConvertShotStateMachine convertShotStateMachine = new ConvertShotStateMachine();
    /// <summary>
    /// Built in Start with one entry per SHOT_TYPE, and null before then.
    /// </summary>
    private Dictionary<SHOT_TYPE, IConvertShotStrategy> convertStrategies;
    /// <summary>
    /// Changed through UpdateKuramaFullChargeCount and kept at 0 or above.
    /// </summary>
    private int activeKuramaFullChargeBulletCount;
    /// <summary>
    /// Changed through UpdateKuchinawaHalfChargeCount and kept at 0 or above.
    /// </summary>
    private int activeKuchinawaHalfChargeCount;

    public bool IsShotLogicInitialized { get; private set; }

    /// <summary>
    /// Lets the state machine and strategies reach this component through the host interface.
    /// </summary>
    public PlayerShotManager ShotManager => this;

    public Transform PlayerTransform => transform;

    public PlayerShotView ShotView => shotView;

    public Dictionary<SHOT_TYPE, IConvertShotStrategy> ConvertStrategies => convertStrategies;

    /// <summary>
    /// Null before Start, or when no input handler is found.
    /// </summary>
    public InputAction ConvertShotAction => inputHandler != null ? inputHandler.GetConvertShotAction() : null;

    public InputAction MoveAction => inputHandler != null ? inputHandler.GetMoveAction() : null;

    public bool EnableFocusCharge => enableFocusCharge;

    public GameObject ChargeIndicatorPrefab => chargeIndicatorPrefab;

    public Transform ConvertCanvasTransform => sceneBindings != null && sceneBindings.MainCanvas != null ? sceneBindings.MainCanvas.transform : null;

    /// <summary>画面に残っているクラマの最大溜め弾の数（残っている間は次の溜めを受け付けない）</summary>
    public int ActiveKuramaFullChargeBulletCount => activeKuramaFullChargeBulletCount;

    /// <summary>クチナワの半溜め（セイバー）が出ている数</summary>
    public int ActiveKuchinawaHalfChargeCount => activeKuchinawaHalfChargeCount;

    public PlayerMovement PlayerMovement => PlayerAccess.GetMovement();

    public Transform FirePoint1 => firePoint1;

    /// <summary>コンバートショットが最大溜めか</summary>
    public bool ConvertIsFullPower { get; set; }

    /// <summary>0: ザコ戦（下向きに撃つ） / それ以外: ボス戦など（上向き）</summary>
    public int GameStatus => GameManager.Instance != null ? GameManager.Instance.GetGameState() : (int)GameManager.GameState.GameMain;

    public Transform FirePoint => firePoint;

    public void ApplySceneBindings(PlayerSceneBindings bindings)
    {
        sceneBindings = bindings;
    }

    void Start()
    {
        PlayerRoot root = PlayerAccess.GetRoot();
        // Without a config, the hard-coded fallbacks are used throughout: 0.2 s fade, 1 s focus
        // charge, 0.05 s interval, -20 bullet speed and power 1.
        config = root != null ? root.Config : null;
        inputHandler = root != null ? root.InputHandler : GetComponent<PlayerInputHandler>();
        if (inputHandler != null)
        {
            // Press sets the held flag and release clears it; Update reads it to decide whether to
            // fire.
            inputHandler.OnShotStarted += _ => isShotHeld = true;
            inputHandler.OnShotCanceled += _ => isShotHeld = false;
        }

        // The level comes from the runtime state, so it carries over from the previous scene.
        normalShotLevel = PlayerInfoStateSync.GetShotLevel(PlayerAccess.GetRuntimeState());
        IsShotLogicInitialized = true;

        if (shotView != null)
        {
            shotView.Bind(shotPowerIconPrefab, sceneBindings != null ? sceneBindings.ShotPowerIconRoot : null,
                normalShotLevelUpEffectPrefab, transform, konFieldObject, gaugeSlider1, gaugeSlider2,
                config != null ? config.FieldColorFadeDuration : 0.2f);
            shotView.BuildShotPowerIcons();
            shotView.UpdateShotPowerIcon(normalShotLevel);
            shotView.ResetKonFieldAndSlidersVisual();
        }

        // Configured before the strategies are built, because KuchinawaShotStrategy receives this
        // manager.
        snakeBitManager?.Configure(kuchinawaSnakeBitPrefab, kuchinawaFullBulletPrefab);
        convertStrategies = new Dictionary<SHOT_TYPE, IConvertShotStrategy>
        {
            { SHOT_TYPE.DOUJI, new DoujiShotStrategy(doujiBulletPrefab) },
            { SHOT_TYPE.TSUKUMO, new TsukumoShotStrategy(tsukumoBulletPrefab) },
            { SHOT_TYPE.KUCHINAWA, new KuchinawaShotStrategy(snakeBitManager, kuchinawaFullBulletPrefab, kuchinawaSaberSlashPrefab, kuchinawaSaberScarPrefab, convertShotData) },
            { SHOT_TYPE.KURAMA, new KuramaShotStrategy(kuramaFullBulletPrefabs, kuramaHalfBulletPrefab) },
            { SHOT_TYPE.WADATSUMI, new WadatsumiShotStrategy(wadatsumiFullBulletPrefab, wadatsumiHalfBulletPrefab, wadatsumiSettings) },
            { SHOT_TYPE.HAKUMEN, new HakumenShotStrategy(hakumenFullBulletPrefab, hakumenHalfBulletPrefab) },
        };
        // The state machine is bound after convertStrategies exists, because it reaches the
        // strategies through this host. ResetChargeState then starts it with no charge.
        convertShotStateMachine.BindRuntimeState(PlayerAccess.GetRuntimeState());
        convertShotStateMachine.Bind(this, config != null ? config.FocusChargeDuration : 1f);
        convertShotStateMachine.ResetChargeState();
    }

    void Update()
    {
        if (isShotForbidden || inputHandler == null)
        {
            return;
        }

        // ザコ戦（下向きに撃つ）では弾と演出を上下反転する
        convertShotStateMachine.ProcessConvertShot(GameStatus == (int)GameManager.GameState.GameMain);

        // The timer keeps counting while the shot is not held, so it stays at or below zero and
        // the next press fires at once.
        shotTimer -= Time.deltaTime;
        // 入力が無効な間の離しは届かないので、無効になったら押しっぱなしを解く
        isShotHeld &= inputHandler.IsShotInputEnabled;
        if (isShotHeld && shotTimer <= 0f)
        {
            FireNormalShot();
            // The interval is restarted from the config, or 0.05 s without one.
            shotTimer = config != null ? config.ShotInterval : 0.05f;
        }
    }

    private void FireNormalShot()
    {
        if (normalBulletPrefab == null || firePoint == null)
        {
            return;
        }

        // Takes a bullet from the pool when an ObjectPooler exists, and otherwise instantiates a
        // new one.
        GameObject bulletObj = ObjectPooler.Instance != null
            ? ObjectPooler.Instance.SpawnFromPool(normalBulletPrefab, firePoint.position, Quaternion.identity, true)
            : Instantiate(normalBulletPrefab, firePoint.position, Quaternion.identity);
        NormalBullet bullet = bulletObj != null ? bulletObj.GetComponent<NormalBullet>() : null;
        if (bullet == null)
        {
            return;
        }

        // プールから再利用されるので毎回設定する
        bullet.SetPoolPrefab(normalBulletPrefab);
        // The direction is computed per shot, so bullets follow game-state changes.
        bullet.SetVelocity(GetReverseVelocity(GameStatus));
        // Raised only after a bullet with a NormalBullet component has been set up.
        OnNormalShotFired?.Invoke();
    }

    /// <summary>
    /// 通常弾の速度。ザコ戦は下向き、それ以外は上向き
    /// </summary>
    public Vector3 GetReverseVelocity(int gameStatus)
    {
        // With the fallback of -20, GameMain gets -20 (downward) and every other state gets +20.
        float speed = config != null ? config.NormalBulletSpeed : -20f;
        return new Vector3(0f, gameStatus == (int)GameManager.GameState.GameMain ? speed : -speed, 0f);
    }

    /// <summary>通常弾の攻撃力（ショットレベル倍）</summary>
    public float GetNormalShotPower()
    {
        float basePower = config != null ? config.NormalShotPowerNormal : 1f;
        // The power scales linearly with the level; for example, a base of 1 at level 3 gives 3.
        return basePower * normalShotLevel;
    }

    /// <summary>コンバートショットの攻撃力（現在の妖術の半溜め・最大溜め）</summary>
    public float GetConvertShotPower()
    {
        // Looks up the stats for the convert type currently stored in the runtime state. Without
        // data or stats, the power is 0.
        ConvertShotData.ShotStats stats = convertShotData != null
            ? convertShotData.GetStats(PlayerInfoStateSync.GetConvertShotType(PlayerAccess.GetRuntimeState()))
            : null;
        if (stats == null)
        {
            return 0f;
        }

        return ConvertIsFullPower ? stats.powerFull : stats.powerHalf;
    }

    public bool IsConvertFullPower()
    {
        return ConvertIsFullPower;
    }

    /// <summary>画面に残っているクラマの最大溜め弾の数を増減する</summary>
    public void UpdateKuramaFullChargeCount(int delta)
    {
        // The result is clamped at zero; for example, 0 with a delta of -1 stays 0.
        activeKuramaFullChargeBulletCount = Mathf.Max(0, activeKuramaFullChargeBulletCount + delta);
    }

    /// <summary>出ているクチナワの半溜め（セイバー）の数を増減する</summary>
    public void UpdateKuchinawaHalfChargeCount(int delta)
    {
        activeKuchinawaHalfChargeCount = Mathf.Max(0, activeKuchinawaHalfChargeCount + delta);
    }

    /// <summary>ハクメン魂バーストの分身が撃つ通常弾</summary>
    public GameObject GetNormalBulletPrefabForClone()
    {
        return normalBulletPrefab;
    }

    public int GetNormalShotLevel()
    {
        return normalShotLevel;
    }

    /// <summary>ショット禁止（演出中など）</summary>
    public void SetShotForbidden(bool forbidden)
    {
        // 禁止中は溜め撃ちが動かず離しも届かないので、溜めを解いておく
        if (forbidden) convertShotStateMachine.CancelCharge();
        // The charge is cancelled before the flag is set. Clearing the flag here does not turn the
        // input handler back on; EnableShot does both.
        isShotForbidden = forbidden;
    }

    /// <summary>撃たずに溜めを解く（死亡時など）</summary>
    public void CancelConvertCharge()
    {
        convertShotStateMachine.CancelCharge();
    }

    /// <summary>ショットを撃てる状態に戻す（テストモード開始時など）</summary>
    public void EnableShot()
    {
        isShotForbidden = false;
        // Re-enables shot input on the handler as well, since Update clears isShotHeld while that
        // input is off.
        inputHandler?.SetShotInputEnabled(true);
    }

    /// <summary>
    /// 溜め撃ちの状態・フィールド・スネークビットを初期状態に戻す（テストモードの出入りなど）
    /// </summary>
    public void ForceReset()
    {
        // ForceReset leaves shotTimer, normalShotLevel and isShotForbidden unchanged.
        isShotHeld = false;
        activeKuramaFullChargeBulletCount = 0;
        activeKuchinawaHalfChargeCount = 0;
        convertShotStateMachine.ResetChargeState();
        shotView?.ApplyKonFieldDisabledVisual();
        snakeBitManager?.ForceReset();
    }

    /// <summary>ショットレベルを1上げる</summary>
    public void LevelupNormalShot()
    {
        if (normalShotLevel >= MaxNormalShotLevel)
        {
            Debug.Log("これ以上ショットレベルが上がりません！");
            return;
        }

        // With the check above, a level below 3 rises by one; for example, level 2 becomes 3.
        SetNormalShotLevel(normalShotLevel + 1);
    }

    /// <summary>ショットレベルを最大にする</summary>
    public void MaximizePower()
    {
        if (normalShotLevel >= MaxNormalShotLevel)
        {
            Debug.Log("ショットレベルは既に最大です。");
            return;
        }

        SetNormalShotLevel(MaxNormalShotLevel);
    }

    public void SetNormalShotLevel(int level)
    {
        // This does no range check. It writes the level to the runtime state and plays the
        // level-up effect for any level it is given.
        normalShotLevel = level;
        PlayerInfoStateSync.SetShotLevel(PlayerAccess.GetRuntimeState(), normalShotLevel);
        Debug.Log($"ショットレベルが{normalShotLevel}になった！");
        shotView?.PlayNormalShotLevelUpEffect();
        shotView?.UpdateShotPowerIcon(normalShotLevel);
    }
}
