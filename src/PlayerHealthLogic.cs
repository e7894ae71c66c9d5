/*
 * Handles the player's hit detection: shield breaks, opening the grace bomb window, repeated laser
 * damage, and knockback after a missed hit. OnTriggerEnter2D drops contacts while the player is
 * dead, in super mode or in an open window. With a shield up, a damage-tagged contact removes the
 * shield; otherwise laser and damage-tagged contacts go to GraceBombController. OnTriggerStay2D
 * starts a coroutine that deals laser damage every 0.5 s while touching. GetBulletPower turns a
 * collider into a damage value, and ProcessGraceBombFailure applies a missed hit through
 * ProcessAfterDamage and then knocks the player back.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

[DisallowMultipleComponent]
public class PlayerHealthLogic : MonoBehaviour
{
    public interface IPlayerHealthCombatHost
    {
        bool IsDeath { get; }
        bool IsTakingLaserDamage { get; set; }
        bool IsShielded { get; set; }

        bool GetSuperMode();

        void SetSuperMode(bool flag);

        int GetCurrentHealth();

        void ApplyDamage(int value);

        void BeginDeathFromDamage();

        void OnDamageSurvived(int damageValue);

        void OnShieldBroken();

        GraceBombController GraceBomb { get; }
    }

    private IPlayerHealthCombatHost host;
    private Transform playerTransform;
    private const float laserDamageIntervalSeconds = 0.5f;
    private const float knockBackDistance = 5f;
    private const float knockBackDurationSeconds = 0.1f;
    private const float knockBackToCenterDistance = 1f;

    public void Bind(IPlayerHealthCombatHost combatHost, Transform transform)
    {
        host = combatHost;
        playerTransform = transform;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Super mode acts as invulnerability here: under any of these conditions the contact is
        // dropped entirely.
        if (host == null || host.IsDeath || host.GetSuperMode() || host.GraceBomb.IsGraceBombActive)
        {
            return;
        }

        if (host.IsShielded)
        {
            if (IsDamageSourceTag(collision))
            {
                // The shield absorbs one hit and turns on super mode, and no grace window opens.
                // Contacts without a damage tag are ignored while the shield is up.
                host.IsShielded = false;
                host.SetSuperMode(true);
                host.OnShieldBroken();
            }

            return;
        }

        // The laser is looked for in children before tags are checked, so a laser that also
        // carries a damage tag takes the laser path.
        KuchinawaPhase3Bullet laser = collision.GetComponentInChildren<KuchinawaPhase3Bullet>();
        if (laser != null)
        {
            host.GraceBomb.TryStartGraceBombForLaser(collision);
            return;
        }

        if (IsDamageSourceTag(collision))
        {
            host.GraceBomb.TryStartGraceBomb(collision);
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (host == null || host.IsDeath || host.GetSuperMode() || host.GraceBomb.IsGraceBombActive)
        {
            return;
        }

        // Only one laser coroutine runs at a time, because that coroutine sets this flag as soon
        // as it starts.
        if (host.IsTakingLaserDamage)
        {
            return;
        }

        KuchinawaPhase3Bullet laser = collision.GetComponentInChildren<KuchinawaPhase3Bullet>();
        if (laser != null)
        {
            StartCoroutine(HandleLaserDamage(laser, collision));
        }
    }

    /// <summary>
    /// The first match wins, so order matters. The laser comes first, then the vortex bullet, which
    /// uses the attack of a non-clone BossHakumen found by a scene search; if that boss is a clone
    /// or absent, the check falls through. Enemies or bosses with no data give 1.
    /// </summary>
    public int GetBulletPower(Collider2D collision)
    {
        KuchinawaPhase3Bullet laser = collision.GetComponentInChildren<KuchinawaPhase3Bullet>();
        if (laser != null)
        {
            return laser.GetPower();
        }

        if (collision.GetComponent<HakumenVortexBullet>() != null)
        {
            BossHakumen bossHakumen = FindObjectOfType<BossHakumen>();
            if (bossHakumen != null && !bossHakumen.isClone)
            {
                return bossHakumen.GetEnemyData().Attack;
            }
        }

        if (collision.TryGetComponent(out EnemyBase enemyBase)) return enemyBase.GetEnemyData()?.Attack ?? 1;
        if (collision.TryGetComponent(out BossBase bossBase)) return bossBase.GetEnemyData()?.Attack ?? 1;
        if (collision.TryGetComponent(out EnemyBullet enemyBullet)) return enemyBullet.GetPower();
        if (collision.TryGetComponent(out DragonBulletHealth dragonBulletHealth)) return dragonBulletHealth.GetPower();
        if (collision.TryGetComponent(out TsukumoFireworks tsukumoFireworks)) return tsukumoFireworks.GetPower();
        if (collision.TryGetComponent(out DoujiPhase2Bullet doujiPhase2Bullet)) return doujiPhase2Bullet.GetPower();
        if (collision.TryGetComponent(out DoujiPhase3Bullet doujiPhase3Bullet)) return doujiPhase3Bullet.GetPower();
        if (collision.TryGetComponent(out TsukumoHomingBullet tsukumoHomingBullet)) return tsukumoHomingBullet.GetPower();
        if (collision.TryGetComponent(out TsukumoPhase2Bullet tsukumoPhase2Bullet)) return tsukumoPhase2Bullet.GetPower();
        if (collision.TryGetComponent(out TsukumoPhase3Bullet tsukumoPhase3Bullet)) return tsukumoPhase3Bullet.GetPower();
        if (collision.TryGetComponent(out ConvergenceBullet convergenceBullet)) return convergenceBullet.GetPower();
        if (collision.TryGetComponent(out TurnBullet turnBullet)) return (int)turnBullet.Power;
        if (collision.TryGetComponent(out ThrowRandomPenLight throwRandomPenLight)) return throwRandomPenLight.GetPower();
        if (collision.TryGetComponent(out ThrowBeamPenLight throwBeamPenLight)) return throwBeamPenLight.GetPower();
        if (collision.TryGetComponent(out KaraokeCrossBullet karaokeCrossBullet)) return karaokeCrossBullet.GetPower();
        if (collision.TryGetComponent(out KuramaPhase3Bullet kuramaPhase3Bullet)) return kuramaPhase3Bullet.GetPower();
        // Contacts tagged Enemy or EnemyBullet that matched no component count as 1. Anything
        // else, including Boss- or WadatsumiDragonBullet-tagged colliders without a listed
        // component, gives 0, which ProcessAfterDamage treats as no damage.
        if (collision.CompareTag("Enemy") || collision.CompareTag("EnemyBullet")) return 1;

        return 0;
    }

    public void ProcessGraceBombFailure(int power, Collider2D collision, GameObject collisionObject)
    {
        ProcessAfterDamage(power);
        // A destroyed Unity object compares equal to null, so knockback is skipped when the source
        // is already gone.
        if (collisionObject != null)
        {
            HandleKnockback(collisionObject.GetComponent<Collider2D>());
        }
    }

    public void ProcessAfterDamage(int damageValue)
    {
        // Super mode is turned on before the damage is applied, so every later hit is ignored
        // until super mode is switched off.
        if (damageValue <= 0 || host.GetSuperMode())
        {
            return;
        }

        host.SetSuperMode(true);
        host.ApplyDamage(damageValue);

        // The death path returns before OnDamageSurvived, so a fatal hit never triggers the
        // survive handling.
        if (host.GetCurrentHealth() <= 0)
        {
            host.BeginDeathFromDamage();
            return;
        }

        host.OnDamageSurvived(damageValue);
    }

    private IEnumerator HandleLaserDamage(KuchinawaPhase3Bullet laser, Collider2D laserCollider)
    {
        host.IsTakingLaserDamage = true;

        // The first tick is immediate, then one tick every 0.5 s of scaled time. A touch lasting
        // 1.2 s gives ticks at 0, 0.5 and 1.0. Ticks that land while super mode is on deal
        // nothing, because ProcessAfterDamage returns early.
        while (laserCollider != null && laserCollider.IsTouching(GetComponent<Collider2D>()))
        {
            if (laser.GetPower() > 0)
            {
                ProcessAfterDamage(laser.GetPower());
            }

            yield return new WaitForSeconds(laserDamageIntervalSeconds);
        }

        host.IsTakingLaserDamage = false;
    }

    private static bool IsDamageSourceTag(Collider2D collision)
    {
        return collision.CompareTag("Enemy")
               || collision.CompareTag("Boss")
               || collision.CompareTag("EnemyBullet")
               || collision.CompareTag("WadatsumiDragonBullet");
    }

    private void HandleKnockback(Collider2D collision)
    {
        if (collision == null)
        {
            return;
        }

        // Enemies of type カメ pull the player toward the origin. The Enemy branch below then
        // returns, so enemies never cause the directional push.
        if (collision.CompareTag("Enemy") && collision.TryGetComponent(out EnemyBase enemyBase) &&
            enemyBase.enemyType == EnemyBase.ENEMY_TYPE.カメ)
        {
            KnockBackToCenter();
        }

        if (collision.CompareTag("Enemy"))
        {
            Debug.Log("敵本体にHIT！");
            return;
        }

        if (collision.CompareTag("Boss"))
        {
            // For BossHakumen in phase 3, near id 4 pushes the player along the boss's facing, and
            // any other id pulls them toward the origin.
            if (collision.TryGetComponent(out BossHakumen bossHakumen) && bossHakumen.GetCurrentPhase() == 3)
            {
                if (bossHakumen.GetNearId() == 4)
                {
                    KnockBack(collision);
                }
                else
                {
                    KnockBackToCenter();
                }

                return;
            }

            // A BossKuchinawa in phase 2 causes no knockback; every other boss pushes.
            if (!(collision.TryGetComponent(out BossKuchinawa bossKuchinawa) && bossKuchinawa.GetCurrentPhase() == 2))
            {
                KnockBack(collision);
            }
        }
    }

    private void KnockBack(Collider2D collision)
    {
        if (PlayerInfoManager.stageInfo == PlayerInfoManager.StageInfo.Stage03 &&
            collision.GetComponent<BossKuchinawa>().GetCurrentPhase() == 2)
        {
            return;
        }

        // The end point is measured from the boss, not from the player. A boss at (0,5) whose up
        // is (0,1) sends the player to (0,0), tweened linearly over 0.1 s.
        Vector3 direction = -collision.transform.up;
        Vector3 endPosition = collision.transform.position + direction * knockBackDistance;
        playerTransform.DOMove(endPosition, knockBackDurationSeconds).SetEase(Ease.Linear);
    }

    private void KnockBackToCenter()
    {
        // At the origin the normalized vector is zero, so the player stays where it is.
        // Otherwise the end point is 1 unit from the player toward the origin: from (3,4) it is
        // (2.4,3.2).
        Vector3 direction = Vector3.zero - playerTransform.position;
        direction.Normalize();

        Debug.Log("<color=yellow>ノックバック！</color>");
        Vector3 endPosition = playerTransform.position + direction * knockBackToCenterDistance;
        playerTransform.DOMove(endPosition, knockBackDurationSeconds).SetEase(Ease.Linear);
    }
}
