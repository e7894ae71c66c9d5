/*
 * A pooled bullet orbits a center transform at a set radius and angular speed, and moves back to
 * the pool as soon as that center is gone. InitializeRotatingBullet sets the orbit, adds one to
 * the shot manager's Kurama full-charge count, clears tweens left from a previous use and starts a
 * lifetime task. That task waits, fades and shrinks the bullet, then returns it to the pool.
 * OnDisable cancels the task and takes the count back down, so each registration is matched on
 * every route out. KuramaShotStrategy reads the inspector fields from the prefab as the layer
 * layout.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System;
using System.Threading;

public class ConvertKuramaBulletFull : MonoBehaviour
{
    // 中心からの管理
    private Transform _center;
    /// <summary>
    /// Orbit state set by InitializeRotatingBullet; _currentAngle is in degrees and is advanced
    /// each frame by Update.
    /// </summary>
    private float _radius;
    private float _rotationSpeed;
    private bool _isClockwise;
    private float _currentAngle;

    // プール返却用プレハブ参照
    private GameObject _poolPrefab;

    // UniTask キャンセレーショントークン
    private CancellationTokenSource _cts;

    // 通常フルチャージの設定
    [Header("通常フルチャージ設定")]
    [SerializeField, Tooltip("回転弾の層の数")]
    private int layers = 1;

    [SerializeField, Tooltip("1層あたりの弾数")]
    private int bulletsPerLayer = 4;

    [SerializeField, Tooltip("中心からの基本半径")]
    private float baseRadius = 2.5f;

    [SerializeField, Tooltip("層ごとの半径の倍率")]
    private float radiusMultiplier = 1.2f;

    [SerializeField, Tooltip("回転速度")]
    private float rotationSpeeds = 360f;

    [SerializeField, Tooltip("弾の生存時間")]
    private float lifetime= 4f;

    // スピードLv MAX時の拡張設定
    [Header("スピードLv MAX時フルチャージ設定")]
    [SerializeField, Tooltip("MAX時の層の数")]
    private int maxLayers = 3;

    [SerializeField, Tooltip("MAX時の1層あたりの弾数")]
    private int maxBulletsPerLayer = 16;

    /// <summary>
    /// One speed per MAX layer, with index 0 as the innermost; KuramaShotStrategy refuses to fire
    /// if this has fewer entries than maxLayers.
    /// </summary>
    [SerializeField, Tooltip("MAX時の層ごとの回転速度（要素0=内側）")]
    private float[] maxLayerRotationSpeeds = { 480f, 300f, 180f };

    public int Layers => layers;
    public int BulletsPerLayer => bulletsPerLayer;
    public float BaseRadius => baseRadius;
    public float RadiusMultiplier => radiusMultiplier;
    public float RotationSpeeds => rotationSpeeds;
    public float Lifetime => lifetime;
    public int MaxLayers => maxLayers;
    public int MaxBulletsPerLayer => maxBulletsPerLayer;
    public float[] MaxLayerRotationSpeeds => maxLayerRotationSpeeds;

    // このインスタンスが発射・WhileFiredフラグ管理中かどうか
    private bool _isRegistered = false;

    // スプライトレンダラー（ターゲットサーチ用アルファアニメーション対応）
    private SpriteRenderer _spriteRenderer;

    private void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Update()
    {
            if (_center == null)
            {
                ReturnToPool();
                return;
            }

                // The angle step scales with frame time: at 360 degrees per second and a 0.5 s
                // frame the angle moves 180 degrees, and clockwise subtracts it.
                float angleDelta = _rotationSpeed * Time.deltaTime;
        _currentAngle += _isClockwise ? -angleDelta : angleDelta;

            // 新しい位置の計算
        Vector3 offset = Quaternion.Euler(0, 0, _currentAngle) * Vector3.up * _radius;
                transform.position = _center.position + offset;
        // Points the sprite's up axis outward from the center along the radius.
        transform.up = (transform.position - _center.position).normalized;
    }

    private void OnDisable()
    {
        // Stops the lifetime task so it can't return this object to the pool again after it has
        // been reused.
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;

        // OnDisableで弾数管理フラグを確実にデクリメントする（生存時間終了・強制プール返却の両ルートで保証）
        if (_isRegistered)
    {
        // The shot manager is looked up again on each call, and the decrement is skipped if it is
        // missing.
        if (PlayerAccess.GetShotManager() != null)
            {
                PlayerAccess.GetShotManager().UpdateKuramaFullChargeCount(-1);
            }
            _isRegistered = false;
                }
            }

    /// <summary>
    /// Must be called after each spawn from the pool, because the orbit, the count registration and
    /// the lifetime task are only set up here.
    /// </summary>
    public void InitializeRotatingBullet(Transform center, float initialAngle, float radius, float rotationSpeed, bool isClockwise, float lifetime, GameObject poolPrefab)
    {
        _center = center;
        _currentAngle = initialAngle;

        _radius = radius;
        _rotationSpeed = rotationSpeed;
        _isClockwise = isClockwise;

        _poolPrefab = poolPrefab;

        // 弾数管理: 有効化時に一度だけ登録（既に登録中なら重複しない）
        if (!_isRegistered)
        {
            // Adds to the count once per life; _isRegistered is cleared only in OnDisable, so
            // calling this twice without a disable does not count twice.
            PlayerAccess.GetShotManager().UpdateKuramaFullChargeCount(1);
            _isRegistered = true;
        }

        // 再利用時に前回のフェードアウト・スケールTweenをリセット（見えないまま生存時間だけが進む罠対策）
        transform.DOKill();
        // Scale is restored because the previous life's shrink tween could have left it at zero.
        transform.localScale = Vector3.one;

        if (_spriteRenderer != null)
        {
            _spriteRenderer.DOKill();
            var restoredColor = _spriteRenderer.color;
            restoredColor.a = 1f;
            _spriteRenderer.color = restoredColor;
        }

        // 前回の寿命タスクが残っていれば中断する
        _cts?.Cancel();
        // Linking to the destroy token means destroying the object also cancels the lifetime wait.
        _cts = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
        // 生存時間終了のフェードシークエンス開始
        ReturnToPoolAfterDelay(lifetime, _cts.Token).Forget();
    }

    /// <summary>
    /// 生存時間の最後の1秒でフェードアウト・縮小し、プールへ返却する
    /// </summary>
    private async UniTaskVoid ReturnToPoolAfterDelay(float delay, CancellationToken ct)
    {
        try
        {
            // With delay 4 the bullet waits 3 s and fades for 1 s. With delay 0.5 it waits 0 s and
            // fades for 0.5 s, so the total always equals delay for any delay of zero or more.
            float fadeWait = Mathf.Max(0f, delay - 1f);
            float fadeDuration = Mathf.Min(delay, 1f);

            await UniTask.Delay(TimeSpan.FromSeconds(fadeWait), cancellationToken: ct);

            // フェードアウトとスケール縮小を同時に実行し、待機して返却
            var sr = _spriteRenderer;
            if (sr != null)
            {
                // The fade and the shrink run in parallel and are not awaited; the second Delay
                // below stands in for their end.
                sr.DOFade(0f, fadeDuration)
                    .SetLink(gameObject)
                    .ToUniTask(cancellationToken: ct)
                    .Forget();
            }

            transform.DOScale(Vector3.zero, fadeDuration)
                .SetEase(Ease.InQuad)
                .SetLink(gameObject)
                .ToUniTask(cancellationToken: ct)
                .Forget();

            await UniTask.Delay(TimeSpan.FromSeconds(fadeDuration), cancellationToken: ct);

                            // Reached only if neither wait was cancelled.
                            ReturnToPool();
        }
        catch (OperationCanceledException)
        {
            // プール返却側でキャンセル済み
        }
    }

    /// <summary>
    /// Uses the pooler when a prefab reference and pooler instance both exist, and otherwise falls
    /// back to the player bullet pool helper.
    /// </summary>
    public void ReturnToPool()
    {
        // 弾数管理フラグの減算は OnDisable 側で行う
        if (_poolPrefab != null && ObjectPooler.Instance != null)
        {
            ObjectPooler.Instance.ReturnToPool(_poolPrefab, gameObject);
        }
        else
        {
            PlayerBulletPoolHelper.Release(gameObject);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
    }


}
