/*
 * Runs a bomb effect that lasts five seconds. On Start it switches from its circle collider to its
 * polygon collider, may play a sound and shake the main camera, and schedules its own destruction.
 * SetAsSnakeBitAuxiliary only has an effect if it is called before Start runs, normally right
 * after spawning; otherwise the normal sound and shake have already happened.
 */
using DG.Tweening;
using UnityEngine;

// 蛇口縄_Power05_Level6のボム効果
[RequireComponent(typeof(Rigidbody2D))]
public class KonburstKuchinawaBullet : MonoBehaviour
{
    /// <summary>
    /// This is used both for the self-destruct delay and for the shake duration, so the shake ends
    /// as the object disappears.
    /// </summary>
    private const float LifetimeSeconds = 5f;

    [SerializeField]
    private Vector3 positionStrength;

    [SerializeField]
    private Vector3 rotationStrength;

    private Rigidbody2D rb;
    private bool isSnakeBitAuxiliary;

    /// <summary>蛇口縄補助弾モードを切り替える（true のときは演出・SE をスキップする）。</summary>
    public void SetAsSnakeBitAuxiliary(bool value)
    {
        isSnakeBitAuxiliary = value;
    }

    private void Start()
    {
        rb = GetComponent<Rigidbody2D>();

        PolygonCollider2D polygonCollider2D = GetComponent<PolygonCollider2D>();
        if (polygonCollider2D != null)
        {
            // The polygon shape is the hit area while the effect is alive, and the circle is
            // switched off so it cannot register hits as well.
            polygonCollider2D.enabled = true;
        }

        CircleCollider2D circleCollider2D = GetComponent<CircleCollider2D>();
        if (circleCollider2D != null)
        {
            circleCollider2D.enabled = false;
        }

        // 補助弾でないときだけ、通常時の SE とカメラ揺れ
        if (!isSnakeBitAuxiliary
            && PlayerInfoStateSync.GetConvertShotType(PlayerAccess.GetRuntimeState()) == SHOT_TYPE.KUCHINAWA)
        {
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_BOMB, 26);
        }

        Destroy(gameObject, LifetimeSeconds);

        if (!isSnakeBitAuxiliary)
        {
            CameraShaker(LifetimeSeconds);
        }
    }

    private void OnDestroy()
    {
        CircleCollider2D circleCollider2D = GetComponent<CircleCollider2D>();
        if (circleCollider2D != null)
        {
            circleCollider2D.enabled = false;
        }

        PolygonCollider2D polygonCollider2D = GetComponent<PolygonCollider2D>();
        if (polygonCollider2D != null)
        {
            polygonCollider2D.enabled = false;
        }
    }

    private void Update()
    {
        // Rigidbodyをスリープさせず、毎フレーム当たり判定を維持する
        if (rb != null)
        {
            rb.WakeUp();
        }
    }

    private void CameraShaker(float duration)
    {
        // カメラがなかったらエラーになるので (テストプレイなど)
        // メインカメラだけ頑張ってゲットしてね
        if (Camera.main == null)
        {
            return;
        }

        Transform cameraTransform = Camera.main.transform;

        // Completing any running camera tween first keeps an earlier shake from stacking with this
        // one and lets the camera settle at that tween's end value.
        cameraTransform.DOComplete();

        cameraTransform.DOShakePosition(duration, positionStrength);
        cameraTransform.DOShakeRotation(duration, rotationStrength);
    }
}
