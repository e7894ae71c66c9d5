using UnityEngine;

/// <summary>
/// Flies in a straight line toward where the player stood at spawn time; the direction is fixed
/// once and never re-aims.
/// </summary>
public class ThrowBeamPenLight : MonoBehaviour
{
    /// <summary>
    /// Unit direction from Start; if the player sits exactly on the spawn point this is zero and
    /// the bullet stays put.
    /// </summary>
    Vector3 targetVector;
    [SerializeField]
    float speed;

    // プレイヤーへ飛ばす光の強さ
    int power;

    // Start is called before the first frame update
    void Start()
    {
        // プレイヤーのポジション
        Vector3 playerPosition = PlayerAccess.GetGameObject().transform.position;

        // ターゲット方向
        targetVector = (playerPosition - transform.position).normalized;
    }

    // Update is called once per frame
    void Update()
    {
        // 移動
        transform.position += targetVector * speed * Time.deltaTime;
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
    /// プレイヤーへ飛ばす光の強さを設定する関数
    /// </summary>
    /// <param name="p">光の強さ</param>
    public void SetPower(int p)
    {
        // Stored only; this class never reads power itself, callers fetch it through GetPower.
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
