/*
 * Spawns rain bullets at a random x on a fixed height every spawnInterval seconds while its
 * coroutine runs. In Normal mode each bullet falls straight down; in Stormy mode it is slanted by
 * the storm direction. Spawned bullets are tracked so that a mode change, or a new storm direction
 * while stormy, can redirect the ones still alive. StopSpawning destroys all tracked bullets.
 * StartSpawning does nothing if spawning is already running.
 */
using System.Collections.Generic;
using UnityEngine;

public class RainBulletSpawner : MonoBehaviour
{
    [Header("生成設定")]
    [SerializeField][CustomLabel("生成間隔（秒）")] private float spawnInterval = 0.2f;
    [SerializeField][CustomLabel("生成するY座標")] private float spawnYPosition = 6f;
    [SerializeField][CustomLabel("生成するX座標の範囲")] private Vector2 spawnXRange = new Vector2(-5f, 5f);

    [Header("弾の動き設定")]
    [SerializeField][CustomLabel("落下速度の範囲")] private Vector2 speedRange = new Vector2(3f, 5f);
    /// <summary>
    /// Scales the storm direction into the x part before normalizing: direction 1 with intensity
    /// 0.5 gives (0.5, -1), which normalizes to about (0.447, -0.894), roughly 27 degrees off
    /// vertical.
    /// </summary>
    [SerializeField][CustomLabel("暴風の傾きの強さ")] private float stormIntensity = 0.5f;

    // スポーン元のモード定義
    public enum RainMode
    {
        Normal,
        Stormy
    }

    private RainMode currentMode = RainMode.Normal;
    public RainMode CurrentMode { get { return currentMode; } }

    public void SetMode(RainMode mode)
    {
        // Setting the same mode again does not redirect any bullets.
        if (currentMode == mode) return; // 既に同じモードならスキップ
        currentMode = mode;
        // モードが変わったら、すでに存在している弾の速度・方向を更新
        UpdateAllActiveBulletsVelocity();
    }

    [Header("雨弾設定")]
    [SerializeField][CustomLabel("雨弾のプレハブ")] private GameObject rainBulletPrefab;

    private Coroutine _spawnCoroutine;
    /// <summary>
    /// Stored by SetStormDirection even in Normal mode, and used again once Stormy mode is set.
    /// </summary>
    private float _currentStormDirection = 0f;
    /// <summary>
    /// Bullets destroyed elsewhere compare equal to null through Unity's overloaded check; the
    /// RemoveAll calls drop those entries.
    /// </summary>
    private readonly List<EnemyBullet> _activeRainBullets = new List<EnemyBullet>();

    public float CurrentStormDirection { get { return _currentStormDirection; } }

    public void StartSpawning()
    {
        if (_spawnCoroutine == null)
        {
            _spawnCoroutine = StartCoroutine(SpawnRoutine());
        }
    }

    public void StopSpawning()
    {
        if (_spawnCoroutine != null)
        {
            StopCoroutine(_spawnCoroutine);
            _spawnCoroutine = null;
        }
        
        // 生成を停止する際に、生成済みだがまだ消えていない雨弾をクリア
        _activeRainBullets.RemoveAll(bullet => bullet == null);
        foreach (var bullet in _activeRainBullets)
        {
            if (bullet != null)
            {
                Destroy(bullet.gameObject);
            }
        }
        _activeRainBullets.Clear();
    }
    
    private void UpdateAllActiveBulletsVelocity()
    {
        // 既存の無効な参照を削除
        _activeRainBullets.RemoveAll(bullet => bullet == null);

        foreach (var bullet in _activeRainBullets)
        {
            if (bullet == null) continue;
            
            Vector2 newVelocity;
            // Uses the same direction formula as SpawnRoutine, so existing bullets match newly
            // spawned ones.
            if (currentMode == RainMode.Stormy)
            {
                // 暴風雨モードの計算: X軸成分 + (下方向 -1)
                newVelocity = new Vector2(_currentStormDirection * stormIntensity, -1f).normalized;
            }
            else
            {
                // 通常の雨モードの計算: 真下
                newVelocity = Vector2.down;
            }
            
            // EnemyBulletの正規メソッドを使用して、速度をリセットせずに方向のみ更新
            bullet.SetVelocity(newVelocity);
            // 注: bullet.SetSpeed(normalizedVelocity.magnitude) は使わない。speedRangeの速さを保持する。
        }
    }

    private System.Collections.IEnumerator SpawnRoutine()
    {
        while (true)
        {
            // X座標をランダムに決定
            float randomX = Random.Range(spawnXRange.x, spawnXRange.y);
            Vector3 spawnPos = new Vector3(randomX, spawnYPosition, 0);

            // ランダムな速度を決定
            float randomSpeed = Random.Range(speedRange.x, speedRange.y);

            // 現在のモードと嵐の方向に基づいて移動方向（ベクトル）を決定
            Vector2 velocity;
            
            if (currentMode == RainMode.Stormy)
            {
                // 暴風雨モードの計算: X軸成分 + (下方向 -1)
                velocity = new Vector2(_currentStormDirection * stormIntensity, -1f).normalized;
            }
            else // RainMode.Normal
            {
                // 通常の雨モードの計算: 真下
                velocity = Vector2.down;
            }
            
            // 弾を生成
            if (rainBulletPrefab != null)
            {
                // These bullets come from Instantiate rather than a pool, and StopSpawning
                // destroys them directly.
                GameObject rainBullet = Instantiate(rainBulletPrefab, spawnPos, Quaternion.identity);
                EnemyBullet enemyBullet = rainBullet.GetComponent<EnemyBullet>();
                if (enemyBullet != null)
                {
                    // Speed is set once here; after this, UpdateAllActiveBulletsVelocity changes
                    // only the direction.
                    enemyBullet.SetSpeed(randomSpeed);
                    // 速度の更新を確実にするため、SetVelocityを使用
                    enemyBullet.SetVelocity(velocity);
                    enemyBullet.SetPower(1);
                    // Only bullets with an EnemyBullet are tracked, so mode changes and
                    // StopSpawning leave any others alone.
                    _activeRainBullets.Add(enemyBullet);
                }
            }

            // 待機
            yield return new WaitForSeconds(spawnInterval);
        }
    }
    
    // このMonoBehaviourが外部から方向を受け取るための公開メソッド
    public void SetStormDirection(float direction)
    {
        // In Normal mode the value is only stored, and it takes effect once Stormy mode is set.
        _currentStormDirection = direction;
        
        // 暴風雨モードの場合、既存の弾の方向を更新する
        if (currentMode == RainMode.Stormy)
        {
            UpdateAllActiveBulletsVelocity();
        }
    }
}
