/*
 * Player health, shield and heart display, and the host for PlayerHealthLogic hit handling,
 * GraceBombController and the bubble trap. Start reads max health, current health and the shield
 * flag from the runtime state, binds the helpers and builds the hearts. Each health change is
 * written back through PlayerInfoStateSync before the hearts are redrawn. Surviving a hit or
 * losing the shield starts a timed, blinking invincibility, while a fatal hit locks input and
 * movement and awaits GameManager's continue screen, restoring full health and control only if the
 * player continues.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// 自機の体力と盾（ファサード）。被弾判定（PlayerHealthLogic）と喰らいボム（GraceBombController）のホスト。
/// 値は Start で PlayerRuntimeState から受け取る。
/// </summary>
[DisallowMultipleComponent]
public class PlayerHealth : MonoBehaviour, PlayerHealthLogic.IPlayerHealthCombatHost, GraceBombController.IGraceBombHost
{
    [SerializeField] private PlayerHealthLogic healthLogic;
    [SerializeField] private GraceBombController graceBombController;
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private BubbleTrapController bubbleTrapController;

    [Header("泡")]
    [SerializeField] private GameObject struggleIcon;

    [Header("ハート UI")]
    [SerializeField] private GameObject heartPrefab;
    [Tooltip("PlayerHealthHeartType の順に並べる")]
    [SerializeField] private Sprite[] heartSprites;

    [Header("死亡演出")]
    [SerializeField] private GameObject deathEffectPrefab;

    private readonly List<Image> heartImages = new List<Image>();
    private PlayerSceneBindings sceneBindings;
    private PlayerInputHandler inputHandler;
    private PlayerConfig config;
    /// <summary>
    /// In health units, where one full heart shows 2.
    /// </summary>
    private int currentHealth;
    private int maxHealth;
    /// <summary>
    /// Set by blinking invincibility and by death, and from outside through SetSuperMode.
    /// </summary>
    private bool isSuperMode;
    /// <summary>
    /// The running blink routine, kept so a new hit restarts it and SetSuperMode(false) can stop
    /// it.
    /// </summary>
    private Coroutine invincibilityCoroutine;

    public bool IsHealthInitialized { get; private set; }

    public bool IsDeath { get; private set; }

    public bool IsTakingLaserDamage { get; set; }

    public bool IsShielded { get; set; }

    public GraceBombController GraceBomb => graceBombController;

    public void ApplySceneBindings(PlayerSceneBindings bindings)
    {
        sceneBindings = bindings;
    }

    void Start()
    {
        PlayerRoot root = PlayerAccess.GetRoot();
        config = root != null ? root.Config : null;
        inputHandler = root != null ? root.InputHandler : GetComponent<PlayerInputHandler>();

        // State is read before the helpers are bound and the hearts built, because both use these
        // values.
        ReadStateFromRuntime();
        IsHealthInitialized = true;

        healthLogic?.Bind(this, transform);
        // Without config, the fallbacks are a 0.15-second window and a time scale of 0.1.
        graceBombController?.Bind(this, inputHandler != null ? inputHandler.GetBombAction() : null,
            config != null ? config.GraceBombTimeWindow : 0.15f, config != null ? config.GraceBombTimeScale : 0.1f);

        if (bubbleTrapController != null)
        {
            // Struggle input is the move action wrapped in a reference; without an input handler
            // it is null.
            bubbleTrapController.Bind(struggleIcon, config != null ? config.RequiredStruggleCount : 10,
                config != null ? config.BubbleImmunityDuration : 2f,
                inputHandler != null ? InputActionReference.Create(inputHandler.GetMoveAction()) : null, spriteRenderer);
            bubbleTrapController.Initialize();
        }

        BuildHearts();
        UpdateHeartUI();
    }

    /// <summary>
    /// 実行時状態から体力・盾を読み直して表示し直す（テストモード開始時など）
    /// </summary>
    public void ReapplyStateFromRuntime()
    {
        ReadStateFromRuntime();
        // Clears death so a restart revives the player; hearts are rebuilt because max health may
        // have changed.
        IsDeath = false;
        BuildHearts();
        UpdateHeartUI();
    }

    private void ReadStateFromRuntime()
    {
        PlayerRuntimeState state = PlayerAccess.GetRuntimeState();
        maxHealth = PlayerInfoStateSync.GetMaxHealth(state);
        currentHealth = PlayerInfoStateSync.GetCurrentHealth(state);
        IsShielded = PlayerInfoStateSync.GetIsShielded(state);
    }

    public int GetCurrentHealth()
    {
        return currentHealth;
    }

    public int GetCurrentMaxHealth()
    {
        return maxHealth;
    }

    public bool GetIsShielded()
    {
        return IsShielded;
    }

    public bool GetSuperMode()
    {
        // デバッグ機能の「プレイヤー無敵」中は被弾しない
        return isSuperMode || (DebugSettings.IsDebugActive && DebugSettings.IsPlayerImmortal);
    }

    /// <summary>
    /// 無敵の切り替え。解除したときは点滅も止める
    /// </summary>
    public void SetSuperMode(bool flag)
    {
        isSuperMode = flag;
        // Only switching it off stops the blink and shows the sprite; switching it on does not
        // start blinking.
        if (!flag && invincibilityCoroutine != null)
        {
            StopCoroutine(invincibilityCoroutine);
            invincibilityCoroutine = null;
            if (spriteRenderer != null)
            {
                spriteRenderer.enabled = true;
            }
        }
    }

    /// <summary>
    /// 無敵時間を点滅させながら数え、終わったら無敵を解除する
    /// </summary>
    private void StartInvincibility()
    {
        isSuperMode = true;
        // A repeated hit restarts the timer instead of stacking blink routines.
        if (invincibilityCoroutine != null)
        {
            StopCoroutine(invincibilityCoroutine);
        }

        invincibilityCoroutine = StartCoroutine(InvincibilityBlink());
    }

    public void ApplyDamage(int value)
    {
        // Clamped at 0, so 1 HP taking 2 damage leaves 0, never a negative value.
        currentHealth = Mathf.Max(currentHealth - value, 0);
        PlayerInfoStateSync.SetCurrentHealth(PlayerAccess.GetRuntimeState(), currentHealth, maxHealth);
        Debug.Log($"被弾！ {value}ダメージ（残りHP {currentHealth}/{maxHealth}）");
        UpdateHeartUI();
    }

    /// <summary>
    /// The damage value is not used; any survived hit gives the same invincibility.
    /// </summary>
    public void OnDamageSurvived(int damageValue)
    {
        StartInvincibility();
    }

    public void OnShieldBroken()
    {
        PlayerInfoStateSync.SetIsShielded(PlayerAccess.GetRuntimeState(), false);
        Debug.Log("盾が割れた！");
        UpdateHeartUI();
        StartInvincibility();
    }

    public void BeginDeathFromDamage()
    {
        // Invincibility is set directly, without blinking, so the dead player takes no further
        // hits.
        IsDeath = true;
        isSuperMode = true;
        Debug.Log("自機死亡");
        inputHandler?.SetShotInputEnabled(false);
        inputHandler?.SetBombInputEnabled(false);
        // 死亡中の離しは届かないので、溜め（集中チャージの移動ロック）はここで解く
        PlayerAccess.GetShotManager()?.CancelConvertCharge();
        PlayerAccess.GetMovement()?.SetControllable(false);
        if (deathEffectPrefab != null)
        {
            Instantiate(deathEffectPrefab, transform.position, Quaternion.identity);
        }

        // Runs without being awaited and is tied to this object's lifetime; destroying the object
        // cancels the sequence.
        DeathSequenceAsync(this.GetCancellationTokenOnDestroy()).Forget();
    }

    /// <summary>
    /// 死亡演出のあとコンティニュー画面を出し、コンティニューなら体力を戻して復帰する
    /// </summary>
    private async UniTaskVoid DeathSequenceAsync(CancellationToken ct)
    {
        PlayerMovement movement = PlayerAccess.GetMovement();
        if (movement != null && movement.AnimatorView != null)
        {
            await movement.AnimatorView.PlayDeathAnimationSequence(ct);
        }

        // Without a GameManager, or after giving up, the player stays dead.
        if (GameManager.Instance == null || !await GameManager.Instance.ShowContinueAsync(transform, ct))
        {
            return;
        }

        IsDeath = false;
        // Health is restored before input comes back; with max 6 and 0 left, this heals by 6.
        HealToMax();
        inputHandler?.SetShotInputEnabled(true);
        inputHandler?.SetBombInputEnabled(true);
        movement?.SetControllable(true);
        // The revived player gets a fresh invincibility period.
        StartInvincibility();
    }

    public bool ShouldBlockGraceBomb()
    {
        // Grace bombs are refused while dead or invincible.
        return IsDeath || isSuperMode;
    }

    public int GetBulletPower(Collider2D collision)
    {
        return healthLogic != null ? healthLogic.GetBulletPower(collision) : 0;
    }

    public void OnGraceBombFailed(int power, Collider2D collision, GameObject collisionObject)
    {
        healthLogic?.ProcessGraceBombFailure(power, collision, collisionObject);
    }

    public bool IsTrapped()
    {
        return bubbleTrapController != null && bubbleTrapController.IsTrappedInBubble;
    }

    public bool IsImmuneToBubbleTrap()
    {
        return bubbleTrapController != null && bubbleTrapController.IsImmuneToBubbleTrap;
    }

    /// <summary>
    /// 泡に捕まる・解放される。捕まっている間は移動できず、左右の連打で脱出する
    /// </summary>
    public void SetTrappedState(bool isTrapped, SimpleBubbleBullet bubble)
    {
        if (bubbleTrapController == null)
        {
            return;
        }

        bubbleTrapController.SetTrappedState(isTrapped, bubble);
        PlayerAccess.GetMovement()?.SetControllable(!isTrapped);
        if (isTrapped)
        {
            bubbleTrapController.EnableStruggleInput();
        }
        else
        {
            bubbleTrapController.DisableStruggleInput();
        }
    }

    /// <summary>体力を回復する（最大値まで）</summary>
    public void Heal(int value)
    {
        // Capped at the maximum, so 5 of 6 healed by 3 gives 6.
        currentHealth = Mathf.Min(currentHealth + value, maxHealth);
        PlayerInfoStateSync.SetCurrentHealth(PlayerAccess.GetRuntimeState(), currentHealth, maxHealth);
        Debug.Log($"体力が{value}回復した！（HP {currentHealth}/{maxHealth}）");
        UpdateHeartUI();
    }

    public void HealToMax()
    {
        Heal(maxHealth - currentHealth);
    }

    /// <summary>最大体力を上げる（上限は PlayerConfig.HealthLimit）</summary>
    public void IncreaseHP(int value)
    {
        // Without config, the limit equals the requested total, so the increase is never capped.
        int limit = config != null ? config.HealthLimit : maxHealth + value;
        maxHealth = Mathf.Min(maxHealth + value, limit);
        // Only the maximum rises and current health is kept, so 4/6 becomes 4/8 after +2.
        PlayerInfoStateSync.SetCurrentHealth(PlayerAccess.GetRuntimeState(), currentHealth, maxHealth);
        BuildHearts();
        UpdateHeartUI();
    }

    private IEnumerator InvincibilityBlink()
    {
        float duration = config != null ? config.InvincibilityDuration : 2f;
        int blinkCount = config != null ? config.InvincibilityBlinkCount : 10;
        // Two toggles per blink: 2 seconds and 10 blinks give 20 toggles, 0.1 seconds apart.
        float interval = duration / (blinkCount * 2);
        for (int i = 0; i < blinkCount * 2; i++)
        {
            if (spriteRenderer != null)
            {
                spriteRenderer.enabled = !spriteRenderer.enabled;
            }

            // WaitForSeconds uses scaled time, so the blink stops while the game is paused.
            yield return new WaitForSeconds(interval);
        }

        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = true;
        }

        isSuperMode = false;
        invincibilityCoroutine = null;
    }

    /// <summary>
    /// ハートは1つで体力2。最大体力の半分の数と盾の枠1つを作る
    /// </summary>
    private void BuildHearts()
    {
        Transform root = sceneBindings != null && sceneBindings.HeartRoot != null ? sceneBindings.HeartRoot.transform : null;
        if (heartPrefab == null || root == null)
        {
            return;
        }

        foreach (Image image in heartImages)
        {
            // Old hearts are destroyed so rebuilding after a maximum change does not add
            // duplicates.
            Destroy(image.gameObject);
        }
        heartImages.Clear();

        // Odd maxima round up: max 5 gives 3 hearts plus the shield slot, 4 slots in all.
        int slotCount = (maxHealth + 1) / 2 + 1;
        for (int i = 0; i < slotCount; i++)
        {
            GameObject heart = Instantiate(heartPrefab, root);
            // The last slot is always the shield.
            heart.name = i < slotCount - 1 ? $"Heart{i + 1}" : "Shield";
            heartImages.Add(heart.GetComponent<Image>());
        }
    }

    private void UpdateHeartUI()
    {
        // Needs a sprite for every PlayerHealthHeartType below Max; otherwise the display is left
        // as it is.
        if (heartImages.Count == 0 || heartSprites == null || heartSprites.Length < (int)PlayerHealthHeartType.Max)
        {
            return;
        }

        // Leaves out the shield slot at the end.
        int heartCount = heartImages.Count - 1;
        for (int i = 0; i < heartCount; i++)
        {
            // HP left for slot i: with 3 HP, slot 0 has 3 and is full, slot 1 has 1 and is half,
            // and slot 2 has -1 and is hidden.
            int hpInSlot = currentHealth - i * 2;
            heartImages[i].gameObject.SetActive(hpInSlot > 0);
            if (hpInSlot > 0)
            {
                heartImages[i].sprite = heartSprites[(int)(hpInSlot >= 2 ? PlayerHealthHeartType.Full : PlayerHealthHeartType.Half)];
            }
        }

        // The shield slot always stays visible and only swaps between full and empty.
        heartImages[heartCount].sprite = heartSprites[(int)(IsShielded ? PlayerHealthHeartType.ShieldFull : PlayerHealthHeartType.ShieldNone)];
    }
}
