/*
 * Spawns a bubble that grows from zero scale, then drifts in a random direction and bounces off
 * objects tagged BubbleWall a limited number of times before bursting. Start zeroes the scale,
 * picks a unit direction and starts a DOTween scale tween. Only when that tween completes does
 * isScaling clear and the Rigidbody2D receive its velocity, so wall triggers are ignored until
 * then. Each bounce reflects the normalized current velocity about a wall normal and reapplies
 * moveSpeed, so the speed stays at moveSpeed.
 */
using UnityEngine;
using DG.Tweening; // Dotweenをインポート

public class BubbleMovement : MonoBehaviour
{
    [Header("移動設定")]
    public float moveSpeed = 5f;

    [Header("スケールアニメーション設定")]
    public Vector3 targetScale = Vector3.one; // 最終的なスケール（初期値は1倍）
    public float scaleAnimationDuration = 0.5f; // スケールアニメーションの時間（秒）

    [Header("跳ね返り設定")]
    public int maxBounces = 3; // 跳ね返る回数
    /// <summary>
    /// Stays true until the tween's OnComplete callback, and it gates both wall handling and the
    /// debug gizmo.
    /// </summary>
    private bool isScaling = true; // スケールアニメーション中かどうかのフラグ

    private Rigidbody2D rb;
    private Vector2 moveDirection;
    /// <summary>
    /// Counts the bounces already made. It is compared before it is incremented, so it ranges from
    /// 0 to maxBounces.
    /// </summary>
    private int currentBounces = 0;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();

        // 初期スケールを0に設定（ゼロから開始）
        transform.localScale = Vector3.zero;

        SetInitialDirection();

        // Dotweenでスケールアニメーションを開始
        transform.DOScale(targetScale, scaleAnimationDuration)
            .SetEase(Ease.OutBack) // 弾むようなイージング効果
            .OnStart(() =>
            {
                // アニメーション開始時に効果音を再生
                SoundManager.Instance.PlaySFX(SFXName.SFXOnePart, 79);
            })
            .OnComplete(() =>
            {
                // アニメーション完了後の処理
                isScaling = false;  // スケールアニメーション終了後に移動状態にする
                // Velocity is first assigned here, so the bubble stays in place while it grows.
                StartMovement();
            });
    }

    private void SetInitialDirection()
    {
        // ランダムな角度（0～360度）で方向を設定
        float randomAngle = Random.Range(0f, 360f);
        float radians = randomAngle * Mathf.Deg2Rad;
        moveDirection = new Vector2(Mathf.Cos(radians), Mathf.Sin(radians)).normalized;
    }

    private void StartMovement()
    {
        // 初期移動を開始
        if (rb != null)
        {
            rb.velocity = moveDirection * moveSpeed;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("BubbleWall"))
        {
            // スケールアニメーション中は跳ね返らない
            if (isScaling)
                return;

            // Bursts once currentBounces reaches maxBounces, so with maxBounces = 3 the bubble
            // bounces three times and bursts on the fourth wall contact.
            if (currentBounces >= maxBounces) // 跳ね返り回数が上限を超えたら消滅
            {
                SoundManager.Instance.PlaySFX(SFXName.SFXOnePart, 80);
                Destroy(gameObject);
            }
            else
            {
                SoundManager.Instance.PlaySFX(SFXName.SFXOnePart, 79);
                // 壁に触れたときに跳ね返る方向を計算
                HandleRandomBounce(other);
                currentBounces++;

                Debug.Log($"跳ね返り回数: {currentBounces}/{maxBounces}");
            }
        }
    }

    private void HandleRandomBounce(Collider2D wall)
    {
        // 現在の進行方向を取得
        Vector2 currentDirection = rb.velocity.normalized;

        // 壁の法線ベクトルを計算
        Vector2 wallCenter = wall.transform.position;
        Vector2 collisionPoint = transform.position;
        // Fallback normal for non-box colliders: it points from the wall's centre to the bubble's
        // centre, which treats the wall like a circle.
        Vector2 normal = (collisionPoint - wallCenter).normalized;

        // BoxCollider2Dの場合は、衝突点から最も近い面の法線を計算
        BoxCollider2D boxCollider = wall as BoxCollider2D;
        // The as cast yields null for other collider types, so those keep the centre-based normal.
        if (boxCollider != null)
        {
            normal = CalculateBoxColliderNormal(boxCollider, collisionPoint);
        }

        // 反射方向を計算
        moveDirection = Vector2.Reflect(currentDirection, normal);

        // Rigidbody2Dに適用
        rb.velocity = moveDirection * moveSpeed;
    }

    /// <summary>
    /// Picks an axis-aligned normal from the face of the world-space bounds nearest the bubble,
    /// with ties going to top, then bottom, right and left. Example: bounds min (-5,-1) and max
    /// (5,1) with the bubble at (4.8,0.5) give distances top 0.5, bottom 1.5, right 0.2 and left
    /// 9.8, so Vector2.right is returned.
    /// </summary>
    private Vector2 CalculateBoxColliderNormal(BoxCollider2D boxCollider, Vector2 bubblePosition)
    {
        // BoxColliderのワールド座標での境界を取得
        Bounds bounds = boxCollider.bounds;

        // 各面までの距離を計算
        float topDistance = Mathf.Abs(bubblePosition.y - bounds.max.y);
        float bottomDistance = Mathf.Abs(bubblePosition.y - bounds.min.y);
        float rightDistance = Mathf.Abs(bubblePosition.x - bounds.max.x);
        float leftDistance = Mathf.Abs(bubblePosition.x - bounds.min.x);

        // 最も近い面を決定
        float minDistance = Mathf.Min(topDistance, bottomDistance, rightDistance, leftDistance);

        // 最も近い面の法線ベクトルを返す
        if (minDistance == topDistance)
            return Vector2.up;
        else if (minDistance == bottomDistance)
            return Vector2.down;
        else if (minDistance == rightDistance)
            return Vector2.right;
        else
            return Vector2.left;
    }

    void OnDrawGizmos()
    {
        // デバッグ用：現在の進行方向を可視化
        if (Application.isPlaying && !isScaling)
        {
            Gizmos.color = Color.red;
            // The ray is two units long because moveDirection keeps unit length after reflection.
            Gizmos.DrawRay(transform.position, moveDirection * 2f);
        }
    }
}
