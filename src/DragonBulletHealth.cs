/*
 * Tracks the hit points of an object struck by player attacks and, on death, spawns four
 * counter-shot bullets instead of destroying itself. Trigger enter and stay both route to
 * HandlePlayerAttack. It filters by death, canTakeDamage, super mode and the attack's own
 * CanDamage check, then subtracts power with Damage. ProcessDamageResult handles gauge, blink,
 * sound and death. Death disables the renderer and collider and fires CounterShot4way, and
 * ResetDeathFlag restores them. While enabled, the component is listed in
 * ActiveDragonBulletRegistry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.GraphicsBuffer;

public class DragonBulletHealth : MonoBehaviour
{
    /// <summary>
    /// Defaults to 0 until SetHp is called, and at 0 the first accepted hit kills.
    /// </summary>
    private float hp;
    /// <summary>
    /// Start resets this to 1, overriding any SetPower call made before Start runs. It is handed to
    /// every counter-shot bullet.
    /// </summary>
    private int power;

    [SerializeField]
    private bool bDeath = false;
    [SerializeField]
    private bool bSuperMode = false;

    [SerializeField]
    private GameObject explosion;

    [SerializeField]
    [CustomLabel("撃ち返し弾のプレハブ")]
    private GameObject counterShotPrefab;

    [SerializeField]
    private bool canTakeDamage = true;

    private SpriteRenderer sp;
    private float flashInterval;
    private int loopCount;
    private Collider2D col2D;

    // ダメージ音の再生クールダウン
    private const float DAMAGE_SFX_COOLDOWN = 0.05f;
    /// <summary>
    /// Static, so the cooldown is shared by every instance: simultaneous hits across many objects
    /// play the damage sound at most once per 0.05 s.
    /// </summary>
    private static float lastDamageSfxTime = -1f;

    void OnEnable()
    {
        // Pairing this with Unregister in OnDisable keeps the registry matched to the currently
        // enabled instances.
        ActiveDragonBulletRegistry.Register(this);
    }

    void OnDisable()
    {
        ActiveDragonBulletRegistry.Unregister(this);
    }

    void Start()
    {
        // Start overwrites the inspector values of bDeath and bSuperMode and fixes the blink to
        // one cycle of 0.2 s.
        power = 1;
        bDeath = false;
        bSuperMode = false;
        loopCount = 1;
        flashInterval = 0.2f;
        sp = GetComponent<SpriteRenderer>();
        col2D = GetComponent<Collider2D>();
    }

    void OnDestroy()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void SetHp(float health)
    {
        hp = health;
    }
    public float GetHp()
    {
        return hp;
    }

    public void SetSuperMode(bool flag)
    {
        bSuperMode = flag;
    }
    public bool GetSuperMode()
    {
        return bSuperMode;
    }

    public void SetPower(int p)
    {
        power = p;
    }
    public int GetPower()
    {
        return power;
    }

    public bool IsDead()
    {
        return bDeath;
    }

    // ダメージを受けるかどうかのフラグ設定
    public void SetCanTakeDamage(bool canTakeDamage)
    {
        this.canTakeDamage = canTakeDamage;
    }

    public bool GetCanTakeDamage()
    {
        return canTakeDamage;
    }

    /// <summary>
    /// Undoes Death's visual and collision disabling so the object can be hit again. hp is not
    /// restored, so SetHp is needed as well.
    /// </summary>
    public void ResetDeathFlag()
    {
        bDeath = false;

        if (sp != null)
        {
            sp.enabled = true;
        }

        if (col2D != null)
        {
            col2D.enabled = true;
        }

        bSuperMode = false;
    }

    public void ForceDeath()
    {
        // The guard keeps Death and its counter shot from running twice on an object that is
        // already dead.
        if (bDeath)
            return;

        bDeath = true;
        Death();
    }

    IEnumerator PlayDamageSFXandSuperModeOff()
    {
        float wait_time = 0.1f;
        // ダメージ音の再生（クールダウン中は再生しない）
        if (Time.time - lastDamageSfxTime > DAMAGE_SFX_COOLDOWN)
        {
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_ENEMY, 41);
            lastDamageSfxTime = Time.time;
        }

        // Super mode is cleared 0.1 s after each hit that takes this path, regardless of what set
        // it.
        yield return new WaitForSeconds(wait_time);
        bSuperMode = false;
    }

    private bool CanTakeDamageFromPlayer()
    {
        if (bDeath)
            return false;

        if (!canTakeDamage)
            return false;

        return true;
    }

    /// <summary>
    /// プレイヤー攻撃処理（OnTriggerEnter2D / OnTriggerStay2D 共通）
    /// </summary>
    private void HandlePlayerAttack(Collider2D collision)
    {
        IPlayerAttack playerAttack = collision.GetComponent<IPlayerAttack>();
        if (playerAttack == null)
            return;

        if (!CanTakeDamageFromPlayer())
            return;

        // 無敵中はボム以外のダメージを受けない
        if (bSuperMode && playerAttack.GetAttackType() != PlayerAttackType.Bomb)
            return;

        // 自身に対してダメージを与えられるか判定
        if (!playerAttack.CanDamage(gameObject))
            return;

        // 転換弾のみ：自身を対象にしてパワーを取得する
        float power;
        // Convert bullets are asked for power against this specific target, while other attacks
        // use the parameterless GetPower.
        if (playerAttack is PlayerAttack_ConvertBullet convertBullet)
        {
            power = convertBullet.GetPower(gameObject);
        }
        else
        {
            power = playerAttack.GetPower();
        }
        Damage(power);
        ProcessDamageResult(playerAttack);

        if (playerAttack.ShouldDestroyOnHit())
        {
            // The attacker is destroyed only after damage and result handling, so its hit still
            // counts.
            Destroy(collision.gameObject);
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        HandlePlayerAttack(collision);
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        // Stay repeats the same handling on each physics step while overlapping, so sustained
        // contact keeps dealing damage unless CanDamage or the flags reject it.
        HandlePlayerAttack(collision);
    }

    void OnTriggerExit2D(Collider2D collision)
    {
    }

    /// <summary>
    /// Subtraction runs whenever hp is positive and can overshoot below zero. For example, hp 1 and
    /// value 3 leave -2, which the death check treats as dead. Only an hp already at or below 0 is
    /// clamped to 0.
    /// </summary>
    public void Damage(float value)
    {
        if (hp > 0)
        {
            hp -= value;
            return;
        }
        hp = 0;
    }

    /// <summary>
    ///  ダメージを受けた結果に応じて演出と死亡を処理する。
    /// </summary>
    /// <param name="playerAttack">プレイヤーアタック</param>
    private void ProcessDamageResult(IPlayerAttack playerAttack)
    {
        PlayerAttackType attack_type = playerAttack.GetAttackType();
        // 転換弾のボムゲージ加算（加算可能な場合のみ）
        if (attack_type == PlayerAttackType.Convert)
        {
            // Defaults to true, so Convert attacks that are not PlayerAttack_ConvertBullet always
            // add gauge.
            bool can_award_gauge = true;
            if (playerAttack is PlayerAttack_ConvertBullet convertBullet)
            {
                can_award_gauge = convertBullet.CanAwardGauge(gameObject);
            }
            if (can_award_gauge)
            {
                bool bIsFullPower = PlayerAccess.GetShotManager().IsConvertFullPower();
                PlayerAccess.GetBombManager().PlusKonburstGauge(bIsFullPower);
            }
        }
        bool bIsKuchinawaKonburst = attack_type == PlayerAttackType.Konburst && PlayerInfoManager.g_CONVERTSHOT == SHOT_TYPE.KUCHINAWA;
        bool bIsKuchinawaConvert = attack_type == PlayerAttackType.Convert && PlayerInfoManager.g_CONVERTSHOT == SHOT_TYPE.KUCHINAWA;
        // Konburst or Convert hits while the convert shot type is KUCHINAWA skip the blink and
        // super-mode coroutines and only play the throttled sound.
        bool bIsKuchinawaDamage = bIsKuchinawaKonburst || bIsKuchinawaConvert;
        // 口縄魂召喚弾による自分へのダメージ判定
        if (bIsKuchinawaDamage)
        {
            // ダメージ音の再生（クールダウン中は再生しない）
            if (Time.time - lastDamageSfxTime > DAMAGE_SFX_COOLDOWN)
            {
                SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_ENEMY, 41);
                lastDamageSfxTime = Time.time;
            }
        }
        else
        {
            StartCoroutine(Blink(true, loopCount, flashInterval));
            StartCoroutine(PlayDamageSFXandSuperModeOff());
        } // 口縄状態のプレイヤーショットのダメージ判定終了

        // 死亡判定
        if (hp <= 0 && !bDeath)
        {
            bDeath = true;
            Death();
        }

    }

    /// <summary>
    /// Each cycle hides the sprite after flash_interval and shows it again after another, so one
    /// cycle at 0.2 s lasts 0.4 s.
    /// </summary>
    public IEnumerator Blink(bool super, int loop_count, float flash_interval)
    {
        for (int i = 0; i < loop_count; i++)
        {
            yield return new WaitForSeconds(flash_interval);

            if (sp)
            {
                sp.enabled = false;
            }

            yield return new WaitForSeconds(flash_interval);

            // 点滅中に死亡した場合は再表示しない
            if (sp && !bDeath)
            {
                sp.enabled = true;            }
        }
    }

    void Death()
    {
        // 爆発エフェクトを表示
        if (explosion != null)
        {
            Instantiate(explosion, transform.position, transform.rotation);
        }

        // 爆発音を再生
        SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_ENEMY, 42);

        // 見た目とコリジョンを無効化（スコアアイテムは生成しない）
        if (sp != null)
        {
            sp.enabled = false;
        }

        if (col2D != null)
        {
            // The object is not destroyed and stays active, so the counter-shot coroutine started
            // next can run.
            col2D.enabled = false;
        }

        // 撃ち返し弾の4wayショットを発射
        StartCoroutine(CounterShot4way());
    }

    // 撃ち返し弾の4way弾発射処理
    IEnumerator CounterShot4way()
    {
        // プレハブが設定されていない場合はエラー
        if (counterShotPrefab == null)
        {
            Debug.LogError("撃ち返し弾のプレハブがDragonBulletHealthに設定されていません！", gameObject);
            yield break;
        }
        // 弾の発射角度
        float bullet_angle = 90f;
        // 発射する玉の数
        int n = 4;           
        // 弾を発射するスピード
        float shoot_speed = 2f;
        // ランダムな向きを求める
        float randomAngle = UnityEngine.Random.Range(0f, 180f);
        // 発射方向を求める
        Vector3 shoot_direction = Quaternion.Euler(0, 0, randomAngle) * transform.up;

        // 射撃方向をn個分求める
        Vector3[] shootDirections = new Vector3[n];

        // 4way弾発射の音を再生
        SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 40);

        // 射撃方向を360°の全周に等間隔で分割して求める
        for (int i = 0; i < n; i++)
        {
            // Four directions are spaced 90° apart from the random start angle. Example: a start
            // of 30 gives 30°, 120°, 210° and 300° from transform.up. The z component is zeroed to
            // keep shots in the 2D plane.
            shootDirections[i] = Quaternion.Euler(0, 0, i * bullet_angle) * shoot_direction;
            shootDirections[i].z = 0.0f;
            // When the pool returns null that direction is skipped, so fewer than four bullets can
            // appear.
            GameObject obj = ObjectPooler.Instance.SpawnFromPool(counterShotPrefab, transform.position, transform.rotation, true);
            if (obj == null) continue;

            EnemyBullet enemyBullet = obj.GetComponent<EnemyBullet>();
            enemyBullet.SetPoolPrefab(counterShotPrefab);
            enemyBullet.SetSpeed(shoot_speed);
            enemyBullet.SetVelocity(shootDirections[i]);
            enemyBullet.SetPower(this.power);
        }
        yield return null;
    }

}
