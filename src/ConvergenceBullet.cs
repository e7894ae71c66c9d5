/*
 * Moves a bullet in a straight line until it touches a "Wall" trigger, then greys it and holds it
 * there until six seconds from spawn have passed. It then swaps its material, eases toward a
 * stored target while shrinking to nothing, and destroys itself when that one-second tween ends.
 * Update runs these phases through a step counter (0 moving, 1 waiting, 2 idle), and the bStop
 * flag set in OnTriggerEnter2D is what moves it out of step 0. Until the public setters are
 * called, Awake's zeros leave the bullet still and aimed at the world origin.
 */
using UnityEngine;
using DG.Tweening;

public class ConvergenceBullet : MonoBehaviour
{
    // Fields
    private Vector3 velocity;
    private float speed;
    private int power;
    private bool bStop;
    private int step;
    readonly float liveDuration = 6f;
    private float lifeTime;
    readonly float moveDuration = 1f;
    Vector3 targetPos;

    [SerializeField] Material addMat;

    // General methods
    private void Awake()
    {
        this.speed = 0;
        this.power = 0;
        this.velocity = Vector3.zero;
        this.bStop = false;
        this.step = 0;
        this.lifeTime = 0;
        this.targetPos = Vector3.zero;
    }

    private void Start()
    {
    }

    private void Update()
    {
        // lifeTime counts from the first frame in every step, so a bullet that hits a wall after
        // six seconds starts converging on the very next frame.
        this.lifeTime += Time.deltaTime;
        switch (this.step)
        {
            case 0:
                {
                    this.UpdatePosition();
                    if (this.bStop)
                    {
                        this.GetComponent<SpriteRenderer>().color = Color.gray;
                        // Step 1 is reached only after a wall hit; a bullet that never hits one
                        // stays in step 0 and keeps moving.
                        this.step++;
                    }
                }
                break;
            case 1:
                if (this.lifeTime >= this.liveDuration)
                {
                    GetComponent<SpriteRenderer>().material = addMat;
                    this.transform.DOMove(this.targetPos, this.moveDuration).SetEase(Ease.InCubic);
                    this.transform.DOScale(0f, this.moveDuration).SetEase(Ease.InCubic);

                    // The delay matches the tween length, so the object is removed as the shrink
                    // finishes.
                    Destroy(this.gameObject, this.moveDuration);

                    // Moving to step 2 keeps the tweens from being started again on every later
                    // frame.
                    this.step++;
                }
                break;
            case 2:
                // do nothing
                break;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("DeadWall") || collision.CompareTag("DeadWallBottom"))
        {
            // There is no return here, so the Wall check below still runs in this same call.
            Destroy(this.gameObject);
        }

        if (collision.CompareTag("Wall"))
        {
            if (!this.bStop)
            {
                this.bStop = true;
            }
        }
    }

    // Custom methods
    public void SetVelocity(Vector3 v)
    {
        this.velocity = v;
    }

    public void SetSpeed(float s)
    {
        this.speed = s;
    }

    public float GetSpeed()
    {
        return this.speed;
    }

    public void SetPower(int p)
    {
        this.power = p;
    }

    public int GetPower()
    {
        return this.power;
    }

    public void SetTargetPos(Vector3 pos)
    {
        this.targetPos = pos;
    }

    public Vector3 GetTargetPos()
    {
        return this.targetPos;
    }

    private void UpdatePosition()
    {
        // Speed scales velocity directly, so a velocity of (1,0,0) at speed 3 moves 3 units per
        // second along x.
        this.transform.position += this.speed * this.velocity * Time.deltaTime;
    }

    private void Convergence()
    {
        this.velocity = (this.targetPos - this.transform.position).normalized;
        this.speed += Time.deltaTime;
    }
}
