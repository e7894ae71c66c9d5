/*
 * Runs a boss through HP-driven phases 1 to 3 and then a berserk loop, on top of EnemyBase.
 * StartAction runs each phase method under a fresh phase token linked to the lifetime token;
 * Damage lowers HP but holds it at the current phase's end line, and the OnHpChanged event calls
 * CheckForPhaseTransition, which starts PhaseChange once per phase. PhaseChange cancels the phase
 * token, makes the boss invincible, waits for the running phase to stop, clears the bullets
 * registered through AddBulletToList, waits, and bumps currentPhase; the StartAction loop then
 * starts the next phase, which lifts the invincibility. On death, HandleDeath stops everything,
 * may record a game clear and load the clear scene, and tells the partner boss.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 全ボスの基底クラス。
/// HPバー、HPによるフェーズ移行(Phase1→Phase2→Phase3)と狂化、無敵状態、撃ったボス弾の管理、
/// 共通の移動（LoopMove / MoveToCenter / ChargeAtPlayer）と警告演出、パートナーボスとの連携を受け持つ。
/// 各フェーズ・攻撃・狂化中の行動は派生クラスが Phase1/Phase2/Phase3 などを上書きして実装する。
/// </summary>
public abstract class BossBase : EnemyBase
{
    // 位置の判定に使う制御点の番号（0:右, 1:上中央, 2:左, 4:画面中央）
    private static readonly int[] NEAR_CHECK_CONTROL_POINT_IDS = { 0, 1, 2, CENTER_CONTROL_POINT_ID };
    // 弱体化時に各フェーズで残すHPの割合（最大HPに対する割合）
    private const float WEAKENED_HP_MARGIN = 0.02f;
    // 弾リストの掃除を行う登録数の間隔
    private const int BULLET_LIST_PRUNE_INTERVAL = 64;
    // 最終フェーズの番号
    private const int FINAL_PHASE = 3;

    /// <summary>
    /// UpdateHpSlider sets its value to hp / max HP on every Update, so direct writes to hp show up
    /// on the bar.
    /// </summary>
    [Header("ボス設定")]
    [SerializeField, Tooltip("HPバー。値は 現在HP / 最大HP (0〜1) で表示します。")]
    protected Slider hpSlider;

    [SerializeField, Tooltip("ボスマネージャーへ報告するボスの種類")]
    protected ENEMY_TYPE bossEnemyType;

    /// <summary>
    /// Example with max HP 1000: phase 1 ends at 1000 × 0.7 = 700, and Damage will not take HP
    /// below 700 while phase 1 runs.
    /// </summary>
    [SerializeField, Range(0f, 1f), Tooltip("フェーズ1が終わるHPの割合（最大HPに対する割合）")]
    protected float phase1_end = 0.7f;

    /// <summary>
    /// The same rule applies to phase 2: with max HP 1000 it ends at 350. Only in phase 3 does
    /// Damage let HP fall to 0 while the phase loop runs.
    /// </summary>
    [SerializeField, Range(0f, 1f), Tooltip("フェーズ2が終わるHPの割合（最大HPに対する割合）")]
    protected float phase2_end = 0.35f;

    /// <summary>
    /// Checked only in the final phase: with max HP 1000 and 0.1, berserk starts once HP is 100 or
    /// less and still above 0.
    /// </summary>
    [SerializeField, Range(0f, 1f), Tooltip("最終フェーズでこの割合以下のHPになると狂化する（0で狂化しない）")]
    protected float berserk_start = 0.1f;

    /// <summary>
    /// PhaseChange waits this long after clearing bullets; the boss stays invincible until the next
    /// RunPhase starts.
    /// </summary>
    [SerializeField, Tooltip("フェーズ移行演出の時間(秒)。この間は無敵")]
    private float phaseTransitionDuration = 2f;

    [Header("パートナー設定")]
    [SerializeField, Tooltip("一緒に戦うパートナーのボス")]
    private BossBase partnerBoss;

    /// <summary>
    /// Also read from the partner's side in HandleDeath: a boss whose partner has this set does not
    /// record the game clear on its own death.
    /// </summary>
    [SerializeField, Tooltip("パートナーが生きている間は無敵になるか")]
    protected bool isInvincibleByPartner = false;

    [Header("狂化設定")]
    [SerializeField, Tooltip("狂化中の移動時間(秒)")]
    private float berserkMoveDuration = 0.6f;

    [Header("警告演出")]
    [SerializeField, Tooltip("Warning で表示する警告表示のプレハブ（ボス用キャンバスに生成）")]
    private GameObject warningPrefab;
    /// <summary>
    /// Sets the blink count in Warning: 2 seconds at 0.5 seconds per red-and-back blink gives 4
    /// blinks.
    /// </summary>
    [SerializeField, Tooltip("警告表示の時間(秒)")]
    private float warningDuration = 2f;

    /// <summary>現在のフェーズ（1〜）</summary>
    protected int currentPhase = 1;
    /// <summary>フェーズごとの行動用トークン。フェーズ移行・死亡で Cancel される</summary>
    protected CancellationTokenSource phaseCts;
    /// <summary>現在のフェーズからの移行が始まったか</summary>
    protected bool _phaseChangeInitiatedForCurrentPhase = false;
    /// <summary>フェーズ移行中などの一時的な無敵</summary>
    protected bool bSuperModeInterval = false;
    /// <summary>弱体化（デバッグ）中か。各フェーズのHPが少なくなる</summary>
    protected bool bIsWeakened = false;
    /// <summary>狂化中か</summary>
    protected bool bBerserk = false;

    /// <summary>HP が変化したときに呼ばれる</summary>
    public event Action OnHpChanged;

    /// <summary>パートナーのボス（いない場合は null）</summary>
    public BossBase PartnerBoss
    {
        get { return partnerBoss; }
        // InitializeEnemy uses this setter to link the partner back to this boss.
        set { partnerBoss = value; }
    }

    /// <summary>
    /// A set, so registering the same bullet twice keeps one entry; destroyed and inactive entries
    /// stay until a prune or ClearAllBullets.
    /// </summary>
    private readonly HashSet<GameObject> bulletList = new HashSet<GameObject>();
    /// <summary>
    /// Counts registrations since the last prune; reset at BULLET_LIST_PRUNE_INTERVAL and by
    /// ClearAllBullets.
    /// </summary>
    private int bulletsSinceLastPrune = 0;
    // フェーズの行動を進める流れ（StartAction）が動いているか
    private bool isPhaseRunnerActive = false;
    // フェーズの行動が実行中か
    private bool isPhaseRunning = false;

    /// <summary>
    /// 無敵状態か。無敵モード・フェーズ移行中・パートナー生存中のいずれか。
    /// </summary>
    public override bool IsInvincible =>
        bSuperMode || bSuperModeInterval || (isInvincibleByPartner && IsPartnerAlive());

    protected override void InitializeEnemy()
    {
        base.InitializeEnemy();

        currentPhase = 1;
        // デバッグの弱体化設定
        if (DebugSettings.IsDebugActive && DebugSettings.IsBossWeakened)
        {
            bIsWeakened = true;
        }

        // パートナーにも自分を登録し、どちらが倒れても相手へ通知できるようにする
        if (partnerBoss != null && partnerBoss.PartnerBoss == null)
        {
            // Only fills an empty link, so a partner already paired with another boss keeps its
            // own.
            partnerBoss.PartnerBoss = this;
        }

        if (hpSlider != null)
        {
            hpSlider.gameObject.SetActive(true);
        }
        UpdateHpSlider();
        UpdateInvincibilityVisuals();
    }

    /// <summary>
    /// HPバーを現在のHPに合わせる（派生クラスが hp を直接書き換えた場合もここで反映される）。
    /// </summary>
    protected virtual void Update()
    {
        UpdateHpSlider();
    }

    protected override void OnDestroy()
    {
        // Cancels the phase token and drops every OnHpChanged handler, so no handler is held past
        // destruction.
        CancelPhase();
        OnHpChanged = null;
        base.OnDestroy();
    }

    #region フェーズ進行
    /// <summary>
    /// ボスの行動を開始する。フェーズ1（デバッグ設定があればその開始フェーズ）から、
    /// HPによるフェーズ移行を挟みながら死亡するまで各フェーズを順に実行する。
    /// </summary>
    protected override async UniTask StartAction()
    {
        // Initialization runs before the handler is added, so the reset state is in place before
        // the first HP change is checked.
        InitializeEnemy();
        OnHpChanged += CheckForPhaseTransition;
        // While this is set, Damage holds HP at the current phase's end line.
        isPhaseRunnerActive = true;
        try
        {
            int startPhase = 1;
            if (DebugSettings.IsDebugActive && DebugSettings.BossStartPhase > 1)
            {
                // A debug start phase above 3 is clamped to 3.
                startPhase = Mathf.Min(DebugSettings.BossStartPhase, FINAL_PHASE);
            }

            if (startPhase > 1)
            {
                // デバッグ：指定フェーズの開始時点のHPにしてから移行する
                Debug.Log($"[デバッグ] {name} をフェーズ{startPhase}から開始します。");
                // Example: start phase 3, max HP 1000, phase2_end 0.35 gives HP 350 and
                // currentPhase 2; the flag keeps CheckForPhaseTransition from starting a second
                // change during PhaseChange, which ends with currentPhase 3 and the flag cleared.
                hp = GetMaxHp() * GetPhaseEndRate(startPhase - 1);
                currentPhase = startPhase - 1;
                _phaseChangeInitiatedForCurrentPhase = true;
                await PhaseChange(startPhase);
            }

            while (!bDeath && !lifeTimeCts.IsCancellationRequested)
            {
                // Snapshots of phase and berserk state; the wait below compares against them to
                // notice a change.
                int runningPhase = currentPhase;
                bool runningBerserk = bBerserk;

                await RunPhase(runningPhase, runningBerserk);
                // When a phase method returns on its own, the wait below holds the loop until a
                // transition or berserk finishes, so the same phase is not rerun at once.
                if (bDeath) break;

                // フェーズ移行（または狂化）が決まり、移行演出が終わるまで待つ
                await UniTask.WaitUntil(
                    () => bDeath ||
                          (currentPhase != runningPhase && !_phaseChangeInitiatedForCurrentPhase) ||
                          (bBerserk && !runningBerserk && !_phaseChangeInitiatedForCurrentPhase),
                    cancellationToken: lifeTimeCts.Token);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            isPhaseRunnerActive = false;
            // Unsubscribing here stops HP changes from starting transitions once the loop is over.
            OnHpChanged -= CheckForPhaseTransition;
        }
    }

    /// <summary>
    /// 1つのフェーズの行動を新しい phaseCts で実行し、終わる（またはキャンセルされる）まで待つ。
    /// </summary>
    private async UniTask RunPhase(int phase, bool berserk)
    {
        // CancelPhase and GetPhaseToken catch ObjectDisposedException for a disposed source. The
        // new source is linked to the lifetime token, so a lifetime cancel also stops the phase.
        phaseCts?.Dispose();
        phaseCts = CancellationTokenSource.CreateLinkedTokenSource(lifeTimeCts.Token);
        _phaseChangeInitiatedForCurrentPhase = false;
        // Weakened HP is applied before the phase method starts, so the phase begins near its end
        // line.
        ApplyWeakenedHp(phase);
        // フェーズの行動を始めるのと同じフレームで移行中の無敵を解く（フェーズ開始時の無敵設定との間に隙を作らない）
        bSuperModeInterval = false;
        UpdateInvincibilityVisuals();

        // PhaseChange waits for this to turn false before it clears bullets.
        isPhaseRunning = true;
        try
        {
            if (berserk)
            {
                await BerserkAction();
            }
            else
            {
                switch (phase)
                {
                    case 1: await Phase1(); break;
                    case 2: await Phase2(); break;
                    // Phase 3 and any higher number run Phase3.
                    default: await Phase3(); break;
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            // Other exceptions are logged and swallowed, so the loop in StartAction keeps going
            // and waits for the next transition.
            Debug.LogException(e);
        }
        finally
        {
            isPhaseRunning = false;
        }
    }

    /// <summary>
    /// 各フェーズの行動。派生クラスが上書きする（フェーズ移行・死亡で phaseCts がキャンセルされるまで続ける）。
    /// </summary>
    protected virtual UniTask Phase1() => UniTask.CompletedTask;
    protected virtual UniTask Phase2() => UniTask.CompletedTask;
    protected virtual UniTask Phase3() => UniTask.CompletedTask;

    /// <summary>
    /// 狂化中の行動。左右への素早い移動・ガトリング・狂化弾を繰り返す。
    /// </summary>
    private async UniTask BerserkAction()
    {
        Debug.Log($"{name} が狂化しました！");
        while (!bDeath)
        {
            await LoopMoveBerserk(berserkMoveDuration, 0.5f);
            await BerserkGatling();
            await GenerateBerserkBullet(1.0f);
        }
    }

    /// <summary>
    /// HPを見てフェーズ移行・狂化の開始を判定する（OnHpChanged から呼ばれる）。
    /// </summary>
    protected virtual void CheckForPhaseTransition()
    {
        if (bDeath || _phaseChangeInitiatedForCurrentPhase)
            return;

        float maxHp = GetMaxHp();
        // Because Damage holds HP at the end line, <= catches HP that has reached it: with max HP
        // 1000 in phase 1, HP 750 hit for 100 is held at 700, and 700 <= 700 starts the
        // transition.
        if (currentPhase < FINAL_PHASE)
        {
            if (hp <= maxHp * GetPhaseEndRate(currentPhase))
            {
                InitiatePhaseTransition();
            }
            return;
        }

        // 最終フェーズ：HPが狂化ラインを下回ったら狂化する
        if (!bBerserk && berserk_start > 0f && hp > 0f && hp <= maxHp * berserk_start)
        {
            // Canceling the phase token ends the running Phase3; the StartAction wait sees
            // bBerserk newly set and reruns with berserk on, which runs BerserkAction in place of
            // Phase3.
            bBerserk = true;
            CancelPhase();
        }
    }

    /// <summary>
    /// 次のフェーズへの移行を開始する（現在のフェーズで1度だけ）。
    /// </summary>
    protected void InitiatePhaseTransition()
    {
        if (bDeath || _phaseChangeInitiatedForCurrentPhase)
            return;
        if (currentPhase >= FINAL_PHASE)
            return;

        // Set before the transition task starts, so further damage in the same frame cannot start
        // a second one.
        _phaseChangeInitiatedForCurrentPhase = true;
        // Runs without being awaited; RunPhaseChange logs errors and ignores cancellation.
        RunPhaseChange(currentPhase + 1).Forget();
    }

    private async UniTaskVoid RunPhaseChange(int nextPhaseNumber)
    {
        try
        {
            await PhaseChange(nextPhaseNumber);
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
    /// フェーズ移行演出。現在のフェーズの行動を止めて弾を消し、無敵のまま一定時間待ってから次のフェーズ番号にする。
    /// 次のフェーズの行動は StartAction の流れが開始する。
    /// </summary>
    protected virtual async UniTask PhaseChange(int nextPhaseNumber)
    {
        Debug.Log($"{name}: フェーズ{currentPhase}からフェーズ{nextPhaseNumber}へ移行します。");

        CancelPhase();
        AbortBossMovement();
        bSuperModeInterval = true;
        UpdateInvincibilityVisuals();

        // 前のフェーズの行動が止まってから片付ける
        await UniTask.WaitUntil(() => !isPhaseRunning, cancellationToken: lifeTimeCts.Token);
        // Cleared only after the phase has stopped, so bullets it fired in its last step are
        // cleared too.
        CleanupForNextPhase();

        // Uses the lifetime token, because the phase token is already canceled.
        await UniTask.Delay(TimeSpan.FromSeconds(phaseTransitionDuration), cancellationToken: lifeTimeCts.Token);

        // 移行中の無敵は次のフェーズの開始（RunPhase）で解く
        currentPhase = nextPhaseNumber;
        UpdateHpSlider();
        // Cleared last: the StartAction wait needs both the new phase number and this flag false
        // before it starts the next phase.
        _phaseChangeInitiatedForCurrentPhase = false;
    }

    /// <summary>
    /// フェーズ移行時に前のフェーズの弾を消す。派生クラスはエフェクトやUIの片付けを追加する。
    /// </summary>
    protected virtual void CleanupForNextPhase()
    {
        ClearAllBullets();
    }

    /// <summary>
    /// 現在のフェーズの行動をキャンセルする。
    /// </summary>
    private void CancelPhase()
    {
        try
        {
            if (phaseCts != null && !phaseCts.IsCancellationRequested)
            {
                phaseCts.Cancel();
            }
        }
        catch (ObjectDisposedException)
        {
            // 派生クラスが using で破棄済みの場合
        }
    }

    /// <summary>
    /// 現在のフェーズ用のトークン。フェーズ用トークンがない（破棄済み）場合は生存トークン。
    /// </summary>
    protected CancellationToken GetPhaseToken()
    {
        try
        {
            // Reading Token from a disposed source throws, and the lifetime token is returned in
            // its place.
            if (phaseCts != null) return phaseCts.Token;
        }
        catch (ObjectDisposedException)
        {
        }
        return lifeTimeCts.Token;
    }

    /// <summary>
    /// 弱体化中は、フェーズ開始時のHPをそのフェーズの終了ライン近くまで減らす。
    /// </summary>
    private void ApplyWeakenedHp(int phase)
    {
        if (!bIsWeakened) return;
        float maxHp = GetMaxHp();
        float endRate = phase < FINAL_PHASE ? GetPhaseEndRate(phase) : 0f;
        // Example: max HP 1000 in phase 1 with phase1_end 0.7 gives 1000 × 0.72 = 720; the final
        // phase gives 20. HP is only lowered here, never raised.
        float weakenedHp = maxHp * (endRate + WEAKENED_HP_MARGIN);
        if (hp > weakenedHp)
        {
            hp = weakenedHp;
            UpdateHpSlider();
        }
    }

    /// <summary>
    /// 指定フェーズが終わるHPの割合。
    /// </summary>
    private float GetPhaseEndRate(int phase)
    {
        switch (phase)
        {
            case 1: return phase1_end;
            case 2: return phase2_end;
            // Phase 3 and above have no end line.
            default: return 0f;
        }
    }

    public int GetCurrentPhase()
    {
        return currentPhase;
    }
    #endregion

    #region HP・被弾
    private float GetMaxHp()
    {
        // Uses enemyData's Hp when positive; otherwise the current HP with a floor of 1, which
        // makes the bar read full whenever HP is 1 or more.
        return enemyData != null && enemyData.Hp > 0f ? enemyData.Hp : Mathf.Max(hp, 1f);
    }

    private void UpdateHpSlider()
    {
        if (hpSlider == null) return;
        float maxHp = GetMaxHp();
        hpSlider.value = maxHp > 0f ? hp / maxHp : 0f;
    }

    /// <summary>
    /// ボスの無敵は全ての攻撃を防ぐ（ボムも通らない）。
    /// </summary>
    protected override bool CanTakeDamageFrom(IPlayerAttack playerAttack)
    {
        if (bDeath || isDeathHandled || hp <= 0f)
            return false;
        if (IsInvincible)
            return false;
        return true;
    }

    /// <summary>
    /// HPを減らす。最終フェーズ以外では、そのフェーズの終了ラインより下には減らない。
    /// 0になったら撃破処理を行う。
    /// </summary>
    public override void Damage(float value)
    {
        if (bDeath)
            return;

        hp -= value;
        if (isPhaseRunnerActive && currentPhase >= 1 && currentPhase < FINAL_PHASE)
        {
            // Example: max HP 1000 in phase 2 (0.35): HP 400 hit for 100 drops to 300 and is
            // raised to 350, so the boss cannot die before phase 3 while the loop runs.
            hp = Mathf.Max(hp, GetMaxHp() * GetPhaseEndRate(currentPhase));
        }
        if (hp < 0f) hp = 0f;

        UpdateHpSlider();
        // Handlers run synchronously here, so a transition or berserk can start before the death
        // check below.
        OnHpChanged?.Invoke();

        if (hp <= 0f && !bDeath)
        {
            bDeath = true;
            HandleDeath(IsCurrentHitConvert());
        }
    }

    /// <summary>
    /// 撃破処理。行動と弾を止め、UIを隠し、パートナーへ死亡を通知してから基底の撃破処理を行う。
    /// </summary>
    protected override void HandleDeath(bool isConvertKill)
    {
        // Runs once: returns when death is already handled.
        if (isDeathHandled) return;
        bDeath = true;

        CancelPhase();
        AbortBossMovement();
        ClearAllBullets();
        HideAssociatedUI();
        Debug.Log($"ボス撃破: {name} ({bossEnemyType})");

        // ビルドの最終ステージのボス（パートナー以外）を倒したらクリアを記録し、クリアイベントへ進む（保存はクリアイベントの終わり）
        if ((partnerBoss == null || !partnerBoss.isInvincibleByPartner) && GameFeatureGate.IsLastPlayableStage(PlayerInfoManager.stageInfo))
        {
            GameClearStatusManager status = GameClearStatusManager.Instance;
            // Hard mode records only its own clear; a first normal clear unlocks four things; a
            // repeated normal clear unlocks nothing but still loads the clear scene.
            if (PlayerInfoManager.g_gameMode == PlayerInfoManager.GameMode.Hard)
            {
                status.UnlockHardModeCleared();
            }
            else if (PlayerInfoManager.g_gameMode == PlayerInfoManager.GameMode.Normal && !status.IsGameCleared())
            {
                // ノーマルの初回クリア：解放したものは Conclusion で知らせる
                status.UnlockGameClear();
                status.UnlockHardMode();
                status.UnlockGallery();
                status.UnlockMusic();
                status.JustUnlockedFeatures = true;
            }
            LoadingScene.Instance.LoadNextScene("ClearEventScene");
        }

        // パートナーへ死亡を通知する
        BossBase partner = partnerBoss;
        // The link is dropped before notifying, so this boss no longer reports its partner as
        // alive.
        partnerBoss = null;
        if (partner != null && !partner.IsDead())
        {
            partner.OnPartnerDeath(this);
        }

        base.HandleDeath(isConvertKill);
    }

    /// <summary>
    /// パートナーが倒されたときに呼ばれる。パートナーの参照を外し、パートナーによる無敵を解除する。
    /// </summary>
    protected virtual void OnPartnerDeath(BossBase deadPartner)
    {
        // The link is cleared only when it points to the partner that died, but the partner
        // invincibility is lifted in any case.
        if (partnerBoss == deadPartner)
        {
            partnerBoss = null;
        }
        Debug.Log($"{name}: パートナー({(deadPartner != null ? deadPartner.name : "不明")})が倒されました。");
        isInvincibleByPartner = false;
        UpdateInvincibilityVisuals();
    }

    private bool IsPartnerAlive()
    {
        return partnerBoss != null && !partnerBoss.IsDead();
    }

    /// <summary>
    /// 無敵モードを切り替え、見た目（半透明）を合わせる。
    /// </summary>
    public void SetSuperMode(bool flag)
    {
        bSuperMode = flag;
        UpdateInvincibilityVisuals();
    }

    /// <summary>
    /// HPバーなど、このボスに付随するUIを隠す。
    /// </summary>
    public void HideAssociatedUI()
    {
        if (hpSlider != null)
        {
            hpSlider.gameObject.SetActive(false);
        }
    }

    public void SetHpSlider(Slider slider)
    {
        hpSlider = slider;
        UpdateHpSlider();
    }

    public void SetIsWeakened(bool isWeakened)
    {
        bIsWeakened = isWeakened;
    }

    /// <summary>
    /// Unlike Damage, this does not raise OnHpChanged, so no transition is checked until the next
    /// hit.
    /// </summary>
    public void SetHp(float value)
    {
        hp = value;
        UpdateHpSlider();
    }
    #endregion

    #region 弾の管理
    /// <summary>
    /// ボスが撃った弾をリストに登録する。登録した弾はフェーズ移行や撃破の際に消える。
    /// </summary>
    protected void AddBulletToList(GameObject bullet)
    {
        if (bullet == null) return;
        bulletList.Add(bullet);

        // 消えた弾やプールへ戻った弾を時々リストから外す
        bulletsSinceLastPrune++;
        // Example: the 64th registration since the last prune drops destroyed bullets and inactive
        // ones, such as those back in the pool, and restarts the count.
        if (bulletsSinceLastPrune >= BULLET_LIST_PRUNE_INTERVAL)
        {
            bulletsSinceLastPrune = 0;
            bulletList.RemoveWhere(b => b == null || !b.activeInHierarchy);
        }
    }

    /// <summary>
    /// 弾を生成（プールがあればプールから取り出し）してリストに登録する。
    /// </summary>
    protected GameObject InstantiateAndRegisterBullet(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        if (prefab == null)
        {
            Debug.LogError($"{name}: 生成する弾のプレハブが null です。", this);
            return null;
        }

        GameObject obj;
        if (ObjectPooler.Instance != null)
        {
            obj = ObjectPooler.Instance.SpawnFromPool(prefab, position, rotation);
            EnemyBullet enemyBullet = obj != null ? obj.GetComponent<EnemyBullet>() : null;
            if (enemyBullet != null)
            {
                // Recording the prefab lets ClearAllBullets return the bullet to its own pool.
                enemyBullet.SetPoolPrefab(prefab);
            }
        }
        else
        {
            obj = Instantiate(prefab, position, rotation);
        }

        AddBulletToList(obj);
        return obj;
    }

    /// <summary>
    /// 登録した弾を全て消す（プールの弾はプールへ戻す）。
    /// </summary>
    protected void ClearAllBullets()
    {
        foreach (GameObject bullet in bulletList)
        {
            // Inactive bullets are skipped, so they are not returned or destroyed a second time.
            if (bullet == null || !bullet.activeInHierarchy) continue;

            // Tweens are killed before the bullet is returned or destroyed, so a reused bullet
            // carries none of the old ones.
            KillTweensOnGameObject(bullet);
            EnemyBullet enemyBullet = bullet.GetComponent<EnemyBullet>();
            GameObject poolPrefab = enemyBullet != null ? enemyBullet.GetPoolPrefab() : null;
            if (poolPrefab != null && ObjectPooler.Instance != null)
            {
                ObjectPooler.Instance.ReturnToPool(poolPrefab, bullet);
            }
            else
            {
                Destroy(bullet);
            }
        }
        bulletList.Clear();
        bulletsSinceLastPrune = 0;
    }

    /// <summary>
    /// オブジェクトとその子のTransform・SpriteRendererに付いたTweenを全て止める。
    /// </summary>
    protected void KillTweensOnGameObject(GameObject target)
    {
        if (target == null) return;
        // Kills tweens whose target is the object itself, any transform under it, or any sprite
        // renderer under it, inactive children included.
        DOTween.Kill(target);
        foreach (Transform t in target.GetComponentsInChildren<Transform>(true))
        {
            DOTween.Kill(t);
        }
        foreach (SpriteRenderer sr in target.GetComponentsInChildren<SpriteRenderer>(true))
        {
            DOTween.Kill(sr);
        }
    }

    /// <summary>
    /// シーケンスにTweenを同時再生として追加する。
    /// </summary>
    protected void JoinTweenToSequence(Sequence sequence, Tween tween)
    {
        if (sequence == null || tween == null) return;
        sequence.Join(tween);
    }
    #endregion

    #region 移動
    /// <summary>
    /// 一番近い制御点の番号（0:右, 1:上中央, 2:左, 4:画面中央）。EnemyManager がない場合は -1。
    /// </summary>
    public int GetNearId()
    {
        if (EnemyManager.Instance == null) return -1;

        int nearestId = -1;
        float nearestSqrDistance = float.MaxValue;
        // Only points 0, 1, 2 and 4 are tested, by squared distance on the XY plane.
        foreach (int i in NEAR_CHECK_CONTROL_POINT_IDS)
        {
            Vector3 diff = EnemyManager.Instance.GetControlPointPos(i) - transform.position;
            diff.z = 0f;
            float sqrDistance = diff.sqrMagnitude;
            if (sqrDistance < nearestSqrDistance)
            {
                nearestSqrDistance = sqrDistance;
                nearestId = i;
            }
        }
        return nearestId;
    }

    /// <summary>
    /// 進行中の移動・突進を止める。
    /// </summary>
    protected void AbortBossMovement()
    {
        // RectTransform の DOAnchorPos も同じ Transform が対象なので、まとめて止まる
        transform.DOKill();
    }

    /// <summary>
    /// ボスの定位置（制御点0〜2）のうち、今いる場所以外のどこかへ移動し、interval 秒待つ。
    /// </summary>
    protected async UniTask LoopMove(float duration, float interval)
    {
        CancellationToken token = GetPhaseToken();
        if (EnemyManager.Instance == null)
        {
            // Without an EnemyManager there are no points, so the call just waits the same total
            // time.
            await UniTask.Delay(TimeSpan.FromSeconds(duration + interval), cancellationToken: token);
            return;
        }

        int currentId = GetNearId();
        int targetId;
        do
        {
            // Integer Range gives 0, 1 or 2; the loop redraws until the result differs from the
            // nearest point, and when the nearest is the centre (4) the first draw is kept.
            targetId = UnityEngine.Random.Range(0, 3);
        }
        while (targetId == currentId);

        Vector3 target = EnemyManager.Instance.GetControlPointPos(targetId);
        target.z = transform.position.z;

        transform.DOKill();
        // Canceling the phase token kills the tween and ends the await with a cancellation.
        await transform.DOMove(target, duration).SetEase(Ease.InOutQuad).SetLink(gameObject)
            .ToUniTask(TweenCancelBehaviour.KillAndCancelAwait, token);

        await UniTask.Delay(TimeSpan.FromSeconds(interval), cancellationToken: token);
    }

    /// <summary>
    /// 画面中央（制御点4）へ移動する。
    /// </summary>
    protected async UniTask MoveToCenter(float duration)
    {
        CancellationToken token = GetPhaseToken();
        Vector3 target = GetCenterPosition();
        target.z = transform.position.z;

        transform.DOKill();
        await transform.DOMove(target, duration).SetEase(Ease.OutQuad).SetLink(gameObject)
            .ToUniTask(TweenCancelBehaviour.KillAndCancelAwait, token);
    }

    /// <summary>
    /// 溜め（震え）の後、溜め終わりのプレイヤーの位置へ一定の速度で突進する。
    /// </summary>
    /// <param name="chargeUpDuration">溜め時間(秒)</param>
    /// <param name="speed">突進速度(単位/秒)</param>
    protected async UniTask ChargeAtPlayer(float chargeUpDuration, float speed)
    {
        CancellationToken token = GetPhaseToken();
        GameObject player = PlayerAccess.GetGameObject();
        if (player == null) return;

        // 溜め：その場で震える
        transform.DOKill();
        Vector3 startPosition = transform.position;
        // The shake runs unawaited; the delay below times the charge-up.
        transform.DOShakePosition(chargeUpDuration, 0.3f, 20).SetLink(gameObject).ToUniTask(TweenCancelBehaviour.Kill, token).Forget();

        await UniTask.Delay(TimeSpan.FromSeconds(chargeUpDuration), cancellationToken: token);
        // The boss may have been destroyed, or the player gone, during the wait.
        if (this == null || player == null) return;
        transform.DOKill();
        // Restores the position the shake moved away from.
        transform.position = startPosition;

        // 溜め終わりのプレイヤーの位置へ突進する
        Vector3 targetPosition = player.transform.position;
        targetPosition.z = transform.position.z;
        // Constant speed: 6 units at speed 3 takes 2 seconds; speeds below 0.01 are treated as
        // 0.01.
        float moveTime = Vector3.Distance(transform.position, targetPosition) / Mathf.Max(0.01f, speed);
        await transform.DOMove(targetPosition, moveTime).SetEase(Ease.Linear).SetLink(gameObject)
            .ToUniTask(TweenCancelBehaviour.KillAndCancelAwait, token);
    }
    #endregion

    #region 攻撃
    /// <summary>
    /// 攻撃の組み合わせと各攻撃。使うボスが上書きする。
    /// </summary>
    protected virtual UniTask Shot() => UniTask.CompletedTask;
    protected virtual UniTask WildlyShot(float speed) => UniTask.CompletedTask;
    protected virtual UniTask SnipeShot() => UniTask.CompletedTask;
    protected virtual UniTask OriginalShot() => UniTask.CompletedTask;

    /// <summary>
    /// 狂化中の移動・ガトリング・狂化弾。使うボスが上書きする（狂化弾は標準では duration 秒待つだけ）。
    /// </summary>
    protected virtual UniTask LoopMoveBerserk(float duration = 0, float interval = .5f) => UniTask.CompletedTask;
    protected virtual UniTask BerserkGatling() => UniTask.CompletedTask;
    /// <summary>
    /// The default only waits, under the phase token, so the berserk loop keeps its timing for
    /// bosses that do not override it.
    /// </summary>
    protected virtual UniTask GenerateBerserkBullet(float duration) =>
        UniTask.Delay(TimeSpan.FromSeconds(duration), cancellationToken: GetPhaseToken());

    /// <summary>
    /// 警告演出。警告表示を出し、ボスを赤く点滅させる。
    /// </summary>
    protected async UniTask Warning()
    {
        // The lifetime token is used, so a phase change does not cut the warning short.
        CancellationToken token = lifeTimeCts.Token;
        GameObject warningObject = null;
        if (warningPrefab != null)
        {
            Transform parent = EnemyManager.Instance != null ? EnemyManager.Instance.GetBossCanvasTransform() : null;
            warningObject = parent != null ? Instantiate(warningPrefab, parent) : Instantiate(warningPrefab);
        }
        Debug.Log($"{name}: WARNING!");

        // 点滅後は元の色に戻す（透明度はその時点の値を保つ）
        Color baseColor = sp != null ? sp.color : Color.white;
        try
        {
            float interval = 0.25f;
            int blinkCount = Mathf.Max(1, Mathf.RoundToInt(warningDuration / (interval * 2f)));
            for (int i = 0; i < blinkCount; i++)
            {
                // Only RGB changes; alpha is kept as it is at each step.
                if (sp != null) sp.color = new Color(1f, 0.3f, 0.3f, sp.color.a);
                await UniTask.Delay(TimeSpan.FromSeconds(interval), cancellationToken: token);
                if (sp != null) sp.color = new Color(baseColor.r, baseColor.g, baseColor.b, sp.color.a);
                await UniTask.Delay(TimeSpan.FromSeconds(interval), cancellationToken: token);
            }
        }
        finally
        {
            // Runs on cancellation too, restoring the colour and removing the warning display.
            if (sp != null) sp.color = new Color(baseColor.r, baseColor.g, baseColor.b, sp.color.a);
            if (warningObject != null) Destroy(warningObject);
        }
    }
    #endregion
}
