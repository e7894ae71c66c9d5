using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// ボス『クチナワ』。2段階のフェーズを持つ。
/// フェーズ1は移動しながら全方位弾幕と突進を交互に行い、フェーズ2は蛇行弾と連続突進で攻め立てる。
/// 弾幕(KuchinawaBarrageAttack)と突進(KuchinawaChargeAttack)は、白面との合体攻撃で白面側からも呼ばれる。
/// </summary>
public class BossKuchinawa : BossBase
{
    [Header("クチナワ 弾幕設定")]
    [SerializeField, Tooltip("弾幕の波の数")]
    private int barrageWaveCount = 4;
    [SerializeField, Tooltip("1波あたりの弾の数")]
    private int barrageBulletsPerWave = 24;
    [SerializeField, Tooltip("波と波の間隔(秒)")]
    private float barrageWaveInterval = 0.5f;
    [SerializeField, Tooltip("1波目の弾速。波ごとに少しずつ速くなる")]
    private float barrageBulletSpeed = 3f;
    [SerializeField, Tooltip("波ごとに回転させる角度(度)")]
    private float barrageAngleShift = 7.5f;
    [SerializeField, Tooltip("弾幕を撃ち終えてからの待機時間(秒)")]
    private float barrageEndWait = 1.5f;

    [Header("クチナワ 突進設定")]
    [SerializeField, Tooltip("突進の溜め時間(秒)")]
    private float chargeUpDuration = 0.8f;
    [SerializeField, Tooltip("突進の速度")]
    private float chargeSpeed = 15f;
    [SerializeField, Tooltip("突進後に撃ち返す弾の方向数")]
    private int counterShotWayNum = 8;
    [SerializeField, Tooltip("突進後に撃ち返す弾の速度")]
    private float counterShotSpeed = 2.5f;

    [Header("フェーズ2 設定")]
    [SerializeField, Tooltip("フェーズ2で続けて行う突進の回数")]
    private int phase2ChargeCount = 3;
    [SerializeField, Tooltip("フェーズ2の突進の溜め時間(秒)")]
    private float phase2ChargeUpDuration = 0.4f;
    [SerializeField, Tooltip("蛇行弾の連射回数")]
    private int snakeShotCount = 20;
    [SerializeField, Tooltip("蛇行弾の連射間隔(秒)")]
    private float snakeShotInterval = 0.1f;
    [SerializeField, Tooltip("蛇行弾の速度")]
    private float snakeBulletSpeed = 4f;
    [SerializeField, Tooltip("蛇行の速さ")]
    private float snakeSwayFrequency = 5f;
    [SerializeField, Tooltip("蛇行の振れ幅")]
    private float snakeSwayAmplitude = 1f;
    [SerializeField, Tooltip("蛇行を続ける最大時間(秒)")]
    private float snakeSwayLifeTime = 8f;

    /// <summary>クチナワは2段階のフェーズ</summary>
    protected override int MaxPhase => 2;

    /// <summary>
    /// フェーズ1：移動 → 全方位弾幕 → 移動 → 突進 を繰り返す。
    /// </summary>
    protected override async UniTask Phase1()
    {
        Debug.Log("クチナワ フェーズ1開始");
        try
        {
            while (!bDeath)
            {
                await LoopMove(1.5f, 0.5f).AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
                await KuchinawaBarrageAttack().AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
                await LoopMove(1.5f, 0.5f).AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
                await KuchinawaChargeAttack(chargeUpDuration, chargeSpeed).AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
            }
        }
        catch (OperationCanceledException)
        {
            Debug.Log("クチナワ フェーズ1が終了しました。");
            throw;
        }
    }

    /// <summary>
    /// フェーズ2：警告の後、中央から蛇行弾 → 連続突進 → 全方位弾幕 を繰り返す。
    /// この間は接触してもプレイヤーはノックバックしない（PlayerHealthLogic 側の判定）。
    /// </summary>
    protected override async UniTask Phase2()
    {
        Debug.Log("クチナワ フェーズ2開始");
        Warning().Forget();
        try
        {
            while (!bDeath)
            {
                await MoveToCenter(1.0f).AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
                await KuchinawaSnakeShot().AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;

                for (int i = 0; i < phase2ChargeCount; i++)
                {
                    await KuchinawaChargeAttack(phase2ChargeUpDuration, chargeSpeed).AttachExternalCancellation(phaseCts.Token);
                    if (this == null) return;
                }

                await LoopMove(1.0f, 0.3f).AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
                await KuchinawaBarrageAttack().AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
            }
        }
        catch (OperationCanceledException)
        {
            Debug.Log("クチナワ フェーズ2が終了しました。");
            throw;
        }
    }

    /// <summary>
    /// 全方位弾幕。波ごとに少しずつ回転・加速する弾の輪を撃つ。白面との合体攻撃でも使われる。
    /// </summary>
    public async UniTask KuchinawaBarrageAttack()
    {
        CancellationToken token = GetPhaseToken();
        GameObject bulletPrefab = GetBossBulletPrefab(BULLET_TYPE.Wildly_Normal);
        if (bulletPrefab == null)
        {
            // 弾がなくても攻撃の時間だけは待つ（合体攻撃の進行を保つため）
            await UniTask.Delay(TimeSpan.FromSeconds(barrageEndWait), cancellationToken: token);
            return;
        }

        int bulletsPerWave = Mathf.Max(1, barrageBulletsPerWave);
        float angleStep = 360f / bulletsPerWave;

        for (int w = 0; w < barrageWaveCount; w++)
        {
            if (this == null || bDeath) return;
            // 波ごとに回転方向を交互に変え、弾速を少しずつ上げる
            float waveOffset = (w % 2 == 0 ? 1f : -1f) * barrageAngleShift * w;
            float speed = barrageBulletSpeed + 0.25f * w;
            for (int i = 0; i < bulletsPerWave; i++)
            {
                Vector3 dir = Quaternion.Euler(0, 0, waveOffset + angleStep * i) * Vector3.down;
                FireBossBullet(bulletPrefab, dir, speed);
            }
            SoundManager.Instance?.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
            await UniTask.Delay(TimeSpan.FromSeconds(barrageWaveInterval), cancellationToken: token);
        }

        await UniTask.Delay(TimeSpan.FromSeconds(barrageEndWait), cancellationToken: token);
    }

    /// <summary>
    /// 突進攻撃。溜めの後にプレイヤーへ突進し、止まった場所から全方位に撃ち返す。白面との合体攻撃でも使われる。
    /// </summary>
    /// <param name="chargeUp">溜め時間(秒)</param>
    /// <param name="speed">突進速度</param>
    public async UniTask KuchinawaChargeAttack(float chargeUp, float speed)
    {
        CancellationToken token = GetPhaseToken();
        await ChargeAtPlayer(chargeUp, speed);
        if (this == null || bDeath) return;

        KuchinawaCounterShot();
        await UniTask.Delay(TimeSpan.FromSeconds(0.5f), cancellationToken: token);
    }

    /// <summary>
    /// 突進を終えた位置から全方位に撃ち返す。
    /// </summary>
    private void KuchinawaCounterShot()
    {
        GameObject bulletPrefab = GetBossBulletPrefab(BULLET_TYPE.Snipe_Normal);
        if (bulletPrefab == null) return;

        int wayNum = Mathf.Max(1, counterShotWayNum);
        // 1発目はプレイヤーを狙う
        Vector3 aim = GetDirectionToPlayer();
        for (int i = 0; i < wayNum; i++)
        {
            Vector3 dir = Quaternion.Euler(0, 0, 360f / wayNum * i) * aim;
            FireBossBullet(bulletPrefab, dir, counterShotSpeed);
        }
        SoundManager.Instance?.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
    }

    /// <summary>
    /// 蛇行弾。プレイヤーへ向けて、左右に揺れながら進む弾を2発ずつ連射する。
    /// </summary>
    private async UniTask KuchinawaSnakeShot()
    {
        CancellationToken token = GetPhaseToken();
        GameObject bulletPrefab = GetBossBulletPrefab(BULLET_TYPE.Wildly_Long);
        if (bulletPrefab == null)
        {
            await UniTask.Delay(TimeSpan.FromSeconds(1.0f), cancellationToken: token);
            return;
        }

        for (int i = 0; i < snakeShotCount; i++)
        {
            if (this == null || bDeath) return;
            Vector3 aim = GetDirectionToPlayer();
            // 左右対称に揺れる2発
            for (int side = 0; side < 2; side++)
            {
                GameObject obj = FireBossBullet(bulletPrefab, aim, snakeBulletSpeed);
                EnemyBullet bullet = obj != null ? obj.GetComponent<EnemyBullet>() : null;
                if (bullet != null)
                {
                    SwayBullet(bullet, aim, side == 0 ? 1f : -1f).Forget();
                }
            }
            if (i % 2 == 0) SoundManager.Instance?.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
            await UniTask.Delay(TimeSpan.FromSeconds(snakeShotInterval), cancellationToken: token);
        }

        await UniTask.Delay(TimeSpan.FromSeconds(1.0f), cancellationToken: token);
    }

    /// <summary>
    /// 弾の進行方向を、基準方向に対して左右へ cos 波で揺らし続ける。弾が消えるか最大時間で終わる。
    /// </summary>
    private async UniTask SwayBullet(EnemyBullet bullet, Vector3 baseDirection, float sign)
    {
        // 進行方向に垂直な向き
        Vector3 side = Quaternion.Euler(0, 0, -90f) * baseDirection * sign;
        float time = 0f;
        CancellationToken token = lifeTimeCts.Token;

        while (bullet != null && bullet.gameObject.activeSelf && time < snakeSwayLifeTime)
        {
            time += Time.deltaTime;
            Vector3 direction = baseDirection + side * (Mathf.Cos(time * snakeSwayFrequency) * snakeSwayAmplitude);
            if (direction != Vector3.zero)
            {
                bullet.SetVelocity(direction.normalized);
            }
            await UniTask.Yield(token);
        }
    }
}
