/*
 * A pooled full-charge bullet moves in a straight line at a fixed velocity and reflects off a
 * rectangle built from the main camera's view. Awake makes the rigidbody kinematic and computes
 * that rectangle once, narrowing the sides by the UI widths. Initialize then loads bounce count,
 * scale, colour, velocity and lifetime from the settings. Update counts lifetime down and releases
 * the bullet at zero, otherwise handing the frame to TickMovement, which moves, reflects and
 * spends bounces.
 */
using UnityEngine;

// 綿津見コンバートフルチャージ弾。左右のUIを除いたプレイエリアと画面の上下端で反射しながら、生存時間の間移動する。
// 反射回数の上限を超えるか生存時間が尽きるとプールへ戻る。
public class ConvertWadatsumiBullet_Full : MonoBehaviour
{
    /// <summary>
    /// Half-size in world units kept between the bullet's center and each edge.
    /// </summary>
    private const float CollisionRadius = 0.95f;

    // 左右UIの幅（ピクセル）と、ワールド単位への換算値
    private const float PixelsPerUnit = 64f;
    /// <summary>
    /// At 64 pixels per unit the left margin is 81 / 64 = 1.265625 units and the right margin is
    /// 200 / 64 = 3.125 units.
    /// </summary>
    private const float LeftUiWidthPixels = 81f;
    private const float RightUiWidthPixels = 200f;

    private SpriteRenderer spriteRenderer;
    private PlayerAttack_ConvertBullet attack;
    private ConvertWadatsumiSettings settings;
    private float remainingLifeTime;
    private int remainingBounces;
    private Vector2 velocity;
    private Vector2 screenMin;
    private Vector2 screenMax;
    private float playableScreenMinX;
    private float playableScreenMaxX;
    // バウンド可能エリアの実画面境界をカメラから計算してキャッシュする
    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        attack = GetComponent<PlayerAttack_ConvertBullet>();

        Rigidbody2D rigidbody2D = GetComponent<Rigidbody2D>();
        if (rigidbody2D != null)
        {
            rigidbody2D.isKinematic = true;
        }

        // Bounds are computed once per instance, so later camera moves are not reflected; with no
        // main camera they keep their zero defaults.
        CacheScreenBounds();
    }

    private void CacheScreenBounds()
    {
        Camera mainCamera = Camera.main;
        if (mainCamera == null) return;

        screenMin = mainCamera.ViewportToWorldPoint(new Vector3(0f, 0f, mainCamera.nearClipPlane));
        screenMax = mainCamera.ViewportToWorldPoint(new Vector3(1f, 1f, mainCamera.nearClipPlane));

        playableScreenMinX = screenMin.x + (LeftUiWidthPixels / PixelsPerUnit);
        playableScreenMaxX = screenMax.x - (RightUiWidthPixels / PixelsPerUnit);
    }

    // 発射時の方向と設定から移動方向を設定し、残りバウンド回数を初期化する
    public void Initialize(Vector3 direction, ConvertWadatsumiSettings settings, float power)
    {
        this.settings = settings;

        if (attack != null)
        {
            attack.SetPower(power);
        }

        remainingBounces = settings.fullChargeMaxBounces;
        transform.localScale = Vector3.one * settings.fullChargeScale;
        spriteRenderer.color = settings.fullChargeColor;
        // Only the direction of the input is used; its length is replaced by
        // fullChargeBulletSpeed.
        velocity = (Vector2)direction.normalized * settings.fullChargeBulletSpeed;
        remainingLifeTime = settings.fullChargeLifeTime;
    }

    private void Update()
    {
        // Also stops all movement before Initialize has set a lifetime.
        if (remainingLifeTime <= 0f)
        {
            return;
        }

        float deltaTime = Time.deltaTime;
        remainingLifeTime -= deltaTime;

        if (remainingLifeTime <= 0f)
        {
            PlayerBulletPoolHelper.Release(gameObject);
            return;
        }

        TickMovement(deltaTime);
    }

    // 画面の左右端・上下端にぶつかったら反射する。バウンドできないときは単にプールへ戻す
    private void TickMovement(float deltaTime)
    {
        Vector2 nextPosition = (Vector2)transform.position + (velocity * deltaTime);
        bool hadCollision = false;

        // 左右端は、UIで覆われていない実際のプレイエリアを境界にする
        if (nextPosition.x - CollisionRadius < playableScreenMinX || nextPosition.x + CollisionRadius > playableScreenMaxX)
        {
            velocity.x *= -1f;
            hadCollision = true;
        }

        // If both axes hit on the same frame, as in a corner, both components flip but only one
        // bounce is spent.
        if (nextPosition.y - CollisionRadius < screenMin.y || nextPosition.y + CollisionRadius > screenMax.y)
        {
            velocity.y *= -1f;
            hadCollision = true;
        }
        // 端より外れないようにクランプし、バウンド可能回数を消費する（上限を超えたら単に消える）
        if (hadCollision)
        {
            remainingBounces--;
            // With fullChargeMaxBounces = 2 the first two hits play a sound and reflect, and the
            // third takes the count to -1 and releases the bullet.
            if (remainingBounces < 0)
            {
                PlayerBulletPoolHelper.Release(gameObject);
                return;
            }

            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_CONVERT_SHOT, 79);
            // The flipped velocity alone could leave the bullet past an edge for a frame, so the
            // position is clamped back inside the play area.
            nextPosition.x = Mathf.Clamp(nextPosition.x, playableScreenMinX + CollisionRadius, playableScreenMaxX - CollisionRadius);
            nextPosition.y = Mathf.Clamp(nextPosition.y, screenMin.y + CollisionRadius, screenMax.y - CollisionRadius);
        }

        transform.position = nextPosition;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // A DeadWall contact releases the bullet only once every bounce has been used.
        if (collision.CompareTag("DeadWall") && remainingBounces < 0)
        {
            PlayerBulletPoolHelper.Release(gameObject);
        }
    }
}
