/*
 * Spawns a stage's enemies wave by wave and acts as the scene's lookup for live enemies, control
 * points, bullet prefabs and enemy prefabs. Start runs StageRoutine, which first prewarms the
 * bullet pool one prefab per frame and then awaits each WaveData in list order. A wave walks its
 * spawn events, waits each event's waitTime, and sends the event to the 単体, 編隊, 人形包囲陣 or バースト
 * branch. Every enemy goes through SpawnEnemy, which sets it up, adds it to the shared
 * enemyObjectList and may call a named method by reflection. A wave ends only after all its events
 * have run and every enemy it spawned is destroyed or inactive.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using static EnemyBase;

/// <summary>
/// ステージの敵の管理（シーンごとのシングルトン）。
/// ウェーブ（WaveData）に従って敵を出現させ、出現中の敵の一覧・制御点・弾や敵のプレハブを提供する。
/// </summary>
public class EnemyManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points at this object, so
    /// destroying an older manager does not erase a newer one's reference.
    /// </summary>
    public static EnemyManager Instance { get; private set; }

    [Header("敵の設定")]
    [SerializeField]
    [Tooltip("ステージごとの敵の種類・プレハブ・HP・攻撃力の設定")]
    private EnemySetting enemySetting;

    /// <summary>
    /// A null or empty list makes StageRoutine stop right after loading, leaving waves to external
    /// callers such as AppearEnemyForTestMode or StartWave.
    /// </summary>
    [Header("このステージのウェーブ")]
    [SerializeField]
    [Tooltip("ステージ開始時に順番に流すウェーブ。空ならウェーブは流さない（テストモード・ボス戦など）")]
    private List<WaveData> stageWaves = new List<WaveData>();

    /// <summary>
    /// Indexed directly by spawner ID in GetSpawnerPos; an index outside the array or an empty slot
    /// gives the origin and logs an error.
    /// </summary>
    [Header("出現位置")]
    [SerializeField]
    [Tooltip("スポナーの位置（SpawnPositionData のスポナーID 0～11 に対応）")]
    private Transform[] spawnPoints;

    [SerializeField]
    [Tooltip("編隊の敵同士の間隔")]
    private float formationSpacing = 1.0f;

    /// <summary>
    /// Distance from the ring's center to each enemy placed by 人形包囲陣.
    /// </summary>
    [SerializeField]
    [Tooltip("人形包囲陣でプレイヤーを囲む円の半径")]
    private float encircleRadius = 4.0f;

    /// <summary>
    /// Index 4 is also the center that GetFormationOffset measures the "back" direction from.
    /// </summary>
    [Header("制御点")]
    [SerializeField]
    [Tooltip("ボスの移動先などに使う制御点（0:右, 1:上中央, 2:左, 4:画面中央）")]
    private Transform[] controlPoints;

    [Header("弾")]
    [SerializeField]
    [Tooltip("敵・ボスの弾のプレハブ（BULLET_TYPE の番号順）")]
    private List<GameObject> bulletPrefabs = new List<GameObject>();

    /// <summary>
    /// A value of zero or less skips prewarming, but loading is still marked complete.
    /// </summary>
    [SerializeField]
    [Tooltip("読み込み時にプールへ用意しておく弾の数（プレハブ1つあたり）")]
    private int bulletPrewarmCount = 10;

    [Header("UI")]
    [SerializeField]
    [Tooltip("ボスの得点表示などを置くキャンバス")]
    private Transform bossCanvasTransform;

    // 出現中の敵
    private readonly List<GameObject> enemyObjectList = new List<GameObject>();

    // 読み込み（弾のプール準備）が終わったか
    private bool isCompleteLoading = false;

    void Awake()
    {
        Instance = this;
        isCompleteLoading = false;
    }

    void Start()
    {
        // The whole stage flow runs as a coroutine owned by this component, so it stops when this
        // object is destroyed or deactivated.
        StartCoroutine(StageRoutine());
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 弾のプールを用意してから、このステージのウェーブを順番に流す
    /// </summary>
    private IEnumerator StageRoutine()
    {
        // Waves never start before prewarming finishes, so the first bullets fired can come from
        // the pool.
        yield return LoadRoutine();

        if (stageWaves == null || stageWaves.Count == 0)
        {
            yield break;
        }

        // Each wave is awaited in full, so wave i+1 starts only after every enemy of wave i is
        // gone.
        for (int i = 0; i < stageWaves.Count; i++)
        {
            Debug.Log($"Wave {i + 1}/{stageWaves.Count} 開始");
            yield return StartWave(stageWaves[i]);
        }
        Debug.Log("全てのWaveが終了しました。");
    }

    /// <summary>
    /// 弾のプレハブを1フレームに1種類ずつプールへ用意し、終わったら読み込み完了にする
    /// </summary>
    private IEnumerator LoadRoutine()
    {
        // Without an ObjectPooler the loop is skipped and loading is marked complete in the same
        // frame.
        if (ObjectPooler.Instance != null && bulletPrewarmCount > 0)
        {
            foreach (GameObject prefab in bulletPrefabs)
            {
                if (prefab == null) continue;
                ObjectPooler.Instance.PrewarmPool(prefab, bulletPrewarmCount);
                // One yield per non-null prefab spreads the cost: with three prefabs,
                // isCompleteLoading turns true three frames after loading began.
                yield return null;
            }
        }

        isCompleteLoading = true;
    }

    /// <summary>
    /// Polled by code that must wait for the pool; stays false until LoadRoutine reaches its end.
    /// </summary>
    public bool GetIsCompleteLoading()
    {
        return isCompleteLoading;
    }

    #region ウェーブ
    /// <summary>
    /// ウェーブを流す。全ての出現イベントが終わり、このウェーブで出た敵が全ていなくなったら終わる
    /// </summary>
    public IEnumerator StartWave(WaveData waveData)
    {
        // Returns the routine without starting it; the caller must yield on it or pass it to
        // StartCoroutine.
        return WaveRoutine(waveData, false, Vector3.zero);
    }

    /// <summary>
    /// ウェーブを指定した位置を基準に流す（各イベントの出現位置の代わりに position を使い、調整値・ランダム範囲は足す）
    /// </summary>
    public IEnumerator StartWaveAtPosition(WaveData waveData, Vector3 position)
    {
        // The given position replaces each event's base position, but the event's offset and
        // random range are still added; an event with no SpawnPositionData spawns exactly at
        // position.
        return WaveRoutine(waveData, true, position);
    }

    /// <summary>
    /// テストモード用。ウェーブの一覧を先頭から順に流し、最後まで終わったら先頭から繰り返す
    /// </summary>
    public IEnumerator AppearEnemyForTestMode(List<WaveData> waves)
    {
        if (waves == null || waves.Count == 0)
        {
            Debug.LogError("【TestMode】流すウェーブがありません。");
            yield break;
        }

        // Uses Unity's destroyed-object comparison, so the endless loop ends once this manager is
        // destroyed.
        while (this != null)
        {
            for (int i = 0; i < waves.Count; i++)
            {
                if (this == null) yield break;
                Debug.Log($"【TestMode】Wave {i + 1}/{waves.Count} 開始");
                yield return WaveRoutine(waves[i], false, Vector3.zero);
            }
            // 中身のないウェーブばかりでも1フレームは進める
            yield return null;
        }
    }

    private IEnumerator WaveRoutine(WaveData waveData, bool useFixedPosition, Vector3 fixedPosition)
    {
        if (waveData == null)
        {
            Debug.LogWarning("WaveData が設定されていません。");
            yield break;
        }

        // A per-wave list separate from enemyObjectList, so the end-of-wave wait concerns only
        // this wave's enemies.
        List<GameObject> spawnedEnemies = new List<GameObject>();

        if (waveData.spawnEvents != null)
        {
            foreach (SpawnEvent spawnEvent in waveData.spawnEvents)
            {
                if (spawnEvent == null) continue;

                // A waitTime of zero or less spawns in the same frame as the previous event.
                if (spawnEvent.waitTime > 0f)
                {
                    yield return new WaitForSeconds(spawnEvent.waitTime);
                }

                // Events run strictly in order; a バースト event holds back later events until its
                // last enemy has spawned.
                yield return SpawnEventRoutine(spawnEvent, useFixedPosition, fixedPosition, spawnedEnemies);
            }
        }

        // このウェーブで出た敵が全て倒されるか画面外へ抜けるまで待つ
        yield return new WaitUntil(() => spawnedEnemies.TrueForAll(e => e == null || !e.activeInHierarchy));
    }

    /// <summary>
    /// 出現イベント1つ分の敵を出現させる（バーストは出し終わるまで続く）
    /// </summary>
    private IEnumerator SpawnEventRoutine(SpawnEvent spawnEvent, bool useFixedPosition, Vector3 fixedPosition, List<GameObject> spawnedEnemies)
    {
        // パワーアップ効果はドロップするイベント（SpawnEvent.IsDropTypeEnemy）ごとに1つだけ（最初の1体、編隊は最後の1体が持つ）
        bool isItemGiven = false;

        // A spawnType not listed here spawns nothing and the event ends at once.
        switch (spawnEvent.spawnType)
        {
            case SpawnEvent.SpawnType.単体:
                {
                    ENEMY_TYPE type = ChooseEnemyType(spawnEvent);
                    Vector3 position = GetSpawnPosition(spawnEvent.spawnPosition, false, useFixedPosition, fixedPosition);
                    // A single enemy is always the carrier, so it gets the item whenever the event
                    // drops one.
                    ePowerupItems item = TakeItem(spawnEvent, true, ref isItemGiven);
                    AddIfSpawned(spawnedEnemies, SpawnEnemy(spawnEvent, type, position, item));
                }
                break;

            case SpawnEvent.SpawnType.編隊:
                {
                    Vector3 basePosition = GetSpawnPosition(spawnEvent.spawnPosition, false, useFixedPosition, fixedPosition);
                    // A formationCount of zero or less still spawns one enemy.
                    int count = Mathf.Max(1, spawnEvent.formationCount);
                    for (int i = 0; i < count; i++)
                    {
                        // The type is chosen per member, so a random event can mix types within
                        // one formation.
                        ENEMY_TYPE type = ChooseEnemyType(spawnEvent);
                        // Offsets are added to one shared base position, so the whole formation
                        // shares the same offset and random jitter.
                        Vector3 position = basePosition + GetFormationOffset(spawnEvent.formationShape, i, basePosition);
                        bool isLast = i == count - 1;
                        // Only the last member is the carrier; with count 3, the enemy at index 2
                        // carries the item.
                        ePowerupItems item = TakeItem(spawnEvent, isLast, ref isItemGiven);
                        AddIfSpawned(spawnedEnemies, SpawnEnemy(spawnEvent, type, position, item));
                    }
                }
                break;

            case SpawnEvent.SpawnType.人形包囲陣:
                {
                    // プレイヤーを中心とした円周上に等間隔で並べる（プレイヤーがいなければ出現位置を中心にする）
                    GameObject player = PlayerAccess.GetGameObject();
                    // The player's position is read once, so the ring does not follow the player
                    // afterwards.
                    Vector3 center = player != null
                        ? player.transform.position
                        : GetSpawnPosition(spawnEvent.spawnPosition, false, useFixedPosition, fixedPosition);
                    center.z = 0f;
                    int count = Mathf.Max(1, spawnEvent.formationCount);
                    for (int i = 0; i < count; i++)
                    {
                        ENEMY_TYPE type = ChooseEnemyType(spawnEvent);
                        // Each enemy sits at the up vector rotated 360/count*i degrees around z;
                        // with count 4 and radius 4 the enemies land at center plus (0,4), (-4,0),
                        // (0,-4) and (4,0).
                        Vector3 position = center + Quaternion.Euler(0f, 0f, 360f / count * i) * Vector3.up * encircleRadius;
                        // Every member is offered the item, so the first ring member takes it and
                        // TakeItem returns なし for the rest.
                        ePowerupItems item = TakeItem(spawnEvent, true, ref isItemGiven);
                        AddIfSpawned(spawnedEnemies, SpawnEnemy(spawnEvent, type, position, item));
                    }
                }
                break;

            case SpawnEvent.SpawnType.バースト:
                // The burst keeps its own isItemGiven inside BurstRoutine.
                yield return BurstRoutine(spawnEvent, useFixedPosition, fixedPosition, spawnedEnemies);
                break;
        }
    }

    /// <summary>
    /// burstDuration 秒かけて burstCount 体を等間隔で出現させる（1フレームに複数体出ることもある）
    /// </summary>
    private IEnumerator BurstRoutine(SpawnEvent spawnEvent, bool useFixedPosition, Vector3 fixedPosition, List<GameObject> spawnedEnemies)
    {
        // A burstCount of zero or less spawns nothing.
        int count = spawnEvent.burstCount;
        if (count <= 0)
        {
            yield break;
        }

        // For example, burstDuration 1 and burstCount 5 give an interval of 0.2 seconds.
        float interval = spawnEvent.burstDuration / count;
        float elapsed = 0f;
        int spawned = 0;
        bool isItemGiven = false;

        while (spawned < count)
        {
            // The number due is floor(elapsed / interval) + 1, capped at count; with interval 0.2
            // and elapsed 0.45 it is 3, so enemies held back by a long frame spawn together. An
            // interval of zero or less makes all of them due at once.
            int due = interval > 0f ? Mathf.Min(count, Mathf.FloorToInt(elapsed / interval) + 1) : count;
            while (spawned < due)
            {
                // ランダムな敵リストがあるバーストだけリストから選ぶ
                ENEMY_TYPE type = spawnEvent.IsBurstAndHasRandomList ? ChooseFromRandomList(spawnEvent) : spawnEvent.enemyType;
                // Passing isBurst lets スポナーIDを指定 pick a new spawner from spawnerIds for every
                // enemy.
                Vector3 position = GetSpawnPosition(spawnEvent.spawnPosition, true, useFixedPosition, fixedPosition);
                ePowerupItems item = TakeItem(spawnEvent, true, ref isItemGiven);
                AddIfSpawned(spawnedEnemies, SpawnEnemy(spawnEvent, type, position, item));
                spawned++;
            }

            if (spawned < count)
            {
                yield return null;
                // elapsed grows by the frame's scaled deltaTime after the yield, so a slower
                // Time.timeScale stretches the burst.
                elapsed += Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Keeps failed spawns, which return null, out of the wave's list.
    /// </summary>
    private void AddIfSpawned(List<GameObject> spawnedEnemies, GameObject enemy)
    {
        if (enemy != null)
        {
            spawnedEnemies.Add(enemy);
        }
    }

    /// <summary>
    /// 敵を1体出現させ、EnemyData・パワーアップ効果・移動パターンを設定する
    /// </summary>
    private GameObject SpawnEnemy(SpawnEvent spawnEvent, ENEMY_TYPE type, Vector3 position, ePowerupItems item)
    {
        GameObject prefab = GetEnemyPrefab(type);
        if (prefab == null)
        {
            Debug.LogError($"敵のプレハブが見つかりません: {type}。EnemySetting を確認してください。");
            return null;
        }

        GameObject enemy = Instantiate(prefab, position, Quaternion.identity);
        EnemyBase enemyBase = enemy.GetComponent<EnemyBase>();
        if (enemyBase != null)
        {
            // Enemy data and item are set before the action pattern.
            enemyBase.SetEnemyData(enemySetting, item);
            // 行動速度の倍率は、設定を表示しているときだけ使う
            float speedScale = spawnEvent.showTimeScaleSettings ? spawnEvent.actionSpeedScale : 1f;
            enemyBase.SetActionPattern(spawnEvent.actionPattern, speedScale);
        }

        // Registration and the special method come after setup, so the method sees a configured,
        // registered enemy.
        RegisterEnemy(enemy);
        InvokeSpecialMethod(enemy, spawnEvent.specialMethodName);
        return enemy;
    }

    /// <summary>
    /// 出現イベントに特別な処理の名前があれば、出現した敵のコンポーネントの同名メソッド（引数なし）を呼ぶ
    /// </summary>
    private void InvokeSpecialMethod(GameObject enemy, string methodName)
    {
        if (string.IsNullOrEmpty(methodName))
        {
            return;
        }

        bool isInvoked = false;
        // Every component with a matching method is invoked, so two components that both define it
        // both run.
        foreach (MonoBehaviour behaviour in enemy.GetComponents<MonoBehaviour>())
        {
            MethodInfo method = behaviour.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            if (method == null) continue;

            method.Invoke(behaviour, null);
            isInvoked = true;
        }

        if (!isInvoked)
        {
            Debug.LogWarning($"{enemy.name} に特別な処理 {methodName} がありません。");
        }
    }

    /// <summary>
    /// パワーアップ効果を持たせるか決める。ドロップするイベント（SpawnEvent.IsDropTypeEnemy）の
    /// 持ち手に指定された1体だけが、イベントで1回だけ持つ
    /// </summary>
    private ePowerupItems TakeItem(SpawnEvent spawnEvent, bool isCarrier, ref bool isItemGiven)
    {
        // Gives なし once the item has been handed out, when the event has no item, or when the
        // event is not a drop type.
        if (isItemGiven || spawnEvent.powerupItemToDrop == ePowerupItems.なし || !spawnEvent.IsDropTypeEnemy)
        {
            return ePowerupItems.なし;
        }

        // A non-carrier gets なし without using up the item, so a later carrier in the same event
        // can still get it.
        if (isCarrier)
        {
            isItemGiven = true;
            return spawnEvent.powerupItemToDrop;
        }

        return ePowerupItems.なし;
    }

    /// <summary>
    /// 出現させる敵の種類（ランダム指定ならリストから選ぶ）
    /// </summary>
    private ENEMY_TYPE ChooseEnemyType(SpawnEvent spawnEvent)
    {
        return spawnEvent.isRandomEnemy ? ChooseFromRandomList(spawnEvent) : spawnEvent.enemyType;
    }

    /// <summary>
    /// ランダム設定可な敵リストから1つ選ぶ。重み付けが有効なら重み（1以上のもの）に比例して選ぶ
    /// </summary>
    private ENEMY_TYPE ChooseFromRandomList(SpawnEvent spawnEvent)
    {
        List<RandomEnemyEntry> entries = spawnEvent.ランダム設定可な敵リスト;
        // An empty or missing list falls back to the event's fixed enemyType.
        if (entries == null || entries.Count == 0)
        {
            Debug.LogWarning($"ランダム設定可な敵リストが空です。{spawnEvent.enemyType} を出現させます。");
            return spawnEvent.enemyType;
        }

        if (spawnEvent.useWeightedRandom)
        {
            int totalWeight = 0;
            foreach (RandomEnemyEntry entry in entries)
            {
                // Null entries and weights of zero or less are left out of the total.
                if (entry != null && entry.weight > 0) totalWeight += entry.weight;
            }

            if (totalWeight > 0)
            {
                // With weights A=3 and B=1 the total is 4: values 0 to 2 pick A, and 3 picks B
                // once A's 3 is subtracted.
                int value = Random.Range(0, totalWeight);
                foreach (RandomEnemyEntry entry in entries)
                {
                    if (entry == null || entry.weight <= 0) continue;
                    if (value < entry.weight) return entry.enemyType;
                    value -= entry.weight;
                }
            }
        }

        // Reached when weighting is off or every weight is zero or less; picks uniformly, and a
        // null entry falls back to enemyType.
        RandomEnemyEntry picked = entries[Random.Range(0, entries.Count)];
        return picked != null ? picked.enemyType : spawnEvent.enemyType;
    }

    /// <summary>
    /// 出現位置を決める（基準位置 + 調整値 + ランダム範囲）
    /// </summary>
    private Vector3 GetSpawnPosition(SpawnPositionData data, bool isBurst, bool useFixedPosition, Vector3 fixedPosition)
    {
        // Without position data the fixed position or the origin is used as is, with no offset or
        // randomness.
        if (data == null)
        {
            return useFixedPosition ? fixedPosition : Vector3.zero;
        }

        Vector3 position = useFixedPosition ? fixedPosition : GetBasePosition(data, isBurst);
        // The offset is added even when a fixed position replaces the base.
        position += (Vector3)data.offset;

        if (data.isRandom)
        {
            // Each axis moves by up to ±randomRange on its own.
            position.x += Random.Range(-data.randomRange.x, data.randomRange.x);
            position.y += Random.Range(-data.randomRange.y, data.randomRange.y);
        }

        // z is forced to 0 so every enemy spawns on the 2D plane.
        position.z = 0f;
        return position;
    }

    private Vector3 GetBasePosition(SpawnPositionData data, bool isBurst)
    {
        switch (data.positionType)
        {
            case SpawnPositionData.PositionType.スポナーIDを指定:
                // バーストで ID のリストがあれば、その中から毎回選ぶ
                if (isBurst && data.spawnerIds != null && data.spawnerIds.Count > 0)
                {
                    return GetSpawnerPos(data.spawnerIds[Random.Range(0, data.spawnerIds.Count)]);
                }
                return GetSpawnerPos(data.spawnerId);

            case SpawnPositionData.PositionType.ランダムなスポナーから出現:
                // Tries the ID list first, then any spawn point at random, and only then falls
                // back to the origin with an error.
                if (data.spawnerIds != null && data.spawnerIds.Count > 0)
                {
                    return GetSpawnerPos(data.spawnerIds[Random.Range(0, data.spawnerIds.Count)]);
                }
                if (spawnPoints != null && spawnPoints.Length > 0)
                {
                    return GetSpawnerPos(Random.Range(0, spawnPoints.Length));
                }
                Debug.LogError("スポナーが設定されていません。");
                return Vector3.zero;

            default:
                // Other position types use data.position directly.
                return data.position;
        }
    }

    private Vector3 GetSpawnerPos(int id)
    {
        if (spawnPoints == null || id < 0 || id >= spawnPoints.Length || spawnPoints[id] == null)
        {
            Debug.LogError($"スポナーID {id} のスポナーがありません。");
            return Vector3.zero;
        }
        return spawnPoints[id].position;
    }

    /// <summary>
    /// 編隊の i 番目の敵の、先頭からのずれ。後ろ＝画面中央から出現位置へ向かう向き（画面の外側）
    /// </summary>
    private Vector3 GetFormationOffset(SpawnEvent.FormationType shape, int index, Vector3 basePosition)
    {
        // The screen center from controlPoints[4], or the origin when that slot is missing.
        Vector3 center = controlPoints != null && controlPoints.Length > 4 && controlPoints[4] != null ? controlPoints[4].position : Vector3.zero;
        Vector3 back = basePosition - center;
        back.z = 0f;
        // When the base sits on the center (squared length 0.0001 or less), "back" falls back to
        // straight up so the normalized vector is never zero.
        back = back.sqrMagnitude > 0.0001f ? back.normalized : Vector3.up;
        // side is back turned 90 degrees counterclockwise in the xy plane.
        Vector3 side = new Vector3(-back.y, back.x, 0f);

        switch (shape)
        {
            case SpawnEvent.FormationType.V字:
                {
                    // 先頭の後ろに左右交互に並ぶ（1:右後ろ, 2:左後ろ, 3:さらに右後ろ…）
                    if (index == 0) return Vector3.zero;
                    // With spacing 1: index 1 gives back+side, index 2 gives back-side, index 3
                    // gives 2*(back+side), and so on.
                    int row = (index + 1) / 2;
                    float sign = index % 2 == 1 ? 1f : -1f;
                    return (back * row + side * sign * row) * formationSpacing;
                }
            case SpawnEvent.FormationType.単横陣:
                // 横一列（進行方向に対して横並び、先頭が中央）
                {
                    // Index 0 stays at the base; index 1 moves to +side, index 2 to -side, and
                    // index 3 to +2*side.
                    int row = (index + 1) / 2;
                    float sign = index % 2 == 1 ? 1f : -1f;
                    return side * sign * row * formationSpacing;
                }
            // Used for 単縦陣 and any other shape value.
            default:
                // 単縦陣：縦一列に先頭から後ろへ並ぶ
                return back * index * formationSpacing;
        }
    }
    #endregion

    #region 敵の一覧
    /// <summary>
    /// 出現中の敵として登録する（登録済みなら何もしない）
    /// </summary>
    public void RegisterEnemy(GameObject enemy)
    {
        // Null and already-registered enemies are ignored, so the list never holds duplicates.
        if (enemy == null || enemyObjectList.Contains(enemy))
        {
            return;
        }
        enemyObjectList.Add(enemy);
    }

    /// <summary>
    /// 出現中の敵の登録を外す
    /// </summary>
    public void UnregisterEnemy(GameObject enemy)
    {
        // Also clears entries Unity reports as null because their objects were destroyed.
        enemyObjectList.Remove(enemy);
        // 破棄済みの敵もついでに外す
        enemyObjectList.RemoveAll(e => e == null);
    }

    /// <summary>
    /// 出現中の敵の一覧（破棄済みの敵は除く）
    /// </summary>
    public List<GameObject> GetEnemyObjectList()
    {
        // Prunes destroyed enemies and returns the live list itself, so changes callers make to it
        // change the registry.
        enemyObjectList.RemoveAll(e => e == null);
        return enemyObjectList;
    }

    /// <summary>
    /// プレイヤーに一番近い出現中（アクティブ）の敵。プレイヤーや敵がいなければ null
    /// </summary>
    public GameObject GetNearestEnemyFromPlayer()
    {
        GameObject player = PlayerAccess.GetGameObject();
        if (player == null)
        {
            return null;
        }

        Vector3 playerPosition = player.transform.position;
        GameObject nearest = null;
        float nearestSqrDistance = float.MaxValue;

        foreach (GameObject enemy in GetEnemyObjectList())
        {
            // Inactive enemies are skipped; with a tie the first one found wins because the
            // comparison is strict.
            if (!enemy.activeInHierarchy) continue;

            // Comparing squared distances gives the same order without a square root.
            float sqrDistance = (enemy.transform.position - playerPosition).sqrMagnitude;
            if (sqrDistance < nearestSqrDistance)
            {
                nearestSqrDistance = sqrDistance;
                nearest = enemy;
            }
        }
        return nearest;
    }

    /// <summary>
    /// 出現中の敵を全て消す
    /// </summary>
    public void DeleteAllEnemy()
    {
        // Iterates over a copy so the registry is not enumerated while being changed; Clear then
        // empties it right away, because Destroy removes the objects only at the end of the frame.
        foreach (GameObject enemy in new List<GameObject>(GetEnemyObjectList()))
        {
            Destroy(enemy);
        }
        enemyObjectList.Clear();
    }

    /// <summary>
    /// 画面内の敵弾を全て消す（プールの弾はプールへ戻す。BombResistant の付いた弾は残す）
    /// </summary>
    public void ClearAllOnScreenBullets()
    {
        int count = 0;

        // Only active bullets are found; a BombResistant component on the bullet or any parent
        // keeps it.
        foreach (EnemyBullet bullet in FindObjectsOfType<EnemyBullet>())
        {
            if (bullet.GetComponentInParent<BombResistant>() != null) continue;
            bullet.ReturnToPoolOrDestroy();
            count++;
        }

        foreach (TurnBullet bullet in FindObjectsOfType<TurnBullet>())
        {
            if (bullet.GetComponentInParent<BombResistant>() != null) continue;
            bullet.ReturnToPoolOrDestroy();
            count++;
        }

        // 専用の弾（花火・ペンライトなど）は EnemyBullet タグで探して破棄する
        HashSet<GameObject> others = new HashSet<GameObject>();
        // Third pass for tagged bullets that have a Collider2D but neither bullet component; the
        // HashSet makes an object with several colliders count once.
        foreach (Collider2D col in FindObjectsOfType<Collider2D>())
        {
            GameObject obj = col.gameObject;
            if (!obj.activeInHierarchy || !obj.CompareTag("EnemyBullet")) continue;
            // Bullets with EnemyBullet or TurnBullet were already handled above, including the
            // BombResistant ones kept there.
            if (obj.GetComponent<EnemyBullet>() != null || obj.GetComponent<TurnBullet>() != null) continue;
            if (obj.GetComponentInParent<BombResistant>() != null) continue;
            others.Add(obj);
        }
        foreach (GameObject obj in others)
        {
            Destroy(obj);
            count++;
        }

        Debug.Log($"敵弾を {count} 個消去しました。");
    }
    #endregion

    #region 制御点・プレハブ・設定
    /// <summary>
    /// 制御点の座標（0:右, 1:上中央, 2:左, 4:画面中央）。未設定なら原点
    /// </summary>
    public Vector3 GetControlPointPos(int id)
    {
        if (controlPoints == null || id < 0 || id >= controlPoints.Length || controlPoints[id] == null)
        {
            Debug.LogError($"制御点 {id} が設定されていません。");
            return Vector3.zero;
        }
        return controlPoints[id].position;
    }

    /// <summary>
    /// 弾のプレハブ（BULLET_TYPE などの弾の種類の番号で指定）。範囲外・未設定なら null
    /// </summary>
    public GameObject GetBulletPrefab(int id)
    {
        // An in-range slot left empty is returned as null with no log.
        if (bulletPrefabs == null || id < 0 || id >= bulletPrefabs.Count)
        {
            Debug.LogError($"弾のプレハブ {id} が登録されていません。");
            return null;
        }
        return bulletPrefabs[id];
    }

    public Transform GetBossCanvasTransform()
    {
        return bossCanvasTransform;
    }

    public EnemySetting GetEnemySetting()
    {
        return enemySetting;
    }

    /// <summary>
    /// 敵の種類のプレハブ。現在のステージの設定を優先し、なければ全ステージから探す。見つからなければ null
    /// </summary>
    public GameObject GetEnemyPrefab(ENEMY_TYPE type)
    {
        if (enemySetting == null || enemySetting.allStageData == null)
        {
            Debug.LogError("EnemySetting が設定されていません。");
            return null;
        }

        // 現在のステージ（名前が一致するもの、なければ同じ番号のもの）
        string stageName = PlayerInfoManager.stageInfo.ToString();
        int stageIndex = (int)PlayerInfoManager.stageInfo;
        StageData currentStage = enemySetting.allStageData.Find(s => s != null && s.Name == stageName);
        if (currentStage == null && stageIndex >= 0 && stageIndex < enemySetting.allStageData.Count)
        {
            currentStage = enemySetting.allStageData[stageIndex];
        }

        GameObject prefab = FindPrefab(currentStage, type);
        if (prefab != null)
        {
            return prefab;
        }

        // Falls back to every stage in list order, which checks the current stage again.
        foreach (StageData stage in enemySetting.allStageData)
        {
            prefab = FindPrefab(stage, type);
            if (prefab != null)
            {
                return prefab;
            }
        }
        return null;
    }

    private GameObject FindPrefab(StageData stage, ENEMY_TYPE type)
    {
        if (stage == null || stage.enemyDartaList == null)
        {
            return null;
        }

        // Takes the first entry of the type that has a prefab, so entries without a prefab are
        // passed over.
        EnemyData data = stage.enemyDartaList.Find(d => d != null && d.enemyType == type && d.prefab != null);
        return data != null ? data.prefab : null;
    }
    #endregion
}
