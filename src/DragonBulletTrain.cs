/*
 * Drives a dragon-shaped train of segments that crosses the screen along a sine path, then hides
 * and comes back after a delay. While no run is active, Update starts one once Time.time reaches
 * nextSpawnTime. During a run it checks segment health, may end the run early, advances the head's
 * distance and places each segment a fixed offset behind it on the same curve. Segments are
 * instantiated on the first run and reused after that, hidden between runs and given fresh health
 * only when one has died. Killing the head starts a coroutine that forces the others to die one at
 * a time and then damages the object tagged Boss.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections; // コルーチン用に追加

/// <summary>
/// ExecuteInEditMode makes Start and Update run in the editor as well; Update returns there, so a
/// dragon is built and moved only in play mode and no segment is left in the edited scene.
/// </summary>
[ExecuteInEditMode]
public class DragonBulletTrain : MonoBehaviour
{
    [Header("弾の設定")]
    [SerializeField][CustomLabel("弾の数")] private int bulletCount = 5;
    [SerializeField][CustomLabel("弾のプレハブ")] private GameObject bulletPrefab; // 汎用弾プレハブ（バックアップ用）
    /// <summary>
    /// Path distance between consecutive body and tail segments; the head-to-first-body gap uses
    /// headBodySpacing instead, so with defaults segment 4 trails the head by 0.4 + 0.25 * 3 =
    /// 1.15.
    /// </summary>
    [SerializeField][CustomLabel("胴体・尾部の弾の間隔")] private float bulletSpacing = 0.25f;
    [SerializeField][CustomLabel("頭部と胴体の間の間隔")] private float headBodySpacing = 0.4f; // 頭部と胴体の間隔を詰める
    /// <summary>
    /// Each run draws its speed between these two values, in path distance per second; because x
    /// moves by direction * distance, this is also the horizontal speed.
    /// </summary>
    [SerializeField][CustomLabel("最小スピード")] private float speedMin = 1.0f; // スピードを変更
    [SerializeField][CustomLabel("最大スピード")] private float speedMax = 2.0f; // スピードを変更
    
    [Header("連鎖破壊設定")]
    [SerializeField][CustomLabel("連鎖破壊間隔（フレーム）")] private int chainDestructionFrameInterval = 20;
    
    [Header("開始座標の設定")]
    [SerializeField] private Vector2 startPositionL = new Vector2(-10.3f, 1.66f); // 左開始座標
    [SerializeField] private Vector2 startPositionR = new Vector2(10.05f, 1.66f); // 右開始座標
    
    [Header("龍の部位別プレハブ設定")]
    [SerializeField][CustomLabel("頭部プレハブ")] private GameObject headPrefab;
    [SerializeField][CustomLabel("胴体プレハブ")] private GameObject bodyPrefab;
    [SerializeField][CustomLabel("尾部プレハブ")] private GameObject tailPrefab;
    
    [Header("Sin波設定")]
    [SerializeField] private float waveAmplitudeMin = 3f; // Sin波の振幅を変更
    [SerializeField] private float waveAmplitudeMax = 6.4f; // Sin波の振幅を変更
    [SerializeField] private float waveFrequencyMin = 0.5f; // Sin波の周波数を変更
    [SerializeField] private float waveFrequencyMax = 2f; // Sin波の周波数を変更
    
    [Header("龍のリサイクル設定")]
    [SerializeField][CustomLabel("龍の移動間隔（秒）")] private float dragonInterval = 3f;
    /// <summary>
    /// A run ends once the head's x passes +screenBoundary while moving right, or -screenBoundary
    /// while moving left.
    /// </summary>
    [SerializeField][CustomLabel("画面外判定距離")] private float screenBoundary = 12f;
    
    [Header("早期リセット設定")]
    [SerializeField][CustomLabel("破壊時の早期リセット間隔（秒）")] private float earlyResetInterval = 1f;
    /// <summary>
    /// Delay before the next run when every segment has died and the run is cut short.
    /// </summary>
    [SerializeField][CustomLabel("全滅時の早期リセット間隔（秒）")] private float allDeadResetInterval = 0.5f;
    /// <summary>
    /// When false, a run whose segments are all dead keeps going until it leaves the screen.
    /// </summary>
    [SerializeField][CustomLabel("早期リセット有効")] private bool enableEarlyReset = true;
    
    [Header("弾体力設定")]
    [SerializeField][CustomLabel("各弾の初期体力")] private float bulletInitialHp = 100f;
    
    [Header("龍の部位無敵設定")]
    [SerializeField][CustomLabel("頭部のみダメージ受ける")] private bool onlyHeadTakesDamage = true; // true: 頭部のみダメージ、false: 全部位ダメージ

    /// <summary>
    /// Segments in train order, head first, filled once by CreateBullets and kept across runs; a
    /// missing prefab is skipped there, so the list can hold fewer than bulletCount entries.
    /// </summary>
    private List<GameObject> bullets = new List<GameObject>();
    private List<Vector3> pathPoints = new List<Vector3>();
    private float speed;
    private int direction = 1; // 1: 左→右, -1: 右→左
    private bool isFirstDragon = true; // 最初の龍かどうか
    private float waveAmplitude;
    private float waveFrequency;
    /// <summary>
    /// Set when a dead segment is seen during a run; StopDragon leaves it set, so the next
    /// StartDragon restores every segment's health and then clears it.
    /// </summary>
    private bool anyBulletDead = false; // 1つでも死亡チェック
    /// <summary>
    /// Stops the chain from being started twice; both StartDragon and StopDragon clear it.
    /// </summary>
    private bool isChainDestruction = false; // 連鎖破壊フラグ
    private Coroutine chainDestructionCoroutine; // 連鎖破壊コルーチン参照
    
    // 龍の動き制御
    private Vector3 startPosition;
    /// <summary>
    /// Path distance the head has travelled in the current run; each segment sits at this distance
    /// minus its offset.
    /// </summary>
    private float distance = 0f;
    private bool isActive = false;
    /// <summary>
    /// Time.time at which Update starts the next run while none is active; set by
    /// ScheduleNextDragon or ScheduleEarlyReset.
    /// </summary>
    private float nextSpawnTime = 0f;
    private int lastDirection = 1; // 前回の方向を記録
    /// <summary>
    /// Limits an early reset to once per run; cleared whenever a run starts or stops.
    /// </summary>
    private bool earlyResetTriggered = false; // 早期リセット発動済みフラグ
    
    /// <summary>
    /// Holds the latest status message just before it is passed to Debug.Log.
    /// </summary>
    private string _log = "";

    /// <summary>
    /// Also runs in the editor, where it only clamps the count and sets nextSpawnTime; the first
    /// run starts dragonInterval seconds after this call.
    /// </summary>
    void Start()
    {
        // 弾の数が3未満の場合は3に設定（頭部、胴体、尾部）
        if (bulletCount < 3)
        {
            bulletCount = 3;
            Debug.LogWarning("弾の数が3未満のため、3に自動設定されました。");
        }
        
        // 最初の龍を開始
        ScheduleNextDragon();
    }

    void Update()
    {
        // エディタ上（再生外）では龍を生成・移動しない
        if (!Application.isPlaying) return;

        // アクティブでない場合、次の生成時間をチェック
        if (!isActive && Time.time >= nextSpawnTime)
        {
            // StartDragon sets isActive, so the block below also runs in this same frame.
            StartDragon();
        }

        // アクティブな場合の更新
        if (isActive)
        {
            // 弾の死亡チェック
            CheckBulletDeathStatus();
            
            // 早期リセット条件チェック
            if (enableEarlyReset && !earlyResetTriggered)
            {
                // Only the all-dead case ends a run early; a run with just some dead segments
                // keeps moving until it is off screen.
                CheckEarlyReset();
            }
            
            // Movement runs before the bounds check, so the check sees this frame's head distance.
            UpdateDragonMovement();
            CheckScreenBounds();
        }
    }
    
    void CheckEarlyReset()
    {
        int aliveBulletCount = GetAliveBulletCount();
        
        // 全ての弾が死亡
        if (aliveBulletCount == 0)
        {
            TriggerEarlyReset(allDeadResetInterval, "全ての弾が破壊されました");
            return;
        }
    }
    
    int GetAliveBulletCount()
    {
        int aliveCount = 0;
        foreach (GameObject bullet in bullets)
        {
            // A segment counts as alive only if it exists, is active in the hierarchy and has a
            // health component that is not dead.
            if (bullet != null && bullet.activeInHierarchy)
            {
                DragonBulletHealth health = bullet.GetComponent<DragonBulletHealth>();
                if (health != null && !health.IsDead())
                {
                    aliveCount++;
                }
            }
        }
        return aliveCount;
    }
    
    /// <summary>
    /// Stops the current run without the normal interval; the next run starts resetDelay seconds
    /// after this call.
    /// </summary>
    void TriggerEarlyReset(float resetDelay, string reason)
    {
        if (earlyResetTriggered) return; // 既に発動済みなら重複実行しない
        
        earlyResetTriggered = true;
        _log = $"早期リセット発動: {reason}。{resetDelay}秒後に次の龍を開始します。";
        Debug.Log(_log);
        
        // 現在の龍を停止して、早めに次の龍をスケジュール
        ScheduleEarlyReset(resetDelay);
    }
    
    void ScheduleEarlyReset(float delay)
    {
        // StopDragon(false) hides the segments but skips ScheduleNextDragon, so the shorter delay
        // set on the next line is not overwritten.
        StopDragon(false); // 自動スケジュールを無効にして停止
        // Example: at Time.time 10 with a delay of 0.5, the next run starts at 10.5 instead of 10
        // + dragonInterval.
        nextSpawnTime = Time.time + delay;
    }
    
    /// <summary>
    /// The head is checked before the rest; its death starts the chain and marks the train for a
    /// health reset on the next run, as any other dead segment does, so a dragon that leaves the
    /// screen before the chain reaches its body does not come back with a dead head.
    /// </summary>
    void CheckBulletDeathStatus()
    {
        bool hasDead = false;
        
        // 頭部（バグ対策）
        if (bullets.Count > 0 && bullets[0] != null && bullets[0].activeInHierarchy)
        {
            DragonBulletHealth headHealth = bullets[0].GetComponent<DragonBulletHealth>();
            if (headHealth != null && headHealth.IsDead() && !isChainDestruction)
            {
                // 頭部が破壊されたら連鎖破壊開始
                anyBulletDead = true;
                StartChainDestruction();
                return;
            }
        }
        
        // その他の弾のチェック
        foreach (GameObject bullet in bullets)
        {
            if (bullet != null && bullet.activeInHierarchy)
            {
                DragonBulletHealth health = bullet.GetComponent<DragonBulletHealth>();
                if (health != null && health.IsDead())
                {
                    hasDead = true;
                    break;
                }
            }
        }
        
        // Logs once per run, because anyBulletDead stays true until StartDragon clears it; a dead
        // head sets the flag above without this log.
        if (hasDead && !anyBulletDead)
        {
            anyBulletDead = true;
            _log = "龍の弾が破壊されました。次回移動時にリセットされます。";
            Debug.Log(_log);
        }
    }
    
    void StartChainDestruction()
    {
        if (isChainDestruction) return; // 既に連鎖破壊中なら何もしない
        
        isChainDestruction = true;
        _log = "龍の頭部が破壊されました！連鎖破壊を開始します。";
        Debug.Log(_log);
        
        // 2番目の弾から順番に破壊を開始
        chainDestructionCoroutine = StartCoroutine(ChainDestructionCoroutine());
    }
    
    System.Collections.IEnumerator ChainDestructionCoroutine()
    {
        // Starts at index 1 because the head is already dead; missing or inactive segments are
        // skipped without waiting, so with five live segments the fourth kill comes 80 frames
        // after the start.
        for (int i = 1; i < bullets.Count; i++)
        {
            if (bullets[i] != null && bullets[i].activeInHierarchy)
            {
                // 指定フレーム数だけ待機
                for (int frame = 0; frame < chainDestructionFrameInterval; frame++)
                {
                    yield return null; // 1フレーム待機
                }
                
                // Health is read after the wait, so a segment that died in the meantime is neither
                // killed again nor logged.
                DragonBulletHealth health = bullets[i].GetComponent<DragonBulletHealth>();
                if (health != null && !health.IsDead())
                {
                    // 体力を0にして死亡させる（強制死亡）
                    health.SetHp(0);
                    health.ForceDeath(); // 強制死亡処理
                    
                    _log = $"連鎖破壊: 弾{i}が破壊されました";
                    Debug.Log(_log);
                }
            }
        }
        
        _log = "連鎖破壊が完了しました。";
        Debug.Log(_log);
        // Reached only if the coroutine is not stopped first, so a dragon that leaves the screen
        // mid-chain deals no damage to the boss; it is also reached when every segment was
        // skipped.
        float indirectDamage = 200f;
        GameObject boss = GameObject.FindGameObjectWithTag("Boss");
        boss.GetComponent<BossWadatsumi>().IndirectDamage(indirectDamage);
    }

    void ScheduleNextDragon()
    {
        // 現在時刻 + インターバルで次の生成時間を設定
        nextSpawnTime = Time.time + dragonInterval;
    }
    
    void StartDragon()
    {
        isActive = true;
        // Sets the head back to the start of the path for the new run.
        distance = 0f;
        pathPoints.Clear();
        
        // 連鎖破壊状態をリセット
        isChainDestruction = false;
        earlyResetTriggered = false; // 早期リセットフラグをリセット
        // Stops any chain still running from the previous run.
        if (chainDestructionCoroutine != null)
        {
            StopCoroutine(chainDestructionCoroutine);
            chainDestructionCoroutine = null;
        }
        // r runs from 0 to 100 inclusive, 101 values; the 31 values from 0 to 30 play clip 77 and
        // the rest play clip 78.
        int r = Random.Range(0, 100 + 1);

        int N = 30;
        if (r <= N)
        {
            SoundManager.Instance.PlaySFX(SFXName.SFXOnePart, 77);
        }
        else
        {
            SoundManager.Instance.PlaySFX(SFXName.SFXOnePart, 78);
        }
        // ランダムなパラメータを生成
        InitializeRandomParameters();
        
        // 弾を生成（最初の1回のみ）
        if (bullets.Count == 0)
        {
            // Segments are built only on the first run, so changing bulletCount afterwards does
            // not add or remove any.
            CreateBullets();
        }
        
        // 弾の体力をリセット（1つでも死亡していた場合）
        if (anyBulletDead)
        {
            ResetBulletHealth();
            anyBulletDead = false;
            _log = "龍の弾体力がリセットされました。";
            Debug.Log(_log);
        }
        
        // 弾を表示
        SetBulletsActive(true);
        
        // 弾の位置を初期化
        ResetBulletPositions();
    }
    
    /// <summary>
    /// Restores every segment, dead or alive, and turns super mode off; the damage setting from
    /// SetCanTakeDamage is left unchanged.
    /// </summary>
    void ResetBulletHealth()
    {
        foreach (GameObject bullet in bullets)
        {
            if (bullet != null)
            {
                DragonBulletHealth health = bullet.GetComponent<DragonBulletHealth>();
                if (health != null)
                {
                    health.SetHp(bulletInitialHp);
                    health.ResetDeathFlag();
                    health.SetSuperMode(false); // 無敵状態もリセット
                }
            }
        }
    }
    
    
    
    
    
    void InitializeRandomParameters()
    {
        speed = Random.Range(speedMin, speedMax);
        
        // 方向の決め方を変更
        DetermineDirection();

        // Startポイントを判別
        SetStartPosition();
        
        // Sin波のパラメータ（振幅・周波数は毎回ランダム）
        waveAmplitude = Random.Range(waveAmplitudeMin, waveAmplitudeMax);
        waveFrequency = Random.Range(waveFrequencyMin, waveFrequencyMax);
        
        _log = $"龍開始: 方向={GetDirectionString()}, 速度={speed:F2}, 振幅={waveAmplitude:F2}, 周波数={waveFrequency:F2}";
        Debug.Log(_log);
    }
    
    /// <summary>
    /// The first run picks -1 or 1 with equal odds, since the int Random.Range excludes 2; later
    /// runs negate lastDirection, so runs alternate sides.
    /// </summary>
    void DetermineDirection()
    {
        if (isFirstDragon)
        {
            // 最初の龍はランダム
            direction = Random.Range(0, 2) == 0 ? -1 : 1;
            isFirstDragon = false;
        }
        else
        {
            // 2体目以降は前回の逆方向
            direction = -lastDirection;
        }
        
        // 今回の方向を記録
        lastDirection = direction;
    }
    
    /// <summary>
    /// Moving this object also moves its child segments, but ResetBulletPositions sets their world
    /// positions right afterwards.
    /// </summary>
    void SetStartPosition()
    {
        if (direction == 1)
        {
            startPosition = new Vector3(startPositionL.x, startPositionL.y, transform.position.z);
        }
        else
        {
            startPosition = new Vector3(startPositionR.x, startPositionR.y, transform.position.z);
        }
        
        // 親オブジェクトの位置を開始座標に設定
        transform.position = startPosition;
    }
    
    string GetDirectionString()
    {
        return direction == 1 ? "左→右" : "右→左";
    }
    
    // 部位に応じてプレハブを取得
    GameObject GetPrefabForPosition(int index)
    {
        if (index == 0) // 頭部
        {
            return headPrefab;
        }
        else if (index == bulletCount - 1) // 尾部
        {
            return tailPrefab;
        }
        else // 胴体
        {
            return bodyPrefab;
        }
    }
    
    // 部位判定メソッド
    bool IsHead(int index) => index == 0;
    bool IsBody(int index) => index > 0 && index < bulletCount - 1;
    bool IsTail(int index) => index == bulletCount - 1;
    
    void CreateBullets()
    {
        for (int i = 0; i < bulletCount; i++)
        {
            // 部位に応じてプレハブを選択
            GameObject selectedPrefab = GetPrefabForPosition(i);
            
            if (selectedPrefab == null)
            {
                Debug.LogError($"部位{i}のプレハブが設定されていません。");
                continue;
            }
            
            // 選択したプレハブを生成
            GameObject bullet = Instantiate(selectedPrefab, transform);
            
            // DragonBulletHealthコンポーネントがあるかチェック
            if (bullet.GetComponent<DragonBulletHealth>() == null)
            {
                // Adding the component where it is missing gives every stored segment the
                // DragonBulletHealth that the health checks look up.
                bullet.AddComponent<DragonBulletHealth>();
            }
            
            // 弾の体力を初期化
            DragonBulletHealth health = bullet.GetComponent<DragonBulletHealth>();
            health.SetHp(bulletInitialHp);
            
            // 無敵設定を適用
            SetBulletInvincibility(health, i);
            
            bullets.Add(bullet);
        }
        
        _log = $"龍弾を作成: 頭部×1, 胴体×{bulletCount - 2}, 尾部×1";
        Debug.Log(_log);
    }
    
    /// <summary>
    /// With onlyHeadTakesDamage set, the head can take damage and the body and tail cannot;
    /// otherwise every segment can take damage.
    /// </summary>
    void SetBulletInvincibility(DragonBulletHealth bulletHealth, int index)
    {
        if (onlyHeadTakesDamage)
        {
            // 頭部のみダメージ受ける設定
            if (IsHead(index))
            {
                bulletHealth.SetCanTakeDamage(true); // ダメージを受ける
                _log = $"頭部（弾{index}）：ダメージを受ける設定";
                Debug.Log(_log);
            }
            else if (IsBody(index))
            {
                bulletHealth.SetCanTakeDamage(false); // 無敵
                _log = $"胴体（弾{index}）：無敵設定";
                Debug.Log(_log);
            }
            else if (IsTail(index))
            {
                bulletHealth.SetCanTakeDamage(false); // 無敵
                _log = $"尾部（弾{index}）：無敵設定";
                Debug.Log(_log);
            }
        }
        else
        {
            // 全部位ダメージ受ける設定
            bulletHealth.SetCanTakeDamage(true);
        }
    }

    /// <summary>
    /// Lines the segments up behind the start at negative path distances, using the same spacing as
    /// UpdateBulletPositions; with defaults segment 2 sits at distance -0.65 on the curve extended
    /// backwards.
    /// </summary>
    void ResetBulletPositions()
    {
        float totalOffset = 0f;
        for (int i = 0; i < bullets.Count; i++)
        {
            if (bullets[i] == null) continue;
            
            // 部位に応じて間隔を調整
            if (i == 1) // 頭部の次（胴体の開始）
            {
                totalOffset += headBodySpacing;
            }
            else if (i > 1) // 胴体・尾部
            {
                totalOffset += bulletSpacing;
            }
            // 頭部（i=0）はオフセット0のまま
            
            Vector3 pos = GetPositionAtDistance(-totalOffset);
            bullets[i].transform.position = pos;
        }
    }

    void SetBulletsActive(bool active)
    {
        foreach (GameObject bullet in bullets)
        {
            if (bullet != null)
            {
                bullet.SetActive(active);
            }
        }
    }

    void UpdateDragonMovement()
    {
        // At speed 1.5 and 60 frames per second, the head advances 0.025 per frame.
        distance += speed * Time.deltaTime;

        Vector3 headPos = GetPositionAtDistance(distance);
        pathPoints.Add(headPos);

        // Once more than bulletCount * 20 points are stored (100 with five segments), the oldest
        // bulletCount points are dropped.
        if (pathPoints.Count > bulletCount * 20)
        {
            pathPoints.RemoveRange(0, bulletCount);
        }

        UpdateBulletPositions();
    }

    /// <summary>
    /// Uses the head's position. With defaults moving right, the run ends at distance 12 - (-10.3)
    /// = 22.3, which takes 11.15 seconds at speed 2; trailing segments are hidden along with the
    /// head.
    /// </summary>
    void CheckScreenBounds()
    {
        Vector3 currentPos = GetPositionAtDistance(distance);
        
        bool offScreen = false;
        
        if (direction == 1 && currentPos.x > screenBoundary)
        {
            offScreen = true;
        }
        else if (direction == -1 && currentPos.x < -screenBoundary)
        {
            offScreen = true;
        }
        
        if (offScreen)
        {
            StopDragon(true); // 自動スケジュールを有効にして停止
        }
    }

    /// <summary>
    /// Hides every segment and clears the per-run flags; anyBulletDead is kept so that the next
    /// StartDragon can restore health.
    /// </summary>
    void StopDragon(bool scheduleNext = true)
    {
        isActive = false;
        isChainDestruction = false;
        earlyResetTriggered = false; // 早期リセットフラグをリセット
        if (chainDestructionCoroutine != null)
        {
            StopCoroutine(chainDestructionCoroutine);
        }
        SetBulletsActive(false);
        _log = "龍終了: " + GetDirectionString() + "に移動完了";
        Debug.Log(_log);
        
        if (scheduleNext)
        {
            ScheduleNextDragon(); // 次の龍をスケジュール
        }
    }

    /// <summary>
    /// Negative dist gives points behind the start on the same curve. Example: start (-10.3, 1.66),
    /// direction 1, frequency 1, amplitude 3 and dist 1.57 give about (-8.73, 4.66).
    /// </summary>
    Vector3 GetPositionAtDistance(float dist)
    {
        // x軸は常に方向に応じて進行、y軸は開始位置からのSin波
        float x = startPosition.x + (direction * dist);
        float y = startPosition.y + Mathf.Sin(dist * waveFrequency) * waveAmplitude;
        
        return new Vector3(x, y, transform.position.z);
    }

    void UpdateBulletPositions()
    {
        float segmentOffset = 0f;

        for (int i = 0; i < bullets.Count; i++)
        {
            if (bullets[i] == null) continue;
            
            // 弾が死亡していたらスキップ
            DragonBulletHealth health = bullets[i].GetComponent<DragonBulletHealth>();
            // Dead segments are hidden again every frame, so they stay hidden even after
            // SetBulletsActive(true).
            if (health != null && health.IsDead())
            {
                // 死亡している弾は非表示にして次へ
                bullets[i].SetActive(false);
                continue;
            }
            
            // 生きている弾のみ表示
            bullets[i].SetActive(true);

            // 部位に応じて間隔を調整
            if (i == 0)
            {
                // segmentOffset is reset here and set from the index for later bullets, so skipped
                // null or dead bullets keep their spacing.
                segmentOffset = 0f; // 頭部です
            }
            else if (i == 1)
            {
                segmentOffset = headBodySpacing; // 頭部と胴体の間隔
            }
            else
            {
                // Example with defaults: i = 3 gives 0.4 + 0.25 * 2 = 0.9.
                segmentOffset = headBodySpacing + bulletSpacing * (i - 1); // 死亡した弾の分の間隔も含める
            }
            
            float bulletDistance = distance - segmentOffset;

            // A segment whose distance is still negative keeps the spot ResetBulletPositions gave
            // it and is not rotated.
            if(bulletDistance < 0f)
            {
                continue; // 登場前の弾はスキップ
            }

            Vector3 position = GetPositionAtDistance(bulletDistance);
            bullets[i].transform.position = position;

            // 移動方向に合わせて回転
            float deltaDist = 0.1f;
            Vector3 nextPos = GetPositionAtDistance(bulletDistance + deltaDist);
            // This local Vector3 hides the int field direction for the rest of the loop body;
            // SetBulletSpriteFlip still reads the field.
            Vector3 direction = (nextPos - position).normalized;

            if (direction.magnitude > 0.01f)
            {
                float ang = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                bullets[i].transform.rotation = Quaternion.AngleAxis(ang, Vector3.forward);
            }
            
            // スプライトの表裏反転制御
            SetBulletSpriteFlip(bullets[i], i);
        }
    }
    
    /// <summary>
    /// On right-to-left runs, head and tail are flipped vertically, because leftward travel rotates
    /// them by about 180 degrees and would otherwise show them upside down; body segments are never
    /// flipped.
    /// </summary>
    void SetBulletSpriteFlip(GameObject bullet, int index)
    {
        SpriteRenderer spriteRenderer = bullet.GetComponent<SpriteRenderer>();
        if (spriteRenderer == null) return;
        
        bool shouldFlipVertically = (direction == -1); // 右→左の移動時に表裏反転
        
        // 頭部と尾部のみ表裏反転を適用
        if (IsHead(index) || IsTail(index))
        {
            spriteRenderer.flipY = shouldFlipVertically;
        }
        else
        {
            // 胴体は常に正常表示
            spriteRenderer.flipY = false;
        }
    }

    /// <summary>
    /// Stops the chain and destroys the segments this object created.
    /// </summary>
    void OnDestroy()
    {
        // 連鎖破壊コルーチンの停止
        if (chainDestructionCoroutine != null)
        {
            StopCoroutine(chainDestructionCoroutine);
        }
        
        // 生成した弾プレハブを削除
        foreach (GameObject bullet in bullets)
        {
            if (bullet != null)
            {
                Destroy(bullet);
            }
        }
    }
    
    // 手動呼び出し用
    void ManualStartDragon()
    {
        if (!isActive)
        {
            _log = "水龍弾ボタンが押されたので実行します!";
            StartDragon();
        }
        else
        {
            _log = "水龍弾が既にアクティブです!";
        }
        Debug.Log(_log);
    }

    // インスペクターから呼び出せるメソッド
    [ContextMenu("次の龍の方向をチェック")]
    void CheckNextDirection()
    {
        int nextDirection;
        if (isFirstDragon)
        {
            nextDirection = Random.Range(0, 2) == 0 ? -1 : 1;
        }
        else
        {
            nextDirection = -lastDirection;
        }
        
        string directionStr = nextDirection == 1 ? "左→右" : "右→左";
        Debug.Log($"次の龍の移動方向: {directionStr}");
    }
    
    [ContextMenu("無敵設定を切り替える")]
    void ToggleInvincibilitySetting()
    {
        onlyHeadTakesDamage = !onlyHeadTakesDamage;
        string settingStr = onlyHeadTakesDamage ? "頭部のみダメージ" : "全部位ダメージ";
        Debug.Log($"無敵設定を変更しました: {settingStr}");
        
        // 既存の弾の無敵設定を即座に更新
        for (int i = 0; i < bullets.Count; i++)
        {
            if (bullets[i] != null)
            {
                DragonBulletHealth health = bullets[i].GetComponent<DragonBulletHealth>();
                if (health != null)
                {
                    SetBulletInvincibility(health, i);
                }
            }
        }
    }
}
