using UnityEngine;

/// <summary>
/// Tossed once on Start with a random-strength impulse, then left to gravity and physics until it
/// hits a dead wall.
/// </summary>
public class ThrowRandomPenLight : MonoBehaviour
{
    // 投げる力
    [SerializeField]
    [CustomLabel("投げる力")]
    float throwForce = 5f;

    // rigidbody
    Rigidbody2D rb;

    // プレイヤーへ飛ばす光の強さ
    int power;

    // 力の倍率
    [SerializeField]
    [CustomLabel("力の倍率の最小値")]
    [Range(0, 1)]
    float ForceMultiplierMin;

    // 力の倍率
    [SerializeField]
    [CustomLabel("力の倍率の最大値")]
    [Range(0, 1)]
    float ForceMultiplierMax;



    // 投げる方向
    [SerializeField]
    [CustomLabel("投げる方向")]
    eThrowDirection _eThrowDirection;
    /// <summary>
    /// The enum values are used as signs: Left is +1 so a positive angle rotates counter-clockwise
    /// (leftward), Right is -1 rotating clockwise.
    /// </summary>
    public enum eThrowDirection
    {
        /// <summary>
        /// Changing these values from ±1 would scale the tilt angle, not just flip it.
        /// </summary>
        Left = 1,
        Right = -1,
    }

    // 投げる角度
    [SerializeField]
    [CustomLabel("投げる角度(度)")]
    [Tooltip("上方向を基準として何度傾けるかを表す。")]
    float throwAngle;

    // Start is called before the first frame update
    void Start()
    {
        // RigidBodyを取得
        rb = GetComponent<Rigidbody2D>();
        
        // 上方向に投げる
        ThrowUpward();
    }

    /// <summary>
    /// 指定した方向に投げる関数
    /// </summary>
    void ThrowUpward()
    {
        // ForceMultiplierMinからForceMultiplierMaxの範囲から乱数で投げる力の
        // 倍率を決める
        float multiplier = Random.Range(ForceMultiplierMin, ForceMultiplierMax);

        // リセットする
        rb.velocity = Vector2.zero;

        // 上向きの方向ベクトル
        Vector3 upward = Vector3.up;

        // 投げる方向の列挙型を直接intにして角度の変数に掛けているので、
        // 角度は正の値で設定しておけば、左に投げる時は左に、右に投げる時は
        // 右に傾く
        upward = Quaternion.Euler(0, 0, (int)_eThrowDirection * throwAngle) * upward;

        // Impulse size is throwForce times a multiplier in [Min, Max]; e.g. 5 × 0.6 gives 3. A
        // multiplier of 0 drops it straight down.
        rb.AddForce(upward * throwForce * multiplier, ForceMode2D.Impulse); // 上方向に力を加える
    }

    // DeadWallに触れたら消去する
    void OnTriggerEnter2D(Collider2D collision)
    {
        // タグごとにフィルターをかける
        if (collision.CompareTag("DeadWall") ||
            collision.CompareTag("DeadWallBottom"))
        {
            // 消去
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// 投げる方向を設定する関数
    /// </summary>
    /// <param name="direction">投げる方向</param>
    public void SetThrowDirection(eThrowDirection direction)
    {
        // Only takes effect if called before Start, since the throw happens once there.
        _eThrowDirection = direction;
    }

    /// <summary>
    /// プレイヤーへ飛ばす光の強さを設定する関数
    /// </summary>
    /// <param name="p">光の強さ</param>
    public void SetPower(int p)
    {
        power = p;
    }

    /// <summary>
    /// プレイヤーへ飛ばす光の強さを返す関数
    /// </summary>
    /// <returns>光の強さ</returns>
    public int GetPower()
    {
        return power;
    }
}
