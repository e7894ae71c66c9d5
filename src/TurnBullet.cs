/*
 * Moves a pooled bullet along its own up axis while turning it about z at a fixed rate. It returns
 * the bullet through ObjectPooler, keyed by the prefab the spawner set, when its lifetime ends or
 * it enters a DeadWall or DeadWallBottom trigger. OnDisable and OnEnable share isReturned, so only
 * a real take from the pool restarts the elapsed time.
 */
using UnityEngine;

/// <summary>
/// 飛びながら左右どちらかへ曲がり続ける弾（ペンライト弾）。
/// 進行方向は自身の上方向（transform.up）で、生成側が回転で初期方向を決める。寿命が尽きるか画面外の壁（DeadWall）でプールへ戻る。
/// </summary>
public class TurnBullet : MonoBehaviour
{
    /// <summary>
    /// 曲がる向き。値はZ軸回転の符号（Right:時計回り -1 / Left:反時計回り +1）なので、-1・1 からキャストしてもよい
    /// </summary>
    public enum eDirection
    {
        Right = -1,
        Left = 1
    }

    [Header("旋回設定")]
    [SerializeField]
    [Tooltip("1秒あたりに曲がる角度（度）")]
    private float turnAnglePerSecond = 45f;

    // 曲がる向き
    private eDirection turnDirection = eDirection.Right;
    // 速さ
    private float speed;
    // 寿命（秒）。0以下なら寿命なし
    private float lifeTime;
    // 生成からの経過時間
    private float elapsedTime;
    // 生成元のプレハブ（プールへ戻すときのキー）
    private GameObject poolPrefab;

    /// <summary>
    /// 弾の威力（プレイヤーへのダメージ）
    /// </summary>
    public float Power { get; private set; }

    // プールへ戻って次の取り出しを待っているか（最初の生成も含む）
    private bool isReturned = true;

    /// <summary>
    /// プールから取り出されるたびに経過時間を戻す。ポーズでコンポーネントだけ無効→有効になったときは続きから飛ぶ
    /// </summary>
    void OnEnable()
    {
        if (!isReturned)
        {
            return;
        }

        isReturned = false;
        elapsedTime = 0f;
    }

    void OnDisable()
    {
        // activeInHierarchy is already false when the GameObject or a parent was deactivated, as
        // on a pool return, but stays true when only this component was disabled; only the former
        // marks the bullet as returned.
        if (!gameObject.activeInHierarchy)
        {
            isReturned = true;
        }
    }

    void Update()
    {
        float deltaTime = Time.deltaTime;

        // 向きを少しずつ回してから、その向きへ進む
        float turn = (int)turnDirection * turnAnglePerSecond * deltaTime;
        // Casting Right or Left to -1 or +1 sets the sign. With Right, the default 45 per second
        // and a 0.02 s frame, the bullet turns -0.9 degrees about its own z axis, then moves along
        // the new up.
        transform.rotation = transform.rotation * Quaternion.Euler(0f, 0f, turn);
        transform.position += transform.up * speed * deltaTime;

        elapsedTime += deltaTime;
        // A lifeTime of 0 or less never expires, so only a wall trigger returns the bullet.
        if (lifeTime > 0f && elapsedTime >= lifeTime)
        {
            ReturnToPoolOrDestroy();
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("DeadWall") || collision.CompareTag("DeadWallBottom"))
        {
            ReturnToPoolOrDestroy();
        }
    }

    /// <summary>
    /// プールから出た弾はプールへ戻し、それ以外は破棄する
    /// </summary>
    public void ReturnToPoolOrDestroy()
    {
        ObjectPooler.ReturnOrDestroy(poolPrefab, gameObject);
    }

    /*getter,setter部分*/
    public void SetTurnDirection(eDirection direction)
    {
        turnDirection = direction;
    }

    public void SetSpeed(float s)
    {
        speed = s;
    }

    public void SetPower(int p)
    {
        Power = p;
    }

    // 寿命を設定し、経過時間を数え直す
    public void SetLifeTime(float time)
    {
        lifeTime = time;
        elapsedTime = 0f;
    }

    public void SetPoolPrefab(GameObject prefab)
    {
        poolPrefab = prefab;
    }
}
