using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// クチナワの魂バート発射戦略。
/// 半チャージ: Normal モードは蛇ビットを1体出す（KuchinawaSnakeBitManager）。Saber モードはいちばん近い敵へ向けて斬る。
/// フルチャージ: 自機に付いた ConvertKuchinawaBullet を出し、出現し終えた蛇ビットにも同じ弾を撃たせる。
/// </summary>
public class KuchinawaShotStrategy : IConvertShotStrategy
{
    private readonly KuchinawaSnakeBitManager _snakeBitManager;
    private readonly GameObject _fullChargePrefab;
    private readonly GameObject _saberSlashPrefab;
    private readonly GameObject _saberScarEffectPrefab;
    private readonly ConvertShotData _convertShotData;

    /// <summary>
    /// 斬撃の当たり判定を出しておく時間（秒）。この間は半溜め使用中になり、ConvertShotStateMachine が溜め入力を受け付けない
    /// </summary>
    private const float SaberSlashActiveDuration = 0.15f;
    /// <summary>斬撃の傷跡エフェクトの大きさ（SaberSlashScarEffect.Play に渡す倍率）</summary>
    private const float SaberScarScale = 1f;
    /// <summary>狙う方向がこれより短いときは向きを決められないものとして通常ショットの向きを使う</summary>
    private const float MinAimSqrDistance = 0.0001f;

    /// <param name="snakeBitManager">Normal モードの半チャージで蛇ビットを出し、フルチャージで撃たせるマネージャ</param>
    /// <param name="fullChargePrefab">ConvertKuchinawaBullet の付いたフルチャージ弾</param>
    /// <param name="saberSlashPrefab">Saber モードの斬撃（当たり判定と PlayerAttack_ConvertBullet、ConvertKuchinawaBullet_Half の付いたプレハブ）。null なら Saber モードでも蛇ビットを出す</param>
    /// <param name="saberScarEffectPrefab">斬撃の傷跡（SaberSlashScarEffect）。null なら出さない</param>
    /// <param name="convertShotData">斬撃の威力（KuchinawaShotStats.powerHalfSaber）の読み出し元。null なら通常の半チャージ威力のまま</param>
    public KuchinawaShotStrategy(
        KuchinawaSnakeBitManager snakeBitManager,
        GameObject fullChargePrefab,
        GameObject saberSlashPrefab = null,
        GameObject saberScarEffectPrefab = null,
        ConvertShotData convertShotData = null)
    {
        _snakeBitManager = snakeBitManager;
        _fullChargePrefab = fullChargePrefab;
        _saberSlashPrefab = saberSlashPrefab;
        _saberScarEffectPrefab = saberScarEffectPrefab;
        _convertShotData = convertShotData;
    }

    public void Execute(PlayerShotManager context, bool isFullCharge, bool flipY, bool isFocusShot = false, Vector3 focusFireDir = default(Vector3))
    {
        if (context == null)
        {
            return;
        }

        // Kuchinawa never reaches the focus charge (only HAKUMEN does), so the focus arguments are
        // ignored.
        if (isFullCharge)
        {
            FireFullCharge(context, flipY);
            return;
        }

        // 前の半チャージ中に頼まれたモード切り替えがあれば、この半チャージから反映する
        KuchinawaHalfChargeModeService.ApplyPendingMode();

        if (KuchinawaHalfChargeModeState.ActiveMode == KuchinawaHalfChargeMode.Saber)
        {
            if (_saberSlashPrefab != null)
            {
                SaberSlashAsync(context).Forget();
                return;
            }

            Debug.LogWarning("KuchinawaShotStrategy: Saberモードの斬撃プレハブが設定されていないため、蛇ビットを出します。");
        }

        ActivateSnakeBit(context);
    }

    //ーーーーーーーーーーーーーーーーーー
    // 半チャージ（Normal）: 蛇ビットを1体出す
    //ーーーーーーーーーーーーーーーーーー
    private void ActivateSnakeBit(PlayerShotManager context)
    {
        if (_snakeBitManager == null)
        {
            Debug.LogError("KuchinawaShotStrategy: KuchinawaSnakeBitManagerが設定されていません！");
            return;
        }

        // 最大数を超えたら一番古い蛇と入れ替わる（マネージャ側の処理）
        _snakeBitManager.OnHalfChargeActivated(context.transform);
    }

    //ーーーーーーーーーーーーーーーーーー
    // フルチャージ: 自機の弾 + 蛇ビットの弾
    //ーーーーーーーーーーーーーーーーーー
    private void FireFullCharge(PlayerShotManager context, bool flipY)
    {
        if (_fullChargePrefab == null)
        {
            Debug.LogError("クチナワ魂バート弾（フルチャージ）の弾プレハブが設定されていません！");
        }
        else
        {
            // Bullet sprites face down (as in KuchinawaSnakeBitManager), so the rotation turns down onto
            // the player's normal shot direction: none in the zako state, 180 degrees otherwise.
            Vector3 shotDirection = KuchinawaTargetFinder.GetPlayerNormalShotDirection(context);
            Quaternion rotation = Quaternion.Euler(0f, 0f, Vector3.SignedAngle(Vector3.down, shotDirection, Vector3.forward));

            // The bullet is a child of the player so it stays on the player while it ticks, and turns
            // with the player's movement (ConvertKuchinawaBullet.AdjustRotation).
            PlayerBulletPoolHelper.SpawnAsChild(_fullChargePrefab, context.transform, Vector3.zero, rotation, instance =>
            {
                ConvertKuchinawaBullet bullet = instance.GetComponent<ConvertKuchinawaBullet>();
                if (bullet != null)
                {
                    bullet.SetFullPower(true);
                }

                SpriteRenderer spriteRenderer = instance.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.flipY = flipY;
                }
            });
        }

        // 出現し終えた蛇ビットもそれぞれフルチャージ弾を撃つ（蛇がいなければ何もしない）
        if (_snakeBitManager != null)
        {
            _snakeBitManager.FireSnakeBullets(flipY);
        }
    }

    //ーーーーーーーーーーーーーーーーーー
    // 半チャージ（Saber）: いちばん近い敵へ向けて斬る
    //ーーーーーーーーーーーーーーーーーー
    private async UniTaskVoid SaberSlashAsync(PlayerShotManager context)
    {
        Vector3 origin = context.transform.position;
        Vector3 direction = ResolveSaberDirection(context, origin);
        float angle = Vector3.SignedAngle(Vector3.up, direction, Vector3.forward);

        // 斬撃が出ている間は半溜め使用中（溜め入力は止まり、モード切り替えは適用待ちになる）
        context.UpdateKuchinawaHalfChargeCount(1);
        GameObject slash = null;
        try
        {
            // The slash is left where it was made rather than parented, so its collider never becomes
            // part of the player's body.
            slash = PlayerBulletPoolHelper.Spawn(_saberSlashPrefab, origin, Quaternion.Euler(0f, 0f, angle));
            ApplySaberPower(slash);
            PlaySaberScar(origin, angle);

            await UniTask.Delay(System.TimeSpan.FromSeconds(SaberSlashActiveDuration), cancellationToken: context.GetCancellationTokenOnDestroy());
        }
        catch (System.OperationCanceledException)
        {
            // 自機が破棄された。後始末は finally で行う
        }
        finally
        {
            // Release ignores a slash that is already gone, e.g. a single-hit prefab destroyed by
            // the enemy it hit.
            PlayerBulletPoolHelper.Release(slash);
            if (context != null)
            {
                context.UpdateKuchinawaHalfChargeCount(-1);
            }

            // 半溜めが終わったので、使用中に頼まれていたモード切り替えをここで反映する
            KuchinawaHalfChargeModeService.ApplyPendingMode();
        }
    }

    /// <summary>
    /// いちばん近い敵（無敵でないものを優先、画面外も含む）へ向かう向き。いなければ通常ショットの向き
    /// </summary>
    private static Vector3 ResolveSaberDirection(PlayerShotManager context, Vector3 origin)
    {
        if (KuchinawaTargetFinder.TryFindNearestAimPosition(origin, out Vector3 aimPosition))
        {
            Vector3 toAim = aimPosition - origin;
            toAim.z = 0f;
            if (toAim.sqrMagnitude > MinAimSqrDistance)
            {
                return toAim.normalized;
            }
        }

        return KuchinawaTargetFinder.GetPlayerNormalShotDirection(context);
    }

    /// <summary>
    /// 斬撃の威力を Saber 用の値にする。PlayerAttack_ConvertBullet は有効化時に通常の半チャージ威力を読むので、その後で上書きする
    /// </summary>
    private void ApplySaberPower(GameObject slash)
    {
        if (slash == null || _convertShotData == null)
        {
            return;
        }

        ConvertShotData.KuchinawaShotStats stats = _convertShotData.GetStats(SHOT_TYPE.KUCHINAWA) as ConvertShotData.KuchinawaShotStats;
        PlayerAttack_ConvertBullet attack = slash.GetComponent<PlayerAttack_ConvertBullet>();
        if (stats != null && attack != null)
        {
            attack.SetPower(stats.powerHalfSaber);
        }
    }

    /// <summary>
    /// 斬撃の傷跡を出す。傷跡はフェードし終えると自分で消えるので、プールせずに毎回生成する
    /// </summary>
    private void PlaySaberScar(Vector3 origin, float angle)
    {
        if (_saberScarEffectPrefab == null)
        {
            return;
        }

        GameObject scarObject = UnityEngine.Object.Instantiate(_saberScarEffectPrefab, origin, Quaternion.identity);
        SaberSlashScarEffect scar = scarObject.GetComponent<SaberSlashScarEffect>();
        if (scar == null)
        {
            // Without the effect nothing would ever remove the object.
            UnityEngine.Object.Destroy(scarObject);
            return;
        }

        scar.Play(angle, SaberScarScale);
    }
}
