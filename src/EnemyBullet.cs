/*
 * Moves a pooled enemy bullet each frame by a unit direction times a speed, returns it to the pool
 * when it touches a DeadWall or DeadWallBottom trigger, and reflects it off Wall triggers while
 * bounces remain. The isReturned flag links the pool lifecycle: OnDisable sets it only when the
 * bullet sits under the pooler, and the next OnEnable then restores the defaults. Because OnEnable
 * clears direction and speed, the caller must call SetVelocity, SetSpeed and SetPower after taking
 * the bullet from the pool.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 敵の通常弾。設定された向き（単位ベクトル）に速度分だけ直進し、画面外の壁（DeadWall）でプールへ戻る。
/// 跳ね返り回数が残っていれば壁（Wall）で反射する。
/// </summary>
public class EnemyBullet : MonoBehaviour
{
    [Header("弾の向き")]
    [SerializeField]
    [Tooltip("true: 弾の向きを進行方向に合わせる（プール再利用時はこの値に戻る）")]
    private bool isAdjustedVelocity = true;

    [Header("跳ね返り")]
    [SerializeField]
    [Tooltip("Wallで跳ね返る回数の初期値（プール再利用時はこの値に戻る）")]
    private int defaultMaxBounces = 0;

    // 進行方向（単位ベクトル）
    private Vector3 velocity;
    // 速さ
    private float speed;
    // 弾の威力
    private int power;
    // 生成元のプレハブ（プールへ戻すときのキー）
    private GameObject poolPrefab;

    // 画面外の壁（DeadWall）で消えないか
    private bool isImmuneToDeadWall;
    // 進行方向に向きを合わせるか（実行中の値）
    private bool adjustedVelocity;
    // 跳ね返りの上限と現在の回数
    private int maxBounces;
    private int bounceCount;

    // 速さの緩急トゥイーン
    private Tween speedTween;

    /// <summary>
    /// Filled in Awake; SetColliderState also fills it if it is called first.
    /// </summary>
    private Collider2D[] colliders;

    // プールへ戻って次の取り出しを待っているか（最初の生成も含む）
    private bool isReturned = true;

    void Awake()
    {
        colliders = GetComponents<Collider2D>();
    }

    /// <summary>
    /// プールから取り出されるたびに、前回の使用で変えた状態を初期値に戻す（向き・速さ・威力は呼び出し側が設定する）。
    /// ポーズでコンポーネントだけ無効→有効になったときは状態を保つ
    /// </summary>
    void OnEnable()
    {
        // If the component is re-enabled without a pool return, such as after a pause, the
        // direction, speed and bounce count are kept.
        if (!isReturned)
        {
            return;
        }

        isReturned = false;
        velocity = Vector3.zero;
        speed = 0f;
        isImmuneToDeadWall = false;
        adjustedVelocity = isAdjustedVelocity;
        maxBounces = defaultMaxBounces;
        bounceCount = 0;
        SetColliderState(true);
    }

    void OnDisable()
    {
        // プールへ戻った（プールの子になって止まった）ときだけ片付ける。シーンごと隠れたときは状態を保つ
        if (ObjectPooler.Instance != null && transform.parent == ObjectPooler.Instance.transform)
        {
            isReturned = true;
            KillSpeedTween();
        }
    }

    void Update()
    {
        // Velocity has length one, so the bullet moves speed units per second. A zero direction
        // leaves it still.
        transform.position += velocity * speed * Time.deltaTime;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Dead walls are checked before Wall, and a matching dead wall always returns here, even
        // when the bullet is immune.
        if (collision.CompareTag("DeadWall") || collision.CompareTag("DeadWallBottom"))
        {
            // 画面外の壁に無敵な間は消えない
            if (!isImmuneToDeadWall)
            {
                ReturnToPoolOrDestroy();
            }
            return;
        }

        if (collision.CompareTag("Wall"))
        {
            // 跳ね返り回数を使い切った弾は壁を抜けて、その先の DeadWall で消える
            if (bounceCount < maxBounces)
            {
                Bounce(collision);
            }
        }
    }

    /// <summary>
    /// 壁の一番近い面で進行方向を反射させる
    /// </summary>
    private void Bounce(Collider2D wall)
    {
        Vector3 normal = GetWallNormal(wall, transform.position);
        // The dot product is negative only when the bullet moves into the face.
        float dot = Vector3.Dot(velocity, normal);

        // 壁から離れる向きに進んでいるときは反射しない
        if (dot >= 0f)
        {
            return;
        }

        // Only a real reflection uses up a bounce, so touching the wall again while moving away
        // costs nothing.
        bounceCount++;
        // This is the reflection v - 2(v·n)n. With v (0,-1) and n up, dot is -1, and the result is
        // (0,-1) + (0,2) = (0,1). SetVelocity also turns the sprite.
        SetVelocity(velocity - 2f * dot * normal);
    }

    /// <summary>
    /// 壁のコライダー範囲のうち、弾に一番近い面の法線（壁の内側向き）を返す
    /// </summary>
    private Vector3 GetWallNormal(Collider2D wall, Vector3 position)
    {
        Bounds bounds = wall.bounds;

        float top = Mathf.Abs(position.y - bounds.max.y);
        float bottom = Mathf.Abs(position.y - bounds.min.y);
        float right = Mathf.Abs(position.x - bounds.max.x);
        float left = Mathf.Abs(position.x - bounds.min.x);
        // The face is chosen by distance from the bullet to each edge of the bounds. With max.y 5
        // and the bullet at y 5.1, top is 0.1, so the result is up if that is the smallest. Ties
        // resolve in the order top, bottom, right, left.
        float min = Mathf.Min(Mathf.Min(top, bottom), Mathf.Min(right, left));

        if (min == top) return Vector3.up;
        if (min == bottom) return Vector3.down;
        if (min == right) return Vector3.right;
        return Vector3.left;
    }

    /// <summary>
    /// プールから出た弾はプールへ戻し、それ以外は破棄する
    /// </summary>
    public void ReturnToPoolOrDestroy()
    {
        ObjectPooler.ReturnOrDestroy(poolPrefab, gameObject);
    }

    // 速さを start から end へ duration 秒かけて変える
    public void AnimateSpeed(float startSpeed, float endSpeed, float duration)
    {
        KillSpeedTween();
        speed = startSpeed;
        // The tween writes speed every frame. SetLink ends it with the GameObject, and SetSpeed
        // and OnDisable also stop it.
        speedTween = DOTween.To(() => speed, x => speed = x, endSpeed, duration)
            .SetEase(Ease.Linear)
            .SetLink(gameObject);
    }

    private void KillSpeedTween()
    {
        if (speedTween != null)
        {
            speedTween.Kill();
            speedTween = null;
        }
    }

    /*getter,setter部分*/
    public void SetPoolPrefab(GameObject prefab)
    {
        poolPrefab = prefab;
    }

    public GameObject GetPoolPrefab()
    {
        return poolPrefab;
    }

    /// <summary>
    /// 進行方向を設定する（大きさは使わず向きだけ。移動量は速さ×単位ベクトル）
    /// </summary>
    public void SetVelocity(Vector3 v)
    {
        velocity = v.normalized;
        velocity.z = 0f;

        // A zero direction keeps the current rotation.
        if (adjustedVelocity && velocity != Vector3.zero)
        {
            // 弾のスプライトは下向きが正面（回転0で真下へ飛ぶ）
            float angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
            // The sprite faces down at rotation 0, so 90 is added. A direction of (1,0) gives an
            // angle of 0 and a rotation of 90.
            transform.rotation = Quaternion.Euler(0f, 0f, angle + 90f);
        }
    }

    public void SetSpeed(float s)
    {
        // 直接設定したら緩急トゥイーンは止める
        KillSpeedTween();
        speed = s;
    }

    public void SetPower(int p)
    {
        power = p;
    }

    public int GetPower()
    {
        return power;
    }

    // 当たり判定のオン・オフ
    public void SetColliderState(bool isEnabled)
    {
        if (colliders == null)
        {
            colliders = GetComponents<Collider2D>();
        }

        foreach (Collider2D col in colliders)
        {
            if (col != null)
            {
                col.enabled = isEnabled;
            }
        }
    }

    // true: 画面外の壁（DeadWall）に触れても消えない
    public void SetImmunityToDeadWall(bool isImmune)
    {
        isImmuneToDeadWall = isImmune;
    }

    // true: 弾の向きを進行方向に合わせる
    public void SetIsAdjustedVelocity(bool isAdjusted)
    {
        adjustedVelocity = isAdjusted;
        if (adjustedVelocity)
        {
            // Turns the sprite to match the current direction at once.
            SetVelocity(velocity);
        }
    }

    // Wallで跳ね返る回数（これまでの回数は数え直す）
    public void SetMaxBounces(int count)
    {
        maxBounces = count;
        // Resetting the count gives the bullet the full new number of bounces.
        bounceCount = 0;
    }
}
