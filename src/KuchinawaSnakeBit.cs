/*
 * Drives one orbiting bit: it grows and fades in, then keeps a lock-on target taken from the
 * player, turns toward it and shows a cursor on it, until it fires once or switches to konburst
 * mode. The manager calls InitializeOrbital, which resets state and starts the spawn tween; that
 * tween's completion sets the ready flag that Update checks. From then on Update refreshes the
 * target at a fixed interval and sets the facing, while LateUpdate moves the cursor. BeginKonburst
 * hands control to a coroutine that waits for LateUpdate to bring the bit onto its orbit, holds a
 * spawned effect for a set time, and then consumes the bit. Consume and OnDestroy remove the bit
 * from the manager, and a flag pair makes the konburst finish report reach the manager at most
 * once.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The order value 100 runs Update and LateUpdate after scripts at the default order 0, so the
/// player transform read here already has this frame's changes from those scripts.
/// </summary>
[DefaultExecutionOrder(100)]
public class KuchinawaSnakeBit : MonoBehaviour
{
    /// <summary>
    /// Limits target searches to one per 0.05 s, about 20 per second, while facing still updates
    /// every frame from the cached target.
    /// </summary>
    private const float LockOnRefreshIntervalSeconds = 0.05f;

    [Header("出現アニメ")]
    [SerializeField]
    [Tooltip("出現時のスケール・フェードアニメーション時間（秒）")]
    private float spawnScaleDuration = 1f;
    [SerializeField]
    [Tooltip("出現開始時のスケール倍率（通常スケールに対する倍率）")]
    private float spawnStartScaleMultiplier = 5f;
    [SerializeField]
    [Tooltip("出現完了時のスプライトアルファ")]
    private float spawnEndAlpha = 1f;

    [Header("ロックオンカーソル")]
    [SerializeField]
    [Tooltip("ロックオンカーソルのスケールアニメ時間（秒）")]
    private float lockOnCursorScaleDuration = 1f;
    [SerializeField]
    [Tooltip("ロックオンカーソルアニメ開始スケール")]
    private float lockOnCursorStartScale = 20f;
    [SerializeField]
    [Tooltip("ロックオンカーソルアニメ終了スケール")]
    private float lockOnCursorEndScale = 0.5f;
    [SerializeField]
    [Tooltip("ロックオンカーソルアニメ終了アルファ")]
    private float lockOnCursorEndAlpha = 1f;
    [SerializeField]
    [Tooltip("発射座標用の子オブジェクト")]
    private Transform launchPoint;
    [SerializeField]
    [Tooltip("ロックオンカーソル表示用 SpriteRenderer（敵位置に追従）")]
    private SpriteRenderer lockOnCursorRenderer;
    /// <summary>
    /// Defaults to 0, so the cursor fades in from fully transparent to lockOnCursorEndAlpha.
    /// </summary>
    [SerializeField]
    [Tooltip("ロックオンカーソルアニメ開始アルファ")]
    private float lockOnCursorStartAlpha;

    private KuchinawaSnakeBitManager manager;
    private SpriteRenderer spriteRenderer;
    private Vector3 defaultScale;
    /// <summary>
    /// This class only stores and exposes the value; the manager sets it and reads it.
    /// </summary>
    private float phaseOffsetDegrees;
    /// <summary>
    /// Set once by RegisterFiredBullet. It stops lock-on updates and is required before
    /// ConsumeOnBulletDestroyed will act.
    /// </summary>
    private bool hasFiredFullCharge;
    private bool isKonburstActive;
    private bool isReadyForFullChargeFire;
    /// <summary>
    /// Makes sure Consume unregisters the bit and destroys the object only once.
    /// </summary>
    private bool isConsumed;
    private Tween spawnScaleTween;
    private Tween lockOnCursorScaleTween;
    private Transform lockOnCursorTransform;
    /// <summary>
    /// The target the cursor animation last played for, so the animation restarts only when the
    /// target changes.
    /// </summary>
    private Transform displayedLockTargetTransform;
    private Coroutine konburstCoroutine;
    private Transform konburstPlayer;
    private bool konburstFlipY;
    /// <summary>
    /// Together with konburstMoveDuration, this decides IsKonburstOrbitReady. It counts time, not
    /// distance.
    /// </summary>
    private float konburstMoveElapsed;
    private float konburstMoveDuration;
    private KuchinawaLockTarget lockTarget;

    /// <summary>
    /// The pair below sends OnSnakeKonburstFinished only after a registration, and at most once for
    /// each instance.
    /// </summary>
    private bool konburstFinishReported;
    private bool hasKonburstRegistration;
    private GameObject activeKonburstObject;

    /// <summary>
    /// Reset to 0 in InitializeOrbital, so the first Update after the spawn refreshes the target at
    /// once.
    /// </summary>
    private float nextLockOnRefreshTime;

    /// <summary>
    /// Falls back to the bit's own transform when no LaunchPoint child is assigned or found.
    /// </summary>
    public Transform LaunchTransform => launchPoint != null ? launchPoint : transform;
    public Vector3 LaunchPosition => LaunchTransform.position;
    public Quaternion LaunchRotation => LaunchTransform.rotation;
    public bool HasFiredFullCharge => hasFiredFullCharge;
    public bool IsKonburstActive => isKonburstActive;

    /// <summary>軌道へ移動完了済みのコンバーストか</summary>
    public bool IsKonburstOrbitReady => isKonburstActive && konburstMoveElapsed >= konburstMoveDuration;
    public bool IsReadyForFullChargeFire => isReadyForFullChargeFire;
    public float PhaseOffsetDegrees => phaseOffsetDegrees;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        // When no cursor is assigned, a child named "LockOnCursor" is used. The cursor stays
        // hidden until a valid target appears.
        if (lockOnCursorRenderer == null)
        {
            Transform cursorTransform = transform.Find("LockOnCursor");
            if (cursorTransform != null)
            {
                lockOnCursorRenderer = cursorTransform.GetComponent<SpriteRenderer>();
            }
        }

        if (lockOnCursorRenderer != null)
        {
            lockOnCursorTransform = lockOnCursorRenderer.transform;
        }

        SetLockOnCursorVisible(false);
    }

    public void InitializeOrbital(KuchinawaSnakeBitManager owner, float phaseOffset)
    {
        manager = owner;
        phaseOffsetDegrees = phaseOffset;
        // Clears any earlier target so a reused bit never aims at a stale position.
        lockTarget.Clear();

        if (launchPoint == null)
        {
            launchPoint = transform.Find("LaunchPoint");
        }

        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        // Call this while the transform is at its normal scale, because this value becomes the end
        // scale of the spawn tween.
        defaultScale = transform.localScale;
        isReadyForFullChargeFire = false;
        nextLockOnRefreshTime = 0f;
        SetLockOnCursorVisible(false);
        PlaySpawnScaleAnimation();
    }

    public void SetPhaseOffset(float degrees)
    {
        phaseOffsetDegrees = degrees;
    }

    public bool TryGetLockAimPosition(out Vector3 aimPosition)
    {
        if (KuchinawaTargetFinder.IsLockTargetValid(lockTarget))
        {
            aimPosition = lockTarget.AimPosition;
            return true;
        }

        aimPosition = default;
        return false;
    }

    private void RefreshLockTargetFromPlayer()
    {
        // Each refresh replaces the target with the one farthest from the player, or clears it
        // when none is found.
        if (KuchinawaTargetFinder.TryFindFarthestLockTargetFromPlayer(out KuchinawaLockTarget target))
        {
            lockTarget = target;
            return;
        }

        lockTarget.Clear();
    }

    private void PlaySpawnScaleAnimation()
    {
        spawnScaleTween?.Kill();
        // Scale and alpha start from their entry values, and Join makes both tweens run in
        // parallel over the same duration.
        transform.localScale = defaultScale * spawnStartScaleMultiplier;

        if (spriteRenderer != null)
        {
            Color color = spriteRenderer.color;
            color.a = 0f;
            spriteRenderer.color = color;
        }

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlaySFX(SfxCategory.Kuchinawa, SFXName.se_kuchinawa_snake_bit_ready);
        }

        Sequence sequence = DOTween.Sequence();
        sequence.Join(transform.DOScale(defaultScale, spawnScaleDuration)
            .SetEase(Ease.OutCubic));

        if (spriteRenderer != null)
        {
            sequence.Join(spriteRenderer.DOFade(spawnEndAlpha, spawnScaleDuration)
                .SetEase(Ease.Linear));
        }

        // Readiness is granted only here. An immediate lock-on and facing update avoid waiting for
        // the next refresh.
        sequence.OnComplete(() =>
        {
            isReadyForFullChargeFire = true;
            RefreshLockOn();
            UpdateFacing();
        });

        spawnScaleTween = sequence;
    }

    private void Update()
    {
        // Lock-on is skipped while in konburst, after firing, and before the spawn tween has
        // finished.
        if (isKonburstActive || hasFiredFullCharge || !isReadyForFullChargeFire)
        {
            return;
        }

        if (Time.time >= nextLockOnRefreshTime)
        {
            nextLockOnRefreshTime = Time.time + LockOnRefreshIntervalSeconds;
            RefreshLockOn();
        }

        UpdateFacing();
    }

    private void LateUpdate()
    {
        // In konburst the bit drifts toward its orbit until the time runs out, then only copies
        // the player's rotation. Otherwise the cursor follows the target.
        if (isKonburstActive)
        {
            if (!IsKonburstOrbitReady)
            {
                UpdateKonburstMoveToOrbit();
            }

            UpdateKonburstRotation();
            return;
        }

        UpdateLockOnCursorPosition();
    }

    public void BeginKonburst(
        Transform player,
        bool flipY,
        float duration,
        GameObject konburstPrefab,
        float moveDuration,
        System.Action onFinished)
    {
        // A second call during an active konburst, or a null prefab, is ignored.
        if (isKonburstActive || konburstPrefab == null)
        {
            return;
        }

        // The registration flag is set before the coroutine starts so that any later teardown path
        // reports the finish.
        manager?.RegisterKonburstSnake(this);
        hasKonburstRegistration = true;
        konburstCoroutine = StartCoroutine(
            KonburstRoutine(player, flipY, duration, konburstPrefab, moveDuration, onFinished));
    }

    private void UpdateKonburstMoveToOrbit()
    {
        if (konburstPlayer == null || manager == null)
        {
            return;
        }

        konburstMoveElapsed += Time.deltaTime;
        // The orbit position is fetched again each frame because the orbit can move while the bit
        // approaches.
        Vector3 targetPosition = manager.GetOrbitWorldPosition(this);
        // Exponential smoothing with a time constant of 0.35 × moveDuration. With a duration of 1
        // and a frame of 1/60 s, moveT ≈ 0.047. After 1 s about 5.7% of the gap remains. Max
        // avoids dividing by zero when the duration is 0.
        float moveT = 1f - Mathf.Exp(-Time.deltaTime / Mathf.Max(0.001f, konburstMoveDuration * 0.35f));
        transform.position = Vector3.Lerp(transform.position, targetPosition, moveT);
    }

    private void UpdateKonburstRotation()
    {
        if (konburstPlayer == null)
        {
            return;
        }

        // When flipY is false, the player's rotation is turned a further 180° about Z.
        transform.rotation = konburstFlipY
            ? konburstPlayer.rotation
            : konburstPlayer.rotation * Quaternion.Euler(0f, 0f, 180f);
    }

    private IEnumerator KonburstRoutine(
        Transform player,
        bool flipY,
        float duration,
        GameObject konburstPrefab,
        float moveDuration,
        System.Action onFinished)
    {
        // Setting the active flag first stops Update's lock-on. The spawn sequence is killed
        // without completing, so its OnComplete never marks the bit ready.
        isKonburstActive = true;
        konburstPlayer = player;
        konburstFlipY = flipY;
        konburstMoveElapsed = 0f;
        konburstMoveDuration = moveDuration;
        SetLockOnCursorVisible(false);
        transform.DOKill(false);
        spawnScaleTween?.Kill();

        // 自機の軌道位置へ移動してからコンバーストを生成する
        while (!IsKonburstOrbitReady)
        {
            // LateUpdate does the movement. This loop only waits one frame at a time until the
            // move time has passed.
            yield return null;
        }

        // The bit's rotation is set before the effect spawns, so both match on the spawn frame.
        UpdateKonburstRotation();
        Quaternion bulletRotation = flipY
            ? player.rotation
            : player.rotation * Quaternion.Euler(0f, 0f, 180f);
        activeKonburstObject = Object.Instantiate(
            konburstPrefab,
            transform.position,
            bulletRotation);
        // Parenting with world pose kept makes the effect follow the bit and be destroyed with it.
        activeKonburstObject.transform.SetParent(transform, true);
        KonburstKuchinawaBullet konburstBullet =
            activeKonburstObject.GetComponent<KonburstKuchinawaBullet>();
        if (konburstBullet != null)
        {
            konburstBullet.SetAsSnakeBitAuxiliary(true);
        }

        // WaitForSeconds uses scaled time, so a pause or slow-motion stretches the konburst.
        yield return new WaitForSeconds(duration);

        if (activeKonburstObject != null)
        {
            Destroy(activeKonburstObject);
            activeKonburstObject = null;
        }

        // The finish is reported before Consume destroys the object, so the later call from
        // OnDestroy does nothing.
        konburstPlayer = null;
        ReleaseKonburstRegistrationIfNeeded();
        Consume();
    }

    /// <summary>
    /// Stops the coroutine so it cannot call Consume later, removes the effect and reports the
    /// finish. It does not unregister the bit or destroy it.
    /// </summary>
    internal void PrepareForForcedDestroy()
    {
        if (konburstCoroutine != null)
        {
            StopCoroutine(konburstCoroutine);
            konburstCoroutine = null;
        }

        if (activeKonburstObject != null)
        {
            Destroy(activeKonburstObject);
            activeKonburstObject = null;
        }

        isKonburstActive = false;
        konburstPlayer = null;
        ReleaseKonburstRegistrationIfNeeded();
    }

    private void ReleaseKonburstRegistrationIfNeeded()
    {
        // The check passes only when a konburst was registered and its finish has not been
        // reported yet.
        if (!hasKonburstRegistration || konburstFinishReported)
        {
            return;
        }

        konburstFinishReported = true;
        manager?.OnSnakeKonburstFinished();
    }

    private void RefreshLockOn()
    {
        RefreshLockTargetFromPlayer();
        SetLockOnCursorVisible(KuchinawaTargetFinder.IsLockTargetValid(lockTarget));
    }

    private void UpdateFacing()
    {
        Vector3 aimDirection = ResolveAimDirection();
        // A zero direction, such as an aim point on the bit itself, keeps the previous rotation.
        if (aimDirection.sqrMagnitude < 0.0001f)
        {
            return;
        }

        // The angle is measured from up around Z. Aiming at (1,0,0) gives -90°, which turns the
        // sprite's up toward the right.
        float angle = Vector3.SignedAngle(Vector3.up, aimDirection, Vector3.forward);
        transform.rotation = Quaternion.Euler(0f, 0f, angle);
    }

    private Vector3 ResolveAimDirection()
    {
        // Order of preference: the locked target, then the player's normal shot direction, then up
        // during play. Down is used on the title screen or when no GameManager exists.
        if (TryGetLockAimPosition(out Vector3 lockedAimPosition))
        {
            return (lockedAimPosition - transform.position).normalized;
        }

        if (PlayerAccess.GetShotManager() != null)
        {
            return KuchinawaTargetFinder.GetPlayerNormalShotDirection(PlayerAccess.GetShotManager());
        }

        if (GameManager.Instance != null && GameManager.Instance.GetGameState() != GameState.TitleScreen)
        {
            return Vector3.up;
        }
        else
        {
            return Vector3.down;
        }
    }

    private void UpdateLockOnCursorPosition()
    {
        if (lockOnCursorRenderer == null)
        {
            return;
        }

        if (!KuchinawaTargetFinder.IsLockTargetValid(lockTarget))
        {
            SetLockOnCursorVisible(false);
            return;
        }

        // The cursor is a child, so its world position is set every LateUpdate. Identity rotation
        // cancels the bit's own rotation.
        lockOnCursorRenderer.transform.position = lockTarget.AimPosition;
        lockOnCursorRenderer.transform.rotation = Quaternion.identity;
    }

    private void SetLockOnCursorVisible(bool visible)
    {
        if (lockOnCursorRenderer == null)
        {
            return;
        }

        // Hiding kills the animation and forgets the shown target, so showing the same target
        // again replays the animation.
        if (!visible)
        {
            lockOnCursorScaleTween?.Kill();
            lockOnCursorRenderer.enabled = false;
            displayedLockTargetTransform = null;
            return;
        }

        lockOnCursorRenderer.enabled = true;
        Transform targetTransform = lockTarget.Transform;
        if (targetTransform != displayedLockTargetTransform)
        {
            displayedLockTargetTransform = targetTransform;
            PlayLockOnCursorScaleAnimation();
        }
    }

    private void PlayLockOnCursorScaleAnimation()
    {
        if (lockOnCursorTransform == null)
        {
            return;
        }

        lockOnCursorScaleTween?.Kill();
        lockOnCursorTransform.localScale = Vector3.one * lockOnCursorStartScale;

        if (lockOnCursorRenderer != null)
        {
            Color color = lockOnCursorRenderer.color;
            color.a = lockOnCursorStartAlpha;
            lockOnCursorRenderer.color = color;
        }

        Sequence sequence = DOTween.Sequence();
        // DOScale with a float scales all three axes to the same value.
        sequence.Join(lockOnCursorTransform.DOScale(lockOnCursorEndScale, lockOnCursorScaleDuration)
            .SetEase(Ease.OutQuad));

        if (lockOnCursorRenderer != null)
        {
            sequence.Join(lockOnCursorRenderer.DOFade(lockOnCursorEndAlpha, lockOnCursorScaleDuration)
                .SetEase(Ease.Linear));
        }

        lockOnCursorScaleTween = sequence;
    }

    public void RegisterFiredBullet(
        GameObject bullet,
        Transform followTarget,
        Quaternion worldRotation,
        Vector3 lockedAimPosition,
        bool hasLockedAim)
    {
        // The bit counts as fired even when the bullet is null.
        hasFiredFullCharge = true;
        SetLockOnCursorVisible(false);

        if (bullet == null)
        {
            return;
        }

        // The link receives this bit along with the aim data, and it is added to the bullet when
        // the bullet lacks one.
        KuchinawaSnakeBitBulletLink link = bullet.GetComponent<KuchinawaSnakeBitBulletLink>();
        if (link == null)
        {
            link = bullet.AddComponent<KuchinawaSnakeBitBulletLink>();
        }

        link.Initialize(this, followTarget, worldRotation, lockedAimPosition, hasLockedAim);
    }

    public void ConsumeOnBulletDestroyed()
    {
        // This has an effect only after firing, and only once.
        if (!hasFiredFullCharge || isConsumed)
        {
            return;
        }

        Consume();
    }

    public void Consume()
    {
        if (isConsumed)
        {
            return;
        }

        isConsumed = true;
        SetLockOnCursorVisible(false);
        // The bit unregisters now. Destroy takes effect at the end of the frame, and OnDestroy
        // then unregisters again.
        manager?.Unregister(this);
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Teardown stops the coroutine, reports any pending konburst finish, and kills every tween
        // on this object, its cursor and the cursor renderer, so none of them runs against
        // destroyed objects.
        if (konburstCoroutine != null)
        {
            StopCoroutine(konburstCoroutine);
            konburstCoroutine = null;
        }

        ReleaseKonburstRegistrationIfNeeded();

        spawnScaleTween?.Kill();
        lockOnCursorScaleTween?.Kill();
        transform.DOKill(false);
        if (lockOnCursorTransform != null)
        {
            lockOnCursorTransform.DOKill(false);
        }

        if (lockOnCursorRenderer != null)
        {
            lockOnCursorRenderer.DOKill(false);
        }

        manager?.Unregister(this);
    }
}
