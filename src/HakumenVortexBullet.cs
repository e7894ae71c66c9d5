/*
 * Moves a pooled bullet through a state machine. Fire starts a timed slowdown to a cruising speed,
 * and Stop freezes the bullet. StartHomingAndCurve, accepted only while stopped, sends it along an
 * arc towards a target; near the target it eases its turn and then speeds away up to a cap. Each
 * FixedUpdate runs the step for the current state, which sets a unit direction (velocity) and a
 * scalar speed, then writes their product to the Rigidbody2D. OnEnable resets the bullet for
 * reuse, and touching a kill wall hands it back to the pool set through SetPoolPrefab, or destroys
 * it.
 */
using UnityEngine;

/// <summary>
/// 白面の『渦』攻撃で生成される弾丸の挙動と状態を管理します。
/// 状態に応じたプッシュバック効果を持ちます。
/// </summary>
public class HakumenVortexBullet : MonoBehaviour
{
    private enum BulletState { Idle, Decelerating, Cruising, Stopped, Curving, Straightening, Escaping }
    private BulletState currentState = BulletState.Idle;
    private Vector2 velocity;
    private float currentSpeed;
    private Rigidbody2D rb;

    // Fire()用の減速処理変数
    private float initialSpeed;
    private float cruiseSpeed;
    private float decelerationDuration;
    private float decelerationTimer;

    // StartHomingAndCurve()用のカーブ処理変数
    private float curveTurnRate;
    private Vector3 orbitCenter;
    private Vector3 curveTarget;
    private const float DISTANCE_TO_STRAIGHTEN = 0.5f; // この距離に近づいたら直進状態に移行
    private const float DISTANCE_TO_STRAIGHTEN_SQR = DISTANCE_TO_STRAIGHTEN * DISTANCE_TO_STRAIGHTEN;

    private float initialStraightenTurnRate; // 直進開始時の角速度を保存

    private const float STRAIGHTEN_DURATION = 1.5f; // 弾が完全に直進を開始するまでにかかる時間[秒]
    private float straightenTimer;

    // 内部定数
    private const float ROTATION_OFFSET = -90f; // ロケットスプライトの向きに合わせるための角度補正

    // Transformのキャッシュ用
    private Transform myTransform;

    // 状態変数と定数
    private float escapeSpeed;                  // 脱出状態でのみ使用する速度変数
    private const float ESCAPE_ACCELERATION = 2f;  // 1秒あたりの加速量
    private const float MAX_ESCAPE_SPEED = 15f;     // 脱出時の最高速度

    // 保存用
    private GameObject poolPrefab;

    void Awake()
    {
        // 呼び出し回数を減らすため、Awakeで一度だけTransformを取得
        myTransform = transform;

        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }

        // Gravity and drag are off, so the velocity written each step is exactly the motion the
        // body gets.
        rb.gravityScale = 0;
        rb.drag = 0f;
    }

    void OnEnable()
    {
        // Pooled instances are enabled again, so their state is reset here. poolPrefab is cleared
        // as well, so SetPoolPrefab must be called after each activation or the bullet is
        // destroyed instead of pooled.
        currentState = BulletState.Idle;
        poolPrefab = null;
        if (rb != null)
        {
            rb.velocity = Vector2.zero;
        }
    }

    void FixedUpdate()
    {
        switch (currentState)
        {
            case BulletState.Decelerating:
                UpdateDecelerating();
                break;
            case BulletState.Curving:
                UpdateCurving();
                break;
            case BulletState.Straightening:
                UpdateStraightening();
                break;
            case BulletState.Escaping:
                UpdateEscaping();
                break;
            // Idle, Cruising, Stoppedの場合は、ここでは何もしない
            case BulletState.Idle:
                break;
        }

        // 弾が動いている状態なら、現在の状態に応じた速度を適用する
        if (currentState == BulletState.Decelerating || currentState == BulletState.Cruising || currentState == BulletState.Curving || currentState == BulletState.Straightening || currentState == BulletState.Escaping)
        {
            rb.velocity = velocity * currentSpeed;
        }
    }

    void UpdateDecelerating()
    {
        decelerationTimer += Time.fixedDeltaTime;
        // Lerp clamps its t. Starting at 10 and ending at 2 over 1 s, the speed is 6 after 0.5 s.
        currentSpeed = Mathf.Lerp(initialSpeed, cruiseSpeed, decelerationTimer / decelerationDuration);

        if (decelerationTimer >= decelerationDuration)
        {
            currentSpeed = cruiseSpeed;
            currentState = BulletState.Cruising;
        }

        UpdateRotation();
    }

    void UpdateCurving()
    {
        // The bullet switches once it is within 0.5 units of the target; comparing squared lengths
        // avoids a square root.
        if ((myTransform.position - curveTarget).sqrMagnitude < DISTANCE_TO_STRAIGHTEN_SQR)
        {
            currentState = BulletState.Straightening;
            initialStraightenTurnRate = curveTurnRate; // 現在の角速度を保存
            straightenTimer = 0f;
            return;
        }

        Vector2 vectorFromOrbitCenter = myTransform.position - orbitCenter;
        // A positive rate turns the radius by -90 degrees for a clockwise tangent, and a negative
        // one by +90 for a counterclockwise one. While curving, the rate only picks the direction;
        // the speed sets how fast the bullet goes around.
        float rotationDirectionAngle = (curveTurnRate > 0) ? ROTATION_OFFSET : 90f;

        // 中心方向（vectorFromOrbitCenter）に垂直な方向（接線方向）を計算
        Vector2 tangentialDirection = (Quaternion.Euler(0, 0, rotationDirectionAngle) * vectorFromOrbitCenter).normalized;

        velocity = tangentialDirection;
        UpdateRotation();
    }

    void UpdateStraightening()
    {
        straightenTimer += Time.fixedDeltaTime;
        // With the ease-out applied below, t = 0.5 becomes 1 - 0.5^3 = 0.875, so most of the decay
        // happens early.
        float t = Mathf.Clamp01(straightenTimer / STRAIGHTEN_DURATION);

        // イージング関数を適用（Ease-Out効果）
        // 序盤は速く、終盤に行くほどゆっくりになる動き
        t = 1 - Mathf.Pow(1 - t, 3);

        // 減衰させる角速度を計算
        float currentTurnRate = initialStraightenTurnRate * 0.2f;
        // The turn rate falls from the rate held when straightening began to a fifth of it.
        float turnRate = Mathf.Lerp(initialStraightenTurnRate, currentTurnRate, t);

        // The rate is in degrees per second, positive clockwise as while curving. For example, 180
        // deg/s at a 0.02 s step turns the heading 3.6 degrees.
        velocity = (Quaternion.Euler(0, 0, -turnRate * Time.fixedDeltaTime) * velocity).normalized;

        if (straightenTimer >= STRAIGHTEN_DURATION)
        {
            currentState = BulletState.Escaping;
            // Escaping starts from the current speed, so the speed does not jump.
            escapeSpeed = currentSpeed;
        }
        UpdateRotation();
    }

    void UpdateEscaping()
    {
        escapeSpeed += ESCAPE_ACCELERATION * Time.fixedDeltaTime;
        // Starting at 5, the speed rises by 2 per second and reaches the cap of 15 after 5 s.
        escapeSpeed = Mathf.Min(escapeSpeed, MAX_ESCAPE_SPEED);
        currentSpeed = escapeSpeed;
        UpdateRotation();
    }

    void UpdateRotation()
    {
        // When stopped, or cruising at almost no speed, the bullet keeps its last facing.
        if (currentState == BulletState.Stopped ||
            (currentState == BulletState.Cruising && rb.velocity.sqrMagnitude < 0.01f))
        {
            return;
        }
        float angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
        // The -90 degree offset lines up the sprite's nose with the direction of travel.
        myTransform.rotation = Quaternion.Euler(0, 0, angle + ROTATION_OFFSET);
    }

    public void Fire(Vector2 direction, float startSpeed, float endSpeed, float duration)
    {
        // Only the direction is kept here; the speed is applied separately in FixedUpdate.
        velocity = direction.normalized;
        initialSpeed = startSpeed;
        cruiseSpeed = endSpeed;
        decelerationDuration = duration;
        decelerationTimer = 0f;
        currentSpeed = initialSpeed;
        currentState = BulletState.Decelerating;
    }

    public void Stop()
    {
        currentState = BulletState.Stopped;
        currentSpeed = 0f;
        if (rb != null)
        {
            rb.velocity = Vector2.zero;
        }
    }

    public void StartHomingAndCurve(Vector3 target, float newSpeed, float newCurveTurnRate)
    {
        // Calls are ignored unless the bullet has been stopped first.
        if (currentState != BulletState.Stopped) return;

        this.curveTarget = target;
        // The center is the midpoint, so the start and the target lie opposite each other on the
        // circle, and the target is reached after half a turn.
        this.orbitCenter = (transform.position + target) / 2f;
        Vector2 vectorFromOrbitCenter = (Vector2)transform.position - (Vector2)orbitCenter;
        float rotationDirectionAngle = (newCurveTurnRate > 0) ? ROTATION_OFFSET : 90f;
        this.velocity = (Quaternion.Euler(0, 0, rotationDirectionAngle) * vectorFromOrbitCenter).normalized;
        this.currentSpeed = newSpeed;
        this.curveTurnRate = newCurveTurnRate;
        currentState = BulletState.Curving;
    }

    public void SetPoolPrefab(GameObject prefab)
    {
        poolPrefab = prefab;
    }

    // 壁に衝突したらプールに戻る処理
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // 弾が壁に衝突したら、自分をプールに戻す
        if (collision.CompareTag("DeadWall") || collision.CompareTag("DeadWallBottom"))
        {
            ReturnToPool();
        }
    }

    private void ReturnToPool()
    {
        if (poolPrefab != null)
        {
            // The prefab is used as the key that tells the pooler which pool the bullet belongs
            // to.
            ObjectPooler.Instance.ReturnToPool(poolPrefab, gameObject);
        }
        else // フォールバック
        {
            Destroy(gameObject);
        }
    }
}
