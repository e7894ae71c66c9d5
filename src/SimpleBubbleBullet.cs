/*
 * Implements a bubble projectile that captures a Player on contact if its PlayerHealth allows it.
 * On capture it flags the player as trapped, moves it to the "PlayerTrapped" layer, freezes the
 * bubble and records its position as a fixed center, and Update then keeps the player within
 * bubbleRadius of that point. Release comes from the ReleaseBubble timer, ForceReleasePlayer or
 * ReleasePlayerForExternalRevive, and each clears isPlayerTrapped and trappedPlayer before
 * destroying the bubble. OnDestroy restores the player only if the bubble is destroyed while still
 * holding one. While a player is held, player bullets that touch the bubble are destroyed.
 */
using UnityEngine;

public class SimpleBubbleBullet : MonoBehaviour
{
    [Header("泡の設定")]

    [SerializeField, CustomLabel("泡の半径")] private float bubbleRadius = 0.4f; // 泡の大きさ（円の半径）
    [SerializeField, CustomLabel("泡の持続時間")] private float bubbleDuration = 3f; // 泡の持続時間

    /// <summary>
    /// Gates the Update clamp, bullet absorption and both public release methods; set in TrapPlayer
    /// and cleared by every release path.
    /// </summary>
    private bool isPlayerTrapped = false; // プレイヤーが捕獲済みかどうか
    private GameObject trappedPlayer; // 捕まえたプレイヤーを記録
    /// <summary>
    /// Captured once in TrapPlayer; Update clamps against this stored point rather than the
    /// bubble's live transform.
    /// </summary>
    private Vector2 bubbleCenter; // 泡の中心
    /// <summary>
    /// Edge latch so POW plays once per contact with the boundary; Update clears it when the player
    /// is back inside the radius.
    /// </summary>
    private bool isPlayerOnBubbleEdge = false; // プレイヤーが泡の境界に到達したかを記録
    private bool skipOnDestroyPlayerRelease = false; // OnDestroy での解放をスキップするか

    // プレイヤーの弾かどうかを判定する（複数のタグに対応）
    private bool IsPlayerBullet(string tag)
    {
        // Tags must match exactly; any other tag returns false, so that object is ignored by the
        // bullet branch.
        switch (tag)
        {
            case "KuchinawaConvert":
            case "NormalBullet":
            case "DoujiConvert":
            case "TsukumoConvert":
            case "KuramaConvert":
            case "WadatsumiConvertFull":
            case "WadatsumiConvertHalf":
            case "HakumenConvert":
                return true;
            default:
                return false;
        }
    }

    // トリガーに当たったとき
    void OnTriggerEnter2D(Collider2D other)
    {
        // プレイヤーと衝突した場合
        if (other.CompareTag("Player"))
        {
            PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();

            // プレイヤーが泡に捕まえられる状態かチェック
            if (playerHealth != null && playerHealth.IsTrapped() == false && playerHealth.IsImmuneToBubbleTrap() == false)
            {
                // プレイヤーが捕獲可能な状態
                TrapPlayer(other.gameObject); // プレイヤーを捕まえる
            }
            else
            {
                // プレイヤーが捕獲不可能な場合、泡は通り過ぎる
                Debug.Log("プレイヤーは現在捕獲不可能なため、泡は通り過ぎます。");
            }
        }
        // プレイヤーの弾と衝突した場合、プレイヤーが捕まっていれば弾を破壊
        else if (IsPlayerBullet(other.tag) && isPlayerTrapped)
        {
            // Bullets are only absorbed while a player is held; before capture they pass through
            // this trigger untouched.
            Destroy(other.gameObject); // プレイヤーの弾を破壊
        }
    }


    // プレイヤーを捕獲する処理
    private void TrapPlayer(GameObject player)
    {
        SoundManager.Instance.PlaySFX(SoundManager.SE_Type.SFX, (int)SoundManager.SE_SFX.PlayerBalloonBubble1);
        // プレイヤーのHPを減らさず、トラップ状態にする
        PlayerHealth playerHealth = player.GetComponent<PlayerHealth>();
        if (playerHealth != null)
        {
            // Passes this bubble as the second argument; every release path passes false with
            // null.
            playerHealth.SetTrappedState(true, this); // プレイヤーをトラップ状態にし、参照を渡す
        }

        // トラップされたプレイヤーのレイヤーを変更して、泡や他の弾と区別する
        int trappedLayer = LayerMask.NameToLayer("PlayerTrapped");
        Debug.Log($"'PlayerTrapped' レイヤーの番号: {trappedLayer}");

        // NameToLayer returns -1 for an undefined layer; the player's layer is then left as is,
        // but capture still proceeds.
        if (trappedLayer == -1)
        {
            Debug.LogError("プロジェクトに 'PlayerTrapped' レイヤーが定義されていません！ Edit > Project Settings > Tags and Layers から設定してください。");
        }
        else
        {
            player.layer = trappedLayer; // レイヤーを変更
            Debug.Log($"プレイヤーのレイヤーを PlayerTrapped ({trappedLayer}) に変更しました。");
        }

        // 捕獲処理
        isPlayerTrapped = true;
        trappedPlayer = player;
        // Fixed at the moment of capture so the clamp in Update does not follow the bubble.
        bubbleCenter = transform.position; // 泡の中心を固定

        // 泡の動作を停止（動かないように）
        Rigidbody2D bulletRb = GetComponent<Rigidbody2D>();
        if (bulletRb != null)
        {
            // Zeroing velocity and disabling BubbleMovement below together keep the bubble in
            // place while it holds the player.
            bulletRb.velocity = Vector2.zero;
        }

        // 泡の動作スクリプト（BubbleMovement）を停止
        BubbleMovement bubbleMovement = GetComponent<BubbleMovement>();
        if (bubbleMovement != null)
        {
            bubbleMovement.enabled = false; // 泡の動作をオフにする
        }

        Debug.Log("プレイヤーを泡の中心に移動させて閉じ込めました！");

        // コルーチンで一定時間後に解放
        StartCoroutine(ReleaseBubble());
    }

    // **プレイヤーが泡の境界を超えないようにする処理**
    void Update()
    {
        // 泡に閉じ込められているとき、外に出ないように維持
        if (isPlayerTrapped && trappedPlayer != null)
        {
            Vector2 trappedPlayerPos = trappedPlayer.transform.position;
            float distanceFromCenter = Vector2.Distance(trappedPlayerPos, bubbleCenter);
            Rigidbody2D playerRb = trappedPlayer.GetComponent<Rigidbody2D>();

            // 泡の境界を超えていたら戻す
            if (distanceFromCenter > bubbleRadius)
            {
                // The vector points outward from the center. If the player sits
                // exactly on the center, normalized gives zero, but that case never reaches here
                // because distance must exceed the radius.
                Vector2 directionFromCenter = (trappedPlayerPos - bubbleCenter).normalized; // 泡の中心から外へのベクトル
                // Projects the player back onto the circle along the same outward direction
                // instead of snapping it to the center.
                Vector2 correctedPosition = bubbleCenter + directionFromCenter * bubbleRadius; // 泡の境界線上に位置を補正

                // プレイヤーの位置を補正
                trappedPlayer.transform.position = correctedPosition;

                // プレイヤーの速度を、境界の法線方向から外向き成分だけ除去
                if (playerRb != null)
                {
                    Vector2 playerVelocity = playerRb.velocity;

                    // 境界の法線方向ベクトル（directionFromCenter）との内積を計算
                    float velocityAlongNormal = Vector2.Dot(playerVelocity, directionFromCenter);

                    // 外向き成分（velocityAlongNormal > 0 → 泡の外へ向かってる）だけ除去
                    if (velocityAlongNormal > 0f)
                    {
                        playerRb.velocity = playerVelocity - directionFromCenter * velocityAlongNormal;
                    }
                }

                if (isPlayerOnBubbleEdge == false)
                {
                    SoundManager.Instance.PlaySFX(SoundManager.SE_Type.SFX, (int)SoundManager.SE_SFX.POW); // POW の効果音を流す
                    isPlayerOnBubbleEdge = true; // 一度 POW を再生すると、それ以上鳴らさない
                    return;
                }
            }
            else
            {
                isPlayerOnBubbleEdge = false; // プレイヤーが泡の範囲内に戻ったら再び POW を鳴らせるようにする
            }
        }
    }

    /// <summary>
    /// 一定時間後に泡を解除する
    /// </summary>
    private System.Collections.IEnumerator ReleaseBubble()
    {
        yield return new WaitForSeconds(bubbleDuration); // 持続時間だけ待つ

        // プレイヤーがまだ閉じ込められていれば解放
        if (trappedPlayer != null)
        {
            PlayerHealth playerHealth = trappedPlayer.GetComponent<PlayerHealth>();
            if (playerHealth != null)
            {
                playerHealth.SetTrappedState(false, null); // プレイヤーを解除
                // Restores Default, not whatever layer the player had before capture.
                trappedPlayer.layer = LayerMask.NameToLayer("Default"); // レイヤーを元に戻す
                Debug.Log("プレイヤーのレイヤーを Default に戻しました。");
            }

            Debug.Log("泡が消えました！プレイヤーを解放します。");
        }

        // 捕獲状態をリセット
        isPlayerTrapped = false;
        trappedPlayer = null;
        SoundManager.Instance.PlaySFX(SoundManager.SE_Type.SFX, (int)SoundManager.SE_SFX.Nodamage01);

        // The state was cleared above, so OnDestroy finds nothing to release and does not log the
        // warning or call SetTrappedState again.
        Destroy(gameObject); // 泡を消す
    }

    /// <summary>
    /// プレイヤーの連打により泡を即座に破壊する
    /// </summary>
    public void ForceReleasePlayer()
    {
        // No-op once nothing is held, so repeated calls after a release do nothing.
        if (!isPlayerTrapped || trappedPlayer == null) return;

        Debug.Log("プレイヤーの連打により泡を強制破壊します！");

        // コルーチンを停止
        StopCoroutine("ReleaseBubble");

        // プレイヤーのレイヤーを Default に戻す
        PlayerHealth playerHealth = trappedPlayer.GetComponent<PlayerHealth>();
        if (playerHealth != null)
        {
            playerHealth.SetTrappedState(false, null);
            trappedPlayer.layer = LayerMask.NameToLayer("Default");
        }

        // 捕獲状態をリセット
        isPlayerTrapped = false;
        trappedPlayer = null;
        SoundManager.Instance.PlaySFX(SoundManager.SE_Type.SFX, (int)SoundManager.SE_SFX.Nodamage01);

        // 泡を破壊
        Destroy(gameObject);
    }

    /// <summary>
    /// 外部（Sumireなど）が救出処理を先に実行するための解放処理。
    /// Destroy時ポップを抑止し、レイヤー復元だけ行って破棄する。
    /// </summary>
    public void ReleasePlayerForExternalRevive()
    {
        if (!isPlayerTrapped || trappedPlayer == null)
        {
            return;
        }

        // Set before Destroy so OnDestroy's fallback release is suppressed for this path.
        skipOnDestroyPlayerRelease = true;
        StopCoroutine("ReleaseBubble");

        // Only the layer is restored here; SetTrappedState is not called and no release sound
        // plays, so the caller must handle the PlayerHealth state.
        trappedPlayer.layer = LayerMask.NameToLayer("Default");
        isPlayerTrapped = false;
        trappedPlayer = null;

        Destroy(gameObject);
    }

    /// <summary>
    /// 泡が破壊されたときにプレイヤーの状態を戻す
    /// </summary>
    private void OnDestroy()
    {
        // Reached with a held player only when the bubble is destroyed by something other than the
        // three release methods, because each clears isPlayerTrapped first.
        if (!skipOnDestroyPlayerRelease && isPlayerTrapped && trappedPlayer != null)
        {
            Debug.LogWarning("泡が予期せず破壊されました。プレイヤーを強制的に解放します。(OnDestroy)");

            PlayerHealth playerHealth = trappedPlayer.GetComponent<PlayerHealth>();
            if (playerHealth != null)
            {
                playerHealth.SetTrappedState(false, null);
                trappedPlayer.layer = LayerMask.NameToLayer("Default"); // レイヤーを元に戻す
                Debug.Log("プレイヤーのレイヤーを Default に戻しました。 (OnDestroy)");
            }
        }
    }


    // 泡の半径と範囲を Scene ビューに描画する
    private void OnDrawGizmos()
    {
        // 実行中は泡の中心、そうでなければ現在の位置を基準
        Vector2 drawCenter = Application.isPlaying ? bubbleCenter : (Vector2)transform.position;

        // 捕らえられていたら水色、そうでなければ白色で描画
        if (isPlayerTrapped)
        {
            Gizmos.color = Color.cyan; // 捕らえられているとき
        }
        else
        {
            Gizmos.color = Color.white; // 捕らえられていないとき
        }

        DrawWireCircle(drawCenter, bubbleRadius); // 円を描画
    }

    // 円を描画するための補助メソッド
    private void DrawWireCircle(Vector2 center, float radius)
    {
        // 32 segments of 11.25 degrees each; at i = 31 nextAngle reaches 360 degrees, which closes
        // the circle.
        int segments = 32; // 円を構成するセグメントの数
        float angleStep = 360f / segments; // 各セグメントの角度ステップ
        for (int i = 0; i < segments; i++)
        {
            float angle = i * angleStep * Mathf.Deg2Rad; // ラジアンに変換
            float nextAngle = (i + 1) * angleStep * Mathf.Deg2Rad; // 次のセグメントの角度

            // 各セグメントの頂点位置を計算し、線で結ぶ
            Vector2 startPos = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
            Vector2 endPos = center + new Vector2(Mathf.Cos(nextAngle), Mathf.Sin(nextAngle)) * radius;

            // 線を描画
            Gizmos.DrawLine(startPos, endPos);
        }
    }
}
