/*
 * Runs a three-phase boss fight. Phase1 repeats paired charge-and-barrage rounds with a partner
 * boss until the partner is gone or a phase change starts. Phase2 spawns copies of this same class
 * flagged as clones, shuffles them and the body between three control points, and has the clones
 * fire while an enemy wave drops; then it opens a window in which lost clones are refilled. Phase3
 * is a timed survival: the body is invincible and player shots are forbidden, a central decoy
 * fires waves that stop and curve back, fire effects circulate around the screen, and the body
 * teleports and fires a fan with an escape gap. Every loop stops through phaseCts, and clones
 * reach the body through mainBody and the clones list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using NaughtyAttributes;
using TMPro;
using UnityEngine;

/// <summary>
/// フェーズ1(合体攻撃)、フェーズ2(本編)、Phase3(弾幕ポート/日食) の制御を行う。
/// Phase1, Phase2, Phase3 は BossBase の各フェーズに対応。
/// </summary>
public class BossHakumen : BossBase
{
    /// <summary>
    /// Animator state replayed from normalized time 0 on the body and every clone once
    /// ArrangeHakumens finishes, so all copies restart the same idle cycle together.
    /// </summary>
    private const string IDLE_ANIMATION_STATE = "boss_hakumen";

    [SerializeField, Tooltip("分身のプレハブ(白面のクローン用プレハブ)"), HideIf("isClone")]
    private GameObject hakumenPrefab;
    /// <summary>
    /// Fetched only by the main body in Start. Phase1 reads and tweens anchoredPosition through it,
    /// so the main body needs a RectTransform for the joint attacks to run.
    /// </summary>
    private RectTransform _rectTransform;

    [Header("BGM設定")]
    [SerializeField, Tooltip("フェーズ1へのクロスフェード時間(秒)")]
    private float phase1CrossFadeDuration = 4f;
    [SerializeField, Tooltip("フェーズ2へのクロスフェード時間(秒)")]
    private float phase2CrossFadeDuration = 4f;
    [SerializeField, Tooltip("フェーズ3へのクロスフェード時間(秒)")]
    private float phase3CrossFadeDuration = 4f;

    /// <summary>
    /// Public so SpawnClones can set it right after Instantiate; Start has not run yet at that
    /// point, so the early return in Start already sees true. Start, Update, OnGUI, Damage,
    /// ProcessDamageResult and OnDestroy all branch on this flag.
    /// </summary>
    [SerializeField, Tooltip("このインスタンスが分身かどうか。分身用プレハブでONにしておくこと。")]
    public bool isClone = false;
    /// <summary>
    /// Set by SpawnClones on each clone. A clone uses it to report its destruction, to read the
    /// body's fade duration, and in the attack methods to register bullets and read the phase
    /// token.
    /// </summary>
    private BossHakumen mainBody = null;

    [Header("合体攻撃設定")]
    [SerializeField, Tooltip("合体突進攻撃の溜め時間")]
    private float partnerChargeUpDuration = 0.8f;
    [SerializeField, Tooltip("合体突進攻撃の速度")]
    private float partnerChargeSpeed = 15f;

    [Header("Phase2用")]
    [SerializeField, Tooltip("分身のHP"), HideIf("isClone")]
    private int cloneHp = 20;
    /// <summary>
    /// Main body's list of spawned clones. An entry is removed only when that clone's OnDestroy
    /// calls OnCloneDestroyed, so a clone that is fading out still counts. Between Destroy and
    /// removal an entry can compare equal to null, hence the null checks wherever it is walked.
    /// </summary>
    private List<BossHakumen> clones = new List<BossHakumen>();
    
    [Header("Phase2 雑魚敵ドロップ攻撃設定")]
    [SerializeField, Tooltip("ザコ敵を降らせる攻撃で使用するWaveDataアセット"), HideIf("isClone")]
    private WaveData dropEnemiesWave;

    [Header("Phase2 シャッフル設定")]
    [SerializeField, Tooltip("シャッフルの回数"), HideIf("isClone")]
    private int shuffleCount = 5;
    [SerializeField, Tooltip("シャッフル1回あたりの移動時間"), HideIf("isClone")]
    private float shuffleMoveDuration = 0.15f; 
    [SerializeField, Tooltip("シャッフルの移動に適用するイージング"), HideIf("isClone")]
    private Ease shuffleEase = Ease.InOutQuad;

    [Header("Phase2 3-Way弾設定")]
    [SerializeField, Tooltip("3-Way弾の速度"), HideIf("isClone")]
    private float phase2BulletSpeed = 8f;
    [SerializeField, Tooltip("3-Way弾の拡散角度(中央の弾との間の角度)"), HideIf("isClone")]
    private float phase2BulletSpreadAngle = 15f;
    [SerializeField, Tooltip("分身の3-Way弾の連射回数"), HideIf("isClone")]
    private int clone3WayShotCount = 3;
    [SerializeField, Tooltip("分身の3-Way弾の連射間隔"), HideIf("isClone")]
    private float clone3WayShotInterval = 0.5f;

    [SerializeField, Tooltip("分身の回転弾幕の弾数"), HideIf("isClone")]
    private int cloneSpiralBulletCount = 72;
    [SerializeField, Tooltip("分身の回転弾幕の回転数"), HideIf("isClone")]
    private float cloneSpiralRotations = 2f;
    
    [Header("Phase2 分身破棄設定")]
    [SerializeField, Tooltip("分身が破壊されたらチェックを開始するまでの待機時間(秒)"), HideIf("isClone")]
    private float cloneActionWindowDuration = 3f;
    [SerializeField, Tooltip("分身の出現・退場アニメーションの時間(秒)"), HideIf("isClone")]
    private float cloneAnimDuration = 2f;
    /// <summary>
    /// Also sets the shuffle's minimum group size: ShuffleHakumens stops when fewer than
    /// maxCloneCount + 1 hakumens are alive.
    /// </summary>
    [SerializeField, Tooltip("分身の最大数"), HideIf("isClone")]
    private int maxCloneCount = 2;
    /// <summary>
    /// True only inside PlayerActionPhase. Together with a non-null mainBodyHitCheckTcs it lets a
    /// hit on the body start the delayed clone check.
    /// </summary>
    private bool isVulnerablePhase = false;
    /// <summary>
    /// Created at the start of each action window and set to null once the window's WhenAny
    /// returns. CheckClonesAfterMainBodyHit completes it through TrySetResult, so repeated hits
    /// cannot complete it twice.
    /// </summary>
    private UniTaskCompletionSource mainBodyHitCheckTcs;
    [Header("Phase2 本体被弾設定")]
    [SerializeField, Tooltip("本体被弾後に分身をチェックするまでの待機時間(秒)"), HideIf("isClone")]
    private float mainBodyHitCheckDelay = 3.0f;

    [Header("デバッグ設定")]
    [SerializeField, Tooltip("ボスと分身のHPをゲームビューに表示するかどうか。"), HideIf("isClone")]
    private bool showHpDebug = false;

    [Header("Phase3 弾幕ポート設定")]
    [SerializeField, CustomLabel("消滅のフェード時間")]
    private float teleportFadeDuration = 0.5f;
    [SerializeField, CustomLabel("弾幕ポート演出で使用する月エフェクトのプレハブ")]
    private GameObject moonEffectPrefab;
    [SerializeField, CustomLabel("月の絵のフェードインにかける時間")]
    private float moonFadeInDuration = 0.2f;
    [SerializeField, CustomLabel("日食アニメーションにかける時間")]
    private float eclipseDuration = 0.5f;
    /// <summary>
    /// Holds the moon effect of the teleport in progress, so CleanupPhase3Objects can destroy it if
    /// the fight ends mid-teleport; it is set back to null once TeleportAndAttack destroys the
    /// effect itself.
    /// </summary>
    private GameObject currentMoonEffectInstance;

    [SerializeField, CustomLabel("一度に発射する弾の数")]
    private int barrageBulletCount = 36;
    [SerializeField, CustomLabel("弾幕の扇の角度")]
    private float barrageFanAngle = 90f;
    [SerializeField, CustomLabel("弾幕の発射にかける時間(秒)")]
    private float barrageDuration = 1f;
    [SerializeField, CustomLabel("弾の速度")]
    private float barrageBulletSpeed = 12f;
    [SerializeField, CustomLabel("次の攻撃までの待機時間")]
    private float barrageInterval = 2f;

    // 弾幕射線設計（右脱出 / 左脱出 / ジグザグ）共通パラメータ
    // 逃げ道の隙間角の安全な下限角度(度)。
    // 移動可能距離から算出した隙間角がこれ以下なら逃げられないパターンになるため底上げする。
    [SerializeField, CustomLabel("逃げ道の最小幅(度)")] private float barrageSafeGapAngleMin = 15f;
    // 逃げ道の当たり判定へ加える余裕。プレイヤー半径+弾半径に加算する
    [SerializeField, CustomLabel("逃げ道の当たり判定余裕")] private float barrageGapMargin = 0.3f;
    /// <summary>
    /// Tween time for the Phase3 decoy to glide from the body's position to the center control
    /// point. The clone barrage and fire effects start only after this move finishes.
    /// </summary>
    [SerializeField, CustomLabel("分身が画面中央へ移動にかける時間")]
    private float cloneMoveToCenterDuration = 1f;
    /// <summary>
    /// Bullets in one FireAndStopWave ring; the angle step is 360 divided by this, so the default
    /// 16 gives 22.5 degrees.
    /// </summary>
    [SerializeField, CustomLabel("分身弾幕の発射方向数")]
    private int cloneBarrageDirections = 16;
    [SerializeField, CustomLabel("分身弾幕の発射方向数(激怒時)")]
    private int cloneBarrageDirectionsEnraged = 28;
    [SerializeField, CustomLabel("分身弾幕の発射間隔(秒)")]
    private float cloneBarrageInterval = 1f;
    [SerializeField, CustomLabel("分身弾幕の弾の速さ")]
    private float cloneBarrageBulletInitialSpeed = 10f;
    /// <summary>
    /// Wave bullets are fired with the initial speed, then handed this speed and the decel
    /// duration; the ring stops after cloneBarrageTimeUntilStop and is relaunched toward the decoy
    /// at cloneBarrageHomingSpeed.
    /// </summary>
    [SerializeField, CustomLabel("分身弾幕の弾の巡航速度(減速後の速度)")]
    private float cloneBarrageBulletCruiseSpeed = 3f;
    [SerializeField, CustomLabel("分身弾幕の弾が巡航速度になるまでの時間")]
    private float cloneBarrageBulletDecelDuration = 0.5f;
    [SerializeField, CustomLabel("弾幕を撃ち終えてから停止するまでの時間")]
    private float cloneBarrageTimeUntilStop = 2f;
    [SerializeField, CustomLabel("一時停止してから再発射するまでの待機時間")]
    private float cloneBarrageStopDuration = 1f;
    [SerializeField, CustomLabel("再発射後の弾の速度")]
    private float cloneBarrageHomingSpeed = 10f;
    [SerializeField, CustomLabel("中心を通過してからのカーブ旋回速度(度/秒)")]
    private float cloneBarrageCurveTurnRate = 210f;
    /// <summary>
    /// With the default rectangle (19 wide, 13 tall, perimeter 64) the default 20 fires are spaced
    /// 3.2 units apart along the path.
    /// </summary>
    [SerializeField, CustomLabel("画面を巡る炎の総数")]
    private int fireEffectTotalCount = 20;
    [SerializeField, CustomLabel("全ての炎を配置し終えるまでの時間(秒)")]
    private float fireEffectSpawnDuration = 1f;
    [SerializeField, CustomLabel("炎を巡らせる速度")]
    private float fireEffectConveyorSpeed = 5f;
    [SerializeField, CustomLabel("炎を巡らせる速度(激怒時)")]
    private float fireEffectConveyorSpeedEnraged = 8f;
    [SerializeField, CustomLabel("炎エフェクトのY座標(上端)")]
    private float fireEffectTopY = 8f;
    [SerializeField, CustomLabel("炎エフェクトのY座標(下端)")]
    private float fireEffectBottomY = -5f;
    [SerializeField, CustomLabel("炎エフェクトのX座標(左端)")]
    private float fireEffectLeftX = -9.5f;
    [SerializeField, CustomLabel("炎エフェクトのX座標(右端)")]
    private float fireEffectRightX = 9.5f;
    
    [Header("Phase3 炎アニメーション設定")]
    [SerializeField, CustomLabel("炎の出現アニメーション時間(秒)")]
    private float fireEffectScaleDuration = 0.3f;
    [SerializeField, CustomLabel("炎の出現時の目標スケール")]
    private float fireEffectTargetScale = 1f;
    
    /// <summary>
    /// Read and flipped at the start of every FireAndStopWave, so consecutive waves alternate spin
    /// direction. The same sign is applied to the fire conveyor speed and the curve turn rate.
    /// </summary>
    private bool isNextWaveClockwise = true;
    /// <summary>
    /// Every fire GameObject spawned in Phase3, kept so CleanupPhase3Objects can destroy them.
    /// </summary>
    private List<GameObject> activeFireEffects = new List<GameObject>();
    /// <summary>
    /// Only the ConveyorFireEffect components of those same objects, used to restart or reverse
    /// their movement. It is cleared without separate destroys because the components go with their
    /// GameObjects.
    /// </summary>
    private List<ConveyorFireEffect> activeConveyorEffects = new List<ConveyorFireEffect>();

    [Header("Phase3 対空弾幕設定")]
    [SerializeField, CustomLabel("弾幕に使用する弾のプレハブ")]
    private GameObject barrageBulletPrefab;
    /// <summary>
    /// Radius used by GetBarrageColliderRadius when the object or its Collider2D is absent.
    /// </summary>
    private const float BarrageDefaultColliderRadius = 0.25f;
    /// <summary>
    /// Speed assumed when the player has no PlayerMovement. Speed levels 1 and 2 add 1 and 2 on top
    /// of it, giving 7, 8 or 9.
    /// </summary>
    private const float BarrageMinPlayerMoveSpeed = 7f;

    [Header("Phase3 分身設定")]
    [SerializeField, CustomLabel("Phase3で画面中央に配置する無敵の「分身」プレハブ")]
    private GameObject phase3ClonePrefab;
    /// <summary>
    /// Decoy spawned by InitializePhase3 with its collider and BossHakumen script disabled.
    /// FireAndStopWave launches and homes its bullets at this object's position, so it must exist
    /// while that method runs.
    /// </summary>
    private GameObject phase3CloneInstance;

    [Header("Phase3 分身弾幕設定")]
    [SerializeField, CustomLabel("分身が使用する渦弾のプレハブ")]
    private GameObject vortexBulletPrefab;

    [Header("Phase3 炎エフェクト設定")]
    [SerializeField, CustomLabel("Curving時に使用する炎エフェクトのプレハブ")]
    private GameObject fireEffectPrefab;

    [Header("Phase3 耐久設定")]
    [SerializeField, CustomLabel("耐久時間(秒)")]
    private float phase3SurvivalDuration = 60f;

    /// <summary>
    /// Reused by ShuffleHakumens to hold start and shuffled target positions without allocating
    /// every round.
    /// </summary>
    private List<UnityEngine.Vector3> startPositionsCache = new List<UnityEngine.Vector3>();
    private List<UnityEngine.Vector3> targetPositionsCache = new List<UnityEngine.Vector3>();
    /// <summary>
    /// Returned directly by GetAllLivingHakumens, so each call overwrites the list handed out by
    /// the previous call.
    /// </summary>
    private List<BossHakumen> _hakumenListCache = new List<BossHakumen>();
    /// <summary>
    /// Found by name under the HP bar's canvas in Start; stays null when absent, and every use
    /// checks for that.
    /// </summary>
    private TextMeshProUGUI countdownText;
    /// <summary>
    /// Prebuilt strings for 0 to 100, so the per-frame countdown assigns cached text. Phase3 clamps
    /// the displayed seconds into 0..100, so the index stays inside the 101 entries.
    /// </summary>
    private string[] countdownCache;
    /// <summary>
    /// Gate for Phase3: the survival loop starts a teleport attack only while this is false. The
    /// attack's finally block clears it again, so at most one runs at a time.
    /// </summary>
    private bool isAttackingPhase3 = false;

    /// <summary>
    /// Clones return before any setup, so they skip base.Start and the countdown lookup. The main
    /// body re-enables player shooting first, which undoes a forbid left from a Phase3 that did not
    /// finish.
    /// </summary>
    protected override void Start()
    {
        if (isClone) { return; }
        PlayerAccess.GetShotManager()?.SetShotForbidden(false);
        _rectTransform = GetComponent<RectTransform>();

        // カウントダウン用のUIを、HPバーのキャンバスにある「CountText」から取得する。
        if (hpSlider != null)
        {
            // GetComponentsInChildren is called with true so inactive objects are searched too;
            // CountText can stay hidden until Phase3 activates it.
            Canvas canvas = hpSlider.GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                foreach (var tmp in canvas.GetComponentsInChildren<TextMeshProUGUI>(true))
                {
                    if (tmp.name == "CountText")
                    {
                        countdownText = tmp;
                        break;
                    }
                }
            }
        }
        
        // 101 entries, matching the 0..100 clamp applied to the countdown in Phase3.
        countdownCache = new string[101];
        for (int i = 0; i < countdownCache.Length; i++)
        {
            countdownCache[i] = i.ToString();
        }
        
        if (countdownText == null)
        {
            Debug.LogWarning("BossHakumen: カウントダウン用のUI(CountText)が見つかりませんでした。");
        }


        // Debug start past Phase1: the partner is removed before base.Start. PartnerBoss is
        // cleared first so later partner checks see no partner, and isInvincibleByPartner is reset
        // so the body can take damage.
        if (DebugSettings.IsDebugActive && DebugSettings.BossStartPhase > 1 && PartnerBoss != null)
        {
            Debug.Log($"[デバッグ] Phase{DebugSettings.BossStartPhase}から開始するため、パートナーのクチナワを強制的に破棄します。");
            BossBase partner = PartnerBoss;
            PartnerBoss = null;
            partner.HideAssociatedUI();
            Destroy(partner.gameObject);
            // 念のため、白面起動時にフラグがリセットされていない場合への保険
            isInvincibleByPartner = false;
        }

        base.Start();
    }

    /// <summary>
    /// Reacts only when the dead partner is a SubBossKuchinawa. While weakened, it only refreshes
    /// the bar and forces the phase transition; otherwise it removes a third of maximum HP.
    /// Example: maximum 300, current 250 gives 150 after the 100 deduction, then checks the
    /// transition and aborts movement.
    /// </summary>
    protected override void OnPartnerDeath(BossBase deadPartner)
    {
        base.OnPartnerDeath(deadPartner);
        // パートナーの死を検知
        if (deadPartner is SubBossKuchinawa) 
        {
            Debug.Log("パートナー(朽縄)が死亡!白面に即座にダメージを与え、フェーズ2に移行します。");
            
            // もし弱体化中に死亡したなら、重複でHP減算しない安全処理
            if (bIsWeakened) 
            {
                // The slider is driven as a fraction of maximum HP, e.g. 150 of 300 shows 0.5.
                if (hpSlider != null) hpSlider.value = hp / enemyData.Hp;
                InitiatePhaseTransition();
                return; 
            }
            
            // 通常時のみダメージを与え、フェーズ判定
            float damage = enemyData.Hp * (1f / 3f);
            hp -= damage;
            // HPが0以下にならないようにクランプ
            if (hp < 0) hp = 0;
            
            // HPバーを更新
            if (hpSlider != null) hpSlider.value = hp / enemyData.Hp;

            // The transition check runs before AbortBossMovement, with HP and the bar already
            // updated, so the check sees the reduced value.
            CheckForPhaseTransition();
            AbortBossMovement();
        }
    }

    /// <summary>
    /// A clone reports itself to the main body here, so a clone counts as lost only once its
    /// GameObject is actually destroyed. The main body lifts the shot ban so the player can shoot
    /// again after Phase3.
    /// </summary>
    protected override void OnDestroy()
    {
        if (isClone && mainBody != null)
        {
            mainBody.OnCloneDestroyed(this);
        }
        // 本体が破棄される際に射撃禁止を解除して操作不能を防ぐ
        if (!isClone) { PlayerAccess.GetShotManager()?.SetShotForbidden(false); }

        base.OnDestroy();
    }

    /// <summary>
    /// Same debug removal as in Start but run before the base transition wait; unlike Start, it
    /// leaves the PartnerBoss reference as it is.
    /// </summary>
    protected override async UniTask PhaseChange(int nextPhaseNumber)
    {
        // デバッグ起動時(Phase2以降)は、白面のトランジション待機前にクチナワを破棄する
        if (DebugSettings.IsDebugActive && DebugSettings.BossStartPhase > 1 && PartnerBoss != null)
        {
            Debug.Log($"[デバッグ] Phase{DebugSettings.BossStartPhase}から開始するため、パートナーのクチナワを強制的に破棄します。");
            BossBase partner = PartnerBoss;
            partner.HideAssociatedUI();
            Destroy(partner.gameObject);
        }

        await base.PhaseChange(nextPhaseNumber);
    }

    /// <summary>
    /// Called from a clone's OnDestroy. The Contains check makes a second report, or a report from
    /// an object not in the list, do nothing.
    /// </summary>
    public void OnCloneDestroyed(BossHakumen clone)
    {
        if (clones.Contains(clone))
        {
            clones.Remove(clone);
            Debug.Log($"分身が1体破壊されました。残数: {clones.Count}");
        }
    }

    /// <summary>
    /// currentPhase still holds the phase being left, so the clone sweep runs only when moving out
    /// of Phase2. The Phase3 decoy is removed on any transition.
    /// </summary>
    protected override void CleanupForNextPhase()
    {
        base.CleanupForNextPhase();

        // フェーズ2から3へ移行する場合に限り、生存している分身を削除
        if (currentPhase == 2)
        {
            Debug.Log("Phase3へ移行するため、残っている分身を全て削除します。");
            // Tweens on each clone are killed before Destroy, so no running move or fade is left
            // on the object being removed.
            foreach (var clone in clones)
            {
                if (clone != null && clone.gameObject != null)
                {
                    KillTweensOnGameObject(clone.gameObject);
                    Destroy(clone.gameObject);
                }
            }
            clones.Clear();
        }

        // 各フェーズ共通：Phase3用の分身削除処理（万が一残っていた場合の保険）
        if (phase3CloneInstance != null)
        {
            KillTweensOnGameObject(phase3CloneInstance);
            Destroy(phase3CloneInstance);
            phase3CloneInstance = null;
        }
    }

    /// <summary>
    /// Clones only flash and play the hit sound; they return before the base handling. During the
    /// action window every hit on the body starts a new delayed check, and the completion source
    /// tolerates the extra completions.
    /// </summary>
    protected override void ProcessDamageResult(IPlayerAttack playerAttack)
    {
        if (isClone)
        {
            // 分身の場合は被弾演出のみ
            StartCoroutine(BlinkWhite());
            StartCoroutine(PlayDamageSFX()); // 分身も被弾音を鳴らす
            return;
        }

        // 本体が被弾し、かつプレイヤーの行動猶予中（分身チェックの待機を受け付けている）場合にトリガー
        if (isVulnerablePhase && mainBodyHitCheckTcs != null)
        {
            // The check runs fire-and-forget and is bound to lifeTimeCts rather than phaseCts, so
            // it can outlive a phase cancel but not the object.
            CheckClonesAfterMainBodyHit().AttachExternalCancellation(lifeTimeCts.Token).Forget();
            if (this == null) { return; }
        }

        base.ProcessDamageResult(playerAttack);
    }

    /// <summary>
    /// The body forwards damage to the base, except in Phase1 while the partner is alive. Clones
    /// keep their own HP and die on their own path.
    /// </summary>
    public override void Damage(float value)
    {
        if (!isClone)
        {
            // Phase1中はパートナー生存中ダメージ不可、フェーズ移行はBase側で一括管理
            if (currentPhase == 1 && PartnerBoss != null && !PartnerBoss.IsDead())
            {
                // Damage is dropped entirely during Phase1 while the partner lives, so the body
                // can only lose HP through the partner's death or after the partner is gone.
                return;
            }
            base.Damage(value); // フェーズ移行判定はBaseで処理
            return;
        }

        // --- ここから分身専用の処理
        if (hp > 0) hp -= value;
        // bDeath makes the death start once. Example: cloneHp 20 taking hits of 8 goes 12, 4, -4;
        // the third hit clamps to 0 and starts DeathForClone, and later hits only subtract from 0.
        if (hp <= 0 && !bDeath)
        {
            hp = 0;
            bDeath = true;
            DeathForClone().Forget();
        }
        if (this == null) { return; }
    }

    private async UniTask DeathForClone()
    {
        // The collider is disabled first so the fading clone cannot be hit again while it is still
        // in the clones list.
        Collider2D col = GetComponent<Collider2D>();
        if (col != null) col.enabled = false;

        SoundManager.Instance.PlaySFX((int)SES.MAIN, 95); // 消滅SE

        if (this == null) { return; }
        // The body's cloneAnimDuration is used when mainBody is known, so every clone fades for
        // the same time as the body's spawn animation; the clone's own serialized value is only a
        // fallback.
        float duration = mainBody != null ? mainBody.cloneAnimDuration : cloneAnimDuration;
        await sp.DOFade(0f, duration).SetEase(Ease.InQuad).SetLink(gameObject).ToUniTask(cancellationToken: this.GetCancellationTokenOnDestroy());

        Destroy(gameObject);
    }

    /// <summary>
    /// Called from HandleDeath. It lifts the shot ban and destroys clones, the moon effect, the
    /// body's Phase3 decoy and all fire effects, killing their tweens first and emptying the
    /// tracking lists so nothing from Phase3 stays on screen.
    /// </summary>
    private void CleanupPhase3Objects()
    {
        // Phase3終了処理
        PlayerAccess.GetShotManager()?.SetShotForbidden(false);

        if (clones != null)
        {
            foreach (var clone in clones)
            {
                if (clone != null && clone.gameObject != null)
                {
                    KillTweensOnGameObject(clone.gameObject);
                    Destroy(clone.gameObject);
                }
            }
            clones.Clear();
        }
        
        if (currentMoonEffectInstance != null)
        {
            KillTweensOnGameObject(currentMoonEffectInstance);
            Destroy(currentMoonEffectInstance);
            currentMoonEffectInstance = null;
        }

        // このインスタンスが本体である場合のみ、
        // 画面中央に生成した分身を確実に削除する
        if (!isClone && phase3CloneInstance != null)
        {
            Debug.Log("本体が死亡したため、Phase3の分身を削除します。");
            KillTweensOnGameObject(phase3CloneInstance);
            Destroy(phase3CloneInstance);
            phase3CloneInstance = null;
        }

        foreach (var effect in activeFireEffects)
        {
            if (effect != null) 
            {
                KillTweensOnGameObject(effect);
                Destroy(effect);
            }
        }
        activeFireEffects.Clear();
        // Only the list is cleared here; the conveyor components belonged to the fire objects
        // destroyed in the loop above.
        activeConveyorEffects.Clear();
    }

    /// <summary>
    /// Phase3 leftovers are removed before the base death handling, for both the timed survival
    /// ending and any other death.
    /// </summary>
    protected override void HandleDeath(bool isConvertKill)
    {
        CleanupPhase3Objects();
        base.HandleDeath(isConvertKill);
    }

    /// <summary>
    /// 分身は基底クラスのUpdateを実行しない
    /// </summary>
    protected override void Update()
    {
        // Clones skip the base per-frame logic entirely; their positions are driven only by tweens
        // the main body starts.
        if (isClone) { return; }
        base.Update();
    }

    private GUIStyle debugGuiStyle;
    /// <summary>
    /// Debug overlay drawn only by the main body, and only when both the global debug switch and
    /// showHpDebug are on.
    /// </summary>
    private void OnGUI()
    {
        if (!DebugSettings.IsDebugActive) return;
        if (!showHpDebug) { return; }
        if (isClone) { return; }

        // Built lazily inside OnGUI because GUI.skin may only be read during OnGUI; it is then
        // reused every frame.
        if (debugGuiStyle == null)
        {
            debugGuiStyle = new GUIStyle(GUI.skin.label)
            {                
                fontSize = 20,
                fontStyle = FontStyle.Bold,
                normal = { textColor = Color.cyan }
            };
        }

        // 本体のHPを表示
        DisplayHpOnGUI(this, "本体");

        // 分身のHPを表示
        for (int i = 0; i < clones.Count; i++)
        {
            if (clones[i] != null)
            {
                DisplayHpOnGUI(clones[i], $"分身 {i + 1}");
            }
        }
    }

    /// <summary>
    /// Projects a point 2 units above the target into screen space. Screen y grows upward while GUI
    /// y grows downward, so the top is Screen.height minus y: with a height of 1080 and y 800 the
    /// label top is 280.
    /// </summary>
    private void DisplayHpOnGUI(BossHakumen target, string label)
    {
        if (target == null) return;

        // ワールド座標をスクリーン座標に変換 (ボスの少し上に表示)
        Vector3 screenPos = Camera.main.WorldToScreenPoint(target.transform.position + Vector3.up * 2f);

        // カメラの後ろにある場合は表示しない
        if (screenPos.z < 0) return;

        // GUI.Label用にYを反転させる (OnGUIは左上が(0,0))
        Rect labelRect = new Rect(screenPos.x - 50f, Screen.height - screenPos.y, 200f, 40f);
        // F0 rounds the HP shown to a whole number.
        GUI.Label(labelRect, $"{label}: {target.GetHp():F0}", debugGuiStyle);
    }

    /// <summary>
    /// Repeats one cycle: body charge with partner barrage, 3s pause, body barrage with partner
    /// charge, 1s pause, return to base positions, 3s pause, swap. With no usable partner, hp is
    /// set to the phase1_end fraction of maximum and the transition is checked, so the fight moves
    /// on at once.
    /// </summary>
    protected override async UniTask Phase1() // 合体攻撃フェーズ
    {
        SoundManager.Instance.CrossFadeBGM((int)BGM_LIS.COLLABO, phase1CrossFadeDuration);
        Debug.Log("白面: 合体攻撃フェーズ1 開始");

        try
        {
            // Example of the fallback: with maximum 300 and a phase1_end of 0.7, hp becomes 210
            // before the transition check.
            if (PartnerBoss == null)
            {
                Debug.LogWarning("パートナーが存在しないため、白面は単独で行動します。");

                // HP判定こそはBase側で行うので、ここではHPを設定するだけ
                hp = enemyData.Hp * phase1_end;
                CheckForPhaseTransition();
                return;
            }

            BossKuchinawa kuchinawa = PartnerBoss as BossKuchinawa;
            if (kuchinawa == null)
            {
                Debug.LogError("パートナーがBossKuchinawaではありません!合体攻撃は実行できません。", this);
                hp = enemyData.Hp * phase1_end;
                CheckForPhaseTransition();
                return;
            }

            // Both base positions are captured once. Every return and swap targets one of these
            // two points, so drift left by the charges is undone each cycle.
            Vector2 hakumenInitialPos = _rectTransform.anchoredPosition;
            Vector2 kuchinawaInitialPos = kuchinawa.GetComponent<RectTransform>().anchoredPosition;

            // 初期配置は白面 ←→ 朽縄（isSwapped=false）。入れ替えはディレイ終了時に行う。
            bool isSwapped = false;

            // The loop also ends as soon as a phase change has been flagged for this phase, so a
            // cycle that finishes after the transition started does not begin another.
            while (PartnerBoss != null && !PartnerBoss.IsDead() && !_phaseChangeInitiatedForCurrentPhase)
            {
                if (this == null) { return; }
                phaseCts.Token.ThrowIfCancellationRequested();
                if (kuchinawa == null) break;

                // 1. 白面の突進と朽縄の弾幕を同時に行う
                await UniTask.WhenAll(
                    HakumenChargeAttack().AttachExternalCancellation(phaseCts.Token),
                    kuchinawa.KuchinawaBarrageAttack().AttachExternalCancellation(phaseCts.Token)
                ).AttachExternalCancellation(phaseCts.Token);
                if (this == null) { return; }
                phaseCts.Token.ThrowIfCancellationRequested();

                // 2. 攻撃後のディレイ
                await UniTask.Delay(TimeSpan.FromSeconds(3), cancellationToken: phaseCts.Token);
                if (this == null) { return; }

                // 3. 白面の弾幕と朽縄の突進を同時に行う
                await UniTask.WhenAll(
                    HakumenBarrageAttack().AttachExternalCancellation(phaseCts.Token),
                    kuchinawa != null ? kuchinawa.KuchinawaChargeAttack(partnerChargeUpDuration, partnerChargeSpeed).AttachExternalCancellation(phaseCts.Token) : UniTask.CompletedTask
                ).AttachExternalCancellation(phaseCts.Token);
                if (this == null) { return; }

                // 4. 攻撃後のディレイ
                await UniTask.Delay(TimeSpan.FromSeconds(1), cancellationToken: phaseCts.Token);
                if (this == null) { return; }
                phaseCts.Token.ThrowIfCancellationRequested();

                // 5. 半透明になって元の位置に戻る
                if (kuchinawa != null) await ReturnToInitialPositions(kuchinawa, hakumenInitialPos, kuchinawaInitialPos, isSwapped).AttachExternalCancellation(phaseCts.Token);
                if (this == null) { return; }
                phaseCts.Token.ThrowIfCancellationRequested();

                await UniTask.Delay(TimeSpan.FromSeconds(3), cancellationToken: phaseCts.Token);
                if (this == null) { return; }

                // 6. 位置を入れ替える
                isSwapped = !isSwapped;
                // isSwapped is flipped just before this call. Trace: cycle 1 returns to the own
                // slots (false), then swaps (true); cycle 2 returns to the swapped slots, where
                // both already are, then swaps back (false).
                await SwapPositions(kuchinawa, hakumenInitialPos, kuchinawaInitialPos, isSwapped);
            }

            // フェーズ移行の開始でループを抜けた場合はキャンセル扱いにする
            if (_phaseChangeInitiatedForCurrentPhase)
            {
                // Leaving because of a phase change is reported as cancellation, so the caller
                // does not treat Phase1 as having finished normally.
                throw new OperationCanceledException();
            }
        }
        catch (OperationCanceledException)
        {
            // 外部からキャンセルされた場合は、状態をリセットせずにそのままの状態を維持する
            throw; // 呼び出し元に例外を伝播させる
        }
    }

    /// <summary>
    /// 白面と朽縄を本来の位置へ戻す
    /// </summary>
    private async UniTask ReturnToInitialPositions(BossKuchinawa kuchinawa, Vector2 hakumenInitialPos, Vector2 kuchinawaInitialPos, bool isSwapped)
    {
        // Both move at half opacity with colliders off, back to the slots chosen by isSwapped. The
        // body returns to 0.5 alpha while a partner exists and to 1.0 otherwise; the partner
        // returns to 1.0.
        Debug.Log("合体攻撃: 元の位置へ戻る");
        if (kuchinawa == null) { return; }
        if (this == null) { return; }
        
        var hakumenCollider = GetComponent<BoxCollider2D>();
        var kuchinawaCollider = kuchinawa.GetComponent<BoxCollider2D>();

        // 移動中はColliderを一時的に無効化
        if (hakumenCollider != null) hakumenCollider.enabled = false;
        // Returns here when the partner has no BoxCollider2D; the body's collider has already been
        // disabled on the line above at that point.
        if (kuchinawaCollider == null)
        {
            Debug.LogWarning("朽縄のBoxCollider2Dが見つかりません。", kuchinawa);
            return; // コライダーがないなら処理を続けられない
        }
        if (kuchinawaCollider != null) kuchinawaCollider.enabled = false;
        
        // お互いを半透明にして本当の位置へ戻る

        // 各スプライトレンダラーを取得
        var kuchinawaSp = kuchinawa.GetComponent<SpriteRenderer>();

        // フェードを実行
        sp.DOFade(0.5f, 0.2f).SetLink(gameObject).ToUniTask().Forget();
        if (kuchinawaSp != null)
        {
            kuchinawaSp.DOFade(0.5f, 0.2f).SetLink(kuchinawa.gameObject).ToUniTask().Forget();
        }

        // Matches the 1.5s used by SwapPositions.
        float duration = 1.5f; // 移動時間
        
        // isSwapped false keeps each at its own base; true sends each to the other's base.
        Vector2 hakumenTarget = isSwapped ? kuchinawaInitialPos : hakumenInitialPos;
        Vector2 kuchinawaTarget = isSwapped ? hakumenInitialPos : kuchinawaInitialPos;

        if (this == null) { return; }
        await UniTask.WhenAll(
            _rectTransform.DOAnchorPos(hakumenTarget, duration).SetEase(Ease.OutQuad).ToUniTask(cancellationToken: phaseCts.Token),
            kuchinawa.GetComponent<RectTransform>().DOAnchorPos(kuchinawaTarget, duration).SetEase(Ease.OutQuad).ToUniTask(cancellationToken: phaseCts.Token)
        ).AttachExternalCancellation(phaseCts.Token);
        if (this == null) { return; }

        // 座標を戻した後、Colliderを有効化する
        if (hakumenCollider != null) hakumenCollider.enabled = true;
        if (kuchinawaCollider != null) kuchinawaCollider.enabled = true;
        
        // 透明度を戻す
        float targetAlpha = (PartnerBoss != null) ? 0.5f : 1.0f;
        // The fades are fire-and-forget; the 0.2s delay below lets them finish before the cycle
        // continues.
        sp.DOFade(targetAlpha, 0.2f).SetLink(gameObject).ToUniTask().Forget();
        if (kuchinawaSp != null)
        {
            kuchinawaSp.DOFade(1.0f, 0.2f).ToUniTask().Forget();
        }

        await UniTask.Delay(TimeSpan.FromSeconds(0.2f), cancellationToken: phaseCts.Token);
        if (this == null) { return; }
    }

    /// <summary>
    /// 白面と朽縄の位置を入れ替える
    /// </summary>
    private async UniTask SwapPositions(
        BossKuchinawa kuchinawa,
        Vector2 hakumenInitialPos,
        Vector2 kuchinawaInitialPos,
        bool isSwapped)
    {
        // Same target rule as ReturnToInitialPositions, but with no fade or collider change. When
        // the partner is missing it returns at once without moving the body.
        Debug.Log("合体攻撃: 位置を入れ替える");
        // Called with the already flipped flag, so true puts the body at the partner's base.
        Vector2 hakumenTarget = isSwapped ? kuchinawaInitialPos : hakumenInitialPos;
        Vector2 kuchinawaTarget = isSwapped ? hakumenInitialPos : kuchinawaInitialPos;

        if (kuchinawa != null)
        {
            await UniTask.WhenAll(
                _rectTransform.DOAnchorPos(hakumenTarget, 1.5f).SetEase(Ease.OutQuad).ToUniTask(cancellationToken: phaseCts.Token),
                kuchinawa.GetComponent<RectTransform>().DOAnchorPos(kuchinawaTarget, 1.5f).SetEase(Ease.OutQuad).ToUniTask(cancellationToken: phaseCts.Token)
            ).AttachExternalCancellation(phaseCts.Token);
            if (this == null) { return; }

            await UniTask.Delay(TimeSpan.FromSeconds(0.2f), cancellationToken: phaseCts.Token);
            if (this == null) { return; }
        }
    }

    /// <summary>
    /// 白面のみの火炎弾幕攻撃
    /// </summary>
    private async UniTask HakumenBarrageAttack()
    {
        // Five rings of 48 bullets, 240 in all, with a 7.5 degree spacing. Each ring turns 15
        // degrees further and moves 0.5 faster: ring 0 at 1.5, ring 4 at 15.5 degrees... see below
        // for the exact values.
        Debug.Log("白面: 全方位火炎弾幕攻撃 開始");

        GameObject bulletPrefab = EnemyManager.Instance.GetBulletPrefab((int)BulletType.Wildly_Big);
        if (bulletPrefab == null)
        {
            Debug.LogError("弾のプレハブ(Wildly_Big)が取得できませんでした。", this);
            return;
        }

        // Ring w starts at 15 × w degrees and moves at 1.5 + 0.5 × w, so ring 2 starts at 30
        // degrees at speed 2.5 and ring 4 at 60 degrees at speed 3.5.
        int waves = 5;
        int bulletsPerWave = 48;
        float waveInterval = 0.4f;
        float initialSpeed = 1.5f;
        float speedIncrement = 0.5f;

        for (int w = 0; w < waves; w++)
        {
            float waveAngleOffset = 15f * w;
            float currentSpeed = initialSpeed + (speedIncrement * w);

            if (SoundManager.Instance == null) { return; }
            SoundManager.Instance.PlaySFX((int)SES.SE, 40);
            for (int i = 0; i < bulletsPerWave; i++)
            {
                if (this == null) { return; }
                // 360 / 48 = 7.5 degrees between bullets. A rotation of 0 keeps the direction
                // straight down.
                float angle = (i * (360f / bulletsPerWave)) + waveAngleOffset;
                Vector3 dir = Quaternion.Euler(0, 0, angle) * Vector3.down;

                GameObject bulletObj = InstantiateAndRegisterBullet(
                    bulletPrefab,
                    transform.position,
                    Quaternion.identity
                );

                if (bulletObj == null) continue;

                EnemyBullet bullet = bulletObj.GetComponent<EnemyBullet>();
                if (bullet != null)
                {
                    bullet.SetVelocity(dir);
                    bullet.SetSpeed(currentSpeed);
                    bullet.SetPower(GetEnemyData().Attack);
                }
            }
            await UniTask.Delay(TimeSpan.FromSeconds(waveInterval), cancellationToken: phaseCts.Token);
            if (this == null) { return; }
        }
        // The 9s hold brings the whole attack to about 5 × 0.4 + 9 = 11s, which the Phase1 WhenAll
        // waits for before its next step.
        await UniTask.Delay(TimeSpan.FromSeconds(9), cancellationToken: phaseCts.Token);
        if (this == null) { return; }

        Debug.Log("白面: 全方位火炎弾幕攻撃 終了");
    }

    /// <summary>
    /// 共通の突進ロジック(ChargeAtPlayer)を合体攻撃用パラメータ(partnerChargeUpDuration/partnerChargeSpeed)で呼び出す。
    /// </summary>
    private async UniTask HakumenChargeAttack()
    {
        Debug.Log("白面: 突進攻撃 開始");
        await ChargeAtPlayer(partnerChargeUpDuration, partnerChargeSpeed).AttachExternalCancellation(phaseCts.Token);
        if (this == null) { return; }
        Debug.Log("白面: 突進攻撃 終了");
    }

    /// <summary>
    /// 本編フェーズ　分身と共にシャッフル・攻撃を行い、プレイヤーの行動を待つ
    /// </summary>
    protected override async UniTask Phase2() // 基本フェーズ
    {
        // Clears leftover clones, spawns up to maxCloneCount and places everyone, then loops:
        // shuffle, 3s pause, enemy drop and clone attacks together, player action window. The loop
        // ends only through cancellation or destruction of the body.
        Debug.Log("ハクメン フェーズ2 本編開始");
        SoundManager.Instance.CrossFadeBGM((int)BGM_LIS.HAKUMEN, phase2CrossFadeDuration);

        // フェーズ移行時に残っている古い分身を削除
        foreach (var clone in clones)
        {
            if (clone != null)
            {
                Destroy(clone.gameObject);
            }
        }
        clones.Clear();

        // Clones come out with SetSuperMode(true) and stay invincible until the first
        // ShuffleHakumens turns invincibility off at its end.
        await SpawnClones(maxCloneCount).AttachExternalCancellation(phaseCts.Token);
        if (this == null) { return; }
        await ArrangeHakumens().AttachExternalCancellation(phaseCts.Token);
        if (this == null) { return; }

        try
        {
            // フェーズ移行でキャンセルされるまで繰り返す
            while (true)
            {
                if (this == null) { return; }
                // 次のシャッフル
                await ShuffleHakumens().AttachExternalCancellation(phaseCts.Token);
                if (this == null) { return; }
                phaseCts.Token.ThrowIfCancellationRequested();

                // シャッフル後の待機時間
                await UniTask.Delay(TimeSpan.FromSeconds(3), cancellationToken: phaseCts.Token);
                // Both attacks must finish before the action window opens, so a long enemy wave
                // delays the window too.
                await UniTask.WhenAll(
                    DropEnemiesAttack(),
                    AllClonesAttack()
                ).AttachExternalCancellation(phaseCts.Token);
                if (this == null) { return; }
                phaseCts.Token.ThrowIfCancellationRequested();

                // プレイヤーの攻撃フェーズ
                if (this == null) { return; }
                // Clone refills and rearrangement happen inside this call, so the next shuffle
                // starts with a full set whenever a clone was lost.
                await PlayerActionPhase();
                phaseCts.Token.ThrowIfCancellationRequested();
            }
        }
        catch (OperationCanceledException)
        {
            throw; // 上位呼び出し元に例外を伝播させてタスクの終了を保証する
        }
    }

    /// <summary>
    /// 耐久フェーズ。制限時間まで生き延びるとボスを撃破扱いにする
    /// </summary>
    protected override async UniTask Phase3()
    {
        // The body becomes invincible and player shots are forbidden for the whole survival. The
        // timer loop then drives the countdown, lowers hp with the remaining time, and starts one
        // teleport attack whenever none is running.
        SoundManager.Instance.CrossFadeBGM((int)BGM_LIS.FINAL, phase3CrossFadeDuration);

        // 耐久フェーズのため本体を無敵にし、プレイヤーの射撃を禁止する
        SetSuperMode(true);
        // The ban is lifted again by CleanupPhase3Objects, by OnDestroy of the body and by Start.
        PlayerAccess.GetShotManager()?.SetShotForbidden(true);

        await InitializePhase3().AttachExternalCancellation(phaseCts.Token);
        if (this == null) { return; }

        // 耐久に成功するとループを抜けて撃破処理に進む
        try
        {
            // カウントダウン表示開始
            if (countdownText != null)
            {
                countdownText.gameObject.SetActive(true);
            }

            // 耐久フェーズ：テレポートと攻撃を繰り返す
            isAttackingPhase3 = false;
            // hp falls linearly with the timer so the enrage checks, which compare hp, trigger as
            // time passes. Example: start hp 90 and 60s give hp 45 with 30s left.
            float timer = phase3SurvivalDuration;
            // 耐久中は被弾しないので、激怒の判定が見るHPを残り時間に合わせて減らす
            float phase3StartHp = hp;

            // Only the timer ends the loop; damage cannot, because the body is invincible
            // throughout.
            while (timer > 0f)
            {
                if (this == null) { return; }
                phaseCts.Token.ThrowIfCancellationRequested();

                // The attack runs detached; this loop keeps ticking every frame while it plays
                // out.
                if (!isAttackingPhase3)
                {
                    isAttackingPhase3 = true;
                    
                    // 攻撃処理をバックグラウンドで実行
                    TeleportAndAttackWithInterval().Forget();
                }

                if (this == null) { return; }
                timer -= Time.deltaTime;
                // Max keeps hp from going negative on the last frame, when the timer can step just
                // below zero.
                hp = phase3StartHp * Mathf.Max(timer, 0f) / phase3SurvivalDuration;

                if (countdownText != null && countdownText.gameObject.activeInHierarchy)
                {
                    // CeilToInt shows 1 while 0.2s remain, and 0 appears only when time is up; the
                    // clamp keeps the index valid even if the survival time exceeds 100s.
                    int displaySeconds = Mathf.Clamp(Mathf.CeilToInt(timer), 0, 100);
                    countdownText.text = countdownCache[displaySeconds];
                }
                
                await UniTask.Yield(phaseCts.Token);
                if (this == null) { return; }
            }
            
            Debug.Log("Phase3の耐久成功！");

            if (countdownText != null)
            {
                countdownText.gameObject.SetActive(false);
            }

            // HPを強制的に空にして、Baseの正規の死亡フローを流す
            SetSuperMode(false); // ダメージを受けるため無敵解除

            // Invincibility is off and currentPhase is 3, so the call goes straight to the base
            // with more than the remaining HP.
            Damage(GetHp() + 9999f); // 即死ダメージを与える
            // Fallback: if the damage call left bDeath false, death handling is started directly
            // so the fight still ends.
            if (!bDeath)
            {
                bDeath = true;
                HandleDeath(false);
            }
        }
        catch (OperationCanceledException)
        {
            // ゲームオーバー時など、外部からキャンセルされた場合
            Debug.Log("Phase3のメインループがキャンセルされました。");
            throw; // 上位呼び出し元に例外を伝播させてタスクの終了を保証する
        }
    }

    // テレポート攻撃を行い、インターバル後に次の攻撃を許可する
    private async UniTask TeleportAndAttackWithInterval()
    {
        // Fire-and-forget from the Phase3 loop, so cancellation is swallowed here rather than
        // surfacing as an unobserved error.
        try
        {
            await TeleportAndAttack().AttachExternalCancellation(phaseCts.Token);
            if (this == null) { return; }
            await UniTask.Delay(
                TimeSpan.FromSeconds(barrageInterval), 
                cancellationToken: phaseCts.Token);
            return;
        }
        catch (OperationCanceledException)
        {
            return;
        }
        finally
        {
            // Runs on success, cancellation and early return alike, letting the survival loop
            // start the next attack.
            isAttackingPhase3 = false;
        }
    }

    /// <summary>
    /// フェーズ3開始時の初期化処理（分身生成と分身特有の攻撃開始）
    /// </summary>
    private async UniTask InitializePhase3()
    {
        // The decoy's move to the center is awaited first; the fire effects and the clone barrage
        // only start after it, and the barrage reads the decoy's position.
        Debug.Log("フェーズ3へ移行");
        if (this == null) { return; }

        // 中央分身の生成処理
        if (phase3ClonePrefab != null && phase3CloneInstance == null)
        {
            // The decoy is created only once; a leftover instance is reused and not moved again.
            phase3CloneInstance = Instantiate(phase3ClonePrefab, transform.position, Quaternion.identity);

            Collider2D col = phase3CloneInstance.GetComponent<Collider2D>();
            if (col != null) col.enabled = false;

            BossHakumen cloneScript = phase3CloneInstance.GetComponent<BossHakumen>();
            // Disabling the script right after Instantiate keeps its Start and Update from
            // running, so the decoy neither acts as a boss nor registers as a clone.
            if (cloneScript != null) cloneScript.enabled = false;

            SpriteRenderer sr = phase3CloneInstance.GetComponent<SpriteRenderer>();
            if (sr != null) sr.color = new Color(1f, 1f, 1f, 0.5f);

            // 画面中央の制御点(4)へ移動させる
            Vector3 centerPos = EnemyManager.Instance.GetControlPointPos(CENTER_CONTROL_POINT_ID);

            // The tween is bound to phaseCts, so a phase cancel stops the move and skips the
            // effect startup below.
            await phase3CloneInstance.transform.DOMove(centerPos, cloneMoveToCenterDuration).SetEase(Ease.OutQuad).ToUniTask(cancellationToken: phaseCts.Token);
            if (this == null) { return; }
        }

        if (this == null) { return; }
        // 炎エフェクトの生成処理
        SpawnConveyorFireEffects().Forget();

        // 分身弾幕の起動
        CloneBarrageAttack().Forget();
    }

    /// <summary>
    /// 分身の渦弾幕を一定間隔で発射し続ける
    /// </summary>
    private async UniTask CloneBarrageAttack()
    {
        // Starts a FireAndStopWave every cloneBarrageInterval without waiting for it. With the
        // defaults each wave lives 2 + 1 = 3s before relaunch, so about three waves overlap.
        if (vortexBulletPrefab == null)
        {
            Debug.LogError("分身用の弾プレハブ(vortexBulletPrefab)が設定されていません!", this);
            return;
        }

        try
        {
            // Runs until the phase token is cancelled or the body is destroyed; cancellation only
            // logs.
            while (true)
            {
                if (this == null) { return; }
                phaseCts.Token.ThrowIfCancellationRequested();

                // 発射処理をバックグラウンドで実行
                _ = FireAndStopWave().AttachExternalCancellation(phaseCts.Token);

                // 次の発射までの待機時間
                if (this == null) { return; }
                await UniTask.Delay(TimeSpan.FromSeconds(cloneBarrageInterval), cancellationToken: phaseCts.Token);
            }
        }
        catch (OperationCanceledException)
        {
            Debug.Log("CloneBarrageAttackがキャンセルされました。");
        }
    }

    /// <summary>
    /// 弾が発射後一時停止して再び発射する弾幕パターンを実行する
    /// </summary>
    private async UniTask FireAndStopWave()
    {
        // The direction is taken before the flip, so this wave keeps its own spin even when the
        // next wave starts before it ends.
        bool shouldBeClockwise = isNextWaveClockwise;
        isNextWaveClockwise = !isNextWaveClockwise; // 次の波の回転方向を反転させておく

        // All bullets of a wave start from where the decoy is at launch time.
        Vector3 centerPos = phase3CloneInstance.transform.position;
        var waveBullets = new List<HakumenVortexBullet>();

        // 激怒時は発射方向数を増やす
        float hpThresholdForStage2 = enemyData.Hp * phase2_end;
        // Enraged means hp at or below half of the phase2_end fraction of maximum. Example:
        // maximum 300 and a phase2_end of 0.3 give a threshold of 90 and an enrage point of 45.
        bool isEnraged = hp <= (hpThresholdForStage2 / 2f);
        int currentDirections = isEnraged ? cloneBarrageDirectionsEnraged : cloneBarrageDirections;
        if (isEnraged) {
            Debug.Log("白面激怒!弾幕を増やします。");
        }

        // 16 directions give 22.5 degrees, 28 give about 12.86 degrees.
        float angleStep = 360f / currentDirections;

        if (SoundManager.Instance == null) { return; }
        SoundManager.Instance.PlaySFX((int)SES.SE, 40);

        // 1. 弾の発射
        for (int i = 0; i < currentDirections; i++)
        {
            phaseCts.Token.ThrowIfCancellationRequested();

            // 回転方向に応じて角度の符号を変える
            float angle = shouldBeClockwise ? (i * angleStep) : -(i * angleStep);
            // Counterclockwise waves negate the angles, so bullet i mirrors its clockwise twin
            // around straight down.
            Vector2 dir = Quaternion.Euler(0, 0, angle) * Vector2.down;

            GameObject bulletObj = InstantiateAndRegisterBullet(vortexBulletPrefab, centerPos, Quaternion.identity);
            if (bulletObj == null) continue;

            HakumenVortexBullet bullet = bulletObj.GetComponent<HakumenVortexBullet>();
            bullet.SetPoolPrefab(vortexBulletPrefab);
            bullet.Fire(dir, cloneBarrageBulletInitialSpeed, cloneBarrageBulletCruiseSpeed, cloneBarrageBulletDecelDuration);
            if (bullet == null) { Debug.LogError("HakumenVortexBulletコンポーネントが見つかりません。", bulletObj); continue; }
            
            waveBullets.Add(bullet);
        }

        if (this == null) { return; }
        // 2. 待機時間後に一時停止
        await UniTask.Delay(TimeSpan.FromSeconds(cloneBarrageTimeUntilStop), cancellationToken: phaseCts.Token);
        Debug.Log("分身の弾幕が停止します。");
        
        // Bullets already gone or deactivated are skipped, so only bullets still in play are
        // stopped and later relaunched.
        foreach (var bullet in waveBullets)
        {
            if (bullet != null && bullet.gameObject.activeInHierarchy) { bullet.Stop(); }
        }

        // 3. 停止時間
        if (this == null) { return; }
        await UniTask.Delay(TimeSpan.FromSeconds(cloneBarrageStopDuration), cancellationToken: phaseCts.Token);
        Debug.Log("分身の弾幕を再発射します。回転方向: " + (shouldBeClockwise ? "時計回り" : "反時計回り"));

        // 4. 激怒時は炎の循環速度を上げ、弾幕と同じ回転方向で巡らせる
        float hpThresholdNow = enemyData.Hp * phase2_end;
        // Rage is checked again here, after the stop pause, because in Phase3 hp keeps falling
        // with the timer.
        float currentFireSpeed = hp <= (hpThresholdNow / 2f) ? fireEffectConveyorSpeedEnraged : fireEffectConveyorSpeed;
        float actualFireSpeed = shouldBeClockwise ? currentFireSpeed : -currentFireSpeed;

        // 生成済みの炎に回転方向を指定してベルトコンベアを再始動
        foreach (var effect in activeConveyorEffects)
        {
            if (this == null) { return; }
            if (effect != null)
            {
                effect.StartMoving(actualFireSpeed);
            }
        }

        // 5. ホーミング制御
        // 回転方向に応じてカーブの向きを変える
        float curveDirectionSign = shouldBeClockwise ? 1f : -1f;
        // Bullets head toward the decoy's current position and turn at the signed rate, so each
        // wave curves in its own spin direction.
        foreach (var bullet in waveBullets)
        {
            if (bullet != null && bullet.gameObject.activeInHierarchy && phase3CloneInstance != null)
            {
                Vector3 targetPosition = phase3CloneInstance.transform.position;
                bullet.StartHomingAndCurve(targetPosition, cloneBarrageHomingSpeed, cloneBarrageCurveTurnRate * curveDirectionSign);
            }
        }
    }

    /// <summary>
    /// 炎エフェクトを設定された数だけ、設定された期間内に均等に生成する
    /// </summary>
    private async UniTask SpawnConveyorFireEffects()
    {
        // Lays out fires evenly along the rectangle's perimeter over fireEffectSpawnDuration, then
        // starts them all at the base speed; FireAndStopWave later changes their speed and
        // direction.
        if (fireEffectPrefab == null)
        {
            Debug.LogWarning("炎エフェクトのプレハブが設定されていません。");
            return;
        }

        if (fireEffectTotalCount <= 0) return;

        // フィールドにある4つの座標変数を使って経路（4つの頂点）を作成
        // この順番（左上 -> 右上 -> 右下 -> 左下）で頂点を定義することで、時計回りのループ経路になる
        Vector3[] pathCorners = new Vector3[]
        {
            new Vector3(fireEffectLeftX, fireEffectTopY, 0),     // 左上
            new Vector3(fireEffectRightX, fireEffectTopY, 0),    // 右上
            new Vector3(fireEffectRightX, fireEffectBottomY, 0), // 右下
            new Vector3(fireEffectLeftX, fireEffectBottomY, 0)   // 左下
        };

        // 経路の総距離を計算
        float totalPathDistance = 0;
        // The modulo closes the loop from the bottom-left corner back to the top-left one. Default
        // perimeter: 19 + 13 + 19 + 13 = 64.
        for (int i = 0; i < pathCorners.Length; i++)
        {
            totalPathDistance += Vector3.Distance(pathCorners[i], pathCorners[(i + 1) % pathCorners.Length]);
        }

        // 炎同士の間隔を計算
        float distancePerFire = totalPathDistance / fireEffectTotalCount;
        // 生成間隔を計算
        float spawnInterval = (fireEffectTotalCount > 0) ? fireEffectSpawnDuration / fireEffectTotalCount : 0f;

        // With the defaults spawnInterval is 1 / 20 = 0.05s, and fire n is due once elapsedTime
        // reaches n × 0.05.
        float elapsedTime = 0f;
        int spawnedCount = 0;

        // 指定された数の炎を生成し終えるまでループ
        while (spawnedCount < fireEffectTotalCount)
        {
            if (this == null || phaseCts == null) { return; }
            // Time.deltaTimeを使ってフレームレートに依存しない時間計測
            elapsedTime += Time.deltaTime;

            // 経過時間が次の生成タイミングに達していたら炎を生成
            while (spawnedCount < fireEffectTotalCount && elapsedTime >= spawnedCount * spawnInterval)
            {
                // The inner loop catches up on missed slots: a 0.12s first frame spawns fires 0, 1
                // and 2, due at 0, 0.05 and 0.10s.
                if (this == null) { return; }
                phaseCts.Token.ThrowIfCancellationRequested();

                // 1. 位置情報を計算
                float startDistance = spawnedCount * distancePerFire;

                // 2. 炎を生成し、出現アニメーションを開始
                GameObject newEffect = Instantiate(fireEffectPrefab, Vector3.zero, Quaternion.identity);
                if (newEffect == null)
                {
                    // エフェクト生成に失敗したらスキップする
                    continue;
                }

                newEffect.transform.localScale = Vector3.zero; // Scaleを0から始める
                newEffect.transform.DOScale(fireEffectTargetScale, fireEffectScaleDuration)
                                 .SetLink(newEffect)
                                 .SetEase(Ease.OutBack)
                                 .ToUniTask()
                                 .Forget(); // アニメーション開始をしたらすぐ次の炎の生成へ進む

                // 3. 炎のコンポーネントを取得し、初期化とリストへの登録を行う
                ConveyorFireEffect conveyor = newEffect.GetComponent<ConveyorFireEffect>();
                if (conveyor != null)
                {
                    // startDistance places fire n at n × 3.2 units along the path with the
                    // defaults, measured from the top-left corner.
                    conveyor.Initialize(pathCorners, 0f, startDistance);
                    activeConveyorEffects.Add(conveyor);
                }

                activeFireEffects.Add(newEffect);

                // 生成SE
                if (SoundManager.Instance == null) { return; }
                SoundManager.Instance.PlaySFX((int)SES.FIRE, 98);

                spawnedCount++;
            }
            
            if (this == null) { return; }
            // 1フレーム待機
            await UniTask.Yield(phaseCts.Token);
        }
        
        // The conveyors start only after every fire is placed, so all of them move together at the
        // same speed.
        Debug.Log("全ての炎の配置完了。ベルトコンベア速度を適用、移動を開始します。");

        // 全ての炎が配置されたら、指定された速度で移動を開始させる
        foreach (var conveyor in activeConveyorEffects)
        {
            if (this == null) { return; }
            if (conveyor != null)
            {
                conveyor.StartMoving(fireEffectConveyorSpeed);
            }
        }
    }

    /// <summary>
    /// 弾幕ポートとして1回のテレポートと攻撃を行う
    /// </summary>
    private async UniTask TeleportAndAttack()
    {
        // Phase3の本体では無敵演出の切り替えを行わない
        bool isPhase3Survival = currentPhase == 3 && !isClone;

        // 月エフェクトの生成
        currentMoonEffectInstance = Instantiate(moonEffectPrefab, transform.position, Quaternion.identity);

        // 生成したインスタンスをローカルに保持しておく
        var moonEffectInstance = currentMoonEffectInstance;
        // The sequence is: moon appears, body fades out, eclipse mask slides in, moon removed,
        // body jumps to another control point, body fades in, collider back, barrage.
        if (moonEffectInstance == null) { return; }

        // 月エフェクト出現SE
        if (SoundManager.Instance == null) { return; }
        // In Phase3 the body is already invincible, so the interval invincibility toggle below is
        // skipped and the body fades back in at half of originalAlpha.
        SoundManager.Instance.PlaySFX((int)SES.MAIN, 97);

        // 月の出現演出開始
        var moonImageSr = moonEffectInstance.transform.Find("MoonImage")?.GetComponent<SpriteRenderer>();
        // The moon image starts fully transparent and fades in; if the child is missing the rest
        // still runs, with a radius of 1 for the eclipse offset.
        if (moonImageSr != null)
        {
            moonImageSr.color = new Color(moonImageSr.color.r, moonImageSr.color.g, moonImageSr.color.b, 0f); // 透明にしておく
            moonImageSr.DOFade(1.0f, moonFadeInDuration).SetLink(moonEffectInstance).ToUniTask(cancellationToken: phaseCts.Token).Forget();
        }

        if (this == null) { return; }
        // 無敵フラグを設定
        if (!isPhase3Survival)
        {
            // Outside Phase3 the teleport grants temporary invincibility, which is lifted after
            // the fade-in.
            bSuperModeInterval = true;
            UpdateInvincibilityVisuals();
        }

        // テレポート中は当たり判定を無効化する
        GetComponent<Collider2D>().enabled = false;
        if (sp == null) { return; }
        sp.DOKill();
        // The body fades over the last 20% of the moon fade-in: with 0.2s it waits 0.16s and then
        // fades for 0.04s.
        float disappearDelay = moonFadeInDuration * 0.8f;
        sp.DOFade(0f, moonFadeInDuration * (1f - 0.8f)).SetDelay(disappearDelay).SetLink(gameObject).ToUniTask().Forget();

        // アニメーションの時間だけ待機
        await UniTask.Delay(TimeSpan.FromSeconds(moonFadeInDuration), cancellationToken: phaseCts.Token);

        // Without this child the moon is destroyed and the attack ends here, before the body has
        // moved; its collider stays disabled at that point.
        Transform eclipseObject = moonEffectInstance.transform.Find("EclipseMaskObject");
        if (eclipseObject == null)
        {
            Debug.LogError("月エフェクトプレハブに 'EclipseMaskObject' が存在しません!");
            Destroy(moonEffectInstance);
            return;
        }

        // eclipseObjectの初期位置と移動先を計算する
        float moonRadius = moonImageSr != null ? moonImageSr.bounds.size.x / 2f : 1f;
        // The mask starts one moon radius up and right of the center and slides onto it. After the
        // eclipse duration it holds for the same time again before the moon is removed.
        Vector3 startPos = moonEffectInstance.transform.position + new Vector3(moonRadius, moonRadius, 0);
        Vector3 endPos = moonEffectInstance.transform.position;

        // eclipseObjectを初期位置に配置する
        eclipseObject.position = startPos;

        // eclipseObjectを移動開始させる
        await eclipseObject
            .DOMove(endPos, eclipseDuration)
            .SetEase(Ease.InOutQuad)
            .SetLink(moonEffectInstance)
            .ToUniTask(cancellationToken: phaseCts.Token);
        if (this == null) { return; }

        await UniTask.Delay(TimeSpan.FromSeconds(eclipseDuration), cancellationToken: phaseCts.Token);
        if (this == null) { return; }

        // 月エフェクトの破棄
        if (moonEffectInstance != null)
        {
            Destroy(moonEffectInstance);
            currentMoonEffectInstance = null;
        }

        // テレポート
        if (this == null) { return; }
        // GetNearId gives the control point the body stands at; the do-while draws from 0, 1 and 2
        // until it gets a different one.
        int currentId = GetNearId();
        if (EnemyManager.Instance == null) { return; }
        int[] availableIds = new int[] { 0, 1, 2 };
        int targetId;
        do
        {
            // With three choices and one excluded, each draw succeeds with two-in-three odds.
            targetId = availableIds[UnityEngine.Random.Range(0, availableIds.Length)];
        }
        while (targetId == currentId);
        if (this == null) { return; }
        transform.position = EnemyManager.Instance.GetControlPointPos(targetId);

        // 実体が出現する直前に1回だけ配置時SEを鳴らす
        if (SoundManager.Instance == null) { return; }
        // The body has already been moved but is still transparent, so the sound plays just before
        // it fades back in.
        SoundManager.Instance.PlaySFX((int)SES.MAIN, 94);

        // 出現アニメーション
        float targetAlpha = isPhase3Survival ? originalAlpha * 0.5f : 1f;
        if (sp == null) { return; }
        sp.DOFade(targetAlpha, teleportFadeDuration).SetLink(gameObject).ToUniTask(cancellationToken: phaseCts.Token).Forget();

        if (this == null) { return; }
        await UniTask.Delay(TimeSpan.FromSeconds(teleportFadeDuration), cancellationToken: phaseCts.Token);

        // 移動・アニメーション完了後、当たり判定を戻し、無敵状態を解除
        GetComponent<Collider2D>().enabled = true;
        // The collider is enabled only after the fade-in wait, so the body cannot be hit while it
        // reappears.
        if (!isPhase3Survival)
        {
            bSuperModeInterval = false;
            UpdateInvincibilityVisuals(); // 演出を更新
        }

        // 弾幕攻撃
        if (this == null) { return; }
        // The barrage is awaited, so the interval in TeleportAndAttackWithInterval counts from the
        // last bullet fired.
        await FireBarrage();
    }

    /// <summary>
    /// 全方向に万華鏡弾幕を撃つメソッド
    /// </summary>
    private async UniTask KaleidoscopeBarrage()
    {
        // Inspectorで設定した弾、なければデフォルトの弾を使用
        GameObject bulletToUse = barrageBulletPrefab;
        // The serialized prefab takes priority, then the Wildly_Big bullet.
        if (bulletToUse == null)
        {
            bulletToUse = EnemyManager.Instance.GetBulletPrefab((int)BulletType.Wildly_Big);
        }
        if (bulletToUse == null)
        {
            Debug.LogError("弾幕に使用する弾のプレハブが取得できませんでした。", this);
            return;
        }

        // Five spiral waves alternate spin direction and grow faster. They start 0.3s apart and
        // each lasts 1.5s, so the last ends at 1.2 + 1.5 = 2.7s, which matches the final wait.
        float[] vortexRotationSpeeds = new float[] { 120f, -150f, 180f, -210f, 240f };

        // 補強用の弾幕 (15発)
        FireReinforcementWave(bulletToUse, 15, 1.5f, 0.1f).Forget();
        if (this == null) { return; }

        // 回転する渦弾幕 (30発×5) のチェーンを開始
        for (int i = 0; i < 5; i++)
        {
            if (this == null) { return; }
            phaseCts.Token.ThrowIfCancellationRequested();
            // Wave i starts 0.3 × i seconds after the call.
            FireVortexWave(bulletToUse, 30, 1.5f, vortexRotationSpeeds[i], 0.3f * i).Forget();
        }

        // すべて撃ち終わるまで待機
        await UniTask.Delay(TimeSpan.FromSeconds(2.7f), cancellationToken: phaseCts.Token);
    }

    /// <summary>
    /// Fires bulletCount bullets over duration at an angle that advances rotationSpeed degrees per
    /// second. Example: 30 bullets over 1.5s gives 0.05s spacing; at 120 degrees per second each
    /// bullet turns 6 degrees further, sweeping 180 degrees in all.
    /// </summary>
    private async UniTask FireVortexWave(GameObject bulletPrefab, int bulletCount, float duration, float rotationSpeed, float startDelay)
    {
        if (this == null) { return; }
        phaseCts.Token.ThrowIfCancellationRequested();

        await UniTask.Delay(TimeSpan.FromSeconds(startDelay), cancellationToken: phaseCts.Token);
        if (this == null) { return; }

        // Spacing between bullets; bulletCount must be positive or this becomes infinite.
        float fireInterval = duration / bulletCount;
        float currentAngle = 0f;

        for (int i = 0; i < bulletCount; i++)
        {
            // The angle moves before the first shot, so bullet 0 is already one step away from
            // straight down.
            currentAngle += rotationSpeed * fireInterval;
            // 下向きを基準に rotationSpeed に応じて回転させる
            Vector3 dir = Quaternion.Euler(0, 0, currentAngle) * Vector3.down;

            if (bulletPrefab == null)
            {
                Debug.LogError("FireVortexWaveで弾のPrefabがnullです。", gameObject);
                return;
            }

            GameObject bulletObj = InstantiateAndRegisterBullet(
                bulletPrefab,
                transform.position,
                Quaternion.identity
            );

            EnemyBullet bullet = bulletObj.GetComponent<EnemyBullet>();
            bullet.SetVelocity(dir);
            
            bullet.AnimateSpeed(12f, 4f, 0.2f);

            bullet.SetPower(GetEnemyData().Attack);

            // Bullets 0, 5, 10, 15, 20 and 25 play a sound, six times for 30 bullets.
            if (i % 5 == 0) // 弾の生成音は5発ずつ鳴らせばよい
            {
                if (SoundManager.Instance == null) { return; }
                SoundManager.Instance.PlaySFX((int)SES.SE, 70);
            }

            if (this == null) { return; }
            await UniTask.Delay(TimeSpan.FromSeconds(fireInterval), cancellationToken: phaseCts.Token);
        }
    }

    // 補強用の直進弾を正面付近へランダムに撃つ
    private async UniTask FireReinforcementWave(GameObject bulletPrefab, int bulletCount, float duration, float startDelay)
    {
        // Bullets leave at a random angle within 22.5 degrees either side of straight down, not
        // aimed at the player, at a fixed speed of 6.
        if (this == null) { return; }
        phaseCts.Token.ThrowIfCancellationRequested();
        await UniTask.Delay(TimeSpan.FromSeconds(startDelay), cancellationToken: phaseCts.Token);
        if (this == null) { return; }

        // 15 bullets over 1.5s gives one every 0.1s.
        float fireInterval = duration / bulletCount;

        for (int i = 0; i < bulletCount; i++)
        {
            // 中央を中心に±22.5度の範囲のランダムな角度で発射
            float randomAngle = UnityEngine.Random.Range(-22.5f, 22.5f);
            // 弾速は固定で最初から直進する
            if (this == null) { return; }
            Vector3 dir = Quaternion.Euler(0, 0, randomAngle) * Vector3.down;
            GameObject bulletObj = InstantiateAndRegisterBullet(
                bulletPrefab,
                transform.position,
                Quaternion.identity
            );

            EnemyBullet bullet = bulletObj.GetComponent<EnemyBullet>();
            bullet.SetVelocity(dir);
            bullet.SetSpeed(6f);
            bullet.SetPower(GetEnemyData().Attack);

            if (this == null) { return; }
            await UniTask.Delay(TimeSpan.FromSeconds(fireInterval), cancellationToken: phaseCts.Token);
        }
    }

    /// <summary>
    /// プレイヤーへ向けて、逃げ道を残した扇状の対空弾幕を発射する
    /// </summary>
    private async UniTask FireBarrage()
    {
        // Aims a fan at the player, built from the escape pattern chosen by
        // CalculateBarragePattern, and fires it one bullet at a time over barrageDuration.
        GameObject bulletToUse = barrageBulletPrefab;
        if (bulletToUse == null)
        {
            Debug.LogWarning("Barrage Bullet Prefabが設定されていません。デフォルト弾(Wildly_Big)を使用します。", this);
            bulletToUse = EnemyManager.Instance.GetBulletPrefab((int)BulletType.Wildly_Big);
        }

        if (bulletToUse == null)
        {
            Debug.LogError("弾幕に使用する弾のプレハブが取得できませんでした。", this);
            return;
        }

        GameObject player = PlayerAccess.GetGameObject();
        if (player == null)
        {
            Debug.LogWarning("プレイヤーが存在しないため、対空弾幕を中止します。");
            return;
        }

        // 1s spread over 36 bullets gives about 0.028s between shots; a duration of zero fires
        // them all with no wait.
        float fireInterval = (barrageDuration > 0) ? (barrageDuration / barrageBulletCount) : 0f;

        Vector3 directionToPlayer = (player.transform.position - transform.position).normalized;

        if (this == null) { return; }
        // If the player stands exactly on the body, the fan is aimed straight down instead.
        if (directionToPlayer == Vector3.zero)
        {
            directionToPlayer = Vector3.down;
        }

        // The distance and both radii are measured once, at the start, and set the gap size and
        // reachable angles for the whole fan.
        float halfFanAngle = barrageFanAngle / 2f;
        float distance = Vector3.Distance(transform.position, player.transform.position);
        float playerRadius = GetBarrageColliderRadius(player, BarrageDefaultColliderRadius);
        float bulletRadius = GetBarrageColliderRadius(bulletToUse, BarrageDefaultColliderRadius);
        float playerSpeed = GetBarragePlayerMoveSpeed(player);

        // All gaps are expressed as angles relative to the aim line: 0 is directly at the player,
        // and the sign follows the rotation applied below.
        BarragePattern pattern = CalculateBarragePattern(distance, playerRadius, bulletRadius, playerSpeed, halfFanAngle);

        // 弾の角度リストを作成
        float[] spreadAngles = GenerateBarrageSpreadAngles(halfFanAngle, pattern, barrageBulletCount);
        if (spreadAngles.Length == 0)
        {
            Debug.LogError("弾幕の角度リストを生成できませんでした。", this);
            return;
        }

        // Segment lists are appended in order, so with several segments the earlier time slices
        // fire first; a zigzag thus moves its gap while the fan is firing.
        for (int i = 0; i < spreadAngles.Length; i++)
        {
            phaseCts.Token.ThrowIfCancellationRequested();

            if (this == null) { return; }
            float angle = spreadAngles[i];
            // Each bullet rotates the aim direction by its own angle.
            Vector3 fireDirection = Quaternion.Euler(0, 0, angle) * directionToPlayer;

            GameObject bulletObj = InstantiateAndRegisterBullet(
                bulletToUse,
                transform.position,
                Quaternion.identity
            );
            if (bulletObj == null) continue;

            EnemyBullet bullet = bulletObj.GetComponent<EnemyBullet>();
            bullet.SetVelocity(fireDirection.normalized);
            bullet.SetSpeed(barrageBulletSpeed);
            bullet.SetPower(GetEnemyData().Attack);

            // Bullets 0, 4, 8 and so on play a sound, which gives nine sounds for 36 bullets.
            if (i % 4 == 0)
            {
                if (SoundManager.Instance == null) { return; }
                SoundManager.Instance.PlaySFX((int)SES.SE, 70);
            }


            if (this == null) { return; }
            await UniTask.Delay(TimeSpan.FromSeconds(fireInterval), cancellationToken: phaseCts.Token);
        }
    }

    /// <summary>
    /// Uses the larger half-extent of the collider's bounds as the radius, so a 0.4 × 0.6 box
    /// counts as 0.3.
    /// </summary>
    private static float GetBarrageColliderRadius(GameObject obj, float fallback)
    {
        if (obj == null) { return fallback; }

        var col = obj.GetComponent<Collider2D>();
        if (col == null) { return fallback; }

        // Bounds are axis-aligned world bounds, so a rotated collider yields the extents of its
        // enclosing box.
        return Mathf.Max(col.bounds.extents.x, col.bounds.extents.y);
    }

    /// <summary>
    /// Maps the player's speed level to an assumed speed: level 1 gives 8, level 2 gives 9,
    /// anything else 7.
    /// </summary>
    private static float GetBarragePlayerMoveSpeed(GameObject player)
    {
        PlayerMovement movement = player.GetComponent<PlayerMovement>();
        if (movement == null) { return BarrageMinPlayerMoveSpeed; }

        // Any unknown speed level falls back to the slowest speed, which makes the computed
        // reachable angles smaller.
        switch (movement.GetSpeedLevel())
        {
            case 1:
                return BarrageMinPlayerMoveSpeed + 1f;
            case 2:
                return BarrageMinPlayerMoveSpeed + 2f;
            default:
                return BarrageMinPlayerMoveSpeed;
        }
    }

    /// <summary>
    /// 隙間角は「プレイヤーが隙間を通れるか」で算出する。
    /// 半角 = atan((プレイヤー半径 + 弾半径 + 余裕) / distance)。近いほど大きく、遠いほど小さい。
    /// </summary>
    private float CalculateBarrageGapHalfAngle(float distance, float playerRadius, float bulletRadius)
    {
        // Distance is floored at 0.1 so the division stays finite when the player overlaps the
        // body.
        float safeDistance = Mathf.Max(distance, 0.1f);
        // Full gap angle. Example: radii 0.25 and 0.25 plus margin 0.3 give 0.8; at distance 6
        // that is 2 × atan(0.133) ≈ 15.2 degrees, above the 15 degree floor, so half is about 7.6.
        float gap = 2f * Mathf.Rad2Deg * Mathf.Atan((playerRadius + bulletRadius + barrageGapMargin) / safeDistance);
        gap = Mathf.Max(gap, barrageSafeGapAngleMin);

        // At distance 10 the raw gap is about 9.2 degrees and the floor lifts it to 15. A gap as
        // wide as the fan is cut to 30% of the fan, 27 degrees for 90.
        if (gap >= barrageFanAngle)
        {
            Debug.LogWarning($"FireBarrage: 隙間角({gap:F1}°)が扇角({barrageFanAngle:F1}°)以上のため縮小します。", this);
            gap = barrageFanAngle * 0.3f;
        }

        return gap / 2f;
    }

    /// <summary>
    /// Sizes the gap, works out how far the player can shift during the barrage and how wide the
    /// center band is, then picks a route and builds the gap center of every segment.
    /// </summary>
    private BarragePattern CalculateBarragePattern(float distance, float playerRadius, float bulletRadius, float playerSpeed, float halfFan)
    {
        float gapHalf = CalculateBarrageGapHalfAngle(distance, playerRadius, bulletRadius);
        float playerTravelDistance = Mathf.Max(distance, 0.1f);
        // Angle the player can cover within barrageDuration. Example: speed 7, 1s, distance 6
        // gives atan(7 / 6) ≈ 49.4 degrees.
        float reachableAngle = Mathf.Rad2Deg * Mathf.Atan(playerSpeed * barrageDuration / playerTravelDistance);
        // Uses the player radius plus the margin only. Example at distance 6: atan(0.55 / 6) ≈ 5.2
        // degrees.
        float centerExclusion = CalculateBarrageCenterExclusionHalfAngle(playerTravelDistance, playerRadius);

        BarrageEscapeRoute route = PickBarrageEscapeRoute();
        float[] segmentGapCenters;
        switch (route)
        {
            // Stay puts one gap right on the aim line, so the player can stay put; it is the only
            // route not pushed off center later.
            case BarrageEscapeRoute.Stay:
                segmentGapCenters = BuildStaticGapCenters(1, 0f);
                break;
            // Two or three segments; Random.Range with ints excludes the upper bound, so 4 is
            // never drawn.
            case BarrageEscapeRoute.ZigZag:
                int zigzagCount = UnityEngine.Random.Range(2, 4);
                segmentGapCenters = BuildZigZagGapCenters(zigzagCount, halfFan, gapHalf, playerSpeed, playerTravelDistance, centerExclusion);
                break;
            // When no reachable spot exists left of the center band, a fixed off-center spot is
            // used instead.
            case BarrageEscapeRoute.DodgeLeft:
                if (!TryPickDodgeGapCenter(halfFan, gapHalf, reachableAngle, centerExclusion, false, out var leftGapCenter))
                {
                    leftGapCenter = GetForcedOffCenterGapCenter(halfFan, gapHalf, centerExclusion, false);
                }
                segmentGapCenters = BuildStaticGapCenters(1, leftGapCenter);
                break;
            default:
                if (!TryPickDodgeGapCenter(halfFan, gapHalf, reachableAngle, centerExclusion, true, out var rightGapCenter))
                {
                    rightGapCenter = GetForcedOffCenterGapCenter(halfFan, gapHalf, centerExclusion, true);
                }
                segmentGapCenters = BuildStaticGapCenters(1, rightGapCenter);
                break;
        }

        // Keeps every gap wholly inside the fan. Example: half fan 45 and gap half 7.6 limit
        // centers to about ±37.4.
        for (int i = 0; i < segmentGapCenters.Length; i++)
        {
            segmentGapCenters[i] = Mathf.Clamp(segmentGapCenters[i], -halfFan + gapHalf, halfFan - gapHalf);
        }

        // Every route except Stay must keep its gap off the aim line, so the player has to move.
        if (route != BarrageEscapeRoute.Stay)
        {
            EnsureSegmentGapsExcludeCenter(segmentGapCenters, gapHalf, centerExclusion, halfFan);
        }

        return new BarragePattern
        {
            GapHalfAngle = gapHalf,
            SegmentGapCenters = segmentGapCenters
        };
    }

    /// <summary>
    /// 逃げ道の確率: その場保持 10% / ジグザグ 60% / 左への逃げ道 10% / 右への逃げ道 20%
    /// </summary>
    private static BarrageEscapeRoute PickBarrageEscapeRoute()
    {
        // 0 is Stay; 1 to 6 is ZigZag; 7 is DodgeLeft; 8 and 9 are DodgeRight.
        int roll = UnityEngine.Random.Range(0, 10);
        if (roll < 1) return BarrageEscapeRoute.Stay;
        if (roll < 7) return BarrageEscapeRoute.ZigZag;
        if (roll < 8) return BarrageEscapeRoute.DodgeLeft;
        return BarrageEscapeRoute.DodgeRight;
    }

    /// <summary>
    /// 正面(0度)付近でプレイヤーが占める半角。隙間がこの範囲にかからないようにする。
    /// </summary>
    private float CalculateBarrageCenterExclusionHalfAngle(float distance, float playerRadius)
    {
        // Unlike the gap, the bullet radius is left out. Example at distance 6: atan(0.55 / 6) ≈
        // 5.2 degrees.
        return Mathf.Rad2Deg * Mathf.Atan((playerRadius + barrageGapMargin) / distance);
    }

    /// <summary>
    /// Open overlap test between the gap span and the band of ±centerExclusion. Example: center 10
    /// and half 7.6 span 2.4 to 17.6, which overlaps a band of ±5.2.
    /// </summary>
    private static bool GapOverlapsCenter(float gapCenter, float gapHalf, float centerExclusion)
    {
        float gapMin = gapCenter - gapHalf;
        float gapMax = gapCenter + gapHalf;
        return gapMin < centerExclusion && gapMax > -centerExclusion;
    }

    /// <summary>
    /// Places the gap's near edge 4 degrees beyond the center band, limited to the fan edge.
    /// Example: 7.6 + 5.2 + 4 = 16.8, under the 37.4 limit, so +16.8 to the right or -16.8 to the
    /// left.
    /// </summary>
    private static float GetForcedOffCenterGapCenter(float halfFan, float gapHalf, float centerExclusion, bool dodgeRight)
    {
        if (dodgeRight)
        {
            return Mathf.Min(halfFan - gapHalf, gapHalf + centerExclusion + 4f);
        }

        return Mathf.Max(-halfFan + gapHalf, -(gapHalf + centerExclusion + 4f));
    }

    /// <summary>
    /// 弾が通らない隙間が正面(0度)をまたいでいたら、除外域の外側へ移す。
    /// </summary>
    private static void EnsureSegmentGapsExcludeCenter(float[] segmentGapCenters, float gapHalf, float centerExclusion, float halfFan)
    {
        // Gaps already clear of the band stay put; an overlapping gap is moved without regard to
        // its former side.
        for (int i = 0; i < segmentGapCenters.Length; i++)
        {
            if (!GapOverlapsCenter(segmentGapCenters[i], gapHalf, centerExclusion))
            {
                continue;
            }

            // Even segments go left and odd ones right, so relocated gaps still alternate.
            bool moveRight = (i % 2) == 1;
            segmentGapCenters[i] = GetForcedOffCenterGapCenter(halfFan, gapHalf, centerExclusion, moveRight);
        }
    }

    /// <summary>
    /// Fills every segment with the same center; every call here uses one segment.
    /// </summary>
    private static float[] BuildStaticGapCenters(int segmentCount, float gapCenter)
    {
        float[] centers = new float[segmentCount];
        for (int i = 0; i < segmentCount; i++)
        {
            centers[i] = gapCenter;
        }
        return centers;
    }

    /// <summary>
    /// ジグザグの隙間中心を生成する。左右交互に配置する。
    /// 横切る角度がプレイヤーの移動可能範囲を超えないようにする。
    /// </summary>
    private float[] BuildZigZagGapCenters(int segmentCount, float halfFan, float gapHalf, float playerSpeed, float distance, float centerExclusion)
    {
        // Each segment gets an equal slice of the barrage: 1s split into three gives about 0.33s.
        float segmentTime = barrageDuration / segmentCount;
        // The 0.42 factor shrinks the reachable angle. Example: speed 7, 0.33s, distance 6 gives
        // atan(0.389) ≈ 21.3 degrees, which is about 8.9 after scaling.
        float crossableAngle = Mathf.Rad2Deg * Mathf.Atan(playerSpeed * segmentTime / distance) * 0.42f; // 余裕を持たせるため係数で縮める
        // Smallest step that keeps a gap clear of the center band with 2 degrees to spare, e.g.
        // 7.6 + 5.2 + 2 = 14.8.
        float minZigZagStep = gapHalf + centerExclusion + 2f;

        float stepAngle;
        // In the example above, 8.9 is under 14.8, so the step is forced to 14.8 and the gaps land
        // at ±14.8 even though the scaled crossing angle is smaller.
        if (crossableAngle < minZigZagStep)
        {
            float forcedStep = Mathf.Min(Mathf.Max(minZigZagStep, gapHalf + centerExclusion + 2f), halfFan - gapHalf);
            // The one-sided layout is used only when the fan is too narrow to fit a step beyond
            // the center band.
            if (forcedStep < gapHalf + centerExclusion)
            {
                // 正面を避けて配置できる範囲がない時は片側寄せにフォールバック
                bool moveRight = UnityEngine.Random.value < 0.5f;
                return BuildStaticGapCenters(segmentCount, GetForcedOffCenterGapCenter(halfFan, gapHalf, centerExclusion, moveRight));
            }

            return BuildAlternatingZigZagCenters(segmentCount, forcedStep);
        }

        // Random step between the minimum and the crossable angle, then held inside the fan edge.
        stepAngle = UnityEngine.Random.Range(minZigZagStep, crossableAngle);
        stepAngle = Mathf.Min(stepAngle, halfFan - gapHalf);

        return BuildAlternatingZigZagCenters(segmentCount, stepAngle);
    }

    /// <summary>
    /// 交互配置。先頭は正負どちらにも行きうる。
    /// </summary>
    private static float[] BuildAlternatingZigZagCenters(int segmentCount, float stepAngle)
    {
        // The first segment goes either way at random, e.g. three segments starting negative give
        // -s, +s, -s.
        bool startsNegative = UnityEngine.Random.value < 0.5f;
        float[] centers = new float[segmentCount];
        for (int i = 0; i < segmentCount; i++)
        {
            // 偶数セグメント: startsNegative なら -step、そうでなければ +step
            // 奇数セグメント: 反対側
            bool negativeStep = startsNegative ? (i % 2 == 0) : (i % 2 == 1);
            centers[i] = negativeStep ? -stepAngle : stepAngle;
        }
        return centers;
    }

    /// <summary>
    /// Picks a random gap center on one side between the edge of the center band and the nearer of
    /// the fan limit and the reachable angle. Returns false when that range is empty.
    /// </summary>
    private static bool TryPickDodgeGapCenter(float halfFan, float gapHalf, float reachableAngle, float centerExclusion, bool dodgeRight, out float gapCenter)
    {
        if (dodgeRight)
        {
            // Example: band edge 7.6 + 5.2 = 12.8; limit min(37.4, 49.4 + 7.6) = 37.4; the center
            // is drawn from 12.8 to 37.4.
            float minRight = gapHalf + centerExclusion;
            float maxRight = Mathf.Min(halfFan - gapHalf, reachableAngle + gapHalf);
            if (minRight > maxRight)
            {
                gapCenter = 0f;
                return false;
            }

            gapCenter = UnityEngine.Random.Range(minRight, maxRight);
            return true;
        }

        // Mirror of the right side: from the more inward of -37.4 and -(reach + gap half) up to
        // the negative band edge.
        float minLeft = Mathf.Max(-halfFan + gapHalf, -reachableAngle - gapHalf);
        float maxLeft = -(gapHalf + centerExclusion);
        if (minLeft > maxLeft)
        {
            gapCenter = 0f;
            return false;
        }

        gapCenter = UnityEngine.Random.Range(minLeft, maxLeft);
        return true;
    }

    /// <summary>
    /// 隙間を除いた危険域（弾の置き幅）。隙間が扇の内側にあれば左右2つの弧になる
    /// </summary>
    private static List<(float min, float max)> BuildBarrageDangerArcs(float halfFan, float gapCenter, float gapHalf)
    {
        // Splits the fan into the parts on either side of the gap. Example: half fan 45 and gap
        // 7.2 to 22.4 give -45 to 7.2 and 22.4 to 45.
        float fanMin = -halfFan;
        float fanMax = halfFan;
        float gapMin = gapCenter - gapHalf;
        float gapMax = gapCenter + gapHalf;

        var arcs = new List<(float min, float max)>();
        // Only a gap edge inside the fan leaves an arc on that side; a gap touching the fan edge
        // leaves one arc.
        if (gapMin > fanMin)
        {
            arcs.Add((fanMin, Mathf.Min(gapMin, fanMax)));
        }
        if (gapMax < fanMax)
        {
            arcs.Add((Mathf.Max(gapMax, fanMin), fanMax));
        }

        // Drops arcs with zero or negative width.
        arcs.RemoveAll(arc => arc.max <= arc.min);
        return arcs;
    }

    /// <summary>
    /// Splits count bullets across segments in order and builds each segment's angles separately. A
    /// missing or empty pattern yields an empty array, which FireBarrage treats as an error.
    /// </summary>
    private float[] GenerateBarrageSpreadAngles(float halfFan, BarragePattern pattern, int count)
    {
        if (count <= 0 || pattern.SegmentGapCenters == null || pattern.SegmentGapCenters.Length == 0)
        {
            return Array.Empty<float>();
        }

        int segmentCount = pattern.SegmentGapCenters.Length;
        // Extra bullets go to the earliest segments: 37 over three gives 13, 12, 12, and 36 gives
        // 12 each.
        int basePerSegment = count / segmentCount;
        int remainder = count % segmentCount;

        var angles = new List<float>(count);
        // Segments keep their order here, which is what makes them fire one after another in
        // FireBarrage.
        for (int seg = 0; seg < segmentCount; seg++)
        {
            int segmentBulletCount = basePerSegment + (seg < remainder ? 1 : 0);
            if (segmentBulletCount <= 0)
            {
                continue;
            }

            float[] segmentAngles = GenerateSegmentSpreadAngles(
                halfFan,
                pattern.SegmentGapCenters[seg],
                pattern.GapHalfAngle,
                segmentBulletCount);
            angles.AddRange(segmentAngles);
        }

        return angles.ToArray();
    }

    /// <summary>
    /// Fills the danger arcs in proportion to their widths, one random angle per equal bucket, so
    /// bullets spread evenly but not on a grid.
    /// </summary>
    private float[] GenerateSegmentSpreadAngles(float halfFan, float gapCenter, float gapHalf, int count)
    {
        if (count <= 0)
        {
            return Array.Empty<float>();
        }

        var dangerArcs = BuildBarrageDangerArcs(halfFan, gapCenter, gapHalf);
        // Example: arcs of 52.2 and 22.6 degrees give a total of about 74.8.
        float totalDangerWidth = dangerArcs.Sum(arc => arc.max - arc.min);
        if (totalDangerWidth <= 0f)
        {
            Debug.LogWarning("FireBarrage: 危険域が存在しないため弾角度を生成できません。", this);
            return Array.Empty<float>();
        }

        var angles = new List<float>(count);
        int assigned = count;
        for (int i = 0; i < dangerArcs.Count; i++)
        {
            var arc = dangerArcs[i];
            float arcWidth = arc.max - arc.min;
            // 12 bullets times 52.2 / 74.8 rounds to 8; the last arc takes the rest, 4, so the
            // totals always add up to count.
            int arcCount = i == dangerArcs.Count - 1
                ? assigned
                : Mathf.Clamp(Mathf.RoundToInt(count * (arcWidth / totalDangerWidth)), 0, assigned);

            if (arcCount <= 0)
            {
                continue;
            }

            // Each arc is split into arcCount equal buckets, and one angle is drawn inside each.
            float step = arcWidth / arcCount;
            for (int i2 = 0; i2 < arcCount; i2++)
            {
                float bucketMin = arc.min + (i2 * step);
                float bucketMax = bucketMin + step;
                angles.Add(UnityEngine.Random.Range(bucketMin, bucketMax));
            }

            assigned -= arcCount;
        }

        // Tops up with random angles from random arcs if fewer than count were produced.
        while (angles.Count < count)
        {
            var fallbackArc = dangerArcs[UnityEngine.Random.Range(0, dangerArcs.Count)];
            angles.Add(UnityEngine.Random.Range(fallbackArc.min, fallbackArc.max));
        }

        // Shuffles the order inside this segment only, so the bullets of a segment do not sweep
        // from one side to the other.
        return angles.Take(count).OrderBy(_ => UnityEngine.Random.value).ToArray();
    }

    /// <summary>
    /// Gap layout families drawn by PickBarrageEscapeRoute.
    /// </summary>
    private enum BarrageEscapeRoute
    {
        Stay,
        ZigZag,
        DodgeLeft,
        DodgeRight,
    }

    /// <summary>
    /// A single gap half-width shared by all segments, plus one gap center per time slice of the
    /// barrage.
    /// </summary>
    private struct BarragePattern
    {
        public float GapHalfAngle;
        public float[] SegmentGapCenters;
    }

    /// <summary>
    /// 指定された数の分身を生成する。本体と他の分身・決められた位置と重複しないようにする
    /// </summary>
    /// <param name="targetCount">生成したい分身の総数</param>
    private async UniTask SpawnClones(int targetCount)
    {
        // Creates only the missing clones, so a call with a full set just logs and returns.
        int clonesToSpawn = targetCount - clones.Count;
        if (clonesToSpawn <= 0)
        {
            Debug.Log("分身は既に必要数存在しています。");
            return;
        }

        Debug.Log($"{clonesToSpawn}体の分身を生成します。");
        if (SoundManager.Instance == null) { return; }
        SoundManager.Instance.PlaySFX((int)SES.MAIN, 94);

        var controlPoints = new List<Vector3> {
            EnemyManager.Instance.GetControlPointPos(0),
            EnemyManager.Instance.GetControlPointPos(1),
            EnemyManager.Instance.GetControlPointPos(2)
        };

        // The body and existing clones mark control points as taken; a point within 0.1 of any of
        // them counts as occupied.
        var occupiedPositions = new List<Vector3> { transform.position };
        occupiedPositions.AddRange(clones.Where(c => c != null).Select(c => c.transform.position));

        const float positionTolerance = 0.1f;
        // Free points keep their index order, so the i-th new clone takes the i-th free point;
        // when none is left it spawns on the body.
        var availablePositions = controlPoints.Where(p =>
            !occupiedPositions.Any(op => Vector3.Distance(p, op) < positionTolerance)
        ).ToList();

        // The fade-ins of all new clones go into this sequence, linked to the body, so they can be
        // awaited together at the end.
        Sequence fadeInSequence = DOTween.Sequence().SetLink(gameObject);

        for (int i = 0; i < clonesToSpawn; i++)
        {
            if (hakumenPrefab == null)
            {
                Debug.LogError("分身のプレハブが設定されていません!", this);
                return;
            }

            if (this == null) { return; }
            Vector3 spawnPos;
            // With three points, the body on one and no clones, two new clones fill the other two.
            if (i < availablePositions.Count)
            {
                spawnPos = availablePositions[i];
            }
            else
            {
                Debug.LogWarning("分身を生成するための空きスロットが不足しています。本体と同じ位置に配置します。");
                spawnPos = transform.position;
            }

            if (hakumenPrefab == null) { return; }
            GameObject cloneObj = Instantiate(hakumenPrefab, spawnPos, Quaternion.identity);
            BossHakumen cloneScript = cloneObj.GetComponent<BossHakumen>();

            if (cloneScript != null)
            {
                // 分身の初期設定
                cloneScript.isClone = true;
                // Setup happens before the clone's Start runs, so that Start already sees isClone
                // and returns early.
                cloneScript.mainBody = this;
                cloneScript.powerupItems = ePowerupItems.なし;
                cloneScript.SetHpSlider(null);
                // 本体の弱体化状態を分身に引き継ぐ
                cloneScript.SetIsWeakened(bIsWeakened);
                cloneScript.isInvincibleByPartner = false;
                // New clones start invincible; ShuffleHakumens or SetAllHakumensInvincible(false)
                // lifts it later.
                cloneScript.SetSuperMode(true);
                if (enemyData != null)
                {
                    cloneScript.SetEnemyData(enemyData);
                }

                // HP comes from the body's cloneHp, not from the shared enemy data.
                cloneScript.SetHp(cloneHp);

                // 出現演出
                SpriteRenderer cloneSr = cloneScript.GetComponent<SpriteRenderer>();

                if (cloneSr != null)
                {
                    cloneSr.DOKill();
                    // Clones fade in to half of their own originalAlpha over the body's
                    // cloneAnimDuration.
                    var cloneOriginalAlpha = cloneScript.originalAlpha * 0.5f;
                    if (cloneSr == null) { return; }
                    cloneSr.color = new Color(cloneSr.color.r, cloneSr.color.g, cloneSr.color.b, 0);
                    JoinTweenToSequence(fadeInSequence, cloneSr.DOFade(cloneOriginalAlpha, cloneAnimDuration).SetLink(cloneSr.gameObject));
                }

                clones.Add(cloneScript);
            }
            else
            {
                Debug.LogError($"生成したゲームオブジェクトにBossHakumenコンポーネントが付いていません!", cloneObj);
                if (cloneObj != null) Destroy(cloneObj);
            }

            // One frame passes between clones; the token stops spawning on a phase change.
            await UniTask.Yield(phaseCts.Token);
        }

        // Only a sequence that still holds tweens is awaited; one left empty or already killed is
        // skipped.
        if (fadeInSequence.IsActive())
        {
            await fadeInSequence.ToUniTask(cancellationToken: phaseCts.Token);
        }
    }

    /// <summary>
    /// 本体と分身を制御点へランダムに配置し、待機アニメーションをリセットする
    /// </summary>
    private async UniTask ArrangeHakumens()
    {
        // The body is always first, followed by the clones that still exist.
        var allHakumens = new List<BossHakumen> { this };
        allHakumens.AddRange(clones.Where(c => c != null));

        var controlPoints = new List<Vector3> {
            EnemyManager.Instance.GetControlPointPos(0),
            EnemyManager.Instance.GetControlPointPos(1),
            EnemyManager.Instance.GetControlPointPos(2)
        };

        // With fewer hakumens than three points, random points are removed until the counts match,
        // leaving some slots empty.
        if (allHakumens.Count < controlPoints.Count)
        {
            Debug.LogWarning($"配置対象の数({allHakumens.Count})が位置の数({controlPoints.Count})より少ないため、空きスロットができます。");
            while (controlPoints.Count > allHakumens.Count) { controlPoints.RemoveAt(UnityEngine.Random.Range(0, controlPoints.Count)); }
        }

        // Fisher-Yates over the points, so the body and the clones land on a random permutation.
        for (int i = 0; i < controlPoints.Count - 1; i++)
        {
            int randomIndex = UnityEngine.Random.Range(i, controlPoints.Count);
            (controlPoints[i], controlPoints[randomIndex]) = (controlPoints[randomIndex], controlPoints[i]);
        }

        // The moves run fire-and-forget; the fixed 0.5s wait below stands in for awaiting them.
        const float MOVE_DURATION = 0.5f;
        for (int i = 0; i < allHakumens.Count; i++)
        {
            allHakumens[i].transform.DOMove(controlPoints[i], MOVE_DURATION).SetEase(Ease.OutQuad).SetLink(allHakumens[i].gameObject).ToUniTask().Forget();
            if (this == null) { return; }
        }

        // The idle animation is reset only after this wait, when the moves have had their full
        // duration.
        await UniTask.Delay(TimeSpan.FromSeconds(MOVE_DURATION), cancellationToken: phaseCts.Token);
        if (this == null) { return; }

        // 配置が終わったら、全員の待機アニメーションをリセットする
        foreach (var hakumen in allHakumens)
        {
            if (hakumen != null && hakumen.animator != null)
            {
                // Layer -1 and time 0 restart the idle state from its first frame on every layer
                // that holds it.
                hakumen.animator.Play(IDLE_ANIMATION_STATE, -1, 0f);
            }
        }

        Debug.Log("本体と分身の配置とアニメーションのリセットが完了しました。");
    }

    /// <summary>
    /// プレイヤーの行動（分身の破壊）を待機する
    /// </summary>
    private async UniTask PlayerActionPhase()
    {
        // Opens the window in which the player can destroy clones. A hit on the body during the
        // window starts a delayed completion of the new source.
        isVulnerablePhase = true;
        mainBodyHitCheckTcs = new UniTaskCompletionSource();

        // 行動猶予時間と本体被弾のどちらか早い方を待つ
        if (this == null) { return; }
        // The window ends after cloneActionWindowDuration, or earlier through a body hit, but only
        // if the hit time plus mainBodyHitCheckDelay comes before that.
        UniTask delayTask = UniTask.Delay(TimeSpan.FromSeconds(cloneActionWindowDuration));
        if (this == null) { return; }
        UniTask hitCheckTask = mainBodyHitCheckTcs.Task;
        // WhenAny returns 0 when the delay finished first.
        bool isTimeout = await UniTask.WhenAny(delayTask, hitCheckTask) == 0;
        // Cleared at once so hits after the window no longer start checks.
        mainBodyHitCheckTcs = null;

        if (this == null) { return; }
        // 本体被弾のチェックが先に完了した場合は、そのタスクを待つ
        if (!isTimeout) { await hitCheckTask; }

        isVulnerablePhase = false;

        // Clones fading out still count until destroyed, so a clone killed late in the window may
        // only be replaced in the next window.
        if (clones.Count < maxCloneCount)
        {
            Debug.Log($"分身が破壊されたため、補充します。");

            // 補充中は再度壊されないように一時的に無敵化
            SetAllHakumensInvincible(true);

            // 1フレーム待機して、Destroyが完了したことを保証する
            if (this == null) { return; }
            // One frame lets just-destroyed clones report in through OnDestroy before the count is
            // used for spawning.
            await UniTask.Yield(phaseCts.Token);

            // 分身を生成して最大数にする
            if (this == null) { return; }
            await SpawnClones(maxCloneCount).AttachExternalCancellation(phaseCts.Token);

            // 再配置
            if (this == null) { return; }
            await ArrangeHakumens().AttachExternalCancellation(phaseCts.Token);

            // 無敵状態を解除
            SetAllHakumensInvincible(false);
            await UniTask.Delay(TimeSpan.FromSeconds(0.2f));
            await UniTask.Delay(TimeSpan.FromSeconds(3));
        }
        else
        {
            Debug.Log("分身は破壊されませんでした。次のシャッフルへ移行します。");
        }
    }

    /// <summary>
    /// アニメーション完了を待機することで、移動の終了を保証する。
    /// </summary>
    private async UniTask ShuffleHakumens()
    {
        // Makes everyone invincible, then for shuffleCount rounds swaps the positions of the body
        // and the clones among themselves; the default 5 rounds of 0.15s take 0.75s.
        Debug.Log("全体シャッフルを開始します。");

        // シャッフル開始
        if (SoundManager.Instance == null) { return; }
        SoundManager.Instance.PlaySFX((int)SES.MAIN, 96);

        // Turned off again at the end; on a cancellation it stays on until later code changes it.
        SetAllHakumensInvincible(true);

        for (int i = 0; i < shuffleCount; i++)
        {
            if (this == null) { return; }

            var allHakumens = GetAllLivingHakumens();
            // Stops once fewer than maxCloneCount + 1 are alive, i.e. as soon as any clone is
            // missing.
            if (allHakumens.Count < maxCloneCount+1)
            {
                Debug.LogWarning("シャッフル対象が3体未満になったため、シャッフルを中断します。");
                allHakumens.Clear();
                break;
            }

            // 1. 現在位置と目標位置を準備
            startPositionsCache.Clear();
            for (int j = 0; j < allHakumens.Count; j++)
            {
                startPositionsCache.Add(allHakumens[j].transform.position);
            }

            targetPositionsCache.Clear();
            targetPositionsCache.AddRange(startPositionsCache);
            // Fisher-Yates over the current positions, so a hakumen can also end up where it
            // started.
            for (int j = 0; j < targetPositionsCache.Count - 1; j++)
            {
                int k = UnityEngine.Random.Range(j, targetPositionsCache.Count);
                (targetPositionsCache[j], targetPositionsCache[k]) = (targetPositionsCache[k], targetPositionsCache[j]);
            }

            // 2. 移動アニメーションを開始し、すべてのDOTweenタスクをリストに格納
            float duration = shuffleMoveDuration;
            var tweenTasks = new System.Collections.Generic.List<UniTask>();
            for (int j = 0; j < allHakumens.Count; j++)
            {
                if (this == null) { return; }
                var hakumen = allHakumens[j];
                if (hakumen != null)
                {
                    tweenTasks.Add(
                        hakumen.transform
                            .DOMove(targetPositionsCache[j], duration)
                            .SetEase(shuffleEase)
                            .ToUniTask(cancellationToken: phaseCts.Token)
                    );
                }
            }

            // 3. すべてのアニメーションが完了するのを待機
            if (this == null) { return; }
            // All moves of a round finish before the next round reads positions again.
            await UniTask.WhenAll(tweenTasks);

            // 4. リストをクリアしてループの次に備える
            allHakumens.Clear();
            phaseCts.Token.ThrowIfCancellationRequested();
        }

        SetAllHakumensInvincible(false);
        Debug.Log("全体シャッフルが完了しました。");
    }



    /// <summary>
    /// 本体が被弾した際に、指定時間後に分身チェックの待機を解除する。
    /// </summary>
    private async UniTask CheckClonesAfterMainBodyHit()
    {
        // Waits mainBodyHitCheckDelay seconds, then completes whichever completion source is
        // stored at that moment; if the window has already closed, it is null and nothing happens.
        Debug.Log("本体が被弾!指定時間後に分身をチェックします。");
        if (this == null) { return; }
        await UniTask.Delay(TimeSpan.FromSeconds(mainBodyHitCheckDelay), cancellationToken: phaseCts.Token);

        Debug.Log("本体被弾のチェックタイミングに到達しました。");
        // TrySetResult makes completions from several hits harmless.
        mainBodyHitCheckTcs?.TrySetResult();
    }

    /// <summary>
    /// Shuffles the two patterns and gives one to each of the first two living clones, then waits
    /// for all of them plus 0.5s. With one clone, it gets one of the two patterns at random.
    /// </summary>
    private async UniTask AllClonesAttack()
    {
        // (1) このターン使用する攻撃パターンを定義する（設定値は本体のものを使うため、本体から呼ぶ）
        var attackPatterns = new List<Func<BossHakumen, UniTask>>
        {
            attacker => CloneAttack_3WaySnipe(attacker),
            attacker => CloneAttack_SpiralBarrage(attacker)
        };

        // (2) 生存している分身を集める
        var livingClones = new List<BossHakumen>();
        // Only clones that still exist take part.
        for (int i = 0; i < clones.Count; i++)
        {
            if (clones[i] != null)
            {
                livingClones.Add(clones[i]);
            }
        }

        // Fisher-Yatesアルゴリズムで攻撃パターンの順番をシャッフル
        for (int i = 0; i < attackPatterns.Count; i++)
        {
            // Fisher-Yates: position i swaps with a random index from i to the end.
            int rnd = UnityEngine.Random.Range(i, attackPatterns.Count);
            var tmp = attackPatterns[i];
            attackPatterns[i] = attackPatterns[rnd];
            attackPatterns[rnd] = tmp;
        }

        var attackTasks = new List<UniTask>();
        for (int i = 0; i < livingClones.Count; i++)
        {
            if (this == null) { return; }
            // Clones beyond the number of patterns get no attack this round.
            BossHakumen clone = livingClones[i];

            //  (3) 攻撃パターンをクローンに割り当て
            // 攻撃パターンの数より分身が多い場合は、ループして割り当てなおさない
            if (i < attackPatterns.Count)
            {
                //  (4) 各分身の攻撃を実行し、タスクを収集
                var attackTask = attackPatterns[i](clone);
                attackTasks.Add(attackTask);
            }
        }

        if (this == null) { return; }
        await UniTask.WhenAll(attackTasks).AttachExternalCancellation(phaseCts.Token);

        if (this == null) { return; }
        await UniTask.Delay(TimeSpan.FromSeconds(0.5f), cancellationToken: phaseCts.Token);
    }

    /// <summary>
    /// Without a configured wave it returns at once, so Phase2 continues with the clone attacks
    /// alone.
    /// </summary>
    private async UniTask DropEnemiesAttack()
    {
        if (dropEnemiesWave == null)
        {
            Debug.LogWarning("DropEnemiesWaveが設定されていません。", this);
            return;
        }

        try
        {
            // The wave is awaited with the phase token, so a phase change stops the wait.
            await EnemyManager.Instance.StartWave(dropEnemiesWave).ToUniTask(cancellationToken: phaseCts.Token);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
    }

    /// <summary>
    /// 分身_3-WAYスナイパー攻撃
    /// </summary>
    private async UniTask CloneAttack_3WaySnipe(BossHakumen attacker)
    {
        // Fires clone3WayShotCount volleys of three bullets aimed at the player,
        // clone3WayShotInterval apart. Bullets are registered through the body, and the body's
        // token stops the loop.
        GameObject bulletPrefab = EnemyManager.Instance.GetBulletPrefab((int)BulletType.Normal);
        if (bulletPrefab == null) { return; }

        // 弾の登録とキャンセルは本体に任せる
        BossHakumen mainBody = attacker.isClone ? attacker.mainBody : attacker;

        if (mainBody == null || mainBody.phaseCts == null)
        {
            Debug.LogError("本体またはphaseCtsがnullです。攻撃を中止します。");
            return;
        }

        // The token is read once; cancelling the body's phase stops every volley still pending.
        var token = mainBody.phaseCts.Token;

        // 連射回数分だけ繰り返す
        for (int count = 0; count < clone3WayShotCount; count++)
        {
            token.ThrowIfCancellationRequested();
            if (attacker == null) { return; }

            // 自機狙い
            GameObject player = PlayerAccess.GetGameObject();
            if (player == null) { return; }

            // The aim is taken again for every volley, so each volley follows the player's current
            // position.
            Vector3 directionToPlayer = (player.transform.position - attacker.transform.position).normalized;

            if (attacker == null) { return; }
            if (directionToPlayer == Vector3.zero) { directionToPlayer = Vector3.down; }

            if (SoundManager.Instance == null) { return; }
            SoundManager.Instance.PlaySFX((int)SES.SE, 40);

            // 3方向に発射
            for (int i = 0; i < 3; i++)
            {
                // With the default spread the three shots leave at -15, 0 and +15 degrees from the
                // aim line.
                float angle = (-phase2BulletSpreadAngle) + (i * phase2BulletSpreadAngle);
                Vector3 fireDirection = Quaternion.Euler(0, 0, angle) * directionToPlayer;

                if (mainBody == null) { return; }
                GameObject bulletObj = 
                    mainBody.InstantiateAndRegisterBullet(
                    bulletPrefab,
                    attacker.transform.position,
                    Quaternion.identity
                );
                if (bulletObj == null) continue;

                EnemyBullet bullet = bulletObj.GetComponent<EnemyBullet>();
                bullet.SetVelocity(fireDirection);
                bullet.SetSpeed(phase2BulletSpeed);
                bullet.SetPower(mainBody.GetEnemyData().Attack);
                // Set on every bullet of the volley.
                bullet.SetIsAdjustedVelocity(true);

            }

            if (this == null) { return; }
            await UniTask.Delay(TimeSpan.FromSeconds(clone3WayShotInterval), cancellationToken: token);
        }
    }

    /// <summary>
    /// 分身_回転弾幕攻撃
    /// </summary>
    private async UniTask CloneAttack_SpiralBarrage(BossHakumen attacker)
    {
        // Fires cloneSpiralBulletCount bullets over 2s, each turned further by the spiral step
        // plus a drift of 90 degrees per second.
        GameObject bulletPrefab = EnemyManager.Instance.GetBulletPrefab((int)BulletType.Normal_Big);
        if (bulletPrefab == null) { return; }

        // 弾の登録とキャンセルは本体に任せる
        BossHakumen mainBody = attacker.isClone ? attacker.mainBody : attacker;

        if (mainBody == null || mainBody.phaseCts == null)
        {
            Debug.LogError("本体またはphaseCtsがnullです。攻撃を中止します。");
            return;
        }

        var token = mainBody.phaseCts.Token;

        // Default: 360 × 2 / 72 = 10 degrees per bullet, and 2 / 72 ≈ 0.028s between bullets.
        float angleStep = 360f * cloneSpiralRotations / cloneSpiralBulletCount;
        float fireInterval = 2f / cloneSpiralBulletCount;
        float rotationOffset = 0f;
        float rotationSpeed = 90f; // 弾幕全体の回転速度(度/秒)

        if (SoundManager.Instance == null) { return; }
        SoundManager.Instance.PlaySFX((int)SES.SE, 40);

        for (int i = 0; i < cloneSpiralBulletCount; i++)
        {
            if (this == null) { return; }
            token.ThrowIfCancellationRequested();
            
            if (attacker == null) { return; }
            float angle = i * angleStep + rotationOffset;
            Vector3 dir = Quaternion.Euler(0, 0, angle) * Vector3.down;

            if (attacker == null || attacker.mainBody == null) { return; }
            GameObject bulletObj =
                attacker.mainBody
                .InstantiateAndRegisterBullet(
                bulletPrefab,
                attacker.transform.position,
                Quaternion.identity
            );
            if (bulletObj == null) continue;

            EnemyBullet bullet = bulletObj.GetComponent<EnemyBullet>();
            bullet.SetVelocity(dir);
            bullet.SetSpeed(phase2BulletSpeed * 0.8f); // 少し遅くする
            bullet.SetPower(attacker.mainBody.GetEnemyData().Attack);

            if (this == null) { return; }
            // Each bullet adds 90 × 0.028 = 2.5 degrees of drift, so the effective step is 12.5
            // degrees and 72 bullets sweep 900 degrees, two and a half turns.
            rotationOffset += rotationSpeed * fireInterval;
            if (this == null) { return; }
            await UniTask.Delay(TimeSpan.FromSeconds(fireInterval), cancellationToken: token);
        }
    }

    /// <summary>
    /// 本体と生存している全ての分身が持つSuperModeを、同じ状態になるように設定する。
    /// </summary>
    private void SetAllHakumensInvincible(bool isInvincible)
    {
        // Clones that were already destroyed are skipped.
        SetSuperMode(isInvincible);
        foreach (var clone in clones)
        {
            if (clone != null)
            {
                clone.SetSuperMode(isInvincible);
            }
        }
    }

    /// <summary>
    /// 本体＋生存している分身を列挙する（シャッフル等で使用）
    /// </summary>
    private List<BossHakumen> GetAllLivingHakumens()
    {
        // The body goes first, then the clones that still exist; ShuffleHakumens clears the
        // returned list after each round.
        _hakumenListCache.Clear();
        _hakumenListCache.Add(this);
        for (int i = 0; i < clones.Count; i++)
        {
            if (clones[i] != null)
            {
                _hakumenListCache.Add(clones[i]);
            }
        }
        return _hakumenListCache;
    }

}
