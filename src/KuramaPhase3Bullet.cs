/*
 * Moves a bullet in a straight line by speed times velocity per second, grows it from 0.1 to 1.5
 * scale over 1.5 seconds, and destroys it on contact with either dead-wall tag. The spawner sets
 * velocity, speed and power after creation; AnimateSpeed replaces speed with a tweened value.
 */
using UnityEngine;
using DG.Tweening;

public class KuramaPhase3Bullet : MonoBehaviour
{
    // 弾の移動方向。
    private Vector3 velocity;

    // 弾の速度。
    private float speed;

    // 弾の威力
    private int power;

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        speed = 0f;
        power = 0;
        velocity = Vector3.zero;

        float size = 0.1f;
        transform.localScale = new Vector3(size, size, size);

        transform.DOScale(1.5f, 1.5f);
    }

    // Update is called every frame, if the MonoBehaviour is enabled.
    void Update()
    {
        transform.position += speed * velocity * Time.deltaTime;

        // Points the object's local up axis opposite the direction of travel.
        transform.up = -velocity.normalized;
    }

    // 当たり判定
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("DeadWall") || collision.CompareTag("DeadWallBottom"))
        {
            Destroy(gameObject);
        }
    }

    // 弾だまの速度をじょじょに上げるやつ
    public void AnimateSpeed(float startSpeed, float finalSpeed, float duration)
    {
        // The start getter returns the captured startSpeed, so the tween begins there whatever
        // speed was before; each step writes speed, which Update reads.
        DOTween.To(
            () => startSpeed,
            x => speed = x,
            finalSpeed,
            duration
        );
    }

    /*getter,setter部分*/
    public void SetVelocity(Vector3 v)
    {
        velocity = v;
    }

    public Vector3 GetVelocity()
    {
        return velocity;
    }

    public void SetSpeed(float s)
    {
        speed = s;
    }

    public float GetSpeed()
    {
        return speed;
    }

    public void SetPower(int p)
    {
        power = p;
    }

    public int GetPower()
    {
        return power;
    }
}
