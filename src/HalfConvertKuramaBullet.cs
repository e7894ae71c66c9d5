/*
 * A pooled bullet moves each frame by speed times velocity, where speed is driven by a tween
 * started from SetAnimateSpeed. The bullet faces along its velocity, or against it in the Zako
 * state. Taking it from the pool starts a one-time grow from initialScale to the half or full
 * final scale, chosen by fullPower at that moment. Contact with either dead wall releases it, and
 * the return hook stops tweens and clears speed, velocity and the Zako flag.
 */
using UnityEngine;
using DG.Tweening;

public class HalfConvertKuramaBullet : MonoBehaviour, IPoolablePlayerBullet
{
    private Vector3 velocity;
    private bool isZakoGameState = false;
    /// <summary>
    /// Read only when the scale animation starts; the return hook does not reset it, so the
    /// previous value stays until SetFullPower is called.
    /// </summary>
    private bool fullPower = false;
    private float speed = 0f;
    private float power = 0f;

    [Header("Scaling Settings")]
    [SerializeField] private float initialScale = 0.5f;
    [SerializeField] private float finalScaleHalf = 1.0f;
    [SerializeField] private float finalScaleFull = 1.0f;
    [SerializeField] private float scalingDuration = 0.3f;

    public void Awake()
    {
        // プール再利用時に前回値が残らないように安全な既定値へ戻す
        speed = 0f;
        power = 0f;
        velocity = Vector3.zero;
    }

    // プール取得時: スケール演出を開始する
    public void OnSpawnedFromPool()
    {
        BeginScaleAnimation();
    }

    // プール返却時: Tween停止・スケールリセット・パラメータ初期化
    public void OnReturnedToPool()
    {
        transform.DOKill();
        transform.localScale = Vector3.one;
        speed = 0f;
        velocity = Vector3.zero;
        // power and fullPower are not cleared here and keep their last values.
        isZakoGameState = false;
    }

    // initialScale -> final scale を1回だけ実行する（Update では DOScale を呼ばない）
    private void BeginScaleAnimation()
    {
        transform.localScale = Vector3.one * initialScale;
        if (fullPower)
        {
            transform.DOScale(Vector3.one * finalScaleFull, scalingDuration).SetEase(Ease.InExpo).SetLink(gameObject);
        }
        else
        {
            transform.DOScale(Vector3.one * finalScaleHalf, scalingDuration).SetEase(Ease.InExpo).SetLink(gameObject);
        }
    }

    private void Update()
    {
        // Velocity is not normalized, so its length multiplies speed: a unit velocity at speed 20
        // moves 20 units per second.
        transform.position += speed * velocity * Time.deltaTime;
        // A zero velocity normalizes to zero, and the facing then follows whatever Unity makes of
        // a zero up vector.
        transform.up = (isZakoGameState) ? -velocity.normalized : velocity.normalized;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Either dead-wall tag releases the bullet; nothing else here removes it.
        if (collision.CompareTag("DeadWall") || collision.CompareTag("DeadWallBottom"))
        {
            PlayerBulletPoolHelper.Release(gameObject);
        }
    }

    /// <summary>
    /// The tween writes into speed only; startSpeed is read as its origin each step. A zero
    /// velocity leaves the bullet still whatever the speed. It is targeted at the transform, so the
    /// return to the pool kills it.
    /// </summary>
    public void SetAnimateSpeed(float startSpeed, float finalSpeed, float duration)
    {
        DOTween.To(() => startSpeed,
               x => speed = x,
               finalSpeed,
               duration).SetTarget(transform);
    }

    public void SetZakoGameState(bool isZako)
    {
        isZakoGameState = isZako;
    }

    public void SetVelocity(Vector3 v)
    {
        velocity = v;
    }

    public Vector3 GetVelocity()
    {
        return velocity;
    }

    public void SetFullPower(bool b)
    {
        fullPower = b;
    }
    public void SetPower(float power)
    {
        this.power = power;
    }
    public float GetPower()
    {
        return this.power;
    }

}
