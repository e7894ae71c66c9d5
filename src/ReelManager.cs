/*
 * Drives a vertical slot reel: a column of sprite renderers under this transform scrolls downward,
 * and each time it reaches loopTriggerY it snaps back to center while the bottom renderer moves to
 * the top with the next symbol from a look-ahead queue. StartSpin draws the result by weighted
 * random before any scrolling. After spinDuration the reel snaps to center, lays symbols out in
 * symbolList order with the result in the middle row, and ApplyResult heals the player, raises max
 * HP or spawns enemies. After resultDisplayDuration it notifies the bomb manager and deactivates
 * its grandparent object, and OnEnable rebuilds the column for the next showing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using NaughtyAttributes;

/// <summary>
/// One reel symbol with its sprite and draw weight; lookups by type take the first match, and Start
/// reports duplicate types.
/// </summary>
[System.Serializable]
public class SymbolData
{
    public SymbolType type;
    public Sprite sprite;

    /// <summary>
    /// Relative weight: with weights 10, 30 and 60 the second entry comes up 30% of the time. The
    /// Range only limits the Inspector slider.
    /// </summary>
    [Tooltip("この絵柄の出やすさ（大きいほど出やすい）")]
    [Range(0, 100)]
    public int probabilityWeight = 10;
}
public class ReelManager : MonoBehaviour, IResettableEffect
{
    [Header("🎴 絵柄一覧 (例: 赤ハート・おっさん・金ハート)")]
    public List<SymbolData> symbolList;

    [Header("⚙️ 設定")]
    public float symbolHeight = 1f;
    public float spinSpeed = 10f;
    /// <summary>
    /// Seconds of scrolling; the result is already drawn when scrolling starts.
    /// </summary>
    public float spinDuration = 2f;
    /// <summary>
    /// Seconds the result stays shown before the slot object is deactivated.
    /// </summary>
    public float resultDisplayDuration = 2f;

    [Header("✨ 演出設定")]
    [SerializeField, Tooltip("当たり（ハート）の効果音")]
    private SFXList sfxWin = SFXList.SFX_GET_HEART;
    [SerializeField, Tooltip("大当たり（金ハート）の効果音")]
    private SFXList sfxBigWin = SFXList.SFX_KUCHINAWA_HEART;
    [SerializeField, Tooltip("ハズレ（おっさん）の効果音")]
    private SFXList sfxLose = SFXList.SFX_CONVERT_SHOT_FAIL;
    [SerializeField, Tooltip("リール回転中の効果音（ループ）")]
    private SFXList sfxSpinLoop = SFXList.SFX_KURAMA_DRUMROLL_START;
    [SerializeField, Tooltip("リール停止時の効果音")]
    private SFXList sfxStop = SFXList.SFX_KURAMA_DRUMROLL_END;
    [SerializeField, ShowAssetPreview(64, 64), CustomLabel("ハートのエフェクトプレハブ")]
    private GameObject RedHeartEffectPrefab;
    [SerializeField, ShowAssetPreview(64, 64), CustomLabel("金ハートのエフェクトプレハブ")]
    private GameObject GoldenHeartEffectPrefab;
    [Header("おっさん出現設定")]
    [SerializeField, Tooltip("おっさんの出現数"), Range(1, 10)]
    private int ossanSpawnCount = 3; 
    [SerializeField, Tooltip("プレイヤーから最低限離す距離"), Range(0.5f, 5f)]
    private float minSpawnDistanceFromPlayer = 2f; 

    [Header("🔧 高速回転対応")]
    [Tooltip("1フレームで移動できる最大距離（symbolHeightの倍数）")]
    public float maxMovePerFrame = 0.5f;

    [Header("🔄 ループ設定")]
    [Tooltip("ReelのY座標がこの値になったらループ")]
    public float loopTriggerY = -4f;

    [Header("🧩 シンボルレンダラー（最低5〜7個）")]
    public List<SpriteRenderer> symbolRenderers;

    /// <summary>
    /// Set by StartSpin and cleared when scrolling ends, before the result is shown.
    /// </summary>
    private bool spinning = false;
    private SymbolType resultSymbol;

    private Queue<SymbolType> upcomingSymbols = new Queue<SymbolType>();
    /// <summary>
    /// Depth of the symbol look-ahead queue.
    /// </summary>
    private const int symbolBufferSize = 10;
    /// <summary>
    /// Number of random spots GetSafeSpawnPosition tries before using its fixed fallback.
    /// </summary>
    private const int spawnPositionMaxAttempts = 10;

    private const float centerYPosition = 0f;
    /// <summary>
    /// Local x of the reel, re-pinned each frame by CheckAndProcessReelLoop and LateUpdate.
    /// </summary>
    private const float reelXPosition = 0.08f;
    private const float symbolXPosition = 0f;

    void Start()
    {
        CheckSymbolListForDuplicates();
    }

    void OnEnable()
    {
        // Positions are reset before sprites are assigned, so the queue's symbols go onto rows in
        // top-to-bottom order. Each enable adds ten more entries to the queue.
        PrepareSymbolBuffer();
        ResetSymbolPositions();
        AssignInitialSprites();
        // Clears a flag left set if the object was hidden mid-spin, so StartSpin works on the next
        // showing.
        spinning = false;
    }

    void OnDisable()
    {
        // スロットが隠されたら回転中のリールは止まるので、回転SEのループも止める
        if (spinning)
        {
            SoundManager.Instance.Stop((int)AudioChannel.SFX_LOOP);
        }
    }

    void CheckSymbolListForDuplicates()
    {
        if (symbolList == null || symbolList.Count == 0) return;

        // 重複するSymbolTypeをチェック
        List<SymbolType> duplicateTypes = symbolList
            .GroupBy(s => s.type)
            .Where(g => g.Count() > 1)
            .Select(g => g.Key)
            .ToList();

        if (duplicateTypes.Any())
        {
            Debug.LogError("❌ symbolList に重複する SymbolType が見つかりました: " + string.Join(", ", duplicateTypes) + "。これにより意図しない重複が発生する可能性があります。");
        }
    }

    void PrepareSymbolBuffer()
    {
        for (int i = 0; i < symbolBufferSize; i++)
        {
            upcomingSymbols.Enqueue(GetRandomSymbol());
        }
    }

    void AssignInitialSprites()
    {
        foreach (var renderer in symbolRenderers)
        {
            renderer.sprite = GetSpriteByType(GetNextSymbolFromBuffer());
        }
    }

    public void StartSpin()
    {
        // Ignored while scrolling. The result is fixed here, so the symbols that scroll past do
        // not decide it.
        if (spinning) return;
        // SpinSEをループ再生
        SoundManager.Instance.PlayLoopSFX((int)AudioChannel.SFX_LOOP, (int)this.sfxSpinLoop);

        spinning = true;
        resultSymbol = GetRandomSymbol();
        StartCoroutine(SpinRoutine());
    }

    private IEnumerator SpinRoutine()
    {
        float timer = 0f;

        while (timer < spinDuration)
        {
            // 🔧 deltaTime を使って 1 フレームで移動しすぎないように制限をかける
            float distance = Mathf.Min(spinSpeed * Time.deltaTime, maxMovePerFrame * symbolHeight);

            transform.localPosition += Vector3.down * distance;
            CheckAndProcessReelLoop();

            // The timer adds the uncapped deltaTime, so a slow frame uses up spin time even when
            // the move was capped.
            timer += Time.deltaTime;
            yield return null;
        }

        // Once cleared, LateUpdate resumes pinning symbol x positions during the result display.
        spinning = false;
        yield return StartCoroutine(AlignToResultSmooth());
    }

    private void CheckAndProcessReelLoop()
    {
        // Once the reel scrolls down to loopTriggerY, for example -4, it jumps back to y = 0 and
        // one renderer is recycled from bottom to top.
        if (transform.localPosition.y <= loopTriggerY)
        {
            transform.localPosition = new Vector3(reelXPosition, centerYPosition, 0f);
            RefreshAllSymbols();
        }

        Vector3 pos = transform.localPosition;
        pos.x = reelXPosition;
        transform.localPosition = pos;
    }

    private void RefreshAllSymbols()
    {
        // symbolRenderers is kept in top-to-bottom order, so the last entry is the lowest row;
        // moving it to index 0 and repositioning puts it at the top with a fresh symbol.
        var bottom = symbolRenderers.Last();
        symbolRenderers.RemoveAt(symbolRenderers.Count - 1);
        symbolRenderers.Insert(0, bottom);

        bottom.sprite = GetSpriteByType(GetNextSymbolFromBuffer());
        RepositionSymbolsBasedOnListOrder();
    }

    private IEnumerator AlignToResultSmooth()
    {
        // SpinSEを停止
        SoundManager.Instance.Stop((int)AudioChannel.SFX_LOOP);
        SoundManager.Instance.PlaySFX( (int)AudioChannel.SFX_SYSTEM2, (int)this.sfxStop);

        // Snaps instead of easing: reel to center, rows to their slots, then the result layout
        // overwrites every sprite, so the symbols that scrolled by are discarded.
        transform.localPosition = new Vector3(reelXPosition, centerYPosition, 0f);
        RepositionSymbolsBasedOnListOrder();
        SetNonDuplicateSymbols(resultSymbol);
        ApplyResult(resultSymbol);

        yield return new WaitForSeconds(resultDisplayDuration);

        // スロットシーケンス終了をBombManagerに通知
        if (PlayerAccess.GetBombManager() != null)
        {
            PlayerAccess.GetBombManager().NotifySlotSequenceFinished();
        }
        // Slotオブジェクトを非アクティブにする
        if (transform.parent != null && transform.parent.parent != null)
        {
            // Deactivating the grandparent also disables this reel, which runs OnDisable now and
            // OnEnable's rebuild on the next showing.
            transform.parent.parent.gameObject.SetActive(false);
        }
    }

    private void ApplyResult(SymbolType result)
    {
        Debug.Log($"[ワダツミ魂バースト] スロット結果: {result}");

        switch (result)
        {
            case SymbolType.RedHeart:
                // 当たり音（仮の番号）;
                SoundManager.Instance.PlaySFX( (int)AudioChannel.SFX_SYSTEM2, (int)this.sfxWin);
                Debug.Log("当たり！ 体力回復！");
                // The heal amount comes from the bomb manager, so both must exist or no healing
                // happens.
                if (PlayerAccess.GetHealth() != null && PlayerAccess.GetBombManager() != null)
                {
                    int healAmount = PlayerAccess.GetBombManager().GetWadatsumiHealOnRedHeart();
                    PlayerAccess.GetHealth().Heal(healAmount);
                }
                break;
            case SymbolType.GoldenHeart:
                // 大当たり音（仮の番号）;
                SoundManager.Instance.PlaySFX( (int)AudioChannel.SFX_SYSTEM2, (int)this.sfxBigWin);
                Debug.Log("大当たり！ 体力上限アップ＆全回復！");
                if (PlayerAccess.GetHealth() != null)
                {
                    // Raising the cap first lets HealToMax fill the new maximum.
                    PlayerAccess.GetHealth().IncreaseHP(2);
                    PlayerAccess.GetHealth().HealToMax();
                }
                break;
            case SymbolType.Ossan:
                // ハズレ音（仮の番号）;
                SoundManager.Instance.PlaySFX( (int)AudioChannel.SFX_SYSTEM2, (int)this.sfxLose);
                Debug.Log("ハズレ！ おっさん出現！");
                // Without an EnemyManager no enemies spawn, though the loss sound still plays.
                if (EnemyManager.Instance != null)
                {
                    for (int i = 0; i < ossanSpawnCount; i++) // ossanSpawnCount回繰り返す
                    {
                        SpawnOssan();
                    }
                }
                break;
        }
    }

    private void SpawnOssan()
    {
        var prefab = EnemyManager.Instance.GetEnemyPrefab(EnemyBase.ENEMY_TYPE.おっさん);
        if (prefab != null)
        {
            // 安全な生成位置を取得
            var spawnPoint = GetSafeSpawnPosition();
            // The Vector2 spawn point becomes a world position with z = 0.
            var enemy = GameObject.Instantiate(prefab, (Vector3)spawnPoint, Quaternion.identity);
            var ossan = enemy.GetComponent<EnemyBase>();
            if (ossan != null)
            {
                // Uses the manager's current enemy setting and no powerup drop.
                ossan.SetEnemyData(EnemyManager.Instance.GetEnemySetting(), ePowerupItems.なし);
            }
        }
        else
        {
            Debug.LogError("おっさんのプレハブが見つかりません！ EnemyManagerの設定を確認してください。");
        }
    }

    /// <summary>
    /// Samples inside the inner 80% of the viewport, up to 10 tries. It accepts the
    /// first point farther than minSpawnDistanceFromPlayer from the player.
    /// </summary>
    private Vector2 GetSafeSpawnPosition()
    {
        // 安全な生成位置が見つかるまで最大10回試行
        for (int i = 0; i < spawnPositionMaxAttempts; i++)
        {
            Vector2 viewPortMin = Camera.main.ViewportToWorldPoint(new Vector3(0.1f, 0.1f, 0f));
            Vector2 viewPortMax = Camera.main.ViewportToWorldPoint(new Vector3(0.9f, 0.9f, 0f));
            Vector2 potentialPosition = new Vector2(
                Random.Range(viewPortMin.x, viewPortMax.x),
                Random.Range(viewPortMin.y, viewPortMax.y)
            );

            // プレイヤーとの距離をチェック
            if (Vector2.Distance(potentialPosition, PlayerAccess.GetHealth().transform.position) > minSpawnDistanceFromPlayer)
            {
                return potentialPosition;
            }
        }

        // 10回試行しても安全な位置が見つからなかった場合のフォールバック
        Debug.LogWarning("安全なスポーン位置が見つからなかったため、画面上部中央に生成します。");
        // This fallback skips the distance check, so it can land close to the player.
        var screenCenterTop = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.9f, 0f));
        return new Vector2(screenCenterTop.x, screenCenterTop.y);
    }

    void SetSymbol(SpriteRenderer renderer, SymbolType type)
    {
        SymbolData found = symbolList.Find(s => s.type == type);

        // A missing type or sprite leaves the renderer's previous sprite in place.
        if (found == null || found.sprite == null)
        {
            Debug.LogError($"❌ symbolList に {type} が存在しないか sprite が未設定です！");
            return;
        }

        renderer.sprite = found.sprite;
    }

    void SetNonDuplicateSymbols(SymbolType resultSymbol)
    {
        if (symbolRenderers == null || symbolRenderers.Count == 0)
        {
            Debug.LogError("❌ symbolRenderers リストが空またはnullです！Inspectorで設定を確認してください。");
            return;
        }

        if (symbolList == null || symbolList.Count == 0)
        {
            Debug.LogError("❌ SetNonDuplicateSymbols を実行するには、symbolList に絵柄が設定されている必要があります。");
            return;
        }

        // Example: 7 rows give centerIndex 3; with the result at index 1 of a 3-symbol list, row 0
        // has offset -3, target -2, and ((-2 % 3) + 3) % 3 = 1, while row 3 lands on index 1, the
        // result. Adjacent rows take adjacent list entries, so with distinct types the rows beside
        // the center differ from it, and the pattern repeats every symbolList.Count rows.
        int centerIndex = symbolRenderers.Count / 2;
        int resultIndexInList = symbolList.FindIndex(s => s.type == resultSymbol);

        if (resultIndexInList == -1) // 抽選結果が絵柄リストで見つからない場合
        {
            Debug.LogError($"❌ 抽選結果 '{resultSymbol}' が symbolList に見つかりません！ Inspectorの設定を確認してください。");
            SetSymbol(symbolRenderers[centerIndex], resultSymbol); // 強制的に結果を表示
            for (int i = 0; i < symbolRenderers.Count; i++) // 他の絵柄も適当に設定
            {
                if (i != centerIndex) SetSymbol(symbolRenderers[i], GetRandomSymbolType());
            }
            return;
        }

        for (int i = 0; i < symbolRenderers.Count; i++)
        {
            int offsetFromCenter = i - centerIndex;
            int targetIndexInList = (resultIndexInList + offsetFromCenter);

            // ✅ マイナス方向も含めてモジュロ演算
            targetIndexInList = ((targetIndexInList % symbolList.Count) + symbolList.Count) % symbolList.Count;

            SymbolType symbolToSet = symbolList[targetIndexInList].type;
            SetSymbol(symbolRenderers[i], symbolToSet); // SetSymbol がスプライト取得とエラーハンドリングを担当
        }
    }

    SymbolType GetRandomSymbolType()
    {
        if (symbolList == null || symbolList.Count == 0)
        {
            Debug.LogError("❌ symbolList が空です！");
            return SymbolType.RedHeart; // fallback
        }

        // Uniform pick that ignores weights; used for filler rows and when the weights sum to zero
        // or less.
        int rand = Random.Range(0, symbolList.Count);
        return symbolList[rand].type;
    }

    void ResetSymbolPositions()
    {
        // Sorting by current height makes list order match on-screen top-to-bottom order, which
        // RefreshAllSymbols and the result layout depend on.
        symbolRenderers = symbolRenderers.OrderByDescending(s => s.transform.localPosition.y).ToList();
        RepositionSymbolsBasedOnListOrder();
        transform.localPosition = new Vector3(reelXPosition, centerYPosition, 0f);
    }
    private void RepositionSymbolsBasedOnListOrder()
    {
        int count = symbolRenderers.Count;
        int centerIndex = count / 2;
        for (int i = 0; i < count; i++)
        {
            // 中心のインデックスに対する相対位置を計算
            // 例: 7個の場合、centerIndex=3
            // i=0 -> -3, i=1 -> -2, i=2 -> -1, i=3 -> 0, i=4 -> 1, ...
            float yPosition = centerYPosition + ((centerIndex - i) * symbolHeight);
            Vector3 pos = new Vector3(symbolXPosition, yPosition, 0f);
            symbolRenderers[i].transform.localPosition = pos;
        }
    }

    SymbolType GetNextSymbolFromBuffer()
    {
        // Each call dequeues one and enqueues one, so the queue length stays constant; the refill
        // only covers an empty queue.
        if (upcomingSymbols.Count == 0) PrepareSymbolBuffer();
        var next = upcomingSymbols.Dequeue();
        upcomingSymbols.Enqueue(GetRandomSymbol());
        return next;
    }

    SymbolType GetRandomSymbol()
    {
        if (symbolList == null || symbolList.Count == 0)
        {
            Debug.LogError("symbolListが未設定です！");
            return SymbolType.RedHeart; // fallback
        }

        int totalWeight = 0;
        foreach (var s in symbolList)
        {
            totalWeight += s.probabilityWeight;
        }

        if (totalWeight <= 0) // 全ての絵柄に重みがない場合
        {
            Debug.LogWarning("全ての絵柄の確率の重みが0以下です。等確率で抽選します。");
            return GetRandomSymbolType(); // 従来のランダム選択
        }

        // Walks the cumulative weights: with weights 10, 30 and 60 and a draw of 35, 35 ≥ 10
        // leaves 25, and 25 < 30 picks the second entry. An entry with weight 0 is never picked.
        int random = Random.Range(0, totalWeight);

        foreach (var s in symbolList)
        {
            if (random < s.probabilityWeight)
            {
                return s.type;
            }
            random -= s.probabilityWeight;
        }

        // フォールバック（発生しないはずだが、念のため最後の要素を返す）
        return symbolList.Last().type;
    }

    Sprite GetSpriteByType(SymbolType type)
    {
        // symbolList から typeに一致するSymbolDataを検索
        var found = symbolList.FirstOrDefault(s => s.type == type);

        if (found == null || found.sprite == null)
        {
            Debug.LogError($"❌ {type} が symbolList に存在しない、または sprite 未設定！");
            // A null sprite leaves the renderer blank.
            return null;
        }

        return found.sprite;
    }

    void LateUpdate()
    {
        Vector3 pos = transform.localPosition;
        // Pins the reel's x after anything else moved it this frame; the 0.001 tolerance skips
        // rewriting an unchanged position.
        if (Mathf.Abs(pos.x - reelXPosition) > 0.001f)
        {
            pos.x = reelXPosition;
            transform.localPosition = pos;
        }

        // ✅ シンボルの軸ブレも補正
        if (!spinning)
            foreach (var symbol in symbolRenderers)
            {
                Vector3 symbolPos = symbol.transform.localPosition;
                if (Mathf.Abs(symbolPos.x - symbolXPosition) > 0.001f)
                {
                    symbolPos.x = symbolXPosition;
                    symbol.transform.localPosition = symbolPos;
                }
            }
    }

    void OnDrawGizmos()
    {
        // Drawing uses the parent's space, so a parent is needed at play time; the cyan line marks
        // loopTriggerY.
        if (!Application.isPlaying) return;

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.TransformPoint(new Vector3(0, 0, 0)), 0.1f);

        Gizmos.color = Color.cyan;
        Vector3 left = transform.parent.TransformPoint(new Vector3(-0.42000002f, loopTriggerY, 0f));
        Vector3 right = transform.parent.TransformPoint(new Vector3(0.58f, loopTriggerY, 0f));
        Gizmos.DrawLine(left, right);

        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(transform.parent.TransformPoint(transform.localPosition), new Vector3(0.2f, 0.1f, 0.1f));
    }

    public void ForceReset()
    {
        // コルーチン停止
        StopAllCoroutines();

        // フラグ類のリセット
        spinning = false;

        // エフェクト・SE停止（例：リールのエフェクトSEを止める）
        SoundManager.Instance.Stop((int)AudioChannel.SFX_LOOP);

        Debug.Log("【ReelManager】強制リセットしました。");
    }
}
