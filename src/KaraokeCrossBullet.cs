using UnityEngine;
using DG.Tweening;

/// <summary>
/// Bullet that flies to one pentagon point, traces three edges with the other four bullets, then
/// heads at the boss centre at its set speed.
/// </summary>
public class KaraokeCrossBullet : MonoBehaviour
{
    enum eStep
    {
        Move,           // 移動中
        Stop,           // 着弾後の停止状態
        MoveToVertex,   // 目標の頂点に移動中
        Cross,          // 蒼星紅魄発射
    }

    private Vector3 velocity;       // 移動方向
    private float speed;            // 速度（単位）
    private int power;              // 威力
    private float moveTime;         // 着弾時間
    private Vector3 firstTarget;    // 初めの着弾座標
    private int Id;                 // 頂価値のID
    private Vector3 targetPosition; // 目標の弾の位置
    private Vector3 startPosition;  // 蒼星紅魄開始位置
    /// <summary>
    /// Shared by every bullet of this class; the index is the bullet's Id, so Id must be 0 to 4.
    /// </summary>
    private static Vector3[] savedPositions = new Vector3[5];   // 各IDの位置を保存する配列
    private static bool[] positionsSaved = new bool[5];         // 各IDが位置を保存したか
    /// <summary>
    /// Counts bullets that have finished their stop; at 5 every bullet starts the vertex phase, and
    /// the last one to leave returns the count to 0.
    /// </summary>
    private static int savedPositionCount = 0;                  // 保存された位置の数
    private int vertexMoveCount;                                // 移動回数のカウント用
    private const int maxVertexMoves = 3;                       // 3回移動
    private readonly float moveDuration = 1f;                   // 弾の移動時間
    private float vertexMoveTime = 1f;                          // 辺をたどるときの移動時間
    private Transform bossTransform;                            // 中心位置
    private BossKurama bossKurama;                              // ボススクリプトへの参照
    private PentagonManager pentagonManager;                    // PentagonManagerへの参照
    private eStep step;                                         // 弾の状態

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        speed = 0f;
        power = 0;
        velocity = Vector3.zero;
        step = eStep.Move;
        moveTime = moveDuration;
        // Assumes the bullet is spawned as a child of the boss, whose first child holds the
        // PentagonManager.
        bossTransform = transform.parent;
        bossKurama = transform.parent.GetComponent<BossKurama>();
        pentagonManager = bossTransform.GetChild(0).GetComponent<PentagonManager>();
    }

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // 着弾点への移動は1回だけ始める（SetFirstTarget は生成直後に呼ばれる）
        Move();
    }

    // Update is called every frame, if the MonoBehaviour is enabled.
    void Update()
    {
        // Move and MoveToVertex do nothing per frame because those moves are driven by tweens.
        switch (step)
        {
            case eStep.Move:
                break;

            case eStep.Stop:
                // After landing, waits moveDuration (1 second) before reporting its position.
                moveTime -= Time.deltaTime;
                if (moveTime <= 0f)
                {
                    PrepareVertexMove();
                }
                break;

            case eStep.MoveToVertex:
                break;

            case eStep.Cross:
                MoveToCross();
                break;
        }
    }

    // 動くメソッド
    void Move()
    {
        // ターゲット座標に向かって移動
        transform.DOMove(firstTarget, moveDuration)
            .SetEase(Ease.Linear)   // 一定速度で移動
            .OnComplete(() =>
            {
                pentagonManager.SetVertex(Id, transform.position);
                step = eStep.Stop;  // 移動終了したら、処理終了
            });
    }

    // 位置保存と、次のステップに進む
    void PrepareVertexMove()
    {
        // 各弾は1回だけ報告する
        if (!positionsSaved[Id])
        {
            savedPositions[Id] = transform.position;
            positionsSaved[Id] = true;
            savedPositionCount++;
        }

        // 5つ揃ったら全ての弾が辺をたどり始める（最後に出発した弾が次の弾幕のためにリセットする）
        if (savedPositionCount == 5)
        {
            positionsSaved[Id] = false;
            if (System.Array.IndexOf(positionsSaved, true) < 0) ResetPositionSaved();
            vertexMoveCount = 0;
            step = eStep.MoveToVertex;
            MoveToVertex();
        }
    }

    // 辺をたどる
    void MoveToVertex()
    {
        // After three hops each bullet sits three points further on, for example Id 0 ends on
        // point 3.
        if (vertexMoveCount >= maxVertexMoves)
        {
            PrepareCrossMove();
            return;
        }

        vertexMoveCount++;

        // Wraps 4 back to 0 so the walk goes round the pentagon.
        int nextId = (Id + 1) % 5;

        // Uses the points saved by all five bullets, not their live positions.
        targetPosition = savedPositions[nextId];    // 移動する弾の目標位置

        transform.DOMove(targetPosition, vertexMoveTime)
        .SetEase(Ease.OutCubic)   // 減速しながら移動
        .OnStart(() => {        // 処理開始時
            // Only the bullet holding Id 0 plays the sound, so it sounds once per hop rather than
            // five times.
            if (Id == 0) {
                SoundManager.Instance.PlaySFX(SFX.SE_Track_Collection, 67); // SE「アルペジオ」(1)を再生
            }
        })
        .OnComplete(() =>     // 移動が終了したら
        {
            // Id changes to the reached point so the next hop targets the one after it.
            Id = nextId;
            MoveToVertex();
        });
    }

    // 位置を保存し、次のステップに進む
    void PrepareCrossMove()
    {
        // Direction is fixed from here, so later boss movement does not steer the bullet.
        startPosition = transform.position;

        // ボスが存在すれば位置を、なければ原点を目標にする
        targetPosition = (bossTransform != null) ? bossTransform.position : Vector3.zero;

        // 五角形を消す
        if(Id == 0)
        {
            // Only Id 0 hides the shared pentagon so it is hidden once.
            pentagonManager.HidePentagon();
        }
        
        // 弾出現の処理を許可
        bossKurama.SetKaraokePointFlag(false);

        // 状態変更
        step = eStep.Cross;
    }

    // 十字に進む
    void MoveToCross()
    {
        // 移動方向を計算
        velocity = (targetPosition - startPosition).normalized;

        // 移動処理
        transform.position += speed * velocity * Time.deltaTime;
    }

    // 位置保存用変数のリセット
    void ResetPositionSaved()
    {
        // Clears the shared flags and count for the next volley.
        for (int i = 0; i < 5; i++)
        {
            positionsSaved[i] = false;
        }
        savedPositionCount = 0;
    }

    // 消す処理
    private void OnDestroy()
    {
        // 五角形を消す
        pentagonManager.HidePentagon();

        // KurabaのBossのflagを戻す
        bossKurama.SetKaraokePointFlag(false);

        // 途中で消えた弾幕の報告が次の弾幕に残らないようにする
        ResetPositionSaved();

        // 5つ揃う前に消えたら残りは辺をたどれないので、着弾前・停止中の残りの弾も消す
        if (step == eStep.Move || step == eStep.Stop)
        {
            foreach (KaraokeCrossBullet other in bossTransform.GetComponentsInChildren<KaraokeCrossBullet>())
            {
                if (other.step == eStep.Move || other.step == eStep.Stop) Destroy(other.gameObject);
            }
        }
    }

    // 当たり判定
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("DeadWall") || collision.CompareTag("DeadWallBottom"))
        {
            Destroy(gameObject);
        }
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

    public void SetId(int id)
    {
        Id = id;
    }

    public int GetId()
    {
        return Id;
    }

    public void SetFirstTarget(Vector3 t)
    {
        firstTarget = t;
    }
}
