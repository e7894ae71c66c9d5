/*
 * Provides two attacks for the Kuchinawa boss that another caller awaits, plus the private
 * shooting helpers they share. KuchinawaBarrageAttack fires rotating rings of bullets wave by
 * wave. KuchinawaChargeAttack awaits ChargeAtPlayer and then calls KuchinawaCounterShot, which
 * fires a ring aimed at the player. Both attacks get a prefab through GetBulletPrefab, which asks
 * EnemyManager and logs on failure. Every bullet is spawned through FireBullet, which sets its
 * speed, direction and power. Delays use the token from GetPhaseToken, so cancelling it throws out
 * of the awaited attack.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// ボス『クチナワ』。
/// 弾幕(KuchinawaBarrageAttack)と突進(KuchinawaChargeAttack)は、白面との合体攻撃で白面側から呼ばれる。
/// </summary>
public class BossKuchinawa : BossBase
{
    /// <summary>
    /// With the defaults below, four waves of 24 bullets are fired 0.5 s apart and then the end
    /// wait adds 1.5 s, so a full barrage lasts about 3.5 s.
    /// </summary>
    [Header("クチナワ 弾幕設定")]
    [SerializeField, Tooltip("弾幕の波の数")]
    private int barrageWaveCount = 4;
    [SerializeField, Tooltip("1波あたりの弾の数")]
    private int barrageBulletsPerWave = 24;
    [SerializeField, Tooltip("波と波の間隔(秒)")]
    private float barrageWaveInterval = 0.5f;
    /// <summary>
    /// Each later wave adds 0.25 to this value, so the defaults give speeds 3, 3.25, 3.5 and 3.75.
    /// </summary>
    [SerializeField, Tooltip("1波目の弾速。波ごとに少しずつ速くなる")]
    private float barrageBulletSpeed = 3f;
    /// <summary>
    /// Multiplied by the wave index and sign-flipped on odd waves; with 7.5 the ring offsets are 0,
    /// -7.5, 15 and -22.5 degrees.
    /// </summary>
    [SerializeField, Tooltip("波ごとに回転させる角度(度)")]
    private float barrageAngleShift = 7.5f;
    [SerializeField, Tooltip("弾幕を撃ち終えてからの待機時間(秒)")]
    private float barrageEndWait = 1.5f;

    [Header("クチナワ 突進設定")]
    [SerializeField, Tooltip("突進後に撃ち返す弾の方向数")]
    private int counterShotWayNum = 8;
    [SerializeField, Tooltip("突進後に撃ち返す弾の速度")]
    private float counterShotSpeed = 2.5f;

    /// <summary>
    /// 全方位弾幕。波ごとに少しずつ回転・加速する弾の輪を撃つ。白面との合体攻撃で使われる。
    /// </summary>
    public async UniTask KuchinawaBarrageAttack()
    {
        CancellationToken token = GetPhaseToken();
        GameObject bulletPrefab = GetBulletPrefab(BULLET_TYPE.Wildly_Normal);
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
            // Checked before each wave because the delays span frames: this == null catches a
            // destroyed Unity object and bDeath an enemy already killed, and either one ends the
            // barrage without the final wait.
            if (this == null || bDeath) return;
            // 波ごとに回転方向を交互に変え、弾速を少しずつ上げる
            float waveOffset = (w % 2 == 0 ? 1f : -1f) * barrageAngleShift * w;
            float speed = barrageBulletSpeed + 0.25f * w;
            for (int i = 0; i < bulletsPerWave; i++)
            {
                // Angles turn around Z starting from straight down, so with 24 bullets wave 0
                // fires at 0, 15, 30 … degrees and wave 1 at -7.5, 7.5, 22.5 … degrees.
                Vector3 dir = Quaternion.Euler(0, 0, waveOffset + angleStep * i) * Vector3.down;
                FireBullet(bulletPrefab, dir, speed);
            }
            SoundManager.Instance?.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
            await UniTask.Delay(TimeSpan.FromSeconds(barrageWaveInterval), cancellationToken: token);
        }

        await UniTask.Delay(TimeSpan.FromSeconds(barrageEndWait), cancellationToken: token);
    }

    /// <summary>
    /// 突進攻撃。溜めの後にプレイヤーへ突進し、止まった場所から全方位に撃ち返す。白面との合体攻撃で使われる。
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
    /// 突進を終えた位置から全方位に撃ち返す。1発目はプレイヤーを狙う。
    /// </summary>
    private void KuchinawaCounterShot()
    {
        GameObject bulletPrefab = GetBulletPrefab(BULLET_TYPE.Snipe_Normal);
        if (bulletPrefab == null) return;

        GameObject player = PlayerAccess.GetGameObject();
        Vector3 aim = player != null ? player.transform.position - transform.position : Vector3.down;
        aim.z = 0f;
        // プレイヤーと重なっていて方向が決まらない場合は真下へ撃つ
        aim = aim == Vector3.zero ? Vector3.down : aim.normalized;

        // Clamped to 1 so a zero setting still fires one shot; i = 0 means no rotation, which is
        // the direct aim, and the rest fan out at 360/n steps, e.g. 45 degrees for 8 ways.
        int wayNum = Mathf.Max(1, counterShotWayNum);
        for (int i = 0; i < wayNum; i++)
        {
            Vector3 dir = Quaternion.Euler(0, 0, 360f / wayNum * i) * aim;
            FireBullet(bulletPrefab, dir, counterShotSpeed);
        }
        SoundManager.Instance?.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);
    }

    /// <summary>
    /// EnemyManager から弾のプレハブを取得する。
    /// </summary>
    private GameObject GetBulletPrefab(BULLET_TYPE type)
    {
        GameObject prefab = EnemyManager.Instance != null ? EnemyManager.Instance.GetBulletPrefab((int)type) : null;
        if (prefab == null)
        {
            Debug.LogError($"{name}: 弾のプレハブ({type})が取得できませんでした。", this);
        }
        return prefab;
    }

    /// <summary>
    /// 弾を1発撃ち、リストに登録する。
    /// </summary>
    private void FireBullet(GameObject prefab, Vector3 direction, float speed)
    {
        // A null spawn result or an object without EnemyBullet is skipped without firing; power
        // falls back to 1 when enemyData is unset.
        GameObject obj = InstantiateAndRegisterBullet(prefab, transform.position, Quaternion.identity);
        EnemyBullet bullet = obj != null ? obj.GetComponent<EnemyBullet>() : null;
        if (bullet == null) return;

        bullet.SetSpeed(speed);
        bullet.SetVelocity(direction);
        bullet.SetPower(enemyData != null ? enemyData.Attack : 1);
    }
}
