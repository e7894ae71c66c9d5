/*
 * Base class for enemies that owns hit points, damage intake, death rewards and shared mid-boss
 * routines. Awake caches components and creates both cancellation sources. Start runs
 * InitializeEnemy once and launches StartAction without awaiting it, and OnDestroy cancels the
 * sources and unregisters. Every player hit, whether from trigger callbacks or from bullet-side
 * calls, passes through HandlePlayerAttack, then Damage, then ProcessDamageResult. Damage cancels
 * phase 1 at half HP for mid-bosses and calls HandleDeath at zero. The damage-sound cooldown and
 * the camera shake are static, so every enemy instance shares them.
 */
using System;
using System.Collections;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 全ての敵（ウェーブから出現するザコ敵・中ボス）と BossBase の基底クラス。
/// HP と EnemyData、プレイヤー攻撃による被弾、撃破時の報酬（魂・パワーアップ）、
/// 中ボスの共通行動（出現・フェーズ切り替え・中央復帰・基本弾幕）を受け持つ。
/// </summary>
public class EnemyBase : MonoBehaviour
{
    /// <summary>
    /// 敵の種類。EnemySetting の enemyDartaList から EnemyData を引くキーになる。
    /// 名前が「_ドロップ」で終わる種類は、倒すとパワーアップ効果を落とす（SpawnEvent.IsDropTypeEnemy）。
    /// </summary>
    public enum ENEMY_TYPE
    {
        小鬼,               // 通常のザコ敵
        小鬼_ドロップ,      // パワーアップ効果を落とす小鬼
        おっさん,           // スロットのハズレで出現する敵
        カメ,               // 中ボス：カメ
        メイド,             // 中ボス：メイド
        ぬいぐるみ,         // 中ボス：ぬいぐるみ
        TO天狗くん,         // 中ボス：TO天狗くん
        クチナワ,           // 中ボス：クチナワ（WeakKuchinawa）
        サブボス_クチナワ,  // 白面戦のパートナー（SubBossKuchinawa）
        ボス_クチナワ,
        ボス_クラマ,
        ボス_ワダツミ,
        ボス_ハクメン,
    }

    /// <summary>
    /// 中ボスかどうか。中ボスは HP が半分になるとフェーズ2へ移行し、クチナワ・クラマの攻撃倍率の対象になる。
    /// </summary>
    public enum IS_MID_BOSS
    {
        /// <summary>
        /// Damage tests only for Yes, so No turns off the half-HP phase switch.
        /// </summary>
        Yes,
        No,
    }

    /// <summary>
    /// ザコ敵の移動パターン（ActionPatternData.moveType）。
    /// </summary>
    public enum MOVE_TYPE
    {
        /// <summary>
        /// ExecuteDefaultAction uses 反対側へ直進 when no ActionPatternData is set; the other two read
        /// their coordinates from actionPattern, so they need one.
        /// </summary>
        反対側へ直進,       // 出現位置から画面中央を通って反対側へまっすぐ抜ける
        指定地点へ突撃,     // 指定座標へ突撃し、そのまま画面外へ抜ける
        テスト用,           // テスト用座標へ移動してその場に留まる
    }

    /// <summary>ダメージ音の再生クールダウン（秒）</summary>
    protected const float DAMAGE_SFX_COOLDOWN = 0.05f;

    /// <summary>
    /// 全ての敵で共有するため、同時に多数の敵が被弾してもダメージ音はクールダウンごとに1回しか鳴らない。
    /// </summary>
    private static float lastDamageSfxTime = -1f;

    // 無敵中の見た目の透明度（元の透明度に掛ける倍率）
    private const float INVINCIBLE_ALPHA_RATE = 0.5f;
    // 被弾時の点滅時間
    private const float BLINK_DURATION = 0.05f;
    // 画面外へ抜けきるまでに余分に進む距離
    private const float EXIT_MARGIN = 3f;
    // 画面中央として使う制御点の番号
    protected const int CENTER_CONTROL_POINT_ID = 4;

    /// <summary>
    /// Matched against EnemyData.enemyType in SetEnemyData; if no stage lists this type, hp stays
    /// at 0 and CanTakeDamageFrom then refuses every hit.
    /// </summary>
    [Header("敵の基本設定")]
    [Tooltip("敵の種類。EnemySetting からHP・攻撃力・魂の数を引くキーになります。")]
    public ENEMY_TYPE enemyType;

    [Tooltip("中ボスかどうか。中ボスはHPが半分になるとフェーズ2へ移行します。")]
    public IS_MID_BOSS isMidBoss = IS_MID_BOSS.No;

    /// <summary>
    /// Read only by ApplyPowerupItem at death; SetEnemyData(EnemySetting, ...) overwrites it with
    /// the value passed in.
    /// </summary>
    [SerializeField, Tooltip("撃破時にプレイヤーへ与えるパワーアップ効果")]
    protected ePowerupItems powerupItems = ePowerupItems.なし;

    /// <summary>
    /// Multiplied by actionSpeedScale and clamped to at least 0.01 in ExecuteDefaultAction, so a
    /// zero or negative value still moves slowly instead of dividing by zero.
    /// </summary>
    [SerializeField, Tooltip("通常の敵の移動速度（ActionPatternData の行動で使用）")]
    private float moveSpeed = 3f;

    /// <summary>
    /// Of these prefabs, the shared helpers here use only wildlyNormalBulletPrefab and
    /// snipeBarBulletPrefab, and the 3-way snipe falls back to the normal bullet when the bar
    /// prefab is empty.
    /// </summary>
    [Header("弾のプレハブ")]
    [SerializeField, Tooltip("狙い撃ち用の棒状弾のプレハブ")]
    protected GameObject snipeBarBulletPrefab;
    [SerializeField, Tooltip("乱射・全方位弾に使う通常弾のプレハブ")]
    protected GameObject wildlyNormalBulletPrefab;
    [SerializeField, Tooltip("乱射用の棒状弾のプレハブ")]
    protected GameObject wildBarBulletPrefab;
    [SerializeField, Tooltip("カメの火炎弾のプレハブ")]
    protected GameObject kameFireBulletPrefab;
    [SerializeField, Tooltip("ペンライト弾Aのプレハブ")]
    protected GameObject penLightBulletAPrefab;
    [SerializeField, Tooltip("ペンライト弾B(曲がる弾)のプレハブ")]
    protected GameObject penLightBulletBPrefab;

    [Header("演出")]
    [SerializeField, Tooltip("撃破時の爆発エフェクト")]
    private GameObject explosionPrefab;
    [SerializeField, Tooltip("突進前に表示する警告ゲージ(ChargeWarningAnimation)のプレハブ")]
    private GameObject chargeWarningPrefab;
    /// <summary>
    /// Both blink routines take alpha from the sprite, not from this colour, so only its RGB
    /// matters.
    /// </summary>
    [SerializeField, Tooltip("被弾時に点滅させる色")]
    private Color damageBlinkColor = new Color(1f, 0.6f, 0.6f);

    /// <summary>
    /// These durations drive the mid-boss tweens and the blink, and every one of them is awaited on
    /// lifeTimeCts, so death cancels them.
    /// </summary>
    [Header("中ボス設定")]
    [SerializeField, Tooltip("出現演出で画面中央へ移動する時間(秒)")]
    private float appearanceDuration = 2f;
    [SerializeField, Tooltip("フェーズ切り替え演出の時間(秒)")]
    private float phaseChangeDuration = 2f;
    [SerializeField, Tooltip("画面中央へ戻る時間(秒)")]
    private float returnToCenterDuration = 1f;

    [Header("共通攻撃設定")]
    [SerializeField, Tooltip("全方位弾（乱射）の方向数")]
    protected int wildlyShotWayNum = 24;
    [SerializeField, Tooltip("3way狙い撃ち弾の速度")]
    protected float snipeShotSpeed = 6f;

    /// <summary>この敵の設定（HP・攻撃力・魂の数）</summary>
    protected EnemyData enemyData;
    /// <summary>現在のHP</summary>
    protected float hp;

    /// <summary>生存中ずっと有効なトークン。死亡・破棄で Cancel される</summary>
    protected CancellationTokenSource lifeTimeCts;
    /// <summary>中ボスのフェーズ1用トークン。HP が半分になると Cancel される</summary>
    protected CancellationTokenSource midBossPhase1Cts;

    /// <summary>フェーズ切り替えが決まったか（中ボスはHP半分で true）</summary>
    protected bool bSwitchPhase = false;
    /// <summary>死亡したか</summary>
    protected bool bDeath = false;
    /// <summary>無敵状態か（ボム以外のダメージを受けない）</summary>
    protected bool bSuperMode = false;

    protected SpriteRenderer sp;
    protected Animator animator;
    /// <summary>スプライトの元の透明度（無敵表示から戻すときに使う）</summary>
    protected float originalAlpha = 1f;

    /// <summary>撃破処理を行ったか（二重の撃破処理を防ぐ）</summary>
    protected bool isDeathHandled = false;

    /// <summary>
    /// Makes InitializeEnemy run its body only once.
    /// </summary>
    private bool isInitialized = false;
    private bool isBlinking = false;
    /// <summary>
    /// Spawn position, replaced by the arrival point of MidBoss_Appearance; GetCenterPosition falls
    /// back to it when EnemyManager is missing.
    /// </summary>
    private Vector3 homePosition;
    private ActionPatternData actionPattern;
    /// <summary>
    /// Multiplies moveSpeed; SetActionPattern sets it together with actionPattern.
    /// </summary>
    private float actionSpeedScale = 1f;
    // 直前の被弾の攻撃種類（とどめが魂バート弾かの判定用）
    private PlayerAttackType? pendingAttackType;

    // カメラの揺れは全ての敵で共有する（重ねて揺らしたときに元の位置へ戻すため）
    private static Tween cameraShakeTween;
    /// <summary>
    /// The shaken camera and where it stood, kept so that a shake started mid-shake can put that
    /// camera back before it records the origin again.
    /// </summary>
    private static Transform cameraShakeTarget;
    private static Vector3 cameraShakeOrigin;

    protected virtual void Awake()
    {
        sp = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
        if (sp != null)
        {
            // Captured once here as the alpha that UpdateInvincibilityVisuals restores.
            originalAlpha = sp.color.a;
        }

        // Start を通らないインスタンス（分身など）でもトークンを使えるよう、ここで作っておく
        lifeTimeCts = new CancellationTokenSource();
        midBossPhase1Cts = new CancellationTokenSource();
        homePosition = transform.position;
    }

    protected virtual void Start()
    {
        // InitializeEnemy must run first so that hp and enemyData are set before the action or any
        // hit uses them.
        InitializeEnemy();
        // Not awaited, so Start returns at once; RunStartAction absorbs cancellation and logs
        // other exceptions.
        RunStartAction().Forget();
    }

    protected virtual void OnDestroy()
    {
        // Cancels both sources so that pending delays and tweens awaited on them stop even when
        // the object is destroyed without dying.
        CancelLifeTime();
        EnemyManager.Instance?.UnregisterEnemy(gameObject);
    }

    /// <summary>
    /// EnemyData の取得・HP の設定・ステージへの登録を1度だけ行う。
    /// </summary>
    protected virtual void InitializeEnemy()
    {
        if (isInitialized) return;
        isInitialized = true;

        // 生成元から設定されていない場合は、EnemyManager の設定から自分の種類のデータを探す
        if (enemyData == null && EnemyManager.Instance != null)
        {
            // Data already given by a spawner is kept; only missing data is looked up, and the
            // current powerupItems is passed back so that field is unchanged.
            EnemySetting setting = EnemyManager.Instance.GetEnemySetting();
            if (setting != null)
            {
                SetEnemyData(setting, powerupItems);
            }
        }

        if (enemyData == null)
        {
            Debug.LogError($"{name}: 敵の種類 {enemyType} の EnemyData が見つかりません。", this);
        }

        // Registration happens even when no data was found, so such an enemy is still registered
        // while its hp is 0.
        EnemyManager.Instance?.RegisterEnemy(gameObject);
    }

    /// <summary>
    /// StartAction を投げっぱなしで実行する。キャンセルは正常終了として扱い、その他の例外はログに出す。
    /// </summary>
    private async UniTaskVoid RunStartAction()
    {
        try
        {
            // OperationCanceledException is the normal end when lifeTimeCts or a phase token is
            // cancelled, so it is ignored; any other exception is logged instead of being lost in
            // the unawaited task.
            await StartAction();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// 敵の行動を開始する。Start から1度だけ呼ばれる。中ボスやボスは上書きして独自の流れを実装する。
    /// </summary>
    protected virtual async UniTask StartAction()
    {
        await ExecuteDefaultAction();
    }

    /// <summary>
    /// 標準の行動。ActionPatternData の移動パターンに従って移動する（未設定なら反対側へ直進）。
    /// </summary>
    protected virtual async UniTask ExecuteDefaultAction()
    {
        // Every move here uses the lifetime token, so death or destruction kills the tween and
        // ends the action.
        CancellationToken token = lifeTimeCts.Token;
        MOVE_TYPE moveType = actionPattern != null ? actionPattern.moveType : MOVE_TYPE.反対側へ直進;
        float speed = Mathf.Max(0.01f, moveSpeed * actionSpeedScale);

        switch (moveType)
        {
            case MOVE_TYPE.反対側へ直進:
                {
                    // 画面中央を通って、出現位置と点対称の位置のさらに先まで進む
                    Vector3 center = GetCenterPosition();
                    // Example: spawn at (0, 6) with centre (0, 0) gives dir (0, -6), distance
                    // 6*2+3 = 15 and target (0, -9), the mirrored point plus the margin.
                    Vector3 dir = center - transform.position;
                    dir.z = 0f;
                    // A spawn exactly on the centre has no direction, so it falls back to straight
                    // down.
                    if (dir.sqrMagnitude < 0.0001f) dir = Vector3.down;
                    float distance = dir.magnitude * 2f + EXIT_MARGIN;
                    Vector3 target = transform.position + dir.normalized * distance;
                    // The Destroy below runs only if the move completes, since cancellation throws
                    // out of the await; it removes the enemy without HandleDeath, so no reward is
                    // given.
                    await MoveStraight(target, speed, token);
                    // 画面外へ抜けたので消える（撃破ではないので報酬はなし）
                    Destroy(gameObject);
                    break;
                }
            case MOVE_TYPE.指定地点へ突撃:
                {
                    // actionPattern is not null in this case, because a null pattern selects
                    // 反対側へ直進.
                    Vector3 target = actionPattern.targetPosition;
                    Vector3 dir = target - transform.position;
                    dir.z = 0f;
                    if (dir.sqrMagnitude < 0.0001f) dir = Vector3.down;
                    await MoveStraight(target, speed, token);
                    // 突撃の勢いのまま画面外へ抜ける
                    Vector3 exit = transform.position + dir.normalized * (Vector3.Distance(target, GetCenterPosition()) * 2f + EXIT_MARGIN * 4f);
                    // The exit leg keeps the spawn-to-target direction and travels twice the
                    // target's distance from centre plus four margins, that is 12 extra units with
                    // the default margin.
                    await MoveStraight(exit, speed, token);
                    Destroy(gameObject);
                    break;
                }
            case MOVE_TYPE.テスト用:
                {
                    // Unlike the other patterns, the enemy stays at the test position and is not
                    // destroyed.
                    Vector3 target = actionPattern.testTargetPosition;
                    await MoveStraight(target, speed, token);
                    break;
                }
        }
    }

    /// <summary>
    /// 指定地点へ一定速度でまっすぐ移動する。
    /// </summary>
    private async UniTask MoveStraight(Vector3 target, float speed, CancellationToken token)
    {
        // Keeps the current depth so that only X and Y change.
        target.z = transform.position.z;
        // Duration is distance over speed, so the pace is constant: 15 units at speed 3 take 5 s,
        // and zero distance returns without creating a tween.
        float duration = Vector3.Distance(transform.position, target) / speed;
        if (duration <= 0f) return;
        // SetLink ties the tween to this object; KillAndCancelAwait kills the tween and throws
        // when the token is cancelled.
        await transform.DOMove(target, duration).SetEase(Ease.Linear).SetLink(gameObject)
            .ToUniTask(TweenCancelBehaviour.KillAndCancelAwait, token);
    }

    /// <summary>
    /// ウェーブの出現設定から移動パターンと行動速度の倍率を受け取る。
    /// </summary>
    public void SetActionPattern(ActionPatternData pattern, float speedScale = 1f)
    {
        // Has to be called before Start runs the default action, because ExecuteDefaultAction
        // reads both values when it begins.
        actionPattern = pattern;
        actionSpeedScale = speedScale;
    }

    #region HP・EnemyData
    public EnemyData GetEnemyData()
    {
        return enemyData;
    }

    /// <summary>
    /// EnemyData を設定し、HP をその最大値にする。
    /// </summary>
    public void SetEnemyData(EnemyData data)
    {
        enemyData = data;
        // hp is reset to the full value only for non-null data; a null argument clears enemyData
        // but leaves hp unchanged.
        if (data != null)
        {
            hp = data.Hp;
        }
    }

    /// <summary>
    /// EnemySetting から自分の種類（enemyType）の EnemyData を探して設定し、撃破時のパワーアップ効果を設定する。
    /// 現在のステージの設定を優先し、見つからなければ全ステージから探す。
    /// </summary>
    public void SetEnemyData(EnemySetting setting, ePowerupItems items)
    {
        // Stored before the checks, so the powerup is kept even when the data lookup fails.
        powerupItems = items;
        if (setting == null || setting.allStageData == null)
        {
            Debug.LogError($"{name}: EnemySetting が設定されていません。", this);
            return;
        }

        EnemyData found = null;
        // The stage enum gives both the index and the name used to pick the current stage.
        int stageIndex = (int)PlayerInfoManager.stageInfo;
        string stageName = PlayerInfoManager.stageInfo.ToString();

        // 1. 現在のステージ（名前が一致するもの、なければ同じ番号のもの）から探す
        StageData currentStage = setting.allStageData.Find(s => s != null && s.Name == stageName);
        // A name match wins; the index is used only when no name matches and the index is within
        // the list.
        if (currentStage == null && stageIndex >= 0 && stageIndex < setting.allStageData.Count)
        {
            currentStage = setting.allStageData[stageIndex];
        }
        if (currentStage != null && currentStage.enemyDartaList != null)
        {
            found = currentStage.enemyDartaList.Find(d => d != null && d.enemyType == enemyType);
        }

        // 2. 見つからなければ全ステージから探す
        if (found == null)
        {
            // Fallback: the first stage in list order that lists this enemy type supplies the
            // data.
            foreach (StageData stage in setting.allStageData)
            {
                if (stage == null || stage.enemyDartaList == null) continue;
                found = stage.enemyDartaList.Find(d => d != null && d.enemyType == enemyType);
                if (found != null) break;
            }
        }

        if (found == null)
        {
            Debug.LogError($"{name}: EnemySetting に敵の種類 {enemyType} のデータがありません。", this);
            // Returning here leaves enemyData and hp as they were.
            return;
        }

        SetEnemyData(found);
    }

    public float GetHp()
    {
        return hp;
    }

    public bool IsDead()
    {
        return bDeath;
    }

    /// <summary>
    /// 無敵状態か。ボスはフェーズ移行中やパートナー生存中も無敵になる。
    /// </summary>
    public virtual bool IsInvincible => bSuperMode;

    /// <summary>
    /// クチナワの蛇ビットがロックオンできる対象か（生存中・無敵でない・当たり判定が有効）。
    /// </summary>
    public bool IsConvertLockCandidate()
    {
        // A candidate must be alive with hp above 0, active in the hierarchy and not invincible;
        // if it has a Collider2D, that collider must be enabled, while having none does not rule
        // it out.
        if (bDeath || hp <= 0f) return false;
        if (!gameObject.activeInHierarchy) return false;
        if (IsInvincible) return false;

        Collider2D col = GetComponent<Collider2D>();
        if (col != null && !col.enabled) return false;
        return true;
    }
    #endregion

    #region 被弾処理
    /// <summary>
    /// 無敵などの状態から、この攻撃でダメージを受けられるかを判定する。
    /// </summary>
    protected virtual bool CanTakeDamageFrom(IPlayerAttack playerAttack)
    {
        // 撃破済み、またはHPが設定される前（Start前など）はダメージを受けない
        if (bDeath || isDeathHandled || hp <= 0f)
            return false;

        // 無敵中はボム以外のダメージを受けない
        if (bSuperMode && playerAttack.GetAttackType() != PlayerAttackType.Bomb)
            return false;

        return true;
    }

    /// <summary>
    /// プレイヤー攻撃処理（OnTriggerEnter2D / OnTriggerStay2D / 生成時の重なり 共通）
    /// </summary>
    /// <returns>ダメージを与えた場合 true</returns>
    private bool HandlePlayerAttack(Collider2D collision)
    {
        if (collision == null)
            return false;

        // The attack component is looked up on the colliding object itself.
        IPlayerAttack playerAttack = collision.GetComponent<IPlayerAttack>();
        if (playerAttack == null)
            return false;

        // The enemy-side check runs first; the attack's own CanDamage is asked only when this
        // enemy can take the hit.
        if (!CanTakeDamageFrom(playerAttack))
            return false;

        // 自身に対してダメージを与えられるか判定
        if (!playerAttack.CanDamage(gameObject))
            return false;

        // 転換弾のみ：自身を対象にしてパワーを取得する
        float power;
        // Convert bullets work out their power for each target, so they are given this object;
        // other attacks give a fixed power.
        if (playerAttack is PlayerAttack_ConvertBullet convertBullet)
        {
            power = convertBullet.GetPower(gameObject);
        }
        else
        {
            power = playerAttack.GetPower();
        }

        // Set only while Damage runs, so HandleDeath, called from inside it, can tell whether the
        // killing hit was a convert shot; it is cleared right after, so Damage called from
        // anywhere else sees null.
        pendingAttackType = playerAttack.GetAttackType();
        Damage(power);
        pendingAttackType = null;
        // Runs after Damage even when the hit was fatal, so the killing blow still adds gauge; the
        // visual part returns early once bDeath is set.
        ProcessDamageResult(playerAttack);

        // The attack object is destroyed only when it asks for it, and only after all damage
        // handling is done.
        if (playerAttack.ShouldDestroyOnHit())
        {
            Destroy(collision.gameObject);
        }
        return true;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        HandlePlayerAttack(collision);
    }

    /// <summary>
    /// 持続する攻撃は物理ステップごとに当たる。同じ対象への連続ヒットは攻撃側の CanDamage が制限する。
    /// </summary>
    void OnTriggerStay2D(Collider2D collision)
    {
        HandlePlayerAttack(collision);
    }

    /// <summary>
    /// 魂バート弾が生成された時点で既に重なっている場合の初期ダメージ。
    /// </summary>
    public void TriggerInitialDamage(Collider2D attackCollider)
    {
        HandlePlayerAttack(attackCollider);
    }

    /// <summary>
    /// 弾側から定期的にダメージ判定を行う場合の入口。ヒットが成立したら true を返す。
    /// </summary>
    public bool TryApplyBulletDamage(Collider2D attackCollider)
    {
        return HandlePlayerAttack(attackCollider);
    }

    /// <summary>
    /// HP を減らす。中ボスは HP が半分以下でフェーズ切り替え、0 で撃破処理を行う。
    /// </summary>
    public virtual void Damage(float value)
    {
        if (bDeath)
            return;

        // Clamped so hp never goes below 0.
        hp -= value;
        if (hp < 0f) hp = 0f;

        // 中ボス：HPが半分になったらフェーズ1を止めてフェーズ2へ
        if (isMidBoss == IS_MID_BOSS.Yes && !bSwitchPhase && enemyData != null && hp <= enemyData.Hp * 0.5f)
        {
            // Example: with EnemyData.Hp 100, the first hit that brings hp to 50 or below sets
            // bSwitchPhase once and cancels midBossPhase1Cts; one hit from full to 0 does the
            // phase cancel and the death in the same call.
            bSwitchPhase = true;
            midBossPhase1Cts?.Cancel();
        }

        if (hp <= 0f && !bDeath)
        {
            // bDeath is set before HandleDeath so that any Damage call made during it returns
            // early.
            bDeath = true;
            HandleDeath(IsCurrentHitConvert());
        }
    }

    /// <summary>
    /// 今処理している被弾が魂バート弾によるものか
    /// </summary>
    protected bool IsCurrentHitConvert()
    {
        return pendingAttackType == PlayerAttackType.Convert;
    }

    /// <summary>
    ///  ダメージを受けた結果に応じて演出とゲージ加算を行う。
    /// </summary>
    /// <param name="playerAttack">プレイヤーアタック</param>
    protected virtual void ProcessDamageResult(IPlayerAttack playerAttack)
    {
        PlayerAttackType attack_type = playerAttack.GetAttackType();
        // 転換弾のボムゲージ加算（加算可能な場合のみ。撃破した一撃も数える）
        if (attack_type == PlayerAttackType.Convert)
        {
            // Convert attacks that are not bullets always add gauge; convert bullets decide for
            // each target through CanAwardGauge.
            bool can_award_gauge = !(playerAttack is PlayerAttack_ConvertBullet convertBullet) || convertBullet.CanAwardGauge(gameObject);
            if (can_award_gauge && PlayerAccess.GetBombManager() != null)
            {
                PlayerAccess.GetBombManager().PlusKonburstGauge(PlayerAccess.GetShotManager().IsConvertFullPower());
            }
        }

        // this == null is Unity's destroyed-object check; in either case the effects are skipped
        // for an object that is being removed.
        if (bDeath || this == null)
            return;

        // 口縄の魂バースト・魂バート弾は当たり続けるため、点滅させずにダメージ音だけ鳴らす
        bool bIsKuchinawa = PlayerInfoManager.g_CONVERTSHOT == SHOT_TYPE.KUCHINAWA &&
                            (attack_type == PlayerAttackType.Konburst || attack_type == PlayerAttackType.Convert);
        if (!bIsKuchinawa)
        {
            StartCoroutine(BlinkWhite());
        }
        // The sound routine runs even when the blink is skipped.
        StartCoroutine(PlayDamageSFX());
    }

    /// <summary>
    /// 被弾時にスプライトを一瞬だけ点滅させる。透明度は点滅中に変わった値を保つ。
    /// </summary>
    protected IEnumerator BlinkWhite()
    {
        // A blink already running is not restarted, so a second hit cannot capture the flash
        // colour as the base colour.
        if (sp == null || isBlinking)
            yield break;

        isBlinking = true;
        Color baseColor = sp.color;
        sp.color = new Color(damageBlinkColor.r, damageBlinkColor.g, damageBlinkColor.b, baseColor.a);

        yield return new WaitForSeconds(BLINK_DURATION);

        if (sp != null)
        {
            // RGB goes back to the colour before the blink, while alpha keeps its current value,
            // so an invincibility fade made during the blink stays.
            sp.color = new Color(baseColor.r, baseColor.g, baseColor.b, sp.color.a);
        }
        isBlinking = false;
    }

    /// <summary>
    /// ダメージ音を再生する（クールダウン中は再生しない）。
    /// </summary>
    protected IEnumerator PlayDamageSFX()
    {
        // Example: with the mark at 1.00 and a cooldown of 0.05, a hit at 1.03 is silent, and a
        // hit at 1.06 plays and moves the mark to 1.06; a negative mark means the sound has never
        // played.
        if (Time.time - lastDamageSfxTime > DAMAGE_SFX_COOLDOWN || lastDamageSfxTime < 0f)
        {
            SoundManager.Instance?.PlaySFX((int)AudioChannel.SFX_ENEMY, 41);
            lastDamageSfxTime = Time.time;
        }
        // Written as a coroutine but ends within its first step.
        yield break;
    }
    #endregion

    #region 撃破
    /// <summary>
    /// 撃破処理。爆発・魂の加算・パワーアップ効果の付与を行い、自身を破棄する。
    /// </summary>
    /// <param name="isConvertKill">魂バート弾でとどめを刺したか</param>
    protected virtual void HandleDeath(bool isConvertKill)
    {
        // isDeathHandled makes the body run at most once, even if it is called again.
        if (isDeathHandled) return;
        isDeathHandled = true;
        bDeath = true;

        // Cancels the awaited actions first so nothing keeps moving or shooting while the enemy is
        // torn down.
        CancelLifeTime();

        Debug.Log($"{name} を撃破しました。（魂バート撃破: {isConvertKill}）");

        // 同じフレームで再び当たらないように当たり判定を切る
        foreach (Collider2D col in GetComponents<Collider2D>())
        {
            // All Collider2D components on this object are disabled, not just the first one.
            col.enabled = false;
        }

        // 爆発エフェクトを表示
        if (explosionPrefab != null)
        {
            Instantiate(explosionPrefab, transform.position, Quaternion.identity);
        }

        // 爆発音を再生
        SoundManager.Instance?.PlaySFX((int)AudioChannel.SFX_ENEMY, 42);

        // 魂（お金）を加算
        if (enemyData != null && MoneyManager.Instance != null)
        {
            // Money is added only when both enemyData and MoneyManager exist.
            MoneyManager.Instance.AddMoney(enemyData.Money);
        }

        ApplyPowerupItem();

        Destroy(gameObject);
    }

    /// <summary>
    /// 撃破時のパワーアップ効果をプレイヤーに適用する。
    /// </summary>
    private void ApplyPowerupItem()
    {
        switch (powerupItems)
        {
            case ePowerupItems.なし:
                return;
            case ePowerupItems.ランダム:
                // ショット強化かスピード強化のどちらか
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    PlayerAccess.GetShotManager()?.LevelupNormalShot();
                }
                else
                {
                    PlayerAccess.GetMovement()?.LevelupMoveSpeed();
                }
                break;
            case ePowerupItems.ショット強化:
                PlayerAccess.GetShotManager()?.LevelupNormalShot();
                break;
            case ePowerupItems.スピード強化:
                PlayerAccess.GetMovement()?.LevelupMoveSpeed();
                break;
            case ePowerupItems.ハート:
                PlayerAccess.GetHealth()?.Heal(1);
                break;
            case ePowerupItems.ボム:
                PlayerAccess.GetBombManager()?.AddBomb();
                break;
        }
        // Logged for every value except なし, which returns early.
        Debug.Log($"パワーアップ効果: {powerupItems}");
    }

    /// <summary>
    /// 生存中の非同期処理をすべて止める。
    /// </summary>
    private void CancelLifeTime()
    {
        // The IsCancellationRequested checks make a second call, from HandleDeath and then
        // OnDestroy, do nothing.
        if (lifeTimeCts != null && !lifeTimeCts.IsCancellationRequested)
        {
            lifeTimeCts.Cancel();
        }
        if (midBossPhase1Cts != null && !midBossPhase1Cts.IsCancellationRequested)
        {
            midBossPhase1Cts.Cancel();
        }
    }
    #endregion

    #region 見た目・演出
    /// <summary>
    /// 無敵状態に合わせてスプライトの透明度を切り替える（無敵中は半透明）。
    /// </summary>
    protected void UpdateInvincibilityVisuals()
    {
        if (sp == null) return;
        Color c = sp.color;
        // With the default alpha of 1, an invincible enemy shows at 0.5.
        c.a = IsInvincible ? originalAlpha * INVINCIBLE_ALPHA_RATE : originalAlpha;
        sp.color = c;
    }

    /// <summary>
    /// メインカメラを揺らす（終わるとカメラは元の位置に戻る）。
    /// 揺れている途中に呼ばれた場合は、前の揺れを止めて元の位置に戻してから揺らし直す。
    /// </summary>
    protected void ShakeMainCamera(float duration, float strength, int vibrato, float randomness)
    {
        Camera mainCamera = Camera.main;
        if (mainCamera == null) return;
        Transform cameraTransform = mainCamera.transform;

        // A running shake is killed first, and its camera is put back at the saved origin only if
        // it is the same camera, so the next origin is not taken from a shaken position.
        if (cameraShakeTween != null && cameraShakeTween.IsActive())
        {
            cameraShakeTween.Kill();
            if (cameraShakeTarget == cameraTransform)
            {
                cameraTransform.position = cameraShakeOrigin;
            }
        }

        cameraShakeTarget = cameraTransform;
        cameraShakeOrigin = cameraTransform.position;
        // Copied to a local so that the completion callback restores this shake's own origin even
        // after the static value is overwritten.
        Vector3 origin = cameraShakeOrigin;
        cameraShakeTween = cameraTransform.DOShakePosition(duration, strength, vibrato, randomness)
            .OnComplete(() =>
            {
                if (cameraTransform != null) cameraTransform.position = origin;
            });
    }

    /// <summary>
    /// 突進方向に警告ゲージを表示する。ゲージは duration 秒で満タンになり、消えたら自動で破棄される。
    /// </summary>
    protected void ShowChargeWarning(Vector3 direction, float duration)
    {
        if (chargeWarningPrefab == null)
        {
            Debug.LogWarning($"{name}: 突進警告のプレハブ(chargeWarningPrefab)が設定されていません。", this);
            return;
        }

        // Flattened to 2D and defaulted to down so that Atan2 gets a usable direction.
        direction.z = 0f;
        if (direction == Vector3.zero) direction = Vector3.down;
        // プレハブの上方向を突進方向へ向ける（スプライトの正面は上向き）
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        // Atan2 measures from +X, so subtracting 90 turns the prefab's up axis onto the direction;
        // straight down (-90) becomes a rotation of -180.
        Quaternion rotation = Quaternion.Euler(0, 0, angle - 90f);
        GameObject warning = Instantiate(chargeWarningPrefab, transform.position, rotation);

        ChargeWarningAnimation anim = warning.GetComponentInChildren<ChargeWarningAnimation>();
        if (anim != null)
        {
            anim.Animate(duration);
        }
        else
        {
            // Without the animation component the warning is simply destroyed after duration
            // seconds.
            Destroy(warning, duration);
        }
    }

    /// <summary>
    /// 一定時間スプライトを点滅させる（フェーズ切り替え演出用）。
    /// </summary>
    private async UniTask BlinkForSeconds(float duration, CancellationToken token)
    {
        if (sp == null)
        {
            // Without a sprite the method still takes the full duration, so callers keep their
            // timing.
            await UniTask.Delay(TimeSpan.FromSeconds(duration), cancellationToken: token);
            return;
        }

        Color baseColor = sp.color;
        // The colour swaps every 0.1 s, so 2 s of blinking gives 20 swaps; elapsed counts
        // intervals, not measured time.
        float interval = 0.1f;
        float elapsed = 0f;
        bool flash = true;
        try
        {
            while (elapsed < duration)
            {
                sp.color = flash
                    ? new Color(damageBlinkColor.r, damageBlinkColor.g, damageBlinkColor.b, baseColor.a)
                    : baseColor;
                flash = !flash;
                await UniTask.Delay(TimeSpan.FromSeconds(interval), cancellationToken: token);
                elapsed += interval;
            }
        }
        finally
        {
            // Restores the starting colour even when cancellation throws out of the delay.
            if (sp != null) sp.color = baseColor;
        }
    }
    #endregion

    #region 中ボス共通行動
    /// <summary>
    /// 画面中央（制御点4）の座標。EnemyManager がない場合は出現位置。
    /// </summary>
    protected Vector3 GetCenterPosition()
    {
        if (EnemyManager.Instance != null)
        {
            return EnemyManager.Instance.GetControlPointPos(CENTER_CONTROL_POINT_ID);
        }
        return homePosition;
    }

    /// <summary>
    /// 中ボスの出現演出。無敵のまま画面中央へ移動し、到着したら無敵を解除する。
    /// </summary>
    protected async UniTask MidBoss_Appearance()
    {
        // Invincible during the move; if the move is cancelled, the exception skips the reset
        // below and bSuperMode stays true.
        bSuperMode = true;
        // Stops other tweens on the transform so they do not pull against this move.
        transform.DOKill();

        Vector3 target = GetCenterPosition();
        target.z = transform.position.z;
        await transform.DOMove(target, appearanceDuration).SetEase(Ease.OutQuad).SetLink(gameObject)
            .ToUniTask(TweenCancelBehaviour.KillAndCancelAwait, lifeTimeCts.Token);

        // The arrival point becomes the home position.
        homePosition = transform.position;
        bSuperMode = false;
    }

    /// <summary>
    /// 中ボスのフェーズ切り替え演出。無敵になり、点滅とカメラの揺れで本気モードへの移行を見せる。
    /// 無敵の解除はフェーズ2の開始側で行う。
    /// </summary>
    protected async UniTask MidBoss_PhaseChange()
    {
        bSuperMode = true;
        transform.DOKill();
        Debug.Log($"{name}: フェーズ2へ移行します。");

        // The shake is not awaited and runs alongside the blink; only the blink sets how long this
        // takes.
        ShakeMainCamera(0.5f, 0.3f, 10, 90);
        await BlinkForSeconds(phaseChangeDuration, lifeTimeCts.Token);
    }

    /// <summary>
    /// 画面中央へ戻り、到着を待つ。
    /// </summary>
    protected async UniTask MidBoss_ReturnToCenter()
    {
        transform.DOKill();
        Vector3 target = GetCenterPosition();
        target.z = transform.position.z;
        await transform.DOMove(target, returnToCenterDuration).SetEase(Ease.OutQuad).SetLink(gameObject)
            .ToUniTask(TweenCancelBehaviour.KillAndCancelAwait, lifeTimeCts.Token);
    }

    /// <summary>
    /// 画面中央へ戻り始める（到着を待たない）。
    /// </summary>
    protected void MidBoss_ReturnToCenterNoWait()
    {
        // Fire and forget: the caller goes on while the move runs.
        MidBoss_ReturnToCenter().Forget();
    }

    /// <summary>
    /// 全方位弾を3回撃つ。1回ごとに半分の間隔だけ向きをずらす。
    /// </summary>
    /// <param name="speed">弾の速度</param>
    /// <param name="ct">キャンセル用トークン（default なら生存トークン）</param>
    protected async UniTask MidBoss_WildlyShot360(float speed, CancellationToken ct)
    {
        // default means no token was given, so the lifetime token is used; passing
        // midBossPhase1Cts.Token lets a phase-1 attack stop when HP reaches half.
        CancellationToken token = ct == default ? lifeTimeCts.Token : ct;
        if (wildlyNormalBulletPrefab == null)
        {
            Debug.LogError("MidBoss_WildlyShot360で使用する弾のPrefab(wildlyNormalBulletPrefab)が設定されていません。", gameObject);
            // 呼び出し側のループが空回りしないよう、撃たずに待ってから戻る
            await UniTask.Delay(TimeSpan.FromSeconds(1.0f), cancellationToken: token);
            return;
        }

        // 24 ways give 15-degree steps; the second volley is shifted by 7.5 degrees so its bullets
        // fall between those of the first.
        int wayNum = Mathf.Max(1, wildlyShotWayNum);
        float step = 360f / wayNum;
        // Three volleys 0.3 s apart plus the 1 s tail make the whole call last about 1.9 s.
        int chain = 3;
        float chainInterval = 0.3f;

        for (int j = 0; j < chain; j++)
        {
            // 1回ごとに半ステップずらして隙間を埋める
            float offset = (j % 2 == 0) ? 0f : step * 0.5f;
            for (int i = 0; i < wayNum; i++)
            {
                Vector3 dir = Quaternion.Euler(0, 0, offset + step * i) * Vector3.down;
                SpawnBullet(wildlyNormalBulletPrefab, dir, speed);
            }
            SoundManager.Instance?.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
            await UniTask.Delay(TimeSpan.FromSeconds(chainInterval), cancellationToken: token);
        }

        await UniTask.Delay(TimeSpan.FromSeconds(1.0f), cancellationToken: token);
    }

    /// <summary>
    /// 少しずつ向きをずらしながら全方位弾を5回撃ち、渦を巻くような弾幕にする。
    /// </summary>
    protected async UniTask MidBoss_WildlyShot360Shifted(CancellationToken ct)
    {
        CancellationToken token = ct == default ? lifeTimeCts.Token : ct;
        if (wildlyNormalBulletPrefab == null)
        {
            Debug.LogError("MidBoss_WildlyShot360Shiftedで使用する弾のPrefab(wildlyNormalBulletPrefab)が設定されていません。", gameObject);
            // 呼び出し側のループが空回りしないよう、撃たずに待ってから戻る
            await UniTask.Delay(TimeSpan.FromSeconds(1.0f), cancellationToken: token);
            return;
        }

        // Uses half the configured ways: 24 gives 12 bullets 30 degrees apart, each volley turned
        // 6 degrees more, so the five volleys start at 0 to 24 degrees.
        int wayNum = Mathf.Max(1, wildlyShotWayNum / 2);
        float step = 360f / wayNum;
        int chain = 5;
        float shiftAngle = 6f;
        float speed = 3f;
        float chainInterval = 0.2f;

        for (int j = 0; j < chain; j++)
        {
            for (int i = 0; i < wayNum; i++)
            {
                Vector3 dir = Quaternion.Euler(0, 0, shiftAngle * j + step * i) * Vector3.down;
                SpawnBullet(wildlyNormalBulletPrefab, dir, speed);
            }
            SoundManager.Instance?.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
            await UniTask.Delay(TimeSpan.FromSeconds(chainInterval), cancellationToken: token);
        }

        await UniTask.Delay(TimeSpan.FromSeconds(1.0f), cancellationToken: token);
    }

    /// <summary>
    /// プレイヤーを狙った3way弾を3回撃つ。
    /// </summary>
    /// <param name="ct">キャンセル用トークン（省略時は生存トークン）</param>
    protected async UniTask MidBoss_SnipeShot3way(CancellationToken ct = default)
    {
        CancellationToken token = ct == default ? lifeTimeCts.Token : ct;
        // Falls back to the normal bullet when no bar prefab is set.
        GameObject prefab = snipeBarBulletPrefab != null ? snipeBarBulletPrefab : wildlyNormalBulletPrefab;
        if (prefab == null)
        {
            Debug.LogError("MidBoss_SnipeShot3wayで使用する弾のPrefabが設定されていません。", gameObject);
            // 呼び出し側のループが空回りしないよう、撃たずに待ってから戻る
            await UniTask.Delay(TimeSpan.FromSeconds(1.0f), cancellationToken: token);
            return;
        }

        float spreadAngle = 15f;
        int chain = 3;
        float chainInterval = 0.2f;

        for (int j = 0; j < chain; j++)
        {
            // The player is looked up for each volley, so later volleys follow its movement; with
            // no player the remaining volleys are skipped but the final wait still runs.
            GameObject player = PlayerAccess.GetGameObject();
            if (player == null) break;

            Vector3 aim = player.transform.position - transform.position;
            aim.z = 0f;
            // プレイヤーと重なっていて方向が決まらない場合は真下へ撃つ
            if (aim == Vector3.zero) aim = Vector3.down;
            aim = aim.normalized;

            // i from -1 to 1 gives the aim rotated by -15, 0 and 15 degrees.
            for (int i = -1; i <= 1; i++)
            {
                Vector3 dir = Quaternion.Euler(0, 0, spreadAngle * i) * aim;
                GameObject obj = SpawnBullet(prefab, dir, snipeShotSpeed);
                if (obj != null)
                {
                    // 弾のスプライトは上向きが正面
                    float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                    // Turns the bullet so that its upward-facing sprite points along dir.
                    obj.transform.rotation = Quaternion.Euler(0, 0, angle - 90f);
                }
            }
            SoundManager.Instance?.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
            await UniTask.Delay(TimeSpan.FromSeconds(chainInterval), cancellationToken: token);
        }

        await UniTask.Delay(TimeSpan.FromSeconds(0.5f), cancellationToken: token);
    }

    /// <summary>
    /// 敵弾を1発撃つ。プールがあればプールから取り出す。
    /// </summary>
    private GameObject SpawnBullet(GameObject prefab, Vector3 direction, float speed)
    {
        // Spawned from the pool when ObjectPooler exists and instantiated otherwise; only pooled
        // bullets are told their source prefab.
        GameObject obj = ObjectPooler.Instance != null
            ? ObjectPooler.Instance.SpawnFromPool(prefab, transform.position, Quaternion.identity)
            : Instantiate(prefab, transform.position, Quaternion.identity);
        if (obj == null) return null;

        EnemyBullet bullet = obj.GetComponent<EnemyBullet>();
        if (bullet != null)
        {
            if (ObjectPooler.Instance != null) bullet.SetPoolPrefab(prefab);
            bullet.SetSpeed(speed);
            bullet.SetVelocity(direction);
            // Power falls back to 1 when enemyData is unset.
            bullet.SetPower(enemyData != null ? enemyData.Attack : 1);
        }
        return obj;
    }
    #endregion
}
