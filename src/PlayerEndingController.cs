/*
 * Controls the player during the ending credits. It walks in to basePositionX, jumps on the "Shot"
 * action with height set by how long the button is held, and while grounded is pulled back toward
 * basePositionX each physics step. "ConvertShot" toggles a manual invincible state that ignores
 * Player–Credit layer collisions globally and blinks the sprite. OnOutOfBounds drops the player
 * from the top of the UI camera view and waits until ground is detected. currentState gates input
 * in Update and homing in FixedUpdate, and scripted moves clear canReturnToHome while they run.
 * EndingManager calls DisablePlayerInput and ExitScene at the end of the credits.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using DG.Tweening;
using Cysharp.Threading.Tasks;

/// <summary>
/// プレイヤーの操作・挙動制御クラス
/// </summary>
public class PlayerEndingController : MonoBehaviour
{
    #region インスペクタ設定
    // --- ジャンプ設定 ---
    [Header("ジャンプ設定")]
    [SerializeField, Range(10f, 30f)] private float jumpPower = 20f;
    /// <summary>
    /// The ground probe checks groundLayer plus the "Credit" layer, so credit text counts as
    /// ground.
    /// </summary>
    [SerializeField] private float groundCheckRadius = 0.2f;
    /// <summary>
    /// While the button is held and the player is rising, this budget counts down and no extra
    /// gravity is added, so holding for up to 0.4 s gives a higher jump.
    /// </summary>
    [SerializeField, CustomLabel("最大ジャンプ時間"), Tooltip("ジャンプボタンを押し続けられる最大時間（秒）"), Range(0.1f, 1f)]
    private float maxJumpTime = 0.4f;

    /// <summary>
    /// Once the button is released while rising, extra gravity of (value − 1) times
    /// Physics2D.gravity is added, about 5× gravity in total at gravity scale 1.
    /// </summary>
    [SerializeField, CustomLabel("ジャンプボタンを離した時の重力倍率"), Range(1f, 10f)]
    private float lowJumpMultiplier = 5f;

    /// <summary>
    /// Applied while falling on top of the Rigidbody2D's own gravity. If gravity.y is −9.81,
    /// velocity drops by about 1.44 per frame at 60 fps.
    /// </summary>
    [SerializeField, CustomLabel("落下中の重力倍率"), Range(1f, 10f)]
    private float fallMultiplier = 9.8f;

    [SerializeField, Tooltip("ジャンプ中に表示する固定スプライト")] private Sprite jumpSprite;
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private Transform groundCheck;

    // --- 無敵演出設定 ---
    [Header("無敵演出設定")]
    [SerializeField, Tooltip("無敵時に適用するマテリアル（加算合成など）")] private Material invincibleMaterial;
    [SerializeField, Range(0.5f, 5f), Tooltip("無敵時のアルファ値点滅速度")] private float invincibleBlinkSpeed = 2f;

    // --- 復帰設定 ---
    [Header("復帰設定")]
    [SerializeField,CustomLabel("プレイヤーが戻ろうとするX座標")] private float basePositionX = 0.5f;
    /// <summary>
    /// Upper bound on the horizontal speed that FixedUpdate uses to pull the player back to
    /// basePositionX.
    /// </summary>
    [SerializeField,CustomLabel("定位置に戻る速度")] private float returnSpeed = 2.625f;
    #endregion
    #region 内部変数・プロパティ
    public float BasePositionX => basePositionX;
    private Vector3 respawnPosition;
    private RectTransform creditContainer;
    private Camera uiCamera;
    private Rigidbody2D rb;
    private Animator animator;
    private SpriteRenderer spriteRenderer;
    private PlayerInput playerInput;
    private InputAction jumpAction;
    private InputAction convertAction;
    private Material defaultMaterial;
    /// <summary>
    /// Respawning blocks jump and toggle input in Update and homing in FixedUpdate.
    /// ManualInvincible behaves like Normal for movement.
    /// </summary>
    private enum PlayerState { Normal, Respawning, ManualInvincible }
    private PlayerState currentState = PlayerState.Normal;
    private bool isGrounded;
    private bool wasGrounded;
    private float jumpTimeCounter;
    /// <summary>
    /// Set by OnCollisionStay2D against a Credit object. It is cleared by any collision exit, even
    /// while another credit is still touching.
    /// </summary>
    private bool isTouchingCredit = false;
    private bool canReturnToHome = true;
    private Coroutine manualInvincibleAnimationCoroutine;
    private bool isWaitingForSafeExit = false;
    #endregion
    #region Unity標準メソッド
    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        playerInput = GetComponent<PlayerInput>();
        // Kept so the toggle and respawn code can restore the sprite's look after swapping in
        // invincibleMaterial.
        defaultMaterial = spriteRenderer.material;
    }

    private void Start()
    {
        // Only used when no UI camera was found: the respawn point then sits 5 units above this
        // height.
        respawnPosition = new Vector3(basePositionX, transform.position.y, transform.position.z);

        StartCoroutine(InitialMoveSequence());

        var endingManager = FindObjectOfType<EndingManager>();
        if (endingManager != null)
        {
            var creditInfo = endingManager.GetCreditInfo();
            creditContainer = creditInfo.credit;
            uiCamera = creditInfo.camera;
        }
    }

    private void OnEnable()
    {
        // "Shot" is used as the jump button and "ConvertShot" as the invincibility toggle.
        // playerInput is already set because Awake runs before OnEnable.
        jumpAction = playerInput.actions["Shot"];
        convertAction = playerInput.actions["ConvertShot"];
        jumpAction.Enable();
        convertAction.Enable();
    }

    private void OnDisable()
    {
        jumpAction?.Disable();
        convertAction?.Disable();
    }

    private void Update()
    {
        switch (currentState)
        {
            case PlayerState.Normal:
            case PlayerState.ManualInvincible:
                HandleNormalState();
                HandleManualInvincibilityInput();
                break;
            case PlayerState.Respawning:
                break;
        }
    }

    private void FixedUpdate()
    {
        // Edge detection between physics steps. Landing turns the animator back on, and leaving
        // the ground turns it off so jumpSprite stays visible.
        wasGrounded = isGrounded;
        isGrounded = Physics2D.OverlapCircle(groundCheck.position, groundCheckRadius, groundLayer | LayerMask.GetMask("Credit"));

        if (isGrounded && !wasGrounded)
        {
            if (isWaitingForSafeExit)
            {
                isWaitingForSafeExit = false;
                var playerLayer = LayerMask.NameToLayer("Player");
                var creditLayer = LayerMask.NameToLayer("Credit");
                Physics2D.IgnoreLayerCollision(playerLayer, creditLayer, false);
            }
            animator.enabled = true;
        }
        else if (!isGrounded && wasGrounded)
        {
            animator.enabled = false;
            if (jumpSprite != null)
            {
                spriteRenderer.sprite = jumpSprite;
            }
        }

        if (isWaitingForSafeExit)
        {
            if (!GetComponent<Collider2D>().IsTouchingLayers(LayerMask.GetMask("Credit")))
            {
                EndWaitingForSafeExit();
            }
        }

        // Sets the velocity that would cover the remaining offset in one step, clamped to
        // returnSpeed. For example, at x=2 with base 0.5 and a step of 0.02 s, −75 clamps to
        // −2.625. At x=0.52 the result is −1, which arrives next step.
        if (canReturnToHome)
        {
            if (currentState == PlayerState.Normal || currentState == PlayerState.ManualInvincible)
            {
                if (isGrounded && Mathf.Abs(transform.position.x - basePositionX) > 0.01f)
                {
                    float returnVelocityX = (basePositionX - transform.position.x) / Time.fixedDeltaTime;
                    returnVelocityX = Mathf.Clamp(returnVelocityX, -returnSpeed, returnSpeed);
                    rb.velocity = new Vector2(returnVelocityX, rb.velocity.y);
                }
            }
        }
    }
    #endregion
    #region 動作制御メソッド群
    /// <summary>
    /// Walks to basePositionX at constant speed over 4 s, counting fixed steps, then snaps into
    /// place. From x=−10 that is 10.5/4 = 2.625 units per second.
    /// </summary>
    private IEnumerator InitialMoveSequence()
    {
        SetReturnToHome(false);
        float duration = 4f;
        float elapsedTime = 0f;
        Vector2 startPosition = rb.position;
        Vector2 targetPosition = new Vector2(basePositionX, rb.position.y);
        Vector2 moveVelocity = (targetPosition - startPosition) / duration;

        while (elapsedTime < duration)
        {
            rb.velocity = new Vector2(moveVelocity.x, rb.velocity.y);
            elapsedTime += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        rb.position = targetPosition;
        rb.velocity = Vector2.zero;
        SetReturnToHome(true);
    }

    /// <summary>
    /// 退場シーケンス
    /// </summary>
    public IEnumerator ExitScene()
    {
        // Respawning stops input and homing. The first WaitForFixedUpdate refreshes isGrounded
        // before the landing loop checks it.
        SetReturnToHome(false);
        currentState = PlayerState.Respawning;

        rb.gravityScale = 1f;
        animator.enabled = true;

        yield return new WaitForFixedUpdate();
        while (!isGrounded)
        {
            yield return new WaitForFixedUpdate();
        }

        // Exits left at 5 units per second along x only. From x=0.5 the distance is 15.5, giving a
        // 3.1 s move.
        Vector2 targetPosition = new Vector2(-15f, rb.position.y);
        float moveSpeed = 5f;
        float distance = Vector2.Distance(rb.position, targetPosition);
        float duration = distance / moveSpeed;

        yield return rb.DOMoveX(targetPosition.x, duration)
                     .SetEase(Ease.Linear)
                     .WaitForCompletion();
    }

    public void SetReturnToHome(bool enabled)
    {
        canReturnToHome = enabled;
    }

    public void DisablePlayerInput()
    {
        jumpAction?.Disable();
        convertAction?.Disable();
    }
    #endregion
    #region 入力処理メソッド群
    private void HandleManualInvincibilityInput()
    {
        if (convertAction.WasPressedThisFrame())
        {
            ToggleManualInvincibility();
        }
    }

    /// <summary>
    /// Turning on ignores Player–Credit collisions for the whole physics world, not just this
    /// object. Turning off while inside a credit and not rising launches the player upward and
    /// restores collisions after 0.1 s. Otherwise collisions come back at once.
    /// </summary>
    private void ToggleManualInvincibility()
    {
        if (currentState == PlayerState.Normal)
        {
            currentState = PlayerState.ManualInvincible;
            if (invincibleMaterial != null)
            {
                spriteRenderer.material = invincibleMaterial;
            }
            manualInvincibleAnimationCoroutine = StartCoroutine(AnimateInvincibleAlpha());
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Credit"), true);
        }
        else if (currentState == PlayerState.ManualInvincible)
        {
            if (manualInvincibleAnimationCoroutine != null)
            {
                StopCoroutine(manualInvincibleAnimationCoroutine);
                manualInvincibleAnimationCoroutine = null;
            }

            Collider2D collider = GetComponent<Collider2D>();
            // The box is centred on the transform but sized from the collider bounds.
            bool isOverlapping = Physics2D.OverlapBox(transform.position, collider.bounds.size, 0f, LayerMask.GetMask("Credit"));

            if (isOverlapping && rb.velocity.y <= 0)
            {
                rb.velocity = new Vector2(0, 20);
                StartCoroutine(NeutralizeHorizontalInertia());
                StartCoroutine(ReEnableCollisionAfterDelay(0.1f));
            }
            else
            {
                Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Credit"), false);
            }

            currentState = PlayerState.Normal;
            spriteRenderer.material = defaultMaterial;
            spriteRenderer.color = Color.white;
        }
    }

    private void EndWaitingForSafeExit()
    {
        isWaitingForSafeExit = false;
        if (currentState == PlayerState.Normal)
        {
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Credit"), false);
        }
        Debug.Log("安全な位置に脱出したため、衝突判定を再開します。");
    }

    private void HandleNormalState()
    {
        // The jump keeps horizontal speed except leftward motion when not on a credit, and
        // rightward motion once past basePositionX, so it never carries the player away from home.
        if (isGrounded && jumpAction.WasPressedThisFrame())
        {
            var currentVelocityX = rb.velocity.x;

            if (currentVelocityX < 0 && !IsTouchingCredit())
            {
                currentVelocityX = 0;
            }
            else if (currentVelocityX > 0 && transform.position.x > basePositionX)
            {
                currentVelocityX = 0;
            }

            rb.velocity = new Vector2(currentVelocityX, jumpPower);
            jumpTimeCounter = maxJumpTime;

            // ジャンプ効果音を再生
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, 111);
        }

        if (rb.velocity.y < 0)
        {
            rb.velocity += Vector2.up * Physics2D.gravity.y * (fallMultiplier - 1) * Time.deltaTime;
        }
        else if (rb.velocity.y > 0)
        {
            if (jumpAction.IsPressed() && jumpTimeCounter > 0)
            {
                jumpTimeCounter -= Time.deltaTime;
            }
            else
            {
                rb.velocity += Vector2.up * Physics2D.gravity.y * (lowJumpMultiplier - 1) * Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Zeroes horizontal speed for two physics steps while airborne, so the upward launch goes
    /// straight up.
    /// </summary>
    private IEnumerator NeutralizeHorizontalInertia()
    {
        for (int i = 0; i < 2; i++)
        {
            if (!isGrounded)
            {
                rb.velocity = new Vector2(0, rb.velocity.y);
            }
            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator ReEnableCollisionAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // If invincibility was switched on again within the delay, collisions stay ignored.
        if (currentState == PlayerState.Normal)
        {
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Credit"), false);
        }
    }

    /// <summary>
    /// Alpha ping-pongs between 64/255 and 120/255, a span of about 0.22. At speed 2 each one-way
    /// swing takes about 0.11 s. It loops until StopCoroutine is called.
    /// </summary>
    private IEnumerator AnimateInvincibleAlpha()
    {
        float minAlpha = 64f / 255f;
        float maxAlpha = 120f / 255f;

        while (true)
        {
            float pingPong = Mathf.PingPong(Time.time * invincibleBlinkSpeed, maxAlpha - minAlpha);
            float currentAlpha = minAlpha + pingPong;

            spriteRenderer.color = new Color(
                spriteRenderer.color.r,
                spriteRenderer.color.g,
                spriteRenderer.color.b,
                currentAlpha
            );
            yield return null;
        }
    }

    private bool IsTouchingCredit()
    {
        return isTouchingCredit;
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Credit"))
        {
            isTouchingCredit = true;
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        isTouchingCredit = false;
    }
    #endregion
    #region リスポーン処理・サブルーチン
    public void OnOutOfBounds()
    {
        // Ignored while Respawning, so repeated trigger hits during a drop do not start another
        // respawn.
        if (currentState == PlayerState.Normal || currentState == PlayerState.ManualInvincible)
        {
            if (currentState != PlayerState.Respawning)
            {
                StartCoroutine(RespawnSequence());
            }
        }
    }

    /// <summary>
    /// Moves the rigidbody linearly with homing off and snaps at the end. With isInvincible it also
    /// restores the default material and the Player layer.
    /// </summary>
    public IEnumerator MoveToPositionSequence(Vector3 targetPosition, float duration, bool isInvincible)
    {
        SetReturnToHome(false);
        currentState = PlayerState.Respawning;

        rb.velocity = Vector2.zero;

        yield return rb.DOMove(targetPosition, duration).SetEase(Ease.Linear).OnComplete(() =>
        {
            rb.position = targetPosition;
            rb.velocity = Vector2.zero;
        }).WaitForCompletion();

        if (isInvincible)
        {
            spriteRenderer.material = defaultMaterial;
            gameObject.layer = LayerMask.NameToLayer("Player");
        }

        currentState = PlayerState.Normal;
        SetReturnToHome(true);
    }

    private IEnumerator RespawnSequence()
    {
        // すり抜け中に落ちた場合は点滅を止め、見た目を通常に戻す
        if (manualInvincibleAnimationCoroutine != null)
        {
            StopCoroutine(manualInvincibleAnimationCoroutine);
            manualInvincibleAnimationCoroutine = null;
        }
        spriteRenderer.material = defaultMaterial;
        spriteRenderer.color = Color.white;

        currentState = PlayerState.Respawning;
        SetReturnToHome(false);

        // Lets the dropped player fall through credit text. OverlapCircle is a query that
        // layer-collision settings do not affect, so the wait below can still end on a credit.
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Credit"), true);

        Vector3 newRespawnPosition;
        if (uiCamera != null)
        {
            // World y of the camera view's top edge at its near plane, taken at horizontal centre.
            float topEdgeY = uiCamera.ViewportToWorldPoint(new Vector3(0.5f, 1, uiCamera.nearClipPlane)).y;
            newRespawnPosition = new Vector3(basePositionX, topEdgeY, transform.position.z);
        }
        else
        {
            newRespawnPosition = new Vector3(basePositionX, respawnPosition.y + 5f, transform.position.z);
        }

        transform.position = newRespawnPosition;

        rb.velocity = Vector2.zero;

        // Waits one step so isGrounded reflects the new position rather than the position before
        // teleporting.
        yield return new WaitForFixedUpdate();

        while (!isGrounded)
        {
            yield return new WaitForFixedUpdate();
        }

        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Credit"), false);

        currentState = PlayerState.Normal;
        SetReturnToHome(true);
    }
    #endregion
}
