/*
 * Three kinds of Kurama shot come from this strategy. A half charge fires a timed spread burst of
 * straight bullets. A focused full charge plays the bomb manager's soul-burst effect. Any other
 * full charge lowers move speed and spawns rings of orbiting bullets, using the MAX layout when
 * the speed level is 2. Prefab index 0 serves the normal rings, and indexes 1 to MaxLayers give
 * one prefab per MAX layer, with index 1 also holding the MAX layout. The ring layout is read from
 * the prefab assets' components, not from the spawned copies.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;


public class KuramaShotStrategy : IConvertShotStrategy
{
    private readonly GameObject[] _fullBulletPrefabs;
    private readonly GameObject _halfBulletPrefab;

    private const int HalfBurstCount = 5;
    private const float HalfBurstInterval = 0.05f;
    private const int HalfWayNum = 3;
    private const float HalfTotalDegree = 60f;

    public KuramaShotStrategy(GameObject[] fullBulletPrefabs, GameObject halfBulletPrefab)
    {
        _fullBulletPrefabs = fullBulletPrefabs;
        _halfBulletPrefab = halfBulletPrefab;
    }

    public void Execute(PlayerShotManager context, bool isFullCharge, bool flipY, bool isFocusShot = false, Vector3 focusFireDir = default(Vector3))
    {
        var initSpeed = 15;
        var finalSpeed = 20f;
        var animeDuration = 0.5f;
        // In the GameMain state bullets fire along the shooter's down axis; in every other state
        // they fire along its up axis.
        Vector3 direction = (context.GameStatus == (int)GameManager.GameState.GameMain) ? -context.transform.up : context.transform.up;

        if (!isFullCharge)
        {
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_CONVERT_SHOT, 23);
            // The shots tween from 15 to 20 over 0.5 s.
            FireHalfChargeBurstAsync(context, direction, flipY, initSpeed, finalSpeed, animeDuration).Forget();
        }
        else if (isFocusShot)
        {
            // フォーカス発動: 専用演出
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_BOMB, 30);
            if (PlayerAccess.GetBombManager() != null)
            {
                PlayerAccess.GetBombManager().PlayKuramaSoulBurstEffect().Forget();
            }
           
        }
        else
        {
            //  フルチャージショット（回転魂弾）
            //プレハブの分離
            bool isMaxCharge = (PlayerInfoStateSync.GetSpeedLevel(PlayerAccess.GetRuntimeState()) == 2);

            if (PlayerAccess.GetMovement() != null)
            {
                PlayerAccess.GetMovement().LeveldownMoveSpeed();
            }
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_CONVERT_SHOT, 24);

            if (context != null)
            {
                if (isMaxCharge)
                {
                    // Both ring builders stop if the shot manager is destroyed while they run.
                    CreateRotatingBulletsMaxAsync(context, context.GetCancellationTokenOnDestroy()).Forget();
                }
                else
                {
                    CreateRotatingBulletsAsync(context, context.GetCancellationTokenOnDestroy()).Forget();
                }
            }

        }
    }

    // ハーフチャージ時の拡散弾発射。
    // HalfBurstIntervalおきにHalfBurstCount回バーストし、各バーストでHalfWayNum個の弾をHalfTotalDegreeの範囲（-30°〜+30°）に均等配置する。
    // 30°間隔で3つを配置する: { -30°, 0°, +30° }
    private async UniTaskVoid FireHalfChargeBurstAsync(PlayerShotManager context, Vector3 baseDirection, bool flipY, float initSpeed, float finalSpeed, float animeDuration)
    {
        CancellationToken ct = context.GetCancellationTokenOnDestroy();
        // With 60 degrees and 3 ways the step is 60 / 2 = 30, giving -30, 0 and +30.
        float angleStep = HalfTotalDegree / (HalfWayNum - 1); // 30°間隔で60度を3弾で均等配置
        float startAngle = -HalfTotalDegree / 2f;       // 開始角 = -30°（終端弾は+30°）

        // Fires 5 bursts of 3 for 15 bullets in all, with bursts at about 0, 0.05, 0.10, 0.15 and
        // 0.20 s; a delay also follows the last burst.
        for (int burst = 0; burst < HalfBurstCount; burst++)
        {
            for (int i = 0; i < HalfWayNum; i++)
            {
                float currentAngle = startAngle + (i * angleStep);
                Vector3 direction = Quaternion.Euler(0, 0, currentAngle) * baseDirection;

                CreateKuramaBullet(context, _halfBulletPrefab, direction, flipY, false, initSpeed, finalSpeed, animeDuration);
            }

            await UniTask.Delay(System.TimeSpan.FromSeconds(HalfBurstInterval), cancellationToken: ct);
        }
    }

    // 回転弾生成: プレイヤーを中心に層ごとに回転弾を配置する。
    // BombManager.GetKonburstShotPower() のパワー値を各弾に渡す。
    private async UniTaskVoid CreateRotatingBulletsAsync(PlayerShotManager context, CancellationToken cancellationToken)
    {
        // 通常フルチャージ用プレハブ（index 0）を取得する
        GameObject prefab = (_fullBulletPrefabs != null && _fullBulletPrefabs.Length > 0) ? _fullBulletPrefabs[0] : null;
        if (prefab == null)
        {
            Debug.LogError("KuramaShotStrategy: 通常フルチャージ用プレハブ(index 0)が設定されていません。");
            return;
        }

        ConvertKuramaBulletFull bulletComponent = prefab.GetComponent<ConvertKuramaBulletFull>();
        if (bulletComponent == null)
        {
            Debug.LogError("KuramaShotStrategy: プレハブ(index 0)にConvertKuramaBulletFullがアタッチされていません。");
            return;
        }

        // Power is fetched once and shared by every bullet in the rings.
        float finalPower = PlayerAccess.GetBombManager().GetKonburstShotPower();

        float currentRadius = bulletComponent.BaseRadius;



        for (int layerIndex = 0; layerIndex < bulletComponent.Layers; layerIndex++)
        {
            if (cancellationToken.IsCancellationRequested) return;

            // 交互の回転方向（層ごとに反転）
            bool isLayerClockwise = (layerIndex % 2 == 0);

            for (int j = 0; j < bulletComponent.BulletsPerLayer; j++)
            {
                if (cancellationToken.IsCancellationRequested) return;

                // 全層共通の基礎角度（各弾毎の角度）
                float angle = (360f / bulletComponent.BulletsPerLayer) * j;

                // プールから回転弾を取得して生成（プレイヤー位置でスポーン）
                GameObject bulletObj = PlayerBulletPoolHelper.Spawn(prefab, context.transform.position, Quaternion.identity);
                ConvertKuramaBulletFull fullBullet = bulletObj.GetComponent<ConvertKuramaBulletFull>();
                if (fullBullet != null)
                {
                    fullBullet.InitializeRotatingBullet(
                        context.transform,
                        angle,
                        currentRadius,
                        bulletComponent.RotationSpeeds,
                        isLayerClockwise,
                        bulletComponent.Lifetime,
                        prefab
                    );
                    // ベースパワーを渡す
                    bulletObj.GetComponent<PlayerAttack_ConvertBullet>()?.SetPower(finalPower);
                }
                else
                {
                    Debug.LogError("KuramaShotStrategy: プレハブ(index 0)にConvertKuramaBulletFullが見つかりません。");
                }
            }

            // 次の層の半径を拡張
            currentRadius *= bulletComponent.RadiusMultiplier;
        }

        // Nothing is awaited between spawns, so every ring bullet appears in the same frame.
        await UniTask.CompletedTask;
    }

    // スピードLv MAX時のMAX専用回転弾生成: プレハブ index 1〜maxLayers を直接参照し、層ごとに個別プレハブ・回転速度を使用する。
    // パワー計算は通常版と共通。
    private async UniTaskVoid CreateRotatingBulletsMaxAsync(PlayerShotManager context, CancellationToken cancellationToken)
    {
        // _fullBulletPrefabs[1] からMAX層設定を取得する
        if (_fullBulletPrefabs == null || _fullBulletPrefabs.Length < 2 || _fullBulletPrefabs[1] == null)
        {
            Debug.LogError("KuramaShotStrategy: MAX用プレハブ(index 1)が設定されていません。");
            return;
        }

        ConvertKuramaBulletFull maxConfig = _fullBulletPrefabs[1].GetComponent<ConvertKuramaBulletFull>();
        if (maxConfig == null)
        {
            Debug.LogError("KuramaShotStrategy: MAX用プレハブ(index 1)にConvertKuramaBulletFullがアタッチされていません。");
            return;
        }

        int maxLayers = maxConfig.MaxLayers;
        int maxBulletsPerLayer = maxConfig.MaxBulletsPerLayer;
        float[] maxLayerRotationSpeeds = maxConfig.MaxLayerRotationSpeeds;

        // Every layer needs its own speed, so a short array stops the shot before anything spawns.
        if (maxLayerRotationSpeeds == null || maxLayerRotationSpeeds.Length < maxLayers)
        {
            Debug.LogError("KuramaShotStrategy: MaxLayerRotationSpeedsの要素数がMaxLayersより少ないです。");
            return;
        }

        // 必要なプレハブ数（index 1〜maxLayers）が揃っているか事前チェック
        if (_fullBulletPrefabs.Length < maxLayers + 1)
        {
            Debug.LogError($"KuramaShotStrategy: MAX時フルチャージにはindex 1〜{maxLayers}のプレハブが必要です。");
            return;
        }

        float finalPower = PlayerAccess.GetBombManager().GetKonburstShotPower();

        float currentRadius = maxConfig.BaseRadius;

        for (int layerIndex = 0; layerIndex < maxLayers; layerIndex++)
        {
            if (cancellationToken.IsCancellationRequested) return;

            // 配列index = layerIndex + 1
            GameObject prefab = _fullBulletPrefabs[layerIndex + 1];
            if (prefab == null)
            {
                Debug.LogError($"KuramaShotStrategy: MAX用プレハブ(index {layerIndex + 1})が設定されていません。");
                // The radius still grows past a missing prefab, so later layers keep the radius
                // they would have had.
                currentRadius *= maxConfig.RadiusMultiplier;
                continue;
            }

            float layerRotationSpeed = maxLayerRotationSpeeds[layerIndex];
            // index 1の層だけ反時計回り、それ以外の層は時計回りにする
            bool isLayerClockwise = !(layerIndex == 1);

            for (int j = 0; j < maxBulletsPerLayer; j++)
            {
                if (cancellationToken.IsCancellationRequested) return;

                // With 16 bullets per layer the spacing is 360 / 16 = 22.5 degrees.
                float angle = (360f / maxBulletsPerLayer) * j;

                GameObject bulletObj = PlayerBulletPoolHelper.Spawn(prefab, context.transform.position, Quaternion.identity);
                ConvertKuramaBulletFull fullBullet = bulletObj.GetComponent<ConvertKuramaBulletFull>();
                if (fullBullet != null)
                {
                    fullBullet.InitializeRotatingBullet(
                        context.transform,
                        angle,
                        currentRadius,
                        layerRotationSpeed,
                        isLayerClockwise,
                        maxConfig.Lifetime,
                        prefab
                    );
                    bulletObj.GetComponent<PlayerAttack_ConvertBullet>()?.SetPower(finalPower);
                }
                else
                {
                    Debug.LogError($"KuramaShotStrategy: MAX用プレハブ(index {layerIndex + 1})にConvertKuramaBulletFullが見つかりません。");
                }
            }

            // 次の層の半径を拡張
            currentRadius *= maxConfig.RadiusMultiplier;
        }

        await UniTask.CompletedTask;
    }

    private void CreateKuramaBullet(PlayerShotManager context, GameObject prefab, Vector3 velocity, bool flipY, bool isFullCharge, float initSpeed, float finalSpeed, float animeDuration)
    {
        if (prefab == null) return;
        // The spawned bullet is set up inside the spawn callback: Zako facing, speed tween,
        // direction and sprite flip.
        PlayerBulletPoolHelper.Spawn(prefab, context.transform.position, Quaternion.identity, (instance) =>
        {
            if (instance.TryGetComponent<HalfConvertKuramaBullet>(out var instantiatedBullet))
            {
                instantiatedBullet.SetFullPower(isFullCharge);
                instantiatedBullet.SetZakoGameState(context.GameStatus == (int)GameManager.GameState.Zako);
                // Speed starts at initSpeed and tweens to finalSpeed, while the direction set next
                // gives the path.
                instantiatedBullet.SetAnimateSpeed(initSpeed, finalSpeed, animeDuration);
                instantiatedBullet.SetVelocity(velocity);
            }
            if (instance.TryGetComponent<SpriteRenderer>(out var spriteRenderer))
            {
                spriteRenderer.flipY = flipY;
            }
        });
    }
}
